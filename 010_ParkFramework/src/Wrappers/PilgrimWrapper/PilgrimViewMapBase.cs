/*
 * Turns each stored document JSON that Pilgrim passes to Map into a call of a view's body action:
 * it filters the document, pulls out the entity, and hands the body an emit object built by the
 * subclass's CreateEmit. Documents are skipped, with a warning where data is missing, when they
 * lack an entity type, carry a type outside TEntity's legacy names while only the entity is
 * needed, are soft-deleted while those are excluded, lack a revision, or have no entity to read.
 * When TEntity and TResult are the same type and only the entity is needed, the entity's raw JSON
 * is kept so emits can reuse it.
 */
using PilgrimFramework.Models;
using Peak.Tools;
using Peak.Tools.Logger.Models;
using ParkFramework.Models;
using ParkFramework.NoSql;
using ParkFramework.NoSql.Views;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace ParkFramework.Wrappers.PilgrimWrapper;

public abstract class PilgrimViewMapBase<TEntity, TResult, TEmit>
{
    protected abstract TEmit CreateEmit(Emit emit, string revision, TEntity entity, string originalJson);

    public PilgrimViewMapBase(bool onlyNeedEntity, Action<TEntity, TEmit> stageAction, bool includeSoftDeletedDocument)
    {
        OnlyNeedEntity = onlyNeedEntity;
        StageAction = stageAction;
        IncludeSoftDeletedDocument = includeSoftDeletedDocument;
        // True only when the body receives just the entity and emits that same type, e.g. TEntity
        // and TResult both the same class with onlyNeedEntity set.
        CanKeepOriginalJson = onlyNeedEntity && typeof(TEntity) == typeof(TResult);
        LegacyNames = LegacyNameAttribute.GetAllNameOf<TEntity>().ToHashSetPeak();
        Serializer = Park.IoC.Resolve<ISerializeProvider>();
    }

    private ISerializeProvider Serializer { get; set; }
    private bool OnlyNeedEntity { get; }
    private HashSet<string> LegacyNames { get; }
    private Action<TEntity, TEmit> StageAction { get; }
    private bool IncludeSoftDeletedDocument { get; }
    protected bool CanKeepOriginalJson { get; }
    public void Map(string json, Emit emit)
    {
        var id = Serializer.GetProperty<DocumentEntity, string>(d => d.Id, json);
        var rev = Serializer.GetProperty<DocumentEntity, string>(d => d.Rev, json);
        // Id and rev are read here only to label the warnings below, with placeholders when they
        // are empty.
        var dLogger = new Dictionary<string, string> { { "id", string.IsNullOrEmpty(id) ? "No id found" : id }, { "rev", string.IsNullOrEmpty(rev) ? "No rev found" : rev } };
        var entityType = Serializer.GetProperty<DocumentEntity, string>(d => d.EntityType, json);
        if (string.IsNullOrEmpty(entityType))
        {
            Park.InternalLogger.Log($"The json we got from the stage does not contain the full name of the entity type", LogLevel.Warning, dLogger);
            return;
        }
        // Documents of other entity types are dropped silently, before the revision check, so they
        // never produce warnings.
        if (OnlyNeedEntity && !LegacyNames.Contains(entityType))
        {
            return;
        }
        if (!IncludeSoftDeletedDocument)
        {
            if (Serializer.GetProperty<DocumentEntity, bool>(d => d.IsSoftDeleted, json))
            {
                return;
            }
        }
        if (string.IsNullOrEmpty(rev))
        {
            Park.InternalLogger.Log($"The json we got from the stage does not contain the revision", LogLevel.Warning, dLogger);
            return;
        }
        string jsonEntity = null;
        TEntity entity;
        if (OnlyNeedEntity)
        {
            // The raw entity JSON is kept and also deserialized, so both are available to
            // CreateEmit.
            if (CanKeepOriginalJson)
            {
                jsonEntity = Serializer.GetPropertySerialized<DocumentEntity<TEntity>, TEntity>(d => d.Entity, json);
                if (string.IsNullOrEmpty(jsonEntity))
                {
                    Park.InternalLogger.Log($"The json we got from the stage does not contain an entity to deserialize", LogLevel.Warning, dLogger);
                    return;
                }
                entity = Serializer.Deserialize<TEntity>(jsonEntity);
            }
            else
            {
                entity = Serializer.GetProperty<DocumentEntity<TEntity>, TEntity>(d => d.Entity, json);
                if (entity == null)
                {
                    Park.InternalLogger.Log($"The json we got from the stage does not contain an entity to deserialize", LogLevel.Warning, dLogger);
                    return;
                }
            }
        }
        else
        {
            // Without onlyNeedEntity, the whole document is deserialized as TEntity with
            // Park.DefaultSerializer rather than the injected serializer.
            entity = Park.DefaultSerializer.Deserialize<TEntity>(json);
            if (CanKeepOriginalJson)
            {
                jsonEntity = json;
            }
        }
        StageAction.Execute(entity, CreateEmit(emit, rev, entity, jsonEntity));
    }
}
