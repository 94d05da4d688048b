/*
 * Stores per-type id getters, Guid or string, and returns the id as a string.
 */
using System;

namespace ParkFramework.NoSql
{
    interface IMapId
    {
        void Setup<TEntity>(Func<TEntity, Guid> idGetter);
        void Setup<TEntity>(Func<TEntity, string> idGetter);

        string GetIdFor<TEntity>(TEntity entity);
        bool ContainsSetup<TEntity>();
    }
}
