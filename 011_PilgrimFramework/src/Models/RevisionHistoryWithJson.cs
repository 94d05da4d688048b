/*
 * Revision-history row extended with a second JSON field, OlderJson.
 */
namespace PilgrimFramework.Models
{
    internal class RevisionHistoryWithJson : RevisionHistory
    {
        public string OlderJson { get; set; }
    }
}
