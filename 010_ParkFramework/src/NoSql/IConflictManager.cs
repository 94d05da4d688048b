/*
 * Conflict handling contract. Per-type resolvers are registered with Setup or UseDefaultFor,
 * ResolveAll resolves on demand, and the Start and Stop pair toggles continuous resolution.
 * GetResolvedDocument chooses between a new version and an old version. HasResolvedConflict is
 * settable by callers.
 */
using ParkFramework.Models;

namespace ParkFramework.NoSql
{
    public interface IConflictManager
    {
        bool HasResolvedConflict { get; set; }

        void ResolveAll();

        ResolvedDocument<T> GetResolvedDocument<T>(ConflictedDocument<T> newVersion, ConflictedDocument<T> oldVersion) where T : class;
        void Setup<TEntity>(ConflictResolver<TEntity> resolver) where TEntity : class;
        void UseDefaultFor<TEntity>();

        void RefreshConflictView(string noResultId);

        void StartContinuousResolveAll();
        void StopContinuousResolveAll();
    }
}
