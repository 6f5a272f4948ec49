/*
 * Tests the host-side pieces that a run relies on, against the stub document model.
 * RevitTransactionManager wraps a run in a transaction group that End keeps on success and rolls
 * back otherwise, undoing inner committed transactions too. RevitApiHelper stores and reads the
 * result's user, job id and model name on the document and exports gbXML. Utils checks whether a
 * stored analysis fits the document's mode, asks about the mode and reloads from central, and
 * AppConfig falls back to defaults without a dll.config. Each test opens fresh documents through
 * Host.Open.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.TotalCarbonAnalysis.DI;
using Autodesk.TotalCarbonAnalysis.Domain.Responses;
using Autodesk.TotalCarbonAnalysis.Domain.RevitWrappers;
using Autodesk.TotalCarbonAnalysis.Helpers;
using System.Xml.Linq;
using Xunit;

namespace Autodesk.TotalCarbonAnalysis.Tests;

/// <summary>The pieces that the run job rests on: the transaction group, the stored result, the export, the mode rules.</summary>
public class HostStateTests
{
    /// <summary>
    /// Must run inside its own transaction because the stub's Modify throws outside one; when a
    /// group is open, the commit passes the undo step up to that group.
    /// </summary>
    private static void CreateEnergyModel(Document doc)
    {
        using var transaction = new Transaction(doc, "Create Energy Analysis Model");
        transaction.Start();
        EnergyAnalysisDetailModel.Create(doc);
        transaction.Commit();
    }

    [Fact]
    public void TransactionGroupKeepsChangesOnSuccessOnly()
    {
        var kept = Host.Open().Doc();
        var manager = new RevitTransactionManager();
        Assert.True(manager.Start(kept, "Run"));
        CreateEnergyModel(kept);
        // Succeeded keeps the group's changes, so the committed energy model stays.
        Assert.True(manager.End(CommandResult.Succeeded));
        Assert.NotNull(EnergyAnalysisDetailModel.GetMainEnergyAnalysisDetailModel(kept));

        var undone = Host.Open().Doc();
        Assert.True(manager.Start(undone, "Run"));
        CreateEnergyModel(undone);
        // Cancelled rolls the group back, which runs the undo its inner transaction handed up and
        // leaves no energy model.
        Assert.True(manager.End(CommandResult.Cancelled));
        Assert.Null(EnergyAnalysisDetailModel.GetMainEnergyAnalysisDetailModel(undone));
        // With no group left open, End returns false.
        Assert.False(manager.End(CommandResult.Succeeded));
    }

    [Fact]
    public void StartWhileAGroupIsOpenThrows()
    {
        var doc = Host.Open().Doc();
        var manager = new RevitTransactionManager();
        manager.Start(doc, "Run");
        // A second Start while the first group is still open throws; once End closes it, Start
        // succeeds again.
        Assert.Throws<InvalidOperationException>(() => manager.Start(doc, "Run"));
        manager.End(CommandResult.Failed);
        Assert.True(manager.Start(doc, "Run"));
        manager.End(CommandResult.Failed);

        // A group cannot start inside an open transaction; End still clears the failed group.
        using var edit = new Transaction(doc, "Edit");
        edit.Start();
        // The stub refuses any start while a transaction is open, so the group cannot begin.
        Assert.ThrowsAny<Exception>(() => manager.Start(doc, "Run"));
        edit.Commit();
        // End finds no group to close and returns false, yet leaves the manager able to start
        // again.
        Assert.False(manager.End(CommandResult.Failed));
        Assert.True(manager.Start(doc, "Run"));
    }

    [Fact]
    public void StoredResultReadsBackAndRollsBackWithItsGroup()
    {
        var app = Host.Open();
        var helper = new RevitApiHelper(app);
        // With nothing stored, all three values read back as empty strings.
        Assert.Equal((string.Empty, string.Empty, string.Empty), (helper.GetResultAdskGuid(), helper.GetResultModelId(), helper.GetResultModelName()));

        helper.StoreSchemaData("alice", "job-1", "Office");
        Assert.Equal(("alice", "job-1", "Office"), (helper.GetResultAdskGuid(), helper.GetResultModelId(), helper.GetResultModelName()));

        var manager = new RevitTransactionManager();
        manager.Start(app.Doc(), "Run");
        helper.StoreSchemaData("bob", "job-2", "Office");
        // Rolling back the failed group undoes the second store, so the first stored job id comes
        // back; a newly opened document has none.
        manager.End(CommandResult.Failed);
        Assert.Equal("job-1", helper.GetResultModelId());
        Assert.Equal(string.Empty, new RevitApiHelper(Host.Open()).GetResultModelId());
    }

    [Fact]
    public void ExportWritesTheEnergyModelAsGbxmlInANewFolder()
    {
        var app = Host.Open();
        var helper = new RevitApiHelper(app);
        // Without an energy model the stub's Export returns false, and ExportGbxml throws.
        Assert.ThrowsAny<Exception>(() => helper.ExportGbxml("Exporting GBXML", "Office"));

        CreateEnergyModel(app.Doc());
        string first = helper.ExportGbxml("Exporting GBXML", "Office");
        string second = helper.ExportGbxml("Exporting GBXML", "Office");

        Assert.Equal("gbXML", XDocument.Load(first).Root!.Name.LocalName);
        // Two exports of the same name land in different folders, since each export gets a new
        // folder.
        Assert.NotEqual(Path.GetDirectoryName(first), Path.GetDirectoryName(second));
    }

    [Fact]
    public void PreviousAnalysisIsValidOnlyInItsModeAndForItsCloudDocument()
    {
        var local = Host.Open().Doc();
        var cloud = Host.Open(cloud: true).Doc();
        var standalone = new ModelResponse { ModelEcAnalysisUri = "projects/p/models/m" };
        var collaborative = new ModelResponse { ModelEcAnalysisUri = "projects/p/models/m/model", AccFileUrn = Host.CloudUrn };
        var otherDocument = new ModelResponse { ModelEcAnalysisUri = "projects/p/models/m/model", AccFileUrn = "urn:other" };

        // With a null response the analysis is invalid; a standalone uri fits a local document
        // with the third argument false but not a cloud document with it true.
        Assert.True(Utils.isPreviousAnalysisInvalid(local, null!, false));
        Assert.False(Utils.isPreviousAnalysisInvalid(local, standalone, false));
        Assert.True(Utils.isPreviousAnalysisInvalid(cloud, standalone, true));
        // An analysis uri ending in "/model" fits only the cloud mode, and only when its
        // AccFileUrn equals the document's cloud URN.
        Assert.True(Utils.isPreviousAnalysisInvalid(local, collaborative, false));
        Assert.False(Utils.isPreviousAnalysisInvalid(cloud, collaborative, true));
        Assert.True(Utils.isPreviousAnalysisInvalid(cloud, otherDocument, true));
        // ModelAnalysisUri, when the service gives one, decides the mode.
        Assert.True(Utils.isPreviousAnalysisInvalid(local, new ModelResponse { ModelAnalysisUri = "https://x/model", ModelEcAnalysisUri = "projects/p/models/m" }, false));
    }

    [Fact]
    public void ModeDialogCancelStopsAndOkGoesOn()
    {
        var cloud = Host.Open(cloud: true).Doc();
        // The first dialog is answered Cancel; the empty second answer takes the default button.
        var output = Host.Dialogs("Cancel", "");

        // The cloud document's mode dialog is cancelled: true comes back with Cancelled, while the
        // local document's default answer gives false with Succeeded.
        Assert.True(Utils.IsAccModeEnabled(cloud, true, out CommandResult cancelled));
        Assert.Equal(CommandResult.Cancelled, cancelled);
        Assert.False(Utils.IsAccModeEnabled(Host.Open().Doc(), true, out CommandResult ok));
        Assert.Equal(CommandResult.Succeeded, ok);
        Assert.Contains(Properties.Resources.StringInsightAnalysisStandaloneTitle, output.ToString());
    }

    [Fact]
    public void ReloadLatestOnlyWhenCentralHasChangesAndAUserCancelIsFalse()
    {
        var upToDate = Host.Open(cloud: true, workshared: true).Doc();
        upToDate.UserCancelsReload = true;
        // With no newer changes in central, true comes back without a reload, so the armed cancel
        // never fires.
        Assert.True(Utils.ReloadLatestIfNeeded(upToDate));

        upToDate.CentralHasNewerChanges = true;
        // With newer changes and the user cancelling, the stub's ReloadLatest throws and false
        // comes back.
        Assert.False(Utils.ReloadLatestIfNeeded(upToDate));

        upToDate.UserCancelsReload = false;
        // Without the cancel, the reload runs and clears the newer-changes flag.
        Assert.True(Utils.ReloadLatestIfNeeded(upToDate));
        Assert.True(upToDate.HasAllChangesFromCentral());
    }

    [Fact]
    public void ConfigHasDefaultsWithoutAFileAndTheFilesValuesWithOne()
    {
        var webServices = new RevitWebServices(Host.Open());
        // No dll.config exists here, so the built-in defaults apply.
        var defaults = new AppConfig(webServices);
        Assert.Equal(("https://developer.api.autodesk.com", "insight"), (defaults.ForgeApiUrl, defaults.InsightForgeApiBasePath));
        Assert.Equal("https://forma-carbon-insights.autodesk.com/", defaults.InsightXUrl);

        // Disposing deletes the config file, so later tests see the defaults again.
        using (Host.AddInConfig("http://127.0.0.1:5080", "http://127.0.0.1:5080/viewer/"))
        {
            var fromFile = new AppConfig(webServices);
            Assert.Equal(("http://127.0.0.1:5080", "insight", "http://127.0.0.1:5080/viewer/"), (fromFile.ForgeApiUrl, fromFile.InsightForgeApiBasePath, fromFile.InsightXUrl));
        }
    }
}
