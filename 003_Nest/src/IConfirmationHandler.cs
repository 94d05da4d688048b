/*
 * Declares a contract for reporting duplicate captions and ignored rules, each paired with a
 * callback action.
 */
using System;
using System.Collections.Generic;
using DatabaseHelper.Models;
namespace Obberio.Nest;

public interface IConfirmationHandler
{
    void HandleDuplicateCaptions(IEnumerable<string> captionsNeedingConfirmation, Action callback);
    void HandleIgnoredRules(List<IgnoredRule> captionsNeedingConfirmation, Action callback);
}
