/*
 * Registers a custom conflict resolver per entity type, or selects the default for a type.
 */
using ParkFramework.Models;

namespace ParkFramework.Facades
{
    public interface IResolvers
    {
        void Setup<TEntity>(ConflictResolver<TEntity> resolver) where TEntity : class;
        void UseDefaultFor<TEntity>();
    }
}
