using System;
using System.Collections.Generic;
using UIUtilities.TagComponents.Models;

namespace UIUtilities.TagComponents
{
    /// <summary>
    /// Offers the criteria (names and tags) that match what the user types in a search field.
    /// </summary>
    public interface ICriteriaList
    {
        event Action<IEnumerable<EscapedCriteria>> CriteriaSelected;
        event Action<int> NumberOfMatchingResultChanged;
        string MatchTerm { get; }
        void UpdateMatchTerm(string matchTerm);
        void UpdateMatchTerm(string matchTerm, IEnumerable<Criteria> alreadySelectedTerms);
    }
}
