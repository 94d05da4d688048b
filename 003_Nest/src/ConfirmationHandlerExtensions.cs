/*
 * Extension methods pass duplicate-caption or ignored-rule confirmation requests to an optional
 * handler, and the bool they return says whether a handler received them.
 */
using System;
using System.Collections.Generic;

namespace Obberio.Nest
{
    public static class ConfirmationHandlerExtensions
    {
        public static bool TryHandleDuplicateCaptions(this IConfirmationHandler handler, IEnumerable<string> captionsNeedingConfirmation, Action callback)
        {
            // A null handler is not an error: false tells the caller that no confirmation ran and
            // the callback was not passed on.
            if (handler == null) return false;
            handler.HandleDuplicateCaptions(captionsNeedingConfirmation, callback);
            return true;
        }

        public static bool TryHandleIgnoredRules(this IConfirmationHandler handler, List<DatabaseHelper.Models.IgnoredRule> captionsNeedingConfirmation, Action callback)
        {
            if (handler == null) return false;
            handler.HandleIgnoredRules(captionsNeedingConfirmation, callback);
            return true;
        }
    }
}
