/*
 * Interface for taking the directory part of a path; the result can be null.
 */
namespace Peak.Tools.Logger.IO
{
    internal interface IPathWrapper
    {
        string? GetDirectoryName(string path);
    }
}
