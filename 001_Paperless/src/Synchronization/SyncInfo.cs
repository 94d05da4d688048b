/*
 * Holds sequence and checkpoint figures for one synchronization, where -1 in the sequences means
 * not yet obtained.
 */
using System.Collections.Generic;

namespace Obberio.Synchronization
{
	public class SyncInfo
	{
		public SyncInfo()
		{
			Checkpoints = null;
			SourceMaxSequence = -1;
			TargetMaxSequence = -1;
		}
		public IEnumerable<long> Checkpoints { get; set; }
		public IEnumerable<long> RecoveryCheckpoints { get; set; }
		public long SourceMaxSequence { get; set; }
		public long TargetMaxSequence { get; set; }
		public string CheckpointId { get; set; }
	}
}
