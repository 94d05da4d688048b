/*
 * Builds the emit callback for compound views: each value the stage action emits becomes a view
 * entry stamped with the document revision and handed to the underlying emit. The view map base
 * supplies the constructor flags and CanKeepOriginalJson. When the emitted value is the very
 * entity object being indexed, the entity's original JSON is stored instead of re-serializing it.
 */
using System;
using PilgrimFramework.Models;
using ParkFramework.Models;

namespace ParkFramework.Wrappers.PilgrimWrapper
{
    public class PilgrimCompoundViewMap<TEntity,TResult>
        : PilgrimViewMapBase<TEntity,TResult,CompoundEmitViewEntry<TResult>>
    {
        public PilgrimCompoundViewMap(bool onlyNeedEntity, Action<TEntity, CompoundEmitViewEntry<TResult>> stageAction, bool includeSoftDeletedDocument) : base(onlyNeedEntity, stageAction, includeSoftDeletedDocument)
        {
        }

        protected override CompoundEmitViewEntry<TResult> CreateEmit(Emit emit, string revision, TEntity entity, string originalJson)
        {
            // The lambda runs once per emit call from the stage action, so one document can
            // produce many rows that share the same revision and original JSON.
            return new CompoundEmitViewEntry<TResult>((id, value) =>
                {
                    var entry = new NoSql.Views.ViewEntity<TResult>();
                    // The check is by reference, so an equal but different object is still
                    // serialized through Entity rather than reusing the raw document JSON.
                    if (CanKeepOriginalJson && ReferenceEquals(entity, value))
                    {
                        entry.AddToCache = true;
                        entry.JsonEntity = originalJson;
                    }
                    else
                    {
                        entry.Entity = value;
                    }
                    entry.Rev = revision;
                    // The key and the entry go through different serializers: the id uses
                    // Park.DefaultSerializer and the entry uses Park.Serialize.
                    emit.Invoke(Park.DefaultSerializer.Serialize(id), Park.Serialize(entry));
                });
        }
    }
}
