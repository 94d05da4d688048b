/*
 * Model linker that only holds a value in memory: event subscriptions are accepted and discarded,
 * so no event is ever raised, and it reports itself valid, unlinked, without row id and without
 * any AI state. Limit taps and editing end do nothing.
 */
using System;
using System.Collections.Generic;
using UIUtilities;
using UIUtilities.Limit;
using UIUtilities.ModelLinkers;
using Obberio.Models;

namespace Obberio
{
    public class MemoryLinker<T> : IModelLinker<T>
    {
        event Action<T> IModelLinker<T>.EditingCancelled
        {
            add { }
            remove { }
        }

        event Action<bool> IModelLinker.ValidateChanged
        {
            add { }
            remove { }
        }

        event Action<bool> IModelLinker.NeedToRefreshValueInUI
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Read and written directly, with no validation or change notification.
        /// </summary>
        public T Value { get; set; }
        bool IModelLinker.IsValid => true;
        bool IModelLinker.IsLinked => false;
        bool IModelLinker.ExternalValidation => false;
        string IModelLinker.RowId => null;

        public IReadOnlyCollection<AiDiscussion> AiDiscussions { get; set; }
        public virtual Dictionary<string, string> TranslatedValues { get; set; }
        bool IModelLinker.IsTargetValid => true;
        bool IModelLinker.IsAiValid => false;
        bool IModelLinker.HasAiFlagged => false;
        bool IModelLinker.HasAiError => false;
        bool IModelLinker.HasAiDiscussion => false;

        void IModelLinker.OnLimitItemTapped(Action<bool> link, LimitAction action, string shownValue)
        {
        }

        void IModelLinker.OnEditingEnded(bool shouldOnlyTriggerRowDependentLinkers)
        {
        }
    }
}
