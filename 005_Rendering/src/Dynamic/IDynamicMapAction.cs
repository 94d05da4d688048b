using Obberio.Rendering.ModelLinkers;

namespace Obberio.Rendering.Dynamic;

using System.Collections.Generic;

public interface IDynamicMapAction
{
    // Will stop any actions of the same type after this action, if this is true
    bool ShouldStopActionsOfSameType { get; set; }
    /// <summary>
    /// Stays null until Setup has bound a target.
    /// </summary>
    string GetTargetId();
    bool IsAdminConfirmationNeededToApply();
    void Apply(Stack<string> linkerStack, bool shouldOnlyTriggerRowDependentLinkers, string reason = null);
    /// <summary>
    /// ValueChangerFromListAction always returns false here.
    /// </summary>
    bool Setup(ILinker linker);
}
