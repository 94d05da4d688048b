using System;
using System.Collections.Generic;
using System.Linq;
using Peak.Tools.TaskManager;
using System.IO;
using System.Threading.Tasks;
using Peak.Tools.CloudFileStorage.Exceptions;
using Peak.Tools.Network;
using Peak.Tools.FileWatcher.Synchronization.CloudSynchronizator;

namespace Peak.Tools.CloudFileStorage
{
    /// <summary>
    /// This is the contract shared by the Dropbox, drive and Azure storages that
    /// CloudFileStorageFactory returns. All paths are full cloud paths using '/' as CloudPath
    /// builds them.
    /// </summary>
    public interface ICloudFileStorage
    {
        /// <summary>
        /// The amount of Gigbytes available on the cloud storage
        /// </summary>
        long AvailableGb { get; }

        /// <summary>
        /// The default chunk size used in each operation
        /// </summary>
        int DefaultDataChunkSize { get; }

        /// <summary>
        /// Gets or sets the last log event producer for diagnostic purpose
        /// This represents who last logged an event that is the last on the stack
        /// </summary>
        Action<List<string>> LastLogEventProducerInAction { get; set; }

        /// <summary>
        /// Raised when there are changes on the list of the company members.
        /// </summary>
        event ExecutableTask.TaskContentWasEditedEventHandler CompanyMembersChanged;

        /// <summary>
        /// Occurs when the operations queue grows too much.
        /// This is used by the sync client to wait either by hand or automatically 
        /// with a CheckForChanges task, to sync until the queue is back to an acceptable value.
        /// </summary>
        event ExecutableTask.QueueMaximumContentReachedEventHandler GeneralOperationsQueueMaximumContentReached;

        /// <summary>
        /// <para>
        /// Raised when one or more transfers have failed to complete.
        /// They will not succeed without an action on the source, e.g. because the file no longer exists,
        /// or without a reset of the transfer subsystem.
        /// </para>
        /// <para>
        /// This is not raised for transiently or intermittently failing operations, which will be retried automatically
        /// (exponentially with increasing time interval) until they succeed, timeout or get canceled.
        /// </para>
        /// </summary>
        event EventHandler<NonRecoverableTransferFailure>? NonRecoverableTransferFailureOccurred;

        /// <summary>
        /// Creates a sharable stream for a file.
        /// </summary>
        /// <param name="fullFilePath">The full path of the file.</param>
        /// <param name="durationInSeconds">The duration of the share validity in seconds.</param>
        /// <exception cref="Peak.Tools.CloudFileStorage.Exceptions.CloudFileNotFoundException">When the file does not exists.</exception>
        /// <exception cref="Peak.Tools.CloudFileStorage.Exceptions.CloudFileStoragePreviewException">If the share link could not be created for unknown reasons</exception>
        /// <returns>The stream of the share.</returns>
        Task<Stream?> CreateSharableFileStreamAsync(string fullFilePath, long durationInSeconds);

        /// <summary>
        /// Deletes the specified file on the cloud file storage.
        /// Raises <see cref="CloudFileNotFoundException"/> if it doesn't exist.
        /// </summary>
        /// <param name="fullFilePath">The full file path.</param>
        Task DeleteFileAsync(string fullFilePath);

        /// <summary>
        /// Deletes all the files and directories in the specified folder.
        /// Raises <see cref="CloudFileNotFoundException"/> if it doesn't exist.
        /// </summary>
        /// <param name="fullFolderPath">The full folder path.</param>
        Task DeleteFolderAsync(string fullFolderPath);

        /// <summary>
        /// Downloads a file from the storage cloud and gives back a stream without saving it on disk.
        /// </summary>
        /// <param name="fullFilePath">The file to be retrieved.</param>
        /// <returns>A Task which when completed gives back a stream representing the file.</returns>
        Task<Stream?> DownloadFileAsStreamAsync(string fullFilePath);

