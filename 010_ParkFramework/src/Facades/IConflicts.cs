/*
 * Exposes per-type conflict resolver registration through one Resolvers property.
 */
namespace ParkFramework.Facades
{
    public interface IConflicts
    {
        IResolvers Resolvers { get; }
    }
}
