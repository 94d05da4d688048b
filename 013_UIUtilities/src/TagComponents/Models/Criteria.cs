using System;
using System.Collections.Generic;
using System.Linq;

namespace UIUtilities.TagComponents.Models
{
    public class Criteria : ICriteria
    {
        public Criteria(string name, CriteriaType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }
        public CriteriaType Type { get; private set; }

    }
    public static class CriteriaHelper
    {
        /// <summary>
        /// Check if the criterias are coherents with the informations we have.
        /// </summary>
        /// <returns>Whether or not the criterias match the information.</returns>
        /// <param name="criterias">The list of criterias that should match all the information</param>
        /// <param name="name">The name of the element that should match a name criteria</param>
        /// <param name="tags"> The list of element's tags that should match a tag cryteria</param>
        public static bool Match(this IEnumerable<ICriteria> criterias, string name, IEnumerable<string> tags)
        {
            if (criterias == null)
            {
                throw new ArgumentNullException(nameof(criterias));
            }

            if (tags == null)
            {
                throw new ArgumentNullException(nameof(tags));
            }

            var hasNameCriteria = false;
            var hasMatchingName = false;

            foreach (var criteria in criterias)
            {
                if (criteria.Type == CriteriaType.Name)
                {
                    hasNameCriteria = true;
                    if (name == criteria.Name)
                    {
                        hasMatchingName = true;
                    }
                }
                else if (criteria.Type == CriteriaType.Tag)
                {
                    if (!tags.Contains(criteria.Name))
                    {
                        return false;

                    }
                }
            }

            return !hasNameCriteria || hasMatchingName;
        }
    }
    public class ICriteriaEqualityComparer : IEqualityComparer<ICriteria>
    {
        /// <summary>
        /// Private so that the shared Instance is the only comparer.
        /// </summary>
        private ICriteriaEqualityComparer()
        {
        }

        static ICriteriaEqualityComparer _instance = new ICriteriaEqualityComparer();
        public static ICriteriaEqualityComparer Instance => _instance;

        /// <summary>
        /// Two nulls are equal and one null is not. Otherwise Name and Type must both match, the
        /// same fields GetHashCode uses.
        /// </summary>
        public bool Equals(ICriteria x, ICriteria y)
        {
            if (x == null && y == null)
                return true;
            if (x == null && y != null || x != null && y == null)
                return false;

            return x.Name == y.Name && x.Type == y.Type;
        }

        public int GetHashCode(ICriteria obj)
        {
            if (obj != null)
            {
                unchecked
                {
                    // The sum is done in long so it cannot overflow int. The modulo brings it back
                    // into int range; a negative Name hash can still give a negative result.
                    return (int)(((long)obj.Name.GetHashCode() + (long)obj.Type) % (int.MaxValue));
                }
            }

            return 0;
        }
    }
}
