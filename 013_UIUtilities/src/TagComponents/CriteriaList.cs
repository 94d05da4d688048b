/*
 * Filters a fixed list of criteria against a typed search term and shows the matches in a search
 * results controller. Each update normalizes the term, runs a multi-term search, drops criteria
 * that are already selected, sorts the rest and reports the count before populating the
 * controller. When the user picks a result cell, the criteria matching its key and type are raised
 * through CriteriaSelected.
 */
using UIUtilities.TagComponents.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Peak.Tools;

namespace UIUtilities.TagComponents
{
    public class CriteriaList : ICriteriaList
    {
        /// <summary>
        /// Subscribes to cell selection for as long as the controller lives; no unsubscribe is
        /// shown.
        /// </summary>
        public CriteriaList(Workspace.SearchResultsController controller, List<EscapedCriteria> criterias)
        {
            Controller = controller;
            Criterias = criterias;
            Controller.CellSelected += HandleItemSelected;
        }

        public event Action<IEnumerable<EscapedCriteria>> CriteriaSelected;

        public string MatchTerm { get; private set; }

        List<EscapedCriteria> Criterias { get; set; }
        Workspace.SearchResultsController Controller { get; set; }

        /// <summary>
        /// Single-argument form: nothing is excluded.
        /// </summary>
        void ICriteriaList.UpdateMatchTerm(string matchTerm)
        {
            (this as ICriteriaList).UpdateMatchTerm(matchTerm, Enumerable.Empty<Criteria>());
        }

        void ICriteriaList.UpdateMatchTerm(string matchTerm, IEnumerable<Criteria> alreadySelectedTerms)
        {
            MatchTerm = matchTerm;
            // A null or empty term clears the results and reports zero matches.
            if (matchTerm.IsNullOrEmpty())
            {
                Controller.RemoveCells();
                NumberOfMatchingResultChanged?.Execute(0);
                return;
            }
            // MatchTerm keeps the raw text, while the search uses an accent-free, lowercased copy.
            matchTerm = matchTerm.RemoveAccents().ToLower();


            // An exclusion needs both name and type to match, so a tag and a name sharing the same
            // text are separate criteria.
            var results = SearchEngine.MultiSearchTerms(matchTerm, Criterias)
                .Cast<EscapedCriteria>()
                .Where(t => !alreadySelectedTerms.Contains(i => t.Item == i.Name && t.Type == i.Type))
                .OrderBy(t => t.Item).ToArray();

            // The count is raised before Populate, so listeners see the new number before the
            // cells change.
            NumberOfMatchingResultChanged?.Execute(results.Length);
            Controller.Populate(results);
        }

        public event Action<int> NumberOfMatchingResultChanged;

        /// <summary>
        /// Returns every criterion whose text and type match the selected cell, so duplicates in
        /// the list are all selected.
        /// </summary>
        private void HandleItemSelected(Workspace.KeyCaptionModel item)
        {
            CriteriaSelected?.Execute(Criterias.Where(s => s.Item == item.Key && s.Type == item.Type).ToArray());
        }
    }


    /// <summary>
    /// Carries a criterion's type together with its text; the text goes to the base class as Item
    /// and is also exposed as ICriteria.Name.
    /// </summary>
    public class EscapedCriteria : EscapedItem, ICriteria
    {
        public EscapedCriteria(ICriteria criteria) : this(criteria.Name, criteria.Type)
        {
        }

        public EscapedCriteria(string item, CriteriaType type) : base(item)
        {
            Type = type;
        }

        public CriteriaType Type { get; private set; }
        string ICriteria.Name => Item;
    }
}
