// Stand-in for the host API's document model: a document with its flags, its project information
// (which carries extensible storage), its energy model, transactions and groups whose roll-back
// undoes their changes, and gbXML export.
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.DB
{
    public class Document(ApplicationServices.Application application, string title)
    {
        // One list of undo steps for each open transaction or group, innermost last.
        private readonly List<List<Action>> _undoFrames = new();
        private int _openTransactions;
        private ProjectInfo? _projectInformation;

        public ApplicationServices.Application Application { get; } = application;
        public string Title { get; } = title;
        public bool IsFamilyDocument { get; init; }
        public bool IsModelInCloud { get; init; }
        public bool IsWorkshared { get; init; }
        public string CloudModelUrn { get; init; } = string.Empty;
        public string CloudProjectId { get; init; } = string.Empty;
        public string CloudFolderId { get; init; } = string.Empty;

        /// <summary>Central holds changes this copy has not loaded yet.</summary>
        public bool CentralHasNewerChanges { get; set; }

        /// <summary>The user cancels the next reload from central.</summary>
        public bool UserCancelsReload { get; set; }

        public ProjectInfo ProjectInformation => _projectInformation ??= new ProjectInfo(this);

        internal EnergyAnalysisDetailModel? EnergyModel { get; set; }

        public string GetCloudModelUrn() => CloudModelUrn;

        public string GetProjectId() => CloudProjectId;

        /// <summary>
        /// forceRefresh is ignored and the folder id set at construction always comes back; in
        /// Revit, true makes it fetch the id from the cloud rather than use a cached value.
        /// </summary>
        public string GetCloudFolderId(bool forceRefresh) => CloudFolderId;

        public bool HasAllChangesFromCentral() => !CentralHasNewerChanges;

        public void ReloadLatest(ReloadLatestOptions options)
        {
            if (UserCancelsReload)
            {
                throw new OperationCanceledException("The user cancelled the reload.");
            }

            CentralHasNewerChanges = false;
        }

        /// <summary>
        /// Only clears CentralHasNewerChanges and ignores both options, while Revit sends local
        /// changes to central and loads other users' changes.
        /// </summary>
        public void SynchronizeWithCentral(TransactWithCentralOptions transactOptions, SynchronizeWithCentralOptions syncOptions)
        {
            RefuseWhileTransactionOpen();
            CentralHasNewerChanges = false;
        }

        /// <summary>
        /// Saves nothing, while Revit uploads the cloud model; the stub only refuses while a
        /// transaction or group is open.
        /// </summary>
        public void SaveCloudModel() => RefuseWhileTransactionOpen();

        public bool Export(string folder, string name, GBXMLExportOptions options)
        {
            if (EnergyModel is null)
            {
                return false;
            }

            File.WriteAllText(Path.Combine(folder, name + ".xml"),
                $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><gbXML xmlns=\"http://www.gbxml.org/schema\" version=\"0.37\"><Campus id=\"campus\"><Building id=\"building\"><Name>{System.Security.SecurityElement.Escape(Title)}</Name></Building></Campus></gbXML>");
            return true;
        }

        internal void Modify(Action apply, Action undo)
        {
            if (_openTransactions == 0)
            {
                throw new ModificationOutsideTransactionException();
            }

            apply();
            _undoFrames[^1].Add(undo);
        }

        internal void Open(bool isTransaction)
        {
            if (_openTransactions > 0)
            {
                throw new InvalidOperationException("Another transaction is already open in this document.");
            }

            _undoFrames.Add(new List<Action>());
            _openTransactions += isTransaction ? 1 : 0;
        }

        internal void Close(bool isTransaction, bool keepChanges)
        {
            List<Action> frame = _undoFrames[^1];
            _undoFrames.RemoveAt(_undoFrames.Count - 1);
            _openTransactions -= isTransaction ? 1 : 0;
            if (keepChanges)
            {
                // An enclosing group can still undo what its inner transactions kept.
                _undoFrames.LastOrDefault()?.AddRange(frame);
                return;
            }

            for (int i = frame.Count - 1; i >= 0; i--)
            {
                frame[i]();
            }
        }

        private void RefuseWhileTransactionOpen()
        {
            if (_undoFrames.Count > 0)
            {
                throw new InvalidOperationException("The document cannot be saved while a transaction or group is open.");
            }
        }
    }

    public class Element(Document document)
    {
        private readonly Dictionary<Guid, Entity> _entities = new();

        public Document Document { get; } = document;

        public Entity GetEntity(Schema schema) =>
            _entities.TryGetValue(schema.GUID, out Entity? entity) ? new Entity(entity) : new Entity();

        public void SetEntity(Entity entity)
        {
            Guid guid = entity.Schema!.GUID;
            bool had = _entities.TryGetValue(guid, out Entity? previous);
            Document.Modify(() => _entities[guid] = new Entity(entity), () =>
            {
                if (had)
                {
                    _entities[guid] = previous!;
                }
                else
                {
                    _entities.Remove(guid);
                }
            });
        }
    }

    public class ProjectInfo(Document document) : Element(document);

    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        RolledBack,
        Committed
    }

    public class Transaction(Document document, string name) : IDisposable
    {
        private TransactionStatus _status = TransactionStatus.Uninitialized;

        public string Name { get; } = name;

        public TransactionStatus GetStatus() => _status;

        public TransactionStatus Start()
        {
            document.Open(this is not TransactionGroup);
            return _status = TransactionStatus.Started;
        }

        public TransactionStatus Commit() => Close(true);

        public TransactionStatus RollBack() => Close(false);

        public void Dispose()
        {
            if (_status == TransactionStatus.Started)
            {
                RollBack();
            }
        }

        private TransactionStatus Close(bool keepChanges)
        {
            if (_status != TransactionStatus.Started)
            {
                throw new InvalidOperationException($"'{Name}' is not started.");
            }

            document.Close(this is not TransactionGroup, keepChanges);
            return _status = keepChanges ? TransactionStatus.Committed : TransactionStatus.RolledBack;
        }
    }

    /// <summary>Groups transactions; it changes nothing itself, so it is a transaction only in its life cycle.</summary>
    public class TransactionGroup(Document document, string name) : Transaction(document, name)
    {
        /// <summary>
        /// Same as Commit here, while Revit merges the group's transactions into one undo item on
        /// Assimilate and keeps them apart on Commit.
        /// </summary>
        public TransactionStatus Assimilate() => Commit();
    }

    public class ReloadLatestOptions;

    public class TransactWithCentralOptions;

    public class SynchronizeWithCentralOptions
    {
        public string Comment { get; set; } = string.Empty;
    }

    public class GBXMLExportOptions;

    public class ElementSet;

    public class CategorySet;
}

