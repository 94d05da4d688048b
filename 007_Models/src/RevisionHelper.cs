/*
 * Parses, builds, validates and orders revision strings of the form level-hash. The comparers rely
 * on GetHistoryLevel, and new revisions come from GenerateRevision or, for local documents, from
 * GenerateLocalDocumentNextRevision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DatabaseHelper.Models;

namespace DatabaseHelper
{
    public static class RevisionHelper
    {
        private static class Constants
        {
            public const string LocalDocumentFirstRevision = "0-1";
        }

        public static string GenerateRevision(string json, long historyLevel)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(json));

            // The MD5 of the UTF-8 JSON becomes 32 lowercase hex digits with the dashes removed;
            // historyLevel 2 yields "3-" followed by those digits.
            return $"{historyLevel + 1}-{BitConverter.ToString(hash).Replace("-", string.Empty).ToLower()}";
        }

        public static string GetWinningRevision(IEnumerable<string> revisions)
        {
            string winning = null;

            // Keeps the greatest revision seen so far, and returns null for an empty sequence.
            foreach (var revision in revisions)
            {
                if (winning == null || RevisionComparer.Instance.Compare(winning, revision) < 0)
                {
                    winning = revision;
                }
            }

            return winning;
        }

        public static string GenerateLocalDocumentNextRevision(string currentRevision)
        {
            // Null or empty input starts at "0-1". Otherwise "0-5" becomes "0-6", and a
            // non-numeric second part makes long.Parse throw.
            if (string.IsNullOrEmpty(currentRevision))
            {
                return Constants.LocalDocumentFirstRevision;
            }

            var revSplitted = currentRevision.Split('-');
            var lastVersion = long.Parse(revSplitted[1]);
            lastVersion += 1;

            return $"0-{lastVersion}";
        }

        public static long GetHistoryLevel(string revision)
        {
            // The revision must contain '-', otherwise Substring gets length -1 and throws;
            // "12-ab" gives 12.
            var level = revision.Substring(0, revision.IndexOf('-'));

            return Convert.ToInt64(level);
        }

        public static string GetHash(string revision)
        {
            // "4-abc" gives "abc". With no '-', IndexOf returns -1 and the whole string comes
            // back.
            var firstMinusIndex = revision.IndexOf('-');
            return revision.Substring(firstMinusIndex + 1);
        }

        public static (long historyLevel, string hash) Split(string revision)
        {
            var revisionParts = revision.Split('-');

            return (
                historyLevel: long.Parse(revisionParts[0]),
                hash: revisionParts[1]
            );
        }

        public static List<string> GetHistoryHashFormat(Revisions revisions)
        {
            // The level counts down by index: Start 3 with Ids ["abc","def"] gives "3-abc" and
            // "2-def".
            return revisions.Ids.Select((rev, i) => $"{revisions.Start - i}-{rev}").ToList();
        }

        public static bool IsValid(string revision)
        {
            if (string.IsNullOrEmpty(revision))
            {
                return false;
            }

            var parts = revision.Split('-');

            // "3-abc" passes; "3-a-b", "x-abc" and "3-" fail.
            return parts.Length == 2 && long.TryParse(parts[0], out _) && !string.IsNullOrEmpty(parts[1]);
        }

        public static IEnumerable<string> OrderRevisionsForChanges(IEnumerable<IChangesRevision> revisions)
        {
            // OrderBy is stable and deferred, so equal revisions keep their input order, and
            // sorting runs only when the result is enumerated.
            return revisions.OrderBy((r) => r, ChangesRevisionComparer.Instance).Select((r) => r.Revision);
        }
    }
}
