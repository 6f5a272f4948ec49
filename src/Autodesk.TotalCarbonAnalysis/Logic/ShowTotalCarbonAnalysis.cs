namespace Autodesk.TotalCarbonAnalysis.Logic
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using Autodesk.TotalCarbonAnalysis.Abstractions;
    using Autodesk.TotalCarbonAnalysis.Abstractions.RevitWrappers;
    using Autodesk.TotalCarbonAnalysis.Domain.Responses;
    using Autodesk.TotalCarbonAnalysis.Domain.RevitWrappers;
    using Autodesk.TotalCarbonAnalysis.Helpers;
    using Autodesk.TotalCarbonAnalysis.Properties;

    /// <summary>
    /// Opens the stored analysis results in the browser after checking the user, the validity of
    /// the analysis and that the address is trusted.
    /// </summary>
    public class ShowTotalCarbonAnalysis : IInternalCommand
    {
        private const string _trustedDomain = "autodesk.com";
        private readonly ILogger _logger;
        private readonly IInsightsHttpClient _httpClient;
        private readonly IConfig _config;
        private readonly IRevitWebServices _revitWebSrv;
        private readonly IRevitApiHelper _rvtApiHelper;
        private readonly ITaskDialogWrapper _taskDialogWrapper;
        private readonly Autodesk.Revit.UI.UIApplication _uiApp;

        public ShowTotalCarbonAnalysis(ILogger logger, IInsightsHttpClient httpClient, IConfig config, IRevitWebServices revitWebServices, IRevitApiHelper rvtApiHelper, ITaskDialogWrapper taskDialogWrapper, Autodesk.Revit.UI.UIApplication uiapp)
        {
            _logger = logger;
            _httpClient = httpClient;
            _config = config;
            _revitWebSrv = revitWebServices;
            _rvtApiHelper = rvtApiHelper;
            _taskDialogWrapper = taskDialogWrapper;
            _uiApp = uiapp;
        }

        public CommandResult Execute()
        {
            return ShowResults();
        }

        private CommandResult ShowResults()
        {
            var doc = _uiApp.ActiveUIDocument.Document;
            bool isAccModeEnabled = Utils.IsAccModeEnabled(doc, false, out CommandResult isAccEnabledCommandResult);

            // Outside ACC mode, only the user whose id was stored with the job may open its
            // results.
            if (!isAccModeEnabled)
            {
                var userGuid = _revitWebSrv.GetUserId();
                var resultUserGuid = _rvtApiHelper.GetResultAdskGuid();
                if (!userGuid.Equals(resultUserGuid))
                {
                    _taskDialogWrapper.Show(Resources.StringViewNoResultsTitle, Resources.StringViewWrongUser);
                    return CommandResult.Failed;
                }
            }

            var modelId = _rvtApiHelper.GetResultModelId();
            ModelResponse model = _httpClient.GetModelInfo(modelId);
            // This string is used only to check that the service returned an address; the address
            // actually opened comes from TryCreateAnalysisUrl.
            var url = Utils.GetAnalysisUri(model);
            if (string.IsNullOrEmpty(url))
            {
                _taskDialogWrapper.Show(Resources.StringViewNoResultsTitle, Resources.StringViewNoModelFound);
                return CommandResult.Failed;
            }

            // If the model no longer matches the analysis in the extensible storage, the analysis is no longer valid for
            // this model any more.
            //
            // Note: In ADP, for worksharing projects, we purposely didn't invalidate the analysis results when other users make
            // changes to the model since the analysis result could still be useful for comparison purposes.  However, in ACC,
            // we have to invalidate the analysis result because the analysis that this extension does is the same as EA.
            // EA is not resilient to model modifications in an ACC environment and must refresh its analysis.  Because of this restriction
            // and because the extension is trying to replicate EA's behavior, the same restriction has been imposed on the extension.
            if (Utils.isPreviousAnalysisInvalid(doc, model, isAccModeEnabled))
            {
                _taskDialogWrapper.Show(Resources.StringViewNoResultsTitle, isAccModeEnabled ? Resources.StringStoredStandaloneAnalysisIsInvalid : Resources.StringStoredWorksharingAnalysisIsInvalid);

                return CommandResult.Failed;
            }

            // For SaaS integration, we will try and pass back an analysis URL from FCI.
            // If that's not set, fall back to the web app URL and construct the full URL.
            if (!TryCreateAnalysisUrl(model, out Uri urlObj) || !IsTrustedAnalysisUrl(urlObj))
            {
                _taskDialogWrapper.Show(Resources.StringViewNoResultsTitle, Resources.StringViewNoModelFound);

                _logger.LogInfo($"Invalid or untrusted url provided by FCI: {url}");
                return CommandResult.Failed;
            }

            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                UseShellExecute = true,
                CreateNoWindow = true,
                FileName = urlObj.AbsoluteUri,
            };

            Process.Start(startInfo);
            _logger.LogInfo($"Succesfully opened browser with address {urlObj.AbsoluteUri}");

            return CommandResult.Succeeded;
        }

        private bool TryCreateAnalysisUrl(ModelResponse model, [NotNullWhen(true)] out Uri url)
        {
            // Current (SaaS integration) method to retrieve model analysis URL.
            if (!string.IsNullOrEmpty(model.ModelAnalysisUri))
            {
                // A non-empty but non-absolute ModelAnalysisUri fails here and does not fall back.
                return Uri.TryCreate(model.ModelAnalysisUri, UriKind.Absolute, out url);
            }

            // Fallback to old constructed AppUrl + EcAnalysisUrl.
            _logger.LogInfo("Missing or invalid url in ModelAnalysisUri: " + model.ModelAnalysisUri + ". Falling back to old ModelEcAnalysisUri.");

            url = null;
            return Uri.TryCreate(_config.InsightXUrl, UriKind.Absolute, out var uri) && Uri.TryCreate(uri, model.ModelEcAnalysisUri, out url);
        }

        /// <summary>
        /// Only http or https is allowed, so file and other schemes are never handed to the shell.
        /// </summary>
        private static bool IsTrustedAnalysisUrl(Uri url)
        {
            if (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }

            // Local development flows may return analysis URLs on localhost. Keep accepting those for http and https.
            if (url.IsLoopback)
            {
                return true;
            }

            // Non-local URLs must always use HTTPS on an Autodesk-owned host.
            return url.Scheme == Uri.UriSchemeHttps
                && (url.Host.Equals(_trustedDomain, StringComparison.OrdinalIgnoreCase)
                    || url.Host.EndsWith($".{_trustedDomain}", StringComparison.OrdinalIgnoreCase));
        }
    }
}
