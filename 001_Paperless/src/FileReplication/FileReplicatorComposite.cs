/*
 * Groups several replicators so they start together and shut down together. Disposal runs every
 * replicator's Dispose in parallel, so the total wait is bounded by the slowest one rather than
 * the sum of their 15-second waits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obberio.FileReplication
{
	public class FileReplicatorComposite : IDisposable
    {
        public FileReplicatorComposite(List<FileReplicator> replicators)
        {
            Replicators = replicators;
        }

        private List<FileReplicator> Replicators { get; }

        public void StartContinuousReplication()
        {
            foreach (var replicator in Replicators)
			{
                replicator.StartContinuousReplication();
			}
        }

        public void Dispose()
        {
            Task.WaitAll(Replicators.Select(r => Task.Run(r.Dispose)).ToArray());
        }
    }
}
