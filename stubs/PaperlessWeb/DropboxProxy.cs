// Part of the PaperlessWeb stand-in: the site's Dropbox/<operation> proxy, run on the company's Dropbox account (the Dropbox.Api stand-in's local folder).
using System.Collections.Concurrent;
using System.Net;
using Newtonsoft.Json.Linq;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.CloudFileStorage.Dropbox;

namespace PaperlessWeb
{
    public sealed partial class PaperlessWebServer
    {
        private readonly ConcurrentDictionary<string, DropboxSettings> dropboxAccounts = new ConcurrentDictionary<string, DropboxSettings>();
        private readonly ConcurrentDictionary<string, MemoryStream> dropboxUploads = new ConcurrentDictionary<string, MemoryStream>();

        /// <summary>The company's Dropbox account the proxy works on.</summary>
        public void AddDropboxAccount(string companyId, string accessToken, Predicate<string> isDefaultVideosFolder)
        {
            dropboxAccounts[companyId] = new DropboxSettings { AccessToken = accessToken, IsDefaultVideosFolder = isDefaultVideosFolder };
        }

        private async Task<(HttpStatusCode, string)> ProxyDropboxAsync(string operation, string text)
        {
            var request = JObject.Parse(text);
            var credentials = request["Credentials"] as JObject;
            if (!IsKnown((string)credentials?["Username"], (string)credentials?["Password"])
                || !dropboxAccounts.TryGetValue((string)credentials["CompanyId"] ?? string.Empty, out var settings))
            {
                return (HttpStatusCode.Unauthorized, null);
            }

            using var dropbox = new DropboxCloudFileStorage(new AccountSettings(settings));
            try
            {
                return (HttpStatusCode.OK, DropboxProxyClient.DropboxSerializer.Serialize(await RunDropboxAsync(dropbox, operation, request).ConfigureAwait(false)));
            }
            catch (NotSupportedException)
            {
                return (HttpStatusCode.NotFound, null);
            }
            catch (Exception e)
            {
                return (HttpStatusCode.Conflict, e.GetBaseException().Message);
            }
        }

        private async Task<object> RunDropboxAsync(DropboxCloudFileStorage dropbox, string operation, JObject request)
        {
            var path = (string)request["FullPath"];
            var none = CancellationToken.None;
            switch (operation)
            {
                case "GetSharedLinkForFile":
                    return await dropbox.GetSharedLinkForFileAsync(path, none).ConfigureAwait(false);
                case "GetDefaultVideosFolderForTemplate":
                    return await dropbox.GetDefaultVideosFolderForTemplateAsync(path, none).ConfigureAwait(false);
                case "GetMetaData":
                    return await dropbox.GetMetaDataAsync(path, none).ConfigureAwait(false);
                case "GetFile":
                    return await dropbox.GetFileAsync(path, none).ConfigureAwait(false);
                case "UploadSessionStartAsync":
                    var sessionId = Guid.NewGuid().ToString("N");
                    var first = (byte[])request["Body"];
                    dropboxUploads[sessionId] = new MemoryStream();
                    dropboxUploads[sessionId].Write(first, 0, first.Length);
                    return sessionId;
                case "UploadSessionAppendV2Async":
                    var chunk = (byte[])request["Body"];
                    dropboxUploads[(string)request["SessionId"]].Write(chunk, 0, chunk.Length);
                    return string.Empty;
                case "UploadSessionFinishAsync":
                    dropboxUploads.TryRemove((string)request["SessionId"], out var upload);
                    await dropbox.UploadNewFileAsync((string)request["DirectoryName"], (string)request["FileName"], upload.ToArray(), none).ConfigureAwait(false);
                    return string.Empty;
                case "CreateFolder":
                    return await dropbox.CreateFolderAsync(path, none).ConfigureAwait(false);
                case "Delete":
                    await dropbox.DeleteAsync(path, none).ConfigureAwait(false);
                    return string.Empty;
                case "Copy":
                    await dropbox.CopyAsync((string)request["FromPath"], (string)request["ToPath"], none).ConfigureAwait(false);
                    return string.Empty;
                case "IsOwner":
                    return await dropbox.IsOwnerAsync((string)request["Email"], none).ConfigureAwait(false);
                case "Share":
                    return await dropbox.ShareAsync((string)request["Path"], (string)request["Email"], none).ConfigureAwait(false);
                case "GetMembers":
                    return (await dropbox.GetMembersAsync(path, none).ConfigureAwait(false)).ToList();
                case "RemoveMemberFromShare":
                    await dropbox.RemoveMemberFromShareAsync(request["Member"].ToObject<CloudFileStorageMember>(), path, none).ConfigureAwait(false);
                    return string.Empty;
                case "AcceptShare":
                    var metaData = DropboxProxyClient.DropboxSerializer.Deserialize<DropboxMetaData>((string)request["MetaData"]);
                    return await dropbox.AcceptShareAsync(metaData, (string)request["DestinationFolderPath"], none).ConfigureAwait(false);
                case "ListFolder":
                    return await dropbox.ListFolderAsync((string)request["FolderPath"], (bool)request["Recursive"], (bool)request["IncludeDeleted"], (uint?)request["Limit"], none).ConfigureAwait(false);
                case "ListFolderContinue":
                    return await dropbox.ListFolderContinueAsync((string)request["Cursor"], none).ConfigureAwait(false);
                case "ListFolderLongpoll":
                    return await dropbox.ListFolderLongpollAsync((string)request["Cursor"], none).ConfigureAwait(false);
                case "ListFolderGetLatestCursor":
                    return await dropbox.ListFolderGetLatestCursorAsync((string)request["FolderPath"], (bool)request["Recursive"], (bool)request["IncludeDeleted"], (uint?)request["Limit"], none).ConfigureAwait(false);
                default:
                    throw new NotSupportedException(operation);
            }
        }

        private sealed class AccountSettings : IDropboxSettingsGetter
        {
            private readonly DropboxSettings settings;

            public AccountSettings(DropboxSettings settings)
            {
                this.settings = settings;
            }

            public DropboxSettings GetDropboxSettings() => settings;
        }
    }
}
