/*
 * Converts between DocumentEntity envelopes and the JSON strings an ICouchDatabase reads and
 * writes, using the injected serializer in both directions. Writes serialize the envelope and pass
 * along the document id. Reads fetch raw JSON and deserialize it into a DocumentEntity<T> whose
 * type is built at runtime from the requested type. Get turns any failure into a NoSqlException,
 * while TryGet returns null instead.
 */
using Newtonsoft.Json;
using Peak.Tools;
using ParkFramework.Exceptions;
using ParkFramework.Models;
using ParkFramework.Wrappers;

namespace ParkFramework.NoSql;

internal class HttpOperations(ISerializeProvider serializeProvider) : IHttpOperations
{
    private ISerializeProvider Serializer { get; set; } = serializeProvider;
    private object OperationLock { get; set; } = new();

    public void Save<T>(ICouchDatabase couchDB, DocumentEntity<T> document) where T : class
    {
        // The revision returned by the store is written back onto the envelope, so a later save of
        // the same object sends the current _rev.
        document.Rev = couchDB.Save(Serializer.Serialize(document), document.Id);
    }

    public void SaveLocalVersionOfConflictedDocument<T>(ICouchDatabase couchDB, DocumentEntity<T> document) where T : class
    {
        couchDB.SaveLocalVersionOfConflictedDocument(Serializer.Serialize(document), document.Id);
    }

    public BulkResponse BulkSave<T>(ICouchDatabase couchDB, IEnumerable<DocumentEntity<T>> documents) where T : class
    {
        return couchDB.BulkSave(documents.Select(d => Serializer.Serialize(d)));
    }

    public object Get(ICouchDatabase couchDB, string id, string? rev, System.Type entityType)
    {
        Park.InternalLogger.Log($"Loading object of type \"{entityType.FullName}\" with the id {id} and the revision {rev}");

        var responseContent = couchDB.Get(id, rev);
        // Builds the closed generic type at runtime because the caller only holds a System.Type;
        // for example, entityType Foo gives DocumentEntity<Foo>.
        var type = typeof(DocumentEntity<>).MakeGenericType(entityType);

        object? deserializedObject = null;
        try
        {
            deserializedObject = Serializer.Deserialize(responseContent, type);
        }
        catch (JsonException jsonEx)
        {
            throw new NoSqlException("Get request returned an invalid response.", jsonEx);
        }

        // A JSON body of literal null deserializes to null instead of throwing, so that case is
        // rejected separately.
        if (deserializedObject is null)
        {
            throw new NoSqlException("Invalid format response received");
        }
        return deserializedObject;
    }

    public object? TryGet(ICouchDatabase couchDB, string id, string? rev, System.Type entityType)
    {
        Park.InternalLogger.Log($"Loading object of type \"{entityType.FullName}\" with the id {id} and the revision {rev}");

        var responseContent = couchDB.TryGet(id, rev);
        // A null body from the store means there is no document. A body that fails to parse is
        // also reported as null rather than thrown.
        if (responseContent == null)
            return null;

        var type = typeof(DocumentEntity<>).MakeGenericType(entityType);

        try
        {
            return Serializer.Deserialize(responseContent, type);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public string Delete<T>(ICouchDatabase couchDB, DocumentEntity<T> document) where T : class
    {
        Park.InternalLogger.Log($"Deleting the document with a new json. id={document.Id} and rev={document.Rev}.");
        return couchDB.Delete(document.Id, document.Rev, Serializer.Serialize(document));
    }

    public BulkResponse BulkDelete<T>(ICouchDatabase couchDB, IEnumerable<DocumentEntity<T>> documents) where T : class
    {
        // Each document gets IsDeleted, which is written as _deleted, before it is serialized. The
        // bulk save therefore writes deletion markers instead of content.
        var serializedDocs = documents.ForEach(d => d.IsDeleted = true).Select(d => Serializer.Serialize(d));

        return couchDB.BulkSave(serializedDocs);
    }
}
