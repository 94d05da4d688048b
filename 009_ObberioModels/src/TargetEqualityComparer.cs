/*
 * Equality, hashing and ordering for Target values. Equals delegates to Target.Is, treats two
 * nulls as equal and treats one null as unequal. Compare orders targets by an unescaped string
 * form joined with semicolons, compared ordinally.
 */
using System;
using System.Collections.Generic;

namespace Obberio.Models
{
    /// <summary>
    /// Implementation of <see cref="IEqualityComparer{T}"/> for the <see cref="Target"/> class.
    /// Can be used to compare <see cref="Target"/>, and used as a key for various classes (example: <see cref="Dictionary{TKey,TValue}"/>)
    /// </summary>
    public class TargetEqualityComparer : IEqualityComparer<Target>, IComparer<Target>
    {
        private static TargetEqualityComparer _instance = new TargetEqualityComparer();
        public static TargetEqualityComparer Instance => _instance;

        public bool Equals(Target x, Target y)
        {
            return x == null && y == null || (x != null && y != null && x.Is(y));
        }

        public int GetHashCode(Target obj)
        {
            if (obj == null)
            {
                return 0;
            }

            // Adds the hash of each part that is set into a long, so the sum of up to three ints
            // cannot overflow; the modulo then brings it back into int range.
            long hash = 0;

            if (obj.Id != null)
            {
                hash += obj.Id.GetHashCode();
            }

            if (obj.RowId != Guid.Empty)
            {
                hash += obj.RowId.GetHashCode();
            }

            if (obj.TableId != null)
            {
                hash += obj.TableId.GetHashCode();
            }

            return (int)(hash % int.MaxValue);
        }

        public int Compare(Target x, Target y)
        {
            // A null target gives a null string, which string.Compare sorts before any other
            // value.
            var xString = x == null ? null : Convert(x);
            var yString = y == null ? null : Convert(y);

            return string.Compare(xString, yString, StringComparison.Ordinal);
        }

        private static string Convert(Target target)
        {
            if (target.IsTable)
            {
                return target.TableId ?? "";
            }
            else if (target.IsRow)
            {
                // Unlike Target.Convert, this does not escape '#' or ';': table "T", row g and id
                // "c" give "T;g;c".
                return $"{target.TableId};{target.RowId}";
            }
            else if (target.IsInTable)
            {
                return $"{target.TableId};{target.RowId};{target.Id}";
            }

            return target.Id;
        }
    }
}
