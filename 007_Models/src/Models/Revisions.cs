/*
 * Revision history kept as a start level plus a list of hashes, newest hash first.
 */
using System.Linq;
using Newtonsoft.Json;

namespace DatabaseHelper.Models
{
    public class Revisions
    {
        [JsonProperty("start")]
        public long Start { get; set; }
        [JsonProperty("ids")]
        public string[] Ids { get; set; }

        public void SetNewestRevision(string revision)
        {
            var revisionTuple = RevisionHelper.Split(revision);
            var historyLevel = revisionTuple.historyLevel;
            var hash = revisionTuple.hash;

            Start = historyLevel;
            // Prepends the hash: "3-abc" applied over Ids ["def"] gives Start 3 and Ids
            // ["abc","def"].
            Ids = Ids == null ? [hash] : new[] { hash }.Concat(Ids).ToArray();
        }
    }
}
