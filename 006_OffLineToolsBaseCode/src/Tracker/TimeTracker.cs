namespace Peak.Tools.Tracker
{
    /// <summary>
    /// Hands the start and the end of timed operations on to the registered outputs.
    /// </summary>
    public static class TimeTracker
    {
        private static readonly object OutputsLock = new object();
        private static List<ITimeTrackerOutput> Outputs { get; } = new List<ITimeTrackerOutput>();

        public static void AddOutput(ITimeTrackerOutput output)
        {
            lock (OutputsLock)
            {
                if (output != null && !Outputs.Contains(output))
                {
                    Outputs.Add(output);
                }
            }
        }

        public static void RemoveOutput(ITimeTrackerOutput output)
        {
            lock (OutputsLock)
            {
                Outputs.Remove(output);
            }
        }

        public static void Start(string id, string name)
        {
            foreach (var output in GetOutputs())
            {
                output.Start(id, name);
            }
        }

        public static void Stop(string id)
        {
            foreach (var output in GetOutputs())
            {
                output.Stop(id);
            }
        }

        public static void Stop(string id, Dictionary<string, string> customDetails, Dictionary<string, double> customMetrics)
        {
            foreach (var output in GetOutputs())
            {
                output.Stop(id, customDetails, customMetrics);
            }
        }

        private static ITimeTrackerOutput[] GetOutputs()
        {
            lock (OutputsLock)
            {
                return Outputs.ToArray();
            }
        }
    }
}
