using System;
using System.Collections.Generic;
using Obberio.Models;
using UIUtilities.Limit;

namespace UIUtilities.ModelLinkers
{
    /// <summary>
    /// Links an editor to the value it edits in the document model.
    /// </summary>
    public interface IModelLinker
    {
        event Action<bool> ValidateChanged;
        event Action<bool> NeedToRefreshValueInUI;

        bool IsValid { get; }
        bool IsLinked { get; }
        bool ExternalValidation { get; }
        string RowId { get; }
        bool IsTargetValid { get; }
        IReadOnlyCollection<AiDiscussion> AiDiscussions { get; set; }
        bool IsAiValid { get; }
        bool HasAiFlagged { get; }
        bool HasAiError { get; }
        bool HasAiDiscussion { get; }
        Dictionary<string, string> TranslatedValues { get; set; }

        void OnLimitItemTapped(Action<bool> link, LimitAction action, string shownValue = null);
        void OnEditingEnded(bool shouldOnlyTriggerRowDependentLinkers = false);
    }

    public interface IModelLinker<T> : IModelLinker
    {
        event Action<T> EditingCancelled;
        T Value { get; set; }
    }
}
