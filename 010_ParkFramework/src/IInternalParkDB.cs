/*
 * Internal extension of IParkDB that adds a synchronous delete and an asynchronous unload.
 */
using System.Threading.Tasks;

namespace ParkFramework
{
    internal interface IInternalParkDB : IParkDB
    {
        void Delete();
        Task UnloadAsync();
    }
}
