/*
 * Replication checkpoint, serialized with Newtonsoft.Json under _id and _rev, that records which
 * source-sequence spans have been processed as a list of ranges. Merge folds a new range in and
 * leaves the list sorted and non-overlapping. Contains asks whether one stored range covers a
 * span, and LastSequence reports the end of the final range. MigrateCheckpoint turns a lone
 * Sequence value into a first range.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PilgrimFramework.Models
{
    public class SequenceCheckpoint
    {
        public SequenceCheckpoint()
        {
            ProcessedSequences = new List<Range>();
        }

        [JsonProperty("_id")]
        public string Id { get; set; }

        [JsonProperty("_rev")]
        public string Revision { get; set; }

        public string LastModifiedBy { get; set; }

        public long Sequence { get; set; }

        public List<Range> ProcessedSequences { get; }

        /// <summary>
        /// Skipped by serialization; returns 0 when there are no ranges, and after Merge the final
        /// range has the highest end.
        /// </summary>
        [JsonIgnore]
        public long LastSequence
        {
            get
            {
                if (ProcessedSequences.Any())
                {
                    return ProcessedSequences.Last().End;
                }
                return 0;
            }
        }

        /// <summary>
        /// A single stored range must cover the whole span. With [0,10] and [11,20] stored, the
        /// span [5,15] returns false.
        /// </summary>
        public bool Contains(Range range)
        {
            return ProcessedSequences.Any(r => r.Start <= range.Start && r.End >= range.End);
        }

        /// <summary>
        /// The new range is added, the list is sorted by Start, then swept in order: a range
        /// starting past the running end opens a new range, and one reaching beyond the running end
        /// extends the last range. For example, [0,10] and [20,30] merged with [8,22] give [0,30].
        /// </summary>
        public void Merge(Range range)
        {
            ProcessedSequences.Add(range);
            var orderedRanges = ProcessedSequences.OrderBy(r => r.Start).ToList();
            // The list cannot be empty here, because the new range was just added.
            var end = orderedRanges[0].End;
            // New Range objects are built, so the ranges being read are not changed while merging.
            var mergedRanges = new List<Range>
            {
                new Range
                {
                    Start = orderedRanges[0].Start,
                    End = end
                }
            };
            foreach (var mergedRange in orderedRanges.Skip(1))
            {
                // Touching ranges join: [0,10] followed by [10,15] gives [0,15], while [11,15]
                // stays separate. A range lying wholly inside the running end is dropped.
                if (mergedRange.Start > end)  // New range.
                {
                    mergedRanges.Add(new Range
                    {
                        Start = mergedRange.Start,
                        End = mergedRange.End,
                    });
                    end = mergedRange.End;
                }
                else if (mergedRange.End > end)  // Appending to existing range.
                {
                    mergedRanges[mergedRanges.Count - 1].End = mergedRange.End;
                    end = mergedRange.End;
                }
            }
            ProcessedSequences.Clear();
            ProcessedSequences.AddRange(mergedRanges);
        }

        public void MigrateCheckpoint()
        {
            // This only applies when Sequence is non-zero and no ranges exist; for example,
            // Sequence 500 becomes the single range [0,500].
            if (Sequence != 0L && !ProcessedSequences.Any())
            {
                ProcessedSequences.Add(new Range {Start = 0L, End = Sequence});
            }
        }

        public class Range
        {
            public long Start { get; set; }
            public long End { get; set; }
        }
    }
}
