/*
 * Defines the provider-neutral contract that a storage backend implements. It covers reading
 * metadata and file bytes, uploading, creating folders, deleting, moving, copying, and sharing
 * with members by email. Most operations come as a blocking method paired with a Task-returning
 * one that takes the same arguments. Items are addressed by path strings or by IMetaData values.
 * Implementations are disposable, so whoever creates one must dispose it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Peak.Tools.CloudFileStorage
{
    public interface ICloudFileStorage : IDisposable
    {
        /// <summary>
        /// Backend identifier as a string. CloudFileStorageSystem holds string constants for the
        /// three backends.
        /// </summary>
        string System { get; }
        string GetSharedLinkForFile(string fullPath, CancellationToken cancellationToken);
        /// <summary>
        /// Here the token is optional, unlike in the blocking overload. Several async members
        /// default it, while others, such as GetMetaDataAsync, require it to be passed.
        /// </summary>
        Task<string> GetSharedLinkForFileAsync(string fullPath, CancellationToken cancellationToken = default);
        string GetDefaultVideosFolderForTemplate(string templatePath, CancellationToken cancellationToken);
        Task<string> GetDefaultVideosFolderForTemplateAsync(string templatePath, CancellationToken cancellationToken);
        public Uri PingUri { get; }
        IMetaData GetMetaData(string fullPath, CancellationToken cancellationToken);
        Task<IMetaData> GetMetaDataAsync(string fullPath, CancellationToken cancellationToken);
        /// <summary>
        /// Directory lookup exists only as an async member, with no blocking counterpart.
        /// </summary>
        Task<IMetaData> GetDirectoryMetaDataAsync(string fullPath, CancellationToken cancellationToken = default);
        bool FileExists(string path, CancellationToken cancellationToken);
        Task<bool> FileExistsAsync(string path, CancellationToken cancellationToken);
        byte[] GetFile(string path, CancellationToken cancellationToken);
        Task<byte[]> GetFileAsync(string path, CancellationToken cancellationToken = default);
        /// <summary>
        /// These overloads take an IMetaData value, such as an element of a directory's Contents,
        /// instead of a path string.
        /// </summary>
        byte[] GetFile(IMetaData metaData, CancellationToken cancellationToken);
        Task<byte[]> GetFileAsync(IMetaData metaData, CancellationToken cancellationToken);
        IMetaData GetLatestFile(string path, CancellationToken cancellationToken);
        Task<IMetaData> GetLatestFileAsync(string path, CancellationToken cancellationToken);
        byte[] GetFileAsExcel(string path, CancellationToken cancellationToken);
        Task<byte[]> GetFileAsExcelAsync(string path, CancellationToken cancellationToken);
        /// <summary>
        /// These path-id helpers have no async form and no token. Their ids are whatever
        /// FullPathAsId and ParentFullPathAsId return, and for Azure metadata those are plain blob
        /// paths or trimmed prefixes.
        /// </summary>
        bool IsEqualFullPathAsId(string fullPathAsId1, string fullPathAsId2);
        string BuildRelativePathFrom(string childfullPathAsId, string parentFullPathAsId);
        bool IsParent(string childFullPathAsId, string parentFullPathAsId);
        IMetaData Share(string path, string email, CancellationToken cancellationToken);
        Task<IMetaData> ShareAsync(string path, string email, CancellationToken cancellationToken);
        IMetaData AcceptShare(IMetaData metaData, CancellationToken cancellationToken);
        Task<IMetaData> AcceptShareAsync(IMetaData metaData, CancellationToken cancellationToken);
        /// <summary>
        /// These overloads add a destinationFolderPath, which the shorter AcceptShare overloads do
        /// not take.
        /// </summary>
        IMetaData AcceptShare(IMetaData metaData, string destinationFolderPath, CancellationToken cancellationToken);
        Task<IMetaData> AcceptShareAsync(IMetaData metaData, string destinationFolderPath, CancellationToken cancellationToken);
        IEnumerable<CloudFileStorageMember> GetMembers(string path, CancellationToken cancellationToken);
        Task<IEnumerable<CloudFileStorageMember>> GetMembersAsync(string path, CancellationToken cancellationToken);
        void RemoveMemberFromShare(CloudFileStorageMember member, string path, CancellationToken cancellationToken);
        Task RemoveMemberFromShareAsync(CloudFileStorageMember member, string path, CancellationToken cancellationToken);
        bool IsOwner(string email, CancellationToken cancellationToken);
        Task<bool> IsOwnerAsync(string email, CancellationToken cancellationToken);
        /// <summary>
        /// UploadFile defaults canOverwrite to true and the token to none. UploadFileAsync and
        /// UploadFileFromStreamAsync require both arguments explicitly.
        /// </summary>
        void UploadFile(string directoryName, string fileName, byte[] data, CancellationToken cancellationToken = default, bool canOverwrite = true);
        Task UploadFileFromStreamAsync(string directoryName, string fileName, Stream data, CancellationToken cancellationToken, bool canOverwrite);
        Task UploadFileAsync(string directoryName, string fileName, byte[] data, CancellationToken cancellationToken, bool canOverwrite);
        /// <summary>
        /// The UploadNewFile variants carry no canOverwrite flag, unlike UploadFile.
        /// </summary>
        void UploadNewFile(string directoryName, string fileName, byte[] data, CancellationToken cancellationToken = default);
        Task UploadNewFileAsync(string directoryName, string fileName, byte[] data, CancellationToken cancellationToken);
        /// <summary>
        /// The source is a local file path rather than an in-memory buffer or stream.
        /// </summary>
        Task UploadNewFileFromFileAsync(string directoryName, string fileName, string absoluteLocalFilePath, CancellationToken cancellationToken);
        IMetaData CreateFolder(string path, CancellationToken cancellationToken);
        Task<IMetaData> CreateFolderAsync(string path, CancellationToken cancellationToken);
        void Delete(string path, CancellationToken cancellationToken);
        Task DeleteAsync(string path, CancellationToken cancellationToken);
        void Move(string fromPath, string toPath, CancellationToken cancellationToken);
        Task MoveAsync(string fromPath, string toPath, CancellationToken cancellationToken);
        void Copy(string fromPath, string toPath, CancellationToken cancellationToken);
        Task CopyAsync(string fromPath, string toPath, CancellationToken cancellationToken);
        string RemoveIllegalCharacters(string name);
        /// <summary>
        /// Takes only an email and no CancellationToken, so this check cannot be cancelled through
        /// this member.
        /// </summary>
        Task<bool> CheckTokenValidityAsync(string email);
    }
}
