#!/usr/bin/env bash
# Builds the add-in, starts the stand-in service on 127.0.0.1:5080 (where the example's dll.config points
# the add-in), puts the browser stand-in first on PATH and runs the host's part with the given arguments;
# command class names (and dialog answers) come from standard input.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build examples/HostExample/HostExample.csproj -nologo -v q -clp:"ErrorsOnly;NoSummary" >&2
dotnet build stubs/InsightServer/InsightServer.csproj -nologo -v q -clp:"ErrorsOnly;NoSummary" >&2
dotnet stubs/InsightServer/bin/Debug/net8.0/InsightServer.dll http://127.0.0.1:5080/insight/ --fcc-enabled >&2 &
server=$!
trap 'kill $server' EXIT
for _ in $(seq 50); do (: </dev/tcp/127.0.0.1/5080) 2>/dev/null && break; sleep 0.2; done
PATH="$PWD/stubs/browser:$PATH" dotnet examples/HostExample/bin/Debug/net8.0-windows/HostExample.dll "$@"
