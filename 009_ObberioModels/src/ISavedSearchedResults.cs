/*
 * Read-only view of a saved search: its id and date, company names sorted by key, the displayed
 * criteria and the sequenced results.
 */
using System;
using System.Collections.Generic;

using Obberio.Models.Criteria;

namespace Obberio.Models
{
    public interface ISavedSearchedResults
    {
        Guid Id { get; }
        DateTime Date { get; }

        SortedDictionary<string, string> CompanyNames { get; }
        SequencedList<DisplayedCriteria> Criterias { get; }
        SequencedList<SavedSearchedResults.Result> Results { get; }
    }
}
