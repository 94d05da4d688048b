/*
 * Negates the outcome of the inherited Between evaluation, except when TryExecuteWithNA reports
 * isAnd, in which case its value passes through unchanged.
 */
using static Obberio.Models.Validator;

namespace Obberio.Models.Conditions
{
    public class NotBetween : Between, ICondition
    {
        public override bool TryExecute(IValueGetter valueGetter, string id, bool isRequirement, out bool value)
        {
            bool executionIsPossible = this.TryExecuteWithNA(valueGetter, id, isRequirement, out value, out bool isAnd);
            if (!isAnd)
            {
                value = !value;
            }
            return executionIsPossible;
        }

    }
}
