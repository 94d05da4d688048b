/*
 * Extends ICloudFileStorage with four folder-listing calls. Two calls take a folder path with the
 * same recursive, includeDeleted and limit options, which default to false, false and null. The
 * other two take a cursor string. All four accept an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Peak.Tools.CloudFileStorage.Dropbox
{
    public interface IDropboxCloudFileStorage : ICloudFileStorage
    {
        Task<PeakListFolderResult> ListFolderAsync(
            string folderPath,
            bool recursive = false,
            bool includeDeleted = false,
            uint? limit = null,
            CancellationToken cancellationToken = default);

        Task<PeakListFolderResult> ListFolderContinueAsync(
            string cursor,
            CancellationToken cancellationToken = default);

        Task<PeakListFolderLongpollResult> ListFolderLongpollAsync(
            string cursor,
            CancellationToken cancellationToken = default);

        Task<PeakListFolderGetLatestCursorResult> ListFolderGetLatestCursorAsync(
            string folderPath,
            bool recursive = false,
            bool includeDeleted = false,
            uint? limit = null,
            CancellationToken cancellationToken = default);
    }
}
