using System.Diagnostics;
using System.Globalization;

namespace Peak.Tools.Tracker
{
    /// <summary>
    /// Appends timestamped lines to a text file: printed messages and the durations of tracked operations.
    /// </summary>
    public class FileCustomTrackerOutput : ITimeTrackerOutput
    {
        private readonly object _fileLock = new object();
        private readonly Dictionary<string, (string Name, Stopwatch Stopwatch)> _started = new Dictionary<string, (string, Stopwatch)>();

        public FileCustomTrackerOutput(string filePath)
        {
            FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
        }

        public string FilePath { get; }

        public void Print(string message)
        {
            var line = $"{DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss.fff zzz", CultureInfo.InvariantCulture)} {message}{Environment.NewLine}";
            lock (_fileLock)
            {
                try
                {
                    var folder = Path.GetDirectoryName(FilePath);
                    if (!string.IsNullOrEmpty(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    File.AppendAllText(FilePath, line);
                }
                catch (IOException)
                {
                    // A debug trace must never break the caller
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        public void Start(string id, string name)
        {
            lock (_started)
            {
                _started[id] = (name, Stopwatch.StartNew());
            }
            Print($"Start {name} ({id})");
        }

        public void Stop(string id)
        {
            Stop(id, null, null);
        }

        public void Stop(string id, Dictionary<string, string> customDetails, Dictionary<string, double> customMetrics)
        {
            (string Name, Stopwatch Stopwatch) started;
            lock (_started)
            {
                if (!_started.Remove(id, out started))
                {
                    return;
                }
            }

            var details = string.Concat((customDetails ?? new Dictionary<string, string>()).Select(d => $" {d.Key}={d.Value}"))
                + string.Concat((customMetrics ?? new Dictionary<string, double>()).Select(m => $" {m.Key}={m.Value.ToString(CultureInfo.InvariantCulture)}"));
            Print($"Stop {started.Name} ({id}) {started.Stopwatch.ElapsedMilliseconds} ms{details}");
        }
    }
}
