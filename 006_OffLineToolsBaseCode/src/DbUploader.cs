/*
 * Uploads a file in fixed-size chunks so that an interrupted upload can resume. For each chunk it
 * first asks a check endpoint whether that chunk already exists for the file's id and SHA-256
 * hash, and it posts the chunk only when it does not. Both calls go through RetryUtils, which
 * repeats them when the exception is judged to be caused by being offline. Progress is reported
 * after every chunk, whether skipped or sent, and an error message in an upload reply aborts the
 * whole upload.
 */
using System.Net.Http;
using Peak.Tools;
using Peak.Tools.Http;

namespace Peak.Tools
{
    public class DbUploader
    {
        public class DbUploadInfo
        {
            public bool Exists { get; set; }
            public string? ErrorMessage { get; set; }
        }

        public static async Task UploadFileInChunksAsync(string filePath, string checkUrl, string uploadUrl, string companyId, string deviceId,
            string username, string password, IProgress<(int chunks, int totalChunks)> progress,IPeakHttpClient? peakHttpClient = null,
            CancellationToken cancellationToken = default)
        {
            peakHttpClient ??= PeakHttpClient.Global;

            var credentials = new StaticCredentials(username, password, companyId);
            var fileId = deviceId;
            var totalSize = new FileInfo(filePath).Length;
            // Rounds up so that a partial last chunk is counted: a 25 MiB file gives ceil(2.5) = 3
            // chunks, and an empty file gives 0, so the loop sends nothing and reports no
            // progress.
            var totalChunks = (int)Math.Ceiling(totalSize / (double)Constants.ChunkSize);
            var fileStream = File.OpenRead(filePath);
            await using var _ = fileStream.ConfigureAwait(false);

            var hash = await ComputeFileHashAsync(fileStream, cancellationToken).ConfigureAwait(false);
            var hashString = hash.ToString();

            // Hashing reads the stream to its end, so the position must go back to 0 before any
            // chunk is read.
            fileStream.Position = 0;
            
            var uploadUri = new Uri(uploadUrl);
            
            for (var chunkIndex = 0; chunkIndex < totalChunks; chunkIndex++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var checkUriRequest = new Uri(checkUrl).AppendQuery("fileId", fileId).AppendQuery("companyId", companyId)
                    .AppendQuery("chunkIndex", chunkIndex.ToString())
                    .AppendQuery("fileHash", hashString);
                var checkResult = await RetryUtils.RetryIfThrownWithCheckOnConfigAsync<Exception, DbUploadInfo>(
                    () => peakHttpClient.GetAsync<DbUploadInfo>(checkUriRequest, credentials, cancellationToken),
                    e => e.IsDueToOffline(),
                    5, 1000, cancellationToken);

                if (checkResult.Exists)
                {
                    progress.Report((chunkIndex + 1, totalChunks));
                }
                else
                {
                    var offset = (long)chunkIndex * Constants.ChunkSize;
                    // Only the last chunk can be shorter: for the 25 MiB file, chunk 2 starts at
                    // offset 20 MiB and gets min(10 MiB, 5 MiB) = 5 MiB.
                    var currentChunkSize = (int)Math.Min(Constants.ChunkSize, totalSize - offset);
                    var buffer = new byte[currentChunkSize];
                    fileStream.Seek(offset, SeekOrigin.Begin);
                    

                    var totalRead = 0;
                    // ReadAsync may return fewer bytes than requested, so reading loops until the
                    // chunk is full or the stream ends; on an early end only totalRead bytes are
                    // sent.
                    while (totalRead < currentChunkSize)
                    {
                        var bytesRead =
                            await fileStream.ReadAsync(buffer.AsMemory(totalRead, currentChunkSize - totalRead),
                                cancellationToken).ConfigureAwait(false);
                        if (bytesRead == 0)
                            break; // EOF
                        totalRead += bytesRead;
                    }

                    // The content is built inside a callback rather than passed ready-made, and
                    // the chunk's id, index, total size, company and hash travel as headers on
                    // that multipart content.
                    var uploadInfo = await RetryUtils.RetryIfThrownWithCheckOnConfigAsync<Exception, DbUploadInfo>(
                        () => peakHttpClient.PostAsync<DbUploadInfo>(uploadUri, credentials,
                            () =>
                            {
                                var content = new MultipartFormDataContent();
                                content.Add(new ByteArrayContent(buffer, 0, totalRead), "chunk", Path.GetFileName(filePath));
                                content.Headers.Add("FileId", fileId);
                                content.Headers.Add("ChunkIndex", chunkIndex.ToString());
                                content.Headers.Add("TotalSize", totalSize.ToString());
                                content.Headers.Add("CompanyId", companyId);
                                content.Headers.Add("FileHash", hashString);
                                return content;
                            },
                            cancellationToken)
                        , e => e.IsDueToOffline(), 5, 1000, cancellationToken);
                    if (uploadInfo != null && !uploadInfo.ErrorMessage.IsNullOrEmpty())
                    {
                        throw new Exception(uploadInfo.ErrorMessage);
                    }

                    progress.Report((chunkIndex + 1, totalChunks));
                }
            }
        }

        public static async Task<string> ComputeFileHashAsync(Stream stream, CancellationToken cancellationToken = default)
        {
            using var sha256 = System.Security.Cryptography.SHA256.Create();
            var bytes = await sha256.ComputeHashAsync(stream, cancellationToken).ConfigureAwait(false);
            // The 32-byte digest becomes 64 lowercase hex characters; for example, bytes AB 01
            // give "AB-01" and then "ab01". Hashing starts at the stream's current position.
            return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
        }
        
        public static class Constants
        {
            public const int ChunkSize = 10 * 1024 * 1024;
        }
    }
}