namespace Autodesk.Revit.DB.Analysis
{
    public class EnergyAnalysisDetailModel
    {
        public static EnergyAnalysisDetailModel? GetMainEnergyAnalysisDetailModel(Document document) => document.EnergyModel;

        public static EnergyAnalysisDetailModel Create(Document document)
        {
            var created = new EnergyAnalysisDetailModel();
            EnergyAnalysisDetailModel? previous = document.EnergyModel;
            document.Modify(() => document.EnergyModel = created, () => document.EnergyModel = previous);
            return created;
        }
    }
}

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> _schemas = new();

        internal Schema(Guid guid, string name, IEnumerable<string> fieldNames)
        {
            GUID = guid;
            SchemaName = name;
            FieldNames = fieldNames.ToHashSet();
        }

        public Guid GUID { get; }
        public string SchemaName { get; }
        internal HashSet<string> FieldNames { get; }

        public static Schema? Lookup(Guid guid)
        {
            lock (_schemas)
            {
                return _schemas.GetValueOrDefault(guid);
            }
        }

        internal static Schema Register(Schema schema)
        {
            lock (_schemas)
            {
                if (_schemas.ContainsKey(schema.GUID))
                {
                    throw new ArgumentException($"A schema with GUID {schema.GUID} already exists.");
                }

                return _schemas[schema.GUID] = schema;
            }
        }
    }

    public class SchemaBuilder(Guid guid)
    {
        private readonly List<string> _fieldNames = new();
        private string _name = string.Empty;

        public void SetSchemaName(string name) => _name = name;

        /// <summary>
        /// The field type is dropped, so Entity.Set and Get check only the field name, while Revit
        /// records the type and rejects values of another type.
        /// </summary>
        public void AddSimpleField(string fieldName, Type fieldType) => _fieldNames.Add(fieldName);

        public Schema Finish() => Schema.Register(new Schema(guid, _name, _fieldNames));
    }

    public class Entity
    {
        private readonly Dictionary<string, object?> _values = new();

        public Entity()
        {
        }

        public Entity(Schema schema) => Schema = schema;

        internal Entity(Entity other) : this(other.Schema!)
        {
            foreach (var pair in other._values)
            {
                _values[pair.Key] = pair.Value;
            }
        }

        public Schema? Schema { get; }

        public bool IsValid() => Schema is not null;

        public void Set<T>(string fieldName, T value) => _values[CheckField(fieldName)] = value;

        public T Get<T>(string fieldName) => _values.TryGetValue(CheckField(fieldName), out object? value) ? (T)value! : default!;

        private string CheckField(string fieldName) =>
            Schema is not null && Schema.FieldNames.Contains(fieldName)
                ? fieldName
                : throw new ArgumentException($"'{fieldName}' is not a field of this entity's schema.");
    }
}
