/*
 * Lists three ways of handling a remote database that may not exist.
 */
namespace ParkFramework.Facades
{
    public enum GetRemoteDatabaseOptions
    {
        DontCheckIfExists,
        CreateIfDoesntExist,
        ThrowIfDoesntExist
    }
}
