/*
 * Supplies the emit callback for plain views: each value a view body emits is wrapped in a
 * ViewEntity that carries the document revision, serialized with Park.Serialize and passed with
 * its key to Pilgrim's emit.
 */
using PilgrimFramework.Models;
using Peak.Tools;
using ParkFramework.Models;
using ParkFramework.NoSql;
using ParkFramework.NoSql.Views;
using System;
using System.Linq.Expressions;

namespace ParkFramework.Wrappers.PilgrimWrapper;

public class PilgrimViewMap<TEntity, TResult> : PilgrimViewMapBase<TEntity, TResult, EmitViewEntry<TResult>>
{
    public PilgrimViewMap(bool onlyNeedEntity, Action<TEntity, EmitViewEntry<TResult>> stageAction, bool includeSoftDeletedDocument)
        : base(onlyNeedEntity, stageAction, includeSoftDeletedDocument)
    {
    }

    protected override EmitViewEntry<TResult> CreateEmit(Emit emit, string revision, TEntity entity, string originalJson)
    {
        return new EmitViewEntry<TResult>(
                (key, value) =>
                {
                    var viewEntity = new ViewEntity<TResult>();
                    // When the entity and result types match and the body emits the very object it
                    // was given, the original entity JSON is stored and flagged for the cache
                    // instead of being serialized again.
                    if (CanKeepOriginalJson && ReferenceEquals(entity, value))
                    {
                        viewEntity.AddToCache = true;
                        viewEntity.JsonEntity = originalJson;
                    }
                    else
                    {
                        viewEntity.Entity = value;
                    }
                    viewEntity.Rev = revision;
                    emit(key, Park.Serialize(viewEntity));
                }
            );
    }
}
