/*
 * Stores the last analysis's user id, job id and model name as one extensible-storage entity on
 * the active document's project information, and reads each field back. It also exports the
 * document to gbXML in a new temp folder. The schema is found by its fixed GUID and is built only
 * when a store finds it missing; reads made before any store give empty strings. Each write to the
 * document runs in its own transaction.
 */
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.TotalCarbonAnalysis.Abstractions.RevitWrappers;

namespace Autodesk.TotalCarbonAnalysis.Helpers
{
    /// <summary>
    /// Keeps the last analysis (user, job and model name) in the extensible storage of the active document's
    /// project information, and exports the document's energy model to gbXML.
    /// </summary>
    public sealed class RevitApiHelper(UIApplication uiApp) : IRevitApiHelper
    {
        /// <summary>
        /// Schema.Lookup finds stored data by this GUID; a different value would leave earlier
        /// stored results unreadable by ReadField.
        /// </summary>
        private static readonly Guid _schemaGuid = new("6f1d8d52-3c7e-4f4b-9a55-2f0c6b1e7a31");
        private const string _schemaName = "TotalCarbonAnalysisResult";
        private const string _userIdField = "UserId";
        private const string _jobIdField = "JobId";
        private const string _modelNameField = "ModelName";

        private Document Doc => uiApp.ActiveUIDocument!.Document;

        public void StoreSchemaData(string userId, string jobId, string modelName)
        {
            // A fresh entity is built on each call; setting it on the project information replaces
            // the earlier entity of this schema, so only the latest result is kept.
            var entity = new Entity(Schema.Lookup(_schemaGuid) ?? CreateSchema());
            entity.Set(_userIdField, userId);
            entity.Set(_jobIdField, jobId);
            entity.Set(_modelNameField, modelName);

            // SetEntity changes the document, so it needs an open transaction.
            using var transaction = new Transaction(Doc, "Store carbon analysis result");
            transaction.Start();
            Doc.ProjectInformation.SetEntity(entity);
            transaction.Commit();
        }

        /// <summary>
        /// Returns the UserId field, which holds the first argument given to StoreSchemaData.
        /// </summary>
        public string GetResultAdskGuid() => ReadField(_userIdField);

        public string GetResultModelId() => ReadField(_jobIdField);

        public string GetResultModelName() => ReadField(_modelNameField);

        public string ExportGbxml(string transactionName, string modelName)
        {
            // CreateTempSubdirectory makes a new, uniquely named folder under the temp path on
            // each call, so one export cannot overwrite another.
            string folder = Directory.CreateTempSubdirectory("TotalCarbonAnalysis").FullName;

            using var transaction = new Transaction(Doc, transactionName);
            transaction.Start();
            bool exported = Doc.Export(folder, modelName, new GBXMLExportOptions());
            // The transaction is committed even when Export returns false; the failure is raised
            // only afterwards.
            transaction.Commit();

            if (!exported)
            {
                throw new InvalidOperationException($"The gbXML export of '{modelName}' failed.");
            }

            // Relies on the exporter naming its file after modelName: "Office" gives
            // <folder>/Office.xml.
            return Path.Combine(folder, modelName + ".xml");
        }

        private static Schema CreateSchema()
        {
            var builder = new SchemaBuilder(_schemaGuid);
            builder.SetSchemaName(_schemaName);
            builder.AddSimpleField(_userIdField, typeof(string));
            builder.AddSimpleField(_jobIdField, typeof(string));
            builder.AddSimpleField(_modelNameField, typeof(string));
            return builder.Finish();
        }

        private string ReadField(string fieldName)
        {
            Schema? schema = Schema.Lookup(_schemaGuid);
            if (schema is null)
            {
                return string.Empty;
            }

            Entity entity = Doc.ProjectInformation.GetEntity(schema);
            // IsValid is false when nothing of this schema was set on the project information; a
            // null field value also reads as empty.
            return entity.IsValid() ? entity.Get<string>(fieldName) ?? string.Empty : string.Empty;
        }
    }
}
