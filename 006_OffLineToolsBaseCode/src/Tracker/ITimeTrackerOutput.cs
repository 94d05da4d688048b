/*
 * Receives the start and stop of named timings by id, optionally with custom details and metrics.
 */
namespace Peak.Tools.Tracker
{
    public interface ITimeTrackerOutput
    {
        void Start(string id, string name);

        void Stop(string id);

        void Stop(string id, Dictionary<string, string> customDetails, Dictionary<string, double> customMetrics);
    }
}
