/*
 * Wraps a stored object in the envelope document written to CouchDB. The envelope holds the
 * reserved _id, _rev, _deleted and _conflicts fields, soft-delete flags, a save time and the
 * entity's type name. The generic subclass adds the payload under "Entity". Both classes mark a
 * constructor with Newtonsoft's JsonConstructor, so reading a document runs the same id and type
 * checks as creating one.
 */
namespace ParkFramework.NoSql;
public class DocumentEntity
{
    /// <summary>
    /// Defaults to not soft-deleted, with default(DateTimeOffset) as the soft-delete date.
    /// </summary>
    public DocumentEntity(string id, string? rev, string entityType) : this(id, rev, entityType, false, default)
    {
    }
    [Newtonsoft.Json.JsonConstructor]
    public DocumentEntity(string id, string? rev, string entityType, bool isSoftDeleted, DateTimeOffset softDeleteDate)
    {
        // Both checks use IsNullOrEmpty, so an empty id or an empty type name also raises
        // ArgumentNullException.
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }
        if (string.IsNullOrEmpty(entityType))
        {
            throw new ArgumentNullException(nameof(entityType));
        }
        Id = id;
        Rev = rev;
        EntityType = entityType;
        // SavedDate is stamped with the local clock here. When Newtonsoft deserializes, a
        // SavedDate present in the JSON is applied afterwards through the public setter and
        // replaces this value.
        SavedDate = System.DateTimeOffset.Now;
        IsSoftDeleted = isSoftDeleted;
        SoftDeleteDate = softDeleteDate;
    }
    /// <summary>
    /// The Order values fix the JSON field order. Entity in the subclass takes 8, which places it
    /// between EntityType and _conflicts.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("_id", Order = 1)]
    public string Id { get; private set; }
    [Newtonsoft.Json.JsonProperty("_rev", Order = 2)]
    public string? Rev { get; set; }
    [Newtonsoft.Json.JsonProperty("_deleted", Order = 3)]
    public bool IsDeleted { get; set; }
    [Newtonsoft.Json.JsonProperty(Order = 4)]
    public bool IsSoftDeleted { get; set; }
    [Newtonsoft.Json.JsonProperty(Order = 5)]
    public DateTimeOffset SoftDeleteDate { get; set; }
    [Newtonsoft.Json.JsonProperty(Order = 6)]
    public DateTimeOffset SavedDate { get; set; }
    [Newtonsoft.Json.JsonProperty(Order = 7)]
    public string EntityType { get; set; }
    [Newtonsoft.Json.JsonProperty("_conflicts", Order = 9)]
    public string[]? ConflictedRevisions { get; set; }
    public static string TypeToFullNameType(System.Type type)
    {
        return type.FullName!;
    }
    internal static class Constants
    {
        public const string EntityPropertyName = "Entity";
        public const string EntityTypePropertyName = "EntityType";
    }
}
public class DocumentEntity<T> : DocumentEntity
{
    public DocumentEntity(string id, string? rev, T entity, string entityType) : this(id, rev, entity, entityType, false, default)
    {
    }
    [Newtonsoft.Json.JsonConstructor]
    public DocumentEntity(string id, string? rev, T entity, string entityType, bool isSoftDeleted, DateTimeOffset softDeleteDate) : base(id, rev, entityType, isSoftDeleted, softDeleteDate)
    {
        Entity = entity;
    }
    [Newtonsoft.Json.JsonProperty(Order = 8)]
    public T? Entity { get; set; }
}
