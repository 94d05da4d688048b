/*
 * Registers, per entity type, a function that yields each entity's id, as either a string or a
 * Guid.
 */
using System;

namespace ParkFramework.Facades
{
    public interface IConfig
    {
        void MapId<TEntity>(Func<TEntity, string> idGetter);
        void MapId<TEntity>(Func<TEntity, Guid> idGetter);
    }
}