        /// <summary>
        /// Downloads a file on the storage cloud and save it to a local path.
        /// Raises <see cref="CloudFileNotFoundException"/> if it doesn't exist.
        /// </summary>
        /// <param name="fullFilePath">Full path of the file.</param>
        /// <param name="localPath">Local path where to put it.</param>
        /// <returns>A Task which when completed gives back the downloaded file path.</returns>
        Task<string?> DownloadFileAsync(string fullFilePath, string localPath);

        /// <summary>
        /// <para>
        /// Indicates if the items in the folder include folders.
        /// </para>
        /// <para>
        /// If false, asking for a folder listing of a folder containing a folder
        /// will only show the content of that folder, i.e. the subfolder.
        /// </para>
        /// <para>
        /// If true, it will list the subfolder, but also will not and list only the content of that subfolder.
        /// </para>
        /// </summary>
        bool FolderListingIncludesFolders { get; }

        /// <summary>
        /// Gets the cloud storage type.
        /// </summary>
        CloudStorageType Type { get; }

        /// <summary>
        /// Gets an existing empty folder.
        /// Raises <see cref="CloudFileNotFoundException"/> if it doesn't exist.
        /// </summary>
        Task<CloudFileInfo> GetFolderAsync(string fullFolderPath);

        /// <summary>
        /// Gets a list full paths and names contained in the folder located at the path.
        /// It will list first the nested folders if there are, then the files in the current folder.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        Task<List<CloudFileInfo>> GetFolderListAsync(string folderPath);

        /// <summary>
        /// The maximum size in bytes of a single upload allowed by the cloud storage.
        /// </summary>
        long MaximumSingleUploadSize { get; }

        /// <summary>
        /// The minimum chunk size to be used for each transfer operation.
        /// </summary>
        int MinimumDataChunkSize { get; }

        /// <summary>
        /// Determines whether a file or folder exists on the cloud storage.
        /// </summary>
        /// <param name="fullFilePath">A cloud full file path.</param>
        Task<FileOrFolderExists> PathExistsAsync(string fullFilePath);

        /// <summary>
        /// The speed in bytes of the last download transfer.
        /// </summary>
        double SpeedInBytesPerSecondLastDownloadedFile { get; }

        /// <summary>
        /// The speed in bytes of the last upload transfer.
        /// </summary>
        double SpeedInBytesPerSecondLastUploadedFile { get; }

        /// <summary>
        /// Uploads a file with no content to the cloud storage.
        /// </summary>
        /// <param name="cloudFilePath">The full cloud file path.</param>
        /// <exception cref="Peak.Tools.CloudFileStorage.Exceptions.CloudFileAlreadyExistsException">The file already exists on the cloud.</exception> 
        /// <returns>The <see cref="CloudFileInfo"/> of the new created empty file.</returns>
        Task<CloudFileInfo> UploadEmptyFileAsync(string cloudFilePath);

        /// <summary>
        /// Uploads a file to the cloud storage from the specified local file path.
        /// </summary>
        /// <param name="cloudFilePath">The full cloud file path.</param>
        /// <param name="localFilePath">The local file path.</param>
        /// <exception cref="Peak.Tools.CloudFileStorage.Exceptions.CloudFileAlreadyExistsException">The file already exists on the cloud.</exception>
        Task<CloudFileInfo> UploadFileFromPathAsync(string cloudFilePath, string localFilePath);

        /// <summary>
        /// Uploads a file to the cloud storage from the specified stream data.
        /// </summary>
        /// <param name="cloudFilePath">The full cloud file path.</param>
        /// <param name="fileStream">The file stream.</param>
        /// <param name="allowOverride">if set to <c>true</c> the file will be overriden if exists.</param>
        /// <exception cref="Peak.Tools.CloudFileStorage.Exceptions.CloudFileAlreadyExistsException">The file already exists on the cloud.</exception>
        Task<CloudFileInfo> UploadFileFromStreamAsync(string cloudFilePath, Stream fileStream, bool allowOverride = false);

        /// <summary>
        /// Gets the information of a cloud file.
        /// </summary>
        /// <param name="cloudFilePath">The full cloud file path.</param>
        /// <exception cref="CloudFileNotFoundException">If the file does not exists.</exception>
        Task<CloudFileInfo> GetFileInfoAsync(string cloudFilePath);
    }
}
