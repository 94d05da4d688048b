/*
 * Pairs a SequenceCheckpoint with a flag telling whether it was obtained at cold start.
 */
namespace PilgrimFramework.Models
{
    public class SequenceCheckpointWithIsColdStart
    {
        public SequenceCheckpointWithIsColdStart(SequenceCheckpoint sequenceCheckpoint, bool isColdStart)
        {
            SequenceCheckpoint = sequenceCheckpoint;
            this.IsColdStart = isColdStart;
        }

        public SequenceCheckpoint SequenceCheckpoint { get; set; }

        public bool IsColdStart { get; set; }
    }
}
