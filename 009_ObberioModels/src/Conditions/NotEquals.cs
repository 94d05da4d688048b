/*
 * Wraps the inherited Equals test and inverts its output value, while passing the base's return
 * flag through unchanged.
 */
using static Obberio.Models.Validator;

namespace Obberio.Models.Conditions
{
    public class NotEquals : Equals, ICondition
    {
        public override bool TryExecute(IValueGetter valueGetter, string id, bool isRequirement, out bool value)
        {
            bool executionSucceded = base.TryExecute(valueGetter, id, isRequirement, out value);
            value = !value;
            return executionSucceded;
        }

    }
}
