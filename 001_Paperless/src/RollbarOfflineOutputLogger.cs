/*
 * Buffers Warning-and-above log entries as Rollbar JSON payload files in a folder and sends them
 * from a background loop. Write builds a DataModel, saves it as "<guid>.log" and signals
 * TrySendLog. SendPayloadsAsync wakes on that signal or when Rollbar becomes reachable, and takes
 * one of five semaphore slots. It folds the grouped error folders into summary payloads, claims
 * one unsent file, and either moves it into a per-error folder or hands it to the client. The
 * client's RequestCompleted callback deletes the file, retries it, or moves it aside, then frees
 * the slot; FilesSent and FilesFailed are shared under their own locks.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Peak.Tools;
using Peak.Tools.Http;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;
using Peak.Tools.Logger.Outputs;
using Peak.Tools.Reachable;
using Peak.Tools.Serialization;
using Obberio.Rendering.Converters;
using RollbarDotNet;
using System.Net;

namespace Obberio;

public class RollbarOfflineOutputLogger : IOutputLogger
{
    /// <summary>
    /// Client must exist before Init runs, because Init subscribes to its RequestCompleted event
    /// and starts the send loop, which reads RollbarConfig.
    /// </summary>
    public RollbarOfflineOutputLogger(string accessToken, string folderPath, bool isUsingLimitedToken)
    {
        RollbarConfig = new RollbarConfig(accessToken);
        Client = new RollbarImplementation(RollbarConfig);
        IsUsingLimitedToken = isUsingLimitedToken;

        Init(folderPath);
    }
    

    /// <summary>
    /// Only the first matching check adds a flag, so a payload carries at most one of these keys.
    /// The key strings equal the Constants values, which the send loop reads to divert the file
    /// into a grouped folder. Only called when entry.Exception is non-null.
    /// </summary>
    public DataModel GetExceptionAndCustomInfo(LogEntry entry)
    {
        DataModel dataModel = new DataModel(RollbarConfig.Environment, new Body(entry.Exception));
        if(entry.Exception.IsOrContainsExceptionOf<WebException>(webException => webException.Message.Contains("SSL/TLS")))
            dataModel.Custom.Add("SingleSslError", true);
        else if (entry.Exception.IsOrContainsExceptionOf<WebException>(webException => 
                     webException.Message.Contains("(407) Proxy Authentication Required")))
            dataModel.Custom.Add("Single407Error", true);
        else if (entry.Exception.IsOrContainsExceptionOf<OutOfMemoryException>())
            dataModel.Custom.Add("SingleOutOfMemoryError", true);
        else if (entry.Exception.IsOrContainsExceptionOf<HttpRequestStatusCodeException>(e => e.Message.Contains("invalid_json")))
            dataModel.Custom.Add("SingleInvalidJson", true);

        return dataModel;
    }

    public RollbarConfig RollbarConfig { get; set; }

    RollbarImplementation Client { get; set; }

    /// <summary>
    /// The base getter is fixed at false and its setter throws, so only an override can make the
    /// loop treat Rollbar as unreachable.
    /// </summary>
    public virtual bool EmulateOfflineForTests
    {
        get => false;
        set => throw new Exception("This boolean should only be set in a test setup");
    }
    /// <summary>
    /// Number of grouped 407 payloads that triggers folding them into one summary payload;
    /// overridable.
    /// </summary>
    public virtual int ChunkCountFor407Errors => 1000;

    public LogOptions Options { get; set; }
    IReachability RollbarReachability { get; set; }
    ExponentialBackoff ExponentialBackoff { get; set; }
    /// <summary>
    /// Caps in-flight payloads at five. Each slot taken in the loop must be released exactly once,
    /// either in the loop itself or in RequestCompleted.
    /// </summary>
    SemaphoreSlim TrySendSimultaneousLog { get; set; }
    /// <summary>
    /// Auto-reset, and created signaled so the first loop pass runs at once and picks up files left
    /// in the folder.
    /// </summary>
    protected AsyncAutoResetEvent TrySendLog { get; set; }
    public string FolderPath { get; set; }
    string ErrorFolderPath { get; set; }
    string SslErrorLogsFolderPath { get; set; }
    string Proxy407ErrorLogsFolderPath { get; set; }
    string OutOfMemoryErrorLogsFolderPath { get; set; }
    string InvalidJsonErrorLogsFolderPath { get; set; }
    /// <summary>
    /// Payload indices (file names without extension) already claimed by the loop, so a file whose
    /// request is pending is not picked again.
    /// </summary>
    HashSet<string> FilesSent { get; set; }
    object FilesSentLock { get; set; }
    /// <summary>
    /// Failure count per payload index; only failures seen while Rollbar is reachable are counted.
    /// </summary>
    Dictionary<string, int> FilesFailed { get; set; }
    object FilesFailedLock { get; set; }
    Task SendingPayloads { get; set; }
    bool StopSendingPayloads { get; set; }
    bool IsUsingLimitedToken { get; set; }

    static class Constants
    {
        public const int DefaultNumberOfSimultaneousLogs = 5;
        public const string SingleSslErrorKey = "SingleSslError";
        public const string Single407ErrorKey = "Single407Error";
        public const string SingleOutOfMemoryErrorKey = "SingleOutOfMemoryError";
        public const string SingleInvalidJsonErrorKey = "SingleInvalidJson";
    }

    public string Name => "RollbarOfflineOutputLogger";

    void Init(string folderPath)
    {
        TrySendSimultaneousLog = new(Constants.DefaultNumberOfSimultaneousLogs, Constants.DefaultNumberOfSimultaneousLogs);
        TrySendLog = new AsyncAutoResetEvent(true);


        Client.RequestCompleted += RequestCompleted;

        FolderPath = folderPath;

        if (!Directory.Exists(FolderPath))
        {
            Directory.CreateDirectory(FolderPath);
        }

        // Subfolders sit inside FolderPath, but the loop's top-level EnumerateFiles does not
        // descend into them, so their files are only reached through folding.
        ErrorFolderPath = Path.Combine(FolderPath, "ErrorSendingPayload");

        if (!Directory.Exists(ErrorFolderPath))
        {
            Directory.CreateDirectory(ErrorFolderPath);
        }

        SslErrorLogsFolderPath = Path.Combine(FolderPath, "SslErrorLogs");

        if (!Directory.Exists(SslErrorLogsFolderPath))
        {
            Directory.CreateDirectory(SslErrorLogsFolderPath);
        }

        Proxy407ErrorLogsFolderPath = Path.Combine(FolderPath, "ProxyErrorLogs");

        if (!Directory.Exists(Proxy407ErrorLogsFolderPath))
        {
            Directory.CreateDirectory(Proxy407ErrorLogsFolderPath);
        }

        OutOfMemoryErrorLogsFolderPath = Path.Combine(FolderPath, "OutOfMemoryErrorLogs");

        if (!Directory.Exists(OutOfMemoryErrorLogsFolderPath))
        {
            Directory.CreateDirectory(OutOfMemoryErrorLogsFolderPath);
        }

        InvalidJsonErrorLogsFolderPath = Path.Combine(FolderPath, "InvalidJsonErrorLogs");

        if (!Directory.Exists(InvalidJsonErrorLogsFolderPath))
        {
            Directory.CreateDirectory(InvalidJsonErrorLogsFolderPath);
        }

        // When reachability returns, the loop is woken to send whatever piled up while offline.
        RollbarReachability = ReachabilityPool.Get(new Uri(new Uri(RollbarConfig.EndPoint), "item/"));
        RollbarReachability.ReachabilityChanged += (isReachable) =>
        {
            if (isReachable)
               TrySendLog.Set();
        };

        ExponentialBackoff = new ExponentialBackoff();

        FilesSent = new();
        FilesSentLock = new();
        FilesFailed = new();
        FilesFailedLock = new();

        SendingPayloads = Task.Run(SendPayloadsAsync);
        StopSendingPayloads = false;
    }

    string CreatePayload(DataModel dataModel)
    {
        var payloadModel = new PayloadModel(RollbarConfig.AccessToken, dataModel);

        return payloadModel.ToJson();
    }

    /// <summary>
    /// userParam is the Guid built from the file name in SendPayloadsAsync, so it maps back to
    /// "&lt;guid&gt;.log".
    /// </summary>
    void RequestCompleted(bool isSuccess, Guid userParam)
    {
        string filename = $"{userParam}.log";
        string payloadIndex = userParam.ToString();

        RequestCompleted(isSuccess, filename, payloadIndex);
    }

    public void Write(LogEntry entry)
    {
        // Entries meant for the other token kind (ShouldBeLoggedUsingLimitedToken differing from
        // this instance) are dropped here, as are levels below Warning.
        if (!entry.Header.Level.IsAtLeastAsImportantAs(LogLevel.Warning) || entry.ShouldBeLoggedUsingLimitedToken != IsUsingLimitedToken)
            return;

        // Becomes the file name and later the Guid passed to the client.
        string reportKey = Guid.NewGuid().ToString();
        DataModel dataModel;
        if (entry.Exception == null)
        {
            dataModel = new DataModel(RollbarConfig.Environment, new Body(new Message(entry.Message)));
        }
        else
        {
            dataModel = GetExceptionAndCustomInfo(entry);
        }

        dataModel.Title = entry.Message;
        // Placeholder so AddCustomDetails can fill Username and Id; it is reset to null there if
        // no Id arrives.
        dataModel.Person = new Person(string.Empty);

        ErrorLevel errorLevel = GetRollbarLevel(entry.Header.Level);
        dataModel.ErrorLevel = errorLevel.ToString();

        AddCustomDetails(entry, dataModel);

        SavePayload(dataModel, reportKey);
    }

    /// <summary>
    /// Levels not listed fall back to info.
    /// </summary>
    ErrorLevel GetRollbarLevel(LogLevel level) =>
        level switch
        {
            LogLevel.Error => ErrorLevel.error,
            LogLevel.Warning => ErrorLevel.warning,
            LogLevel.Stat => ErrorLevel.@debug,
            LogLevel.Critical => ErrorLevel.critical,
            _ => ErrorLevel.info,
        };

    void AddCustomDetails(LogEntry entry, DataModel dataModel)
    {
        // Copied before the loop below may overwrite Platform, so the header keeps the original
        // platform value.
        dataModel.Request.Headers["User-Agent"] = dataModel.Platform;

        foreach (var header in entry.Header.Details)
        {
            if (header.Key == "Username")
            {
                dataModel.Person.Username = header.Value;
            }
            else if (header.Key == "UserLinkId")
            {
                dataModel.Person.Id = header.Value;
            }
            else if (header.Key == "DeviceModel" || header.Key == "DeviceType")
            {
                // If both keys are present, the one enumerated last wins.
                dataModel.Platform = header.Value;
            }
            else if (header.Key == "BuildVersion")
            {
                dataModel.CodeVersion = header.Value;
            }
            else if (header.Key == "person.username")
            {
                continue;
            }
            else
            {
                dataModel.Custom.Add(header.Key, header.Value);
            }
        }

        // Person is dropped whenever no UserLinkId detail came in, even if a Username was set.
        if (dataModel.Person.Id == null)
        {
            dataModel.Person = null;
        }

        dataModel.Custom.Add("Header.CallingMethodName", entry.Header.CallingMethodName);
        dataModel.Custom.Add("Header.CallingMethodNamespace", entry.Header.CallingMethodNamespace);
        dataModel.Custom.Add("Header.CallingMethodParametersName", entry.Header.CallingMethodParametersName);

        if (entry.Exception != null)
        {
            // A ConverterException's context pairs are merged into the custom data.
            ConverterException? cvtException = entry.Exception as ConverterException;
            if (cvtException != null)
            {
                foreach (var context in cvtException.Context)
                {
                    dataModel.Custom.Add(context.Key, context.Value);
                }
            }
        }
    }

    /// <summary>
    /// The ErrorSendingPayload eviction orders files by CreationTime, which is set explicitly here
    /// after writing. The Set wakes the loop to send the new file.
    /// </summary>
    void SavePayload(DataModel dataModel, string userParam)
    {
        string payloadStream = CreatePayload(dataModel);
        var filePath = Path.Combine(FolderPath, $"{userParam}.log");
        File.WriteAllText(filePath, payloadStream);
        File.SetCreationTime(filePath, DateTime.Now);
        TrySendLog.Set();
    }

    /// <summary>
    /// On success the file is deleted and unclaimed. On failure while reachable, the failure is
    /// counted: below five the file is unclaimed and the loop woken to retry, and at five it moves
    /// to ErrorSendingPayload. On failure while unreachable, the file is only unclaimed and waits
    /// for reachability. Each path ends by releasing a slot. The loop also calls this with true to
    /// drop empty or invalid payloads.
    /// </summary>
    void RequestCompleted(bool isSuccess, string filename, string payloadIndex)
    {
        if (isSuccess)
        {
            File.Delete(Path.Combine(FolderPath, filename));

            lock (FilesSentLock)
            {
                FilesSent.Remove(payloadIndex);
            }
        }
        else if (RollbarReachability.GetIsReachable(true))
        {
            bool sendAgain = true;
            lock (FilesFailedLock)
            {
                FilesFailed.TryGetValue(payloadIndex, out int failedTimes);
                // The first failure stores 1; the fifth stores 5 and moves the file.
                FilesFailed[payloadIndex] = ++failedTimes;

                if (failedTimes >= 5)
                {
                    // Once the folder holds more than 150 files, as HasMoreThan reports, the
                    // oldest by CreationTime is deleted to make room.
                    if (Directory.EnumerateFiles(ErrorFolderPath).HasMoreThan(150))
                    {
                        File.Delete(new DirectoryInfo(ErrorFolderPath).EnumerateFiles().OrderBy(c => c.CreationTime).First().FullName);
                    }
                    File.Move(Path.Combine(FolderPath, filename), Path.Combine(ErrorFolderPath, filename));

                    sendAgain = false;
                    FilesFailed.Remove(payloadIndex);
                }
            }

            lock (FilesSentLock)
            {
                FilesSent.Remove(payloadIndex);
            }

            if (sendAgain)
            {
                TrySendLog.Set();
            }
        }
        else
        {
            lock (FilesSentLock)
            {
                FilesSent.Remove(payloadIndex);
            }
        }

        TrySendSimultaneousLog.Release();
    }

    /// <summary>
    /// Each pass handles at most one payload file plus any folding, so a backlog drains through
    /// repeated TrySendLog signals.
    /// </summary>
    async Task SendPayloadsAsync()
    {
        while (!StopSendingPayloads)
        {
            await TrySendLog.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
            if (StopSendingPayloads) { return; }

            await TrySendSimultaneousLog.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
            if (StopSendingPayloads) { return; }

            // Offline: the slot is given back and the loop waits for the next signal, usually from
            // the reachability event.
            if (!RollbarReachability.GetIsReachable(false) || EmulateOfflineForTests)
            {
                TrySendSimultaneousLog.Release();
                continue;
            }

            // Thresholds per grouped folder: SSL 50, proxy 407 ChunkCountFor407Errors (default
            // 1000), out-of-memory 50, invalid JSON 100.
            List<(int chunkCount, List<FileInfo> files, string errorKey)> errors = new(4)
            {
                (50, new DirectoryInfo(SslErrorLogsFolderPath).EnumerateFiles().ToList(), Constants.SingleSslErrorKey),
                (ChunkCountFor407Errors, new DirectoryInfo(Proxy407ErrorLogsFolderPath).EnumerateFiles().ToList(), Constants.Single407ErrorKey),
                (50, new DirectoryInfo(OutOfMemoryErrorLogsFolderPath).EnumerateFiles().ToList(), Constants.SingleOutOfMemoryErrorKey),
                (100, new DirectoryInfo(InvalidJsonErrorLogsFolderPath).EnumerateFiles().ToList(), Constants.SingleInvalidJsonErrorKey)
            };

            foreach ((int chunkCount, List<FileInfo> files, string errorKey) in errors)
            {
                if(files.Count == 0)
                    continue;

                // A folder folds when it has at least chunkCount files, or when its
                // earliest-accessed file was last accessed over a day ago. Example: 30 SSL files
                // with one last accessed two days ago fold; 30 recent ones wait; 50 always fold.
                var file = files.OrderBy(c => c.LastAccessTime).First();
                if (!files.HasMoreThan(chunkCount - 1) && file.LastAccessTime >= DateTime.Now.AddDays(-1))
                    continue;

                // The earliest-accessed file becomes the summary. ErrorCount records how many were
                // grouped, and the flag is set false so the summary is sent rather than diverted
                // again.
                var fileContent = await File.ReadAllTextAsync(file.FullName).ConfigureAwait(continueOnCapturedContext: false);
                var toCompress = JToken.Parse(fileContent);
                toCompress["data"]["custom"]["ErrorCount"] = files.Count;
                toCompress["data"]["custom"][errorKey] = false;
                fileContent = PeakSerializer.Serialize(toCompress);

                string newLogFilePath = Guid.NewGuid().ToString();
                // Written to the top-level folder under a new Guid, so a later pass sends it
                // normally; all grouped files are then deleted.
                await File.WriteAllTextAsync(Path.Combine(FolderPath, $"{newLogFilePath}.log"), fileContent).ConfigureAwait(false);

                foreach (var e in files)
                {
                    File.Delete(e.FullName);
                }
            }


            string? payloadIndex = null;
            string? payloadFile = null;
            // Claiming inside the lock keeps RequestCompleted's removals from interleaving with
            // the selection.
            lock (FilesSentLock)
            {
                payloadFile = Directory.EnumerateFiles(FolderPath).FirstOrDefault(f => !FilesSent.Contains(Path.GetFileNameWithoutExtension(f)));
                if (!String.IsNullOrEmpty(payloadFile))
                {
                    payloadIndex = Path.GetFileNameWithoutExtension(payloadFile);
                    FilesSent.Add(payloadIndex);
                }
            }

            if (!String.IsNullOrEmpty(payloadIndex))
            {
                try
                {
                string task = await File.ReadAllTextAsync(payloadFile!).ConfigureAwait(continueOnCapturedContext: false);
                string filename = $"{payloadIndex}.log";
                JToken? obj = null;
                bool isValidJson;
                try
                {
                    obj = JToken.Parse(task);
                    isValidJson = true;
                }
                catch (JsonReaderException)
                {
                    isValidJson = false;
                }

                // An empty file is treated as sent and deleted. Invalid JSON is reported as a new
                // Error entry carrying the raw text, which Write saves as a new file, and the bad
                // file is deleted.
                if (String.IsNullOrEmpty(task))
                {
                    RequestCompleted(true, filename, payloadIndex);
                }
                else if (!isValidJson)
                {
                    Write(LogEntry.Create("The payload saved in the file is not a valid Json", null, LogLevel.Error,null, new Dictionary<string, string>() { { "payload", task } }));
                    RequestCompleted(true, filename, payloadIndex);
                }
                else if (obj["data"]["custom"][Constants.SingleSslErrorKey] != null && obj["data"]["custom"][Constants.SingleSslErrorKey].ToObject<bool>())
                {
                    File.Move(Path.Combine(FolderPath, filename), Path.Combine(SslErrorLogsFolderPath, filename));
                    TrySendSimultaneousLog.Release();
                }
                else if (obj["data"]["custom"][Constants.Single407ErrorKey] != null && obj["data"]["custom"][Constants.Single407ErrorKey].ToObject<bool>())
                {
                    File.Move(Path.Combine(FolderPath, filename), Path.Combine(Proxy407ErrorLogsFolderPath, filename));
                    TrySendSimultaneousLog.Release();
                }
                else if (obj["data"]["custom"][Constants.SingleOutOfMemoryErrorKey] != null && obj["data"]["custom"][Constants.SingleOutOfMemoryErrorKey].ToObject<bool>())
                {
                    File.Move(Path.Combine(FolderPath, filename), Path.Combine(OutOfMemoryErrorLogsFolderPath, filename));
                    TrySendSimultaneousLog.Release();
                }
                else if (obj["data"]["custom"][Constants.SingleInvalidJsonErrorKey] != null && obj["data"]["custom"][Constants.SingleInvalidJsonErrorKey].ToObject<bool>())
                {
                    File.Move(Path.Combine(FolderPath, filename), Path.Combine(InvalidJsonErrorLogsFolderPath, filename));
                    TrySendSimultaneousLog.Release();
                }
                else
                {
                    // The slot is released later by RequestCompleted when the client reports
                    // completion. A file name that is not a Guid throws here and lands in the
                    // catch.
                    await Client.ReportSerializedAsync(task, new Guid(payloadIndex)).ConfigureAwait(false);
                }
                }
                catch (Exception)
                {
                    // Frees the slot taken this pass when reading, parsing, moving or sending
                    // throws.
                    TrySendSimultaneousLog.Release();
                }
                // Re-signals so the next file is processed without waiting for a new write.
                TrySendLog.Set();
            }
            else
            {
                // No unclaimed file: give the slot back and wait for the next signal.
                TrySendSimultaneousLog.Release();
            }
        }
    }

    public void SimulateReachabilityChangedToReachableForTests()
    {
        TrySendLog.Set();
    }

    /// <summary>
    /// Only future payloads use the new token, since CreatePayload embeds RollbarConfig.AccessToken
    /// in each file's JSON at write time.
    /// </summary>
    public void UpdateAccessToken(string accessToken)
    {
        if (string.IsNullOrWhiteSpace(accessToken))
            throw new ArgumentException("Access token cannot be null or empty.", nameof(accessToken));

        RollbarConfig = new RollbarConfig(accessToken);
        Client = new RollbarImplementation(RollbarConfig);
        Client.RequestCompleted += RequestCompleted;
    }

    /// <summary>
    /// Setting the flag and then the event wakes a loop waiting on TrySendLog. Releasing an
    /// exhausted semaphore wakes one waiting for a slot. The wait is capped at ten seconds.
    /// </summary>
    public void Dispose()
    {
        Client.RequestCompleted -= RequestCompleted;
        StopSendingPayloads = true;
        TrySendLog.Set();
        if (TrySendSimultaneousLog.CurrentCount <= 0)
        {
            //This prevents a semaphore being released more than once during this code
            try
            {
                TrySendSimultaneousLog.Release();
            }
            catch (SemaphoreFullException)
            {
            }
        }
        SendingPayloads.Wait(Peak.Tools.TimeConstants.MillisecondsIn10Seconds);
        RollbarReachability.SafeDispose();
    }
}
