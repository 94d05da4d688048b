/*
 * Data models for a document-store sync layer. BulkResponse turns the JSON array returned by a
 * bulk write into one Item per document, mapping each error string onto a small enum. SyncOptions
 * is the mutable configuration a consumer fills in. ImmutableSyncOptions validates it when a
 * synchronization starts and copies its values into mostly read-only properties, while still
 * sending status notifications and disposal back to the original. ConflictedDocument and
 * ResolvedDocument carry the versions and the outcome of conflict resolution. LegacyNameAttribute
 * lets a stored type name match either a class's current full name or any name it carried before.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Peak.Tools;
using ParkFramework.NoSql;

namespace ParkFramework.Models
{
    /// <summary>
    /// Because the class derives from List of Item, a JSON array of per-document results
    /// deserializes straight into it, one Item per array element.
    /// </summary>
    public class BulkResponse: List<BulkResponse.Item>
    {
        public class Item
        {
            [JsonProperty("id")]
            public string Id{ get; set; }

            [JsonProperty("rev")]
            public string Rev{ get; set; }

            /// <summary>
            /// When the "error" property is absent, the converter is never called and Error keeps
            /// its default, which is None.
            /// </summary>
            [JsonProperty("error")]
            [JsonConverter(typeof(EnumConverter))]
            public ErrorType Error{ get; set; }

            [JsonProperty("reason")]
            public string Reason{ get; set; }
        }

        /// <summary>
        /// None is declared first so that it is the zero value, and an Item without an error reads
        /// as None.
        /// </summary>
        public enum ErrorType
        {
            None,
            Unknown,
            Conflict
        }

        /// <summary>
        /// Used only on the Error property, so CanConvert needs to accept just ErrorType.
        /// </summary>
        class EnumConverter: JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(ErrorType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// The token is read as a string and matched case-insensitively against the member
            /// names. For example, "conflict" gives Conflict, while a string such as "forbidden"
            /// that names no member falls back to Unknown instead of throwing.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var readValue = serializer.Deserialize<string>(reader);
                ErrorType errorType;
                return (Enum.TryParse(readValue, true, out errorType)) ? errorType : ErrorType.Unknown;
            }
        }
    }

    /// <summary>
    /// Holds one competing version of an entity together with its save date and soft-delete state.
    /// Only this assembly can create one, and the constructor rejects a null entity.
    /// </summary>
    public class ConflictedDocument<TEntity> where TEntity: class
    {
        internal ConflictedDocument(TEntity entity, DateTimeOffset savedDate, bool isSoftDeleted, DateTimeOffset softDeletedDate)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            Entity = entity;
            SavedDate = savedDate;
            IsSoftDeleted = isSoftDeleted;
            SoftDeleteDate = softDeletedDate;
        }

        public TEntity Entity { get; }

        public DateTimeOffset SavedDate { get; }

        public bool IsSoftDeleted { get; }

        public DateTimeOffset SoftDeleteDate { get; }
    }

    /// <summary>
    /// This is used internally during sync to prevent the consumers
    /// from changing the options in the middle of a synchronization
    /// </summary>
    public class ImmutableSyncOptions: IDisposable
    {
        /// <summary>
        /// A null options argument returns at once, so every property keeps its default: null
        /// strings and collections, false flags and zero numbers.
        /// </summary>
        public ImmutableSyncOptions(SyncOptions options, bool continuous)
        {
            if (options == null)
            {
                return;
            }

            // A filter needs the design document it lives in. For example, Filter "f" with no
            // DesignDocument throws ArgumentNullException("DesignDocument").
            if (!string.IsNullOrEmpty(options.Filter) || !string.IsNullOrEmpty(options.FilterView))
            {
                if (string.IsNullOrEmpty(options.DesignDocument))
                {
                    throw new ArgumentNullException("DesignDocument");
                }
            }

            // The reverse rule also holds: a DesignDocument set with neither Filter nor FilterView
            // throws. Together with the check above, either all three are empty, or the design
            // document is set along with at least one filter.
            if (!string.IsNullOrEmpty(options.DesignDocument) && string.IsNullOrEmpty(options.Filter) && string.IsNullOrEmpty(options.FilterView))
            {
                throw new ArgumentNullException("Filter & FilterView");
            }

            Filter = options.Filter;
            FilterView = options.FilterView;
            RefreshRate = options.RefreshRate;
            DesignDocument = options.DesignDocument;
            // The lists and the dictionary are wrapped in read-only views rather than copied.
            // SyncOptions creates all three in its constructor, so the wrappers are never given
            // null.
            DocStringIds = new ReadOnlyCollection<string>(options.DocStringIds);
            DocGuidIds = new ReadOnlyCollection<Guid>(options.DocGuidIds);
            FilterKeys = new ReadOnlyDictionary<string, string>(options.FilterKeys);
            Reverse = options.Reverse;
            Continuous = continuous;
            // The original instance is kept so that OnStatusChanged and Dispose can reach its
            // StatusChanged event.
            Options = options;
            Excludes = options.Excludes;
            ExcludesKey = options.ExcludesKey;
            AreRevisionsChunked = options.AreRevisionsChunked;
            ShouldIgnoreUselessDeletedRevs = options.ShouldIgnoreUselessDeletedRevs;
            ChunkSize = options.ChunkSize;
            Transform = options.Transform;
            TransformKey = options.TransformKey;
            Version = options.Version;
            HandleDocumentReplicated = options.HandleDocumentReplicated;
            ShouldRecoverFromZero = options.ShouldRecoverFromZero;
            CustomAffixCheckpointName = options.CustomAffixCheckpointName;
            PreviousFormModelAndTemplateModelVersion = options.PreviousFormModelAndTemplateModelVersion;
            CurrentFormModelAndTemplateModelVersion = options.CurrentFormModelAndTemplateModelVersion;
            ShouldStartFromLastSequenceOnColdstart = options.ShouldStartFromLastSequenceOnColdstart;
            PreviousCheckpointId = options.PreviousCheckpointId;
        }

        /// <summary>
        /// Private, so consumers of the immutable view cannot reach the mutable original through
        /// it.
        /// </summary>
        private SyncOptions Options { get; }

        public bool Reverse { get; }

        public bool Continuous { get; }

        public RefreshRate RefreshRate { get; }

        public string Filter { get; }

        public string FilterView { get; }

        public string DesignDocument { get; private set; }

        public bool AreRevisionsChunked { get; set; }

        public Action HandleDocumentReplicated { get; set; }

        public bool ShouldIgnoreUselessDeletedRevs { get; set; }

        public ReadOnlyDictionary<string, string> FilterKeys { get; }

        public ReadOnlyCollection<string> DocStringIds { get; }

        public ReadOnlyCollection<Guid> DocGuidIds { get; }

        public int ChunkSize { get; set; }

        public Func<string, bool> Excludes { get; }

        public string ExcludesKey { get; }

        public Func<string, string> Transform { get; set; }

        public string TransformKey { get; set; }

        public string Version { get; set; }

        public string CustomAffixCheckpointName { get; set; }

        public bool ShouldRecoverFromZero { get; set; }

        public int? PreviousFormModelAndTemplateModelVersion { get; set; }

        public int CurrentFormModelAndTemplateModelVersion { get; set; }

        public bool ShouldStartFromLastSequenceOnColdstart { get; set; }

        public string PreviousCheckpointId { get; set; }

        /// <summary>
        /// Forwards to the original SyncOptions, which raises its StatusChanged event with this
        /// synchronization.
        /// </summary>
        internal void OnStatusChanged(ISynchronization sync)
        {
            Options.OnStatusChanged(sync);
        }

        /// <summary>
        /// Disposal goes to the wrapped SyncOptions through the SafeDispose helper;
        /// SyncOptions.Dispose drops every StatusChanged subscriber.
        /// </summary>
        public void Dispose()
        {
            Options.SafeDispose();
        }
    }

    /// <summary>
    /// A document's JSON text and its key/value pairs, or just a deletion marker.
    /// </summary>
    public class JsonDocument
    {
        public JsonDocument(bool isDeleted, string document = null, IEnumerable<Pair> pairs = null)
        {
            IsDeleted = isDeleted;
            // For a deleted document, the document and pairs arguments are ignored and both
            // properties stay null.
            if(!IsDeleted)
            {
                Document = document;
                Pairs = pairs;
            }
        }
        public string Document { get; private set; }

        public IEnumerable<Pair> Pairs { get; private set; }

        public bool IsDeleted { get; private set; }
    }

    /// <summary>
    /// AllowMultiple lets one class list several earlier names, and each one is matched by IsEquals
    /// and returned by GetAllNameOf.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class LegacyNameAttribute: Attribute
    {
        public LegacyNameAttribute(string legacyName)
        {
            LegacyName = legacyName;
        }

        public string LegacyName { get; private set; }

        public static IReadOnlyCollection<string> GetAllNameOf<T>()
        {
            return GetAllNameOf(typeof(T));
        }

        /// <summary>
        /// Builds the list with the distinct legacy names first and the current full name from
        /// DocumentEntity.TypeToFullNameType last. For example, a class marked LegacyName("A")
        /// twice and LegacyName("B") once yields three entries: "A", "B" and then its current name.
        /// </summary>
        public static IReadOnlyCollection<string> GetAllNameOf(Type type)
        {
            var types = new List<string>();
            types.AddRange(GetLegacyNameOf(type));
            types.Add(DocumentEntity.TypeToFullNameType(type));
            return types;
        }


        public static bool IsEquals<T>(string type2)
        {
            return IsEquals(typeof(T), type2);
        }

        /// <summary>
        /// True when type2 equals the current full name or any legacy name. The == comparison and
        /// Contains are both exact and case-sensitive, so "a" does not match a legacy name "A".
        /// </summary>
        public static bool IsEquals(Type type1, string type2)
        {
            return DocumentEntity.TypeToFullNameType(type1) == type2 || (GetLegacyNameOf(type1).Contains(type2));
        }

        private static IEnumerable<string> GetLegacyNameOf(Type type)
        {
            // The attribute array is cast to LegacyNameAttribute[] so that the names can be
            // projected, and Distinct removes names repeated across attributes.
            return ((LegacyNameAttribute[])GetCustomAttributes(type, typeof(LegacyNameAttribute)))
                .Select(l => l.LegacyName).Distinct();
        }
    }

    /// <summary>
    /// An immutable key/value string pair; JsonDocument carries a sequence of these.
    /// </summary>
    public class Pair
    {
        public Pair(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; private set; }

        public string Value { get; private set; }
    }

    /// <summary>
    /// The result of resolving a conflict: a surviving entity, or a deletion, plus any further
    /// entities to save with it. AdditionalEntitiesToSave is non-null in every constructor.
    /// </summary>
    public class ResolvedDocument<TEntity> where TEntity: class
    {
        /// <summary>
        /// The deletion form: IsDeleted is true and Entity stays null. Every other constructor
        /// requires a non-null entity and leaves IsDeleted false.
        /// </summary>
        public ResolvedDocument()
        {
            IsDeleted = true;
            AdditionalEntitiesToSave = Array.Empty<TEntity>();
        }

        public ResolvedDocument(TEntity entity)
        {
            // The argument is copied to a local before the null check; the constructor then
            // assigns from that local.
            var localEntity = entity;

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            Entity = localEntity;
            AdditionalEntitiesToSave = Array.Empty<TEntity>();
        }

        public ResolvedDocument(TEntity entity, DateTimeOffset softDeleteDate, bool isSoftDeleted) : this(entity)
        {
            SoftDeleteDate = softDeleteDate;
            IsSoftDeleted = isSoftDeleted;
        }

        public ResolvedDocument(TEntity entity, IReadOnlyList<TEntity> additionalDocumentsToSave): this(entity)
        {
            IReadOnlyList<TEntity> localAdditionalEntitiesToSave = additionalDocumentsToSave;
            // A null list is replaced by an empty array, so callers can enumerate
            // AdditionalEntitiesToSave without checking for null.
            if(additionalDocumentsToSave == null)
            {
                localAdditionalEntitiesToSave = new TEntity[0];
            }
            AdditionalEntitiesToSave = localAdditionalEntitiesToSave;
        }

        /// <summary>
        /// Chains through the soft-delete constructor, so the entity null check, the soft-delete
        /// date and the flag are all set before the list is assigned.
        /// </summary>
        public ResolvedDocument(TEntity entity, DateTimeOffset softDeleteDate, bool isSoftDeleted, IReadOnlyList<TEntity> additionalDocumentsToSave): this(entity, softDeleteDate, isSoftDeleted)
        {
            IReadOnlyList<TEntity> localAdditionalEntitiesToSave = additionalDocumentsToSave;
            if(additionalDocumentsToSave == null)
            {
                localAdditionalEntitiesToSave = new TEntity[0];
            }
            AdditionalEntitiesToSave = localAdditionalEntitiesToSave;
        }

        /// <summary>
        /// Each access builds a new deleted instance rather than returning a shared one.
        /// </summary>
        public static ResolvedDocument<TEntity> Deleted
        {
            get { return new ResolvedDocument<TEntity>(); }
        }

        public TEntity Entity { get; private set; }

        public bool IsDeleted { get; private set; }

        public bool IsSoftDeleted { get; }

        public DateTimeOffset SoftDeleteDate { get; }

        public IReadOnlyList<TEntity> AdditionalEntitiesToSave { get; }
    }

    /// <summary>
    /// The mutable options a consumer fills in before a synchronization; ImmutableSyncOptions reads
    /// them once in its constructor.
    /// </summary>
    public class SyncOptions: IDisposable
    {
        /// <summary>
        /// The collections are getter-only and created here, so they are never null and are filled
        /// in place rather than replaced.
        /// </summary>
        public SyncOptions()
        {
            FilterKeys = new Dictionary<string, string>();
            DocStringIds = new List<string>();
            DocGuidIds = new List<Guid>();
        }

        /// <summary>
        /// Raised through OnStatusChanged, which ImmutableSyncOptions calls on the original
        /// instance.
        /// </summary>
        public event Action<ISynchronization> StatusChanged;

        public string DesignDocument { get; set; }

        public string Filter { get; set; }

        public string FilterView { get; set; }

        public Dictionary<string, string> FilterKeys { get; }

        public List<string> DocStringIds { get; }

        public List<Guid> DocGuidIds { get; }

        public bool Reverse { get; set; }

        public bool AreRevisionsChunked { get; set; }

        public Action HandleDocumentReplicated { get; set; }

        public bool ShouldIgnoreUselessDeletedRevs { get; set; }

        public RefreshRate RefreshRate { get; set; }

        public int ChunkSize { get; set; }

        public Func<string, bool> Excludes { get; set; }

        public string ExcludesKey { get; set; }

        public Func<string, string> Transform { get; set; }

        public string TransformKey { get; set; }

        public string Version { get; set; }

        public string CustomAffixCheckpointName { get; set; }

        public bool ShouldRecoverFromZero { get; set; }

        public int? PreviousFormModelAndTemplateModelVersion { get; set; }

        public int CurrentFormModelAndTemplateModelVersion { get; set; }

        public bool ShouldStartFromLastSequenceOnColdstart { get; set; }

        public string PreviousCheckpointId { get; set; }

        /// <summary>
        /// Raises StatusChanged through the Execute helper, passing the synchronization whose
        /// status changed.
        /// </summary>
        internal void OnStatusChanged(ISynchronization sync)
        {
            StatusChanged.Execute(sync);
        }

        /// <summary>
        /// Setting the event field to null detaches every subscriber at once.
        /// </summary>
        public void Dispose()
        {
            StatusChanged = null;
        }
    }

    /// <summary>
    /// Type representing the view options used by Pouch
    /// </summary>
    public class ViewOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewOptions"/> class.
        /// </summary>
        public ViewOptions()
        {
            // The default sort for Pouch is true
            Ascending = true;
        }

        /// <summary>
        /// Gets or sets the list of document IDs to filter
        /// </summary>
        /// <value>The keys.</value>
        public IEnumerable<string> Keys { get; set; }

        /// <summary>
        /// Gets or sets a key to filter by equality
        /// </summary>
        /// <value>The searched key.</value>
        public string SearchedKey { get; set; }

        /// <summary>
        /// Gets or sets a key that is inclusive in the result list as minimum
        /// </summary>
        /// <value>The minimum key.</value>
        public string MinKey { get; set; }

        /// <summary>
        /// Gets or sets a key that is inclusive in the result list as maximum
        /// </summary>
        /// <value>The max key.</value>
        public string MaxKey { get; set; }

        /// <summary>
        /// Gets or sets the number of records to skip
        /// </summary>
        /// <value>The skip.</value>
        public int Skip { get; set; }

        /// <summary>
        /// Gets or sets the max number of records to receive
        /// </summary>
        /// <value>The limit.</value>
        public int? Limit { get; set; }

        /// <summary>
        /// Gets or sets whether or not the response should be sorted ascending
        /// </summary>
        /// <value><c>true</c> if this instance is ascending; otherwise, <c>false</c>.</value>
        /// <remarks>The default value is <c>true</c></remarks>
        public bool Ascending { get; set; }
    }
}
