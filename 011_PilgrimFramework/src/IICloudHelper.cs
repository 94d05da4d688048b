/*
 * Single-method internal contract that DisableICloud calls with a database path.
 */
namespace PilgrimFramework
{
    internal interface IICloudHelper
    {
        void DisableICloud(string databasePath);
    }
}
