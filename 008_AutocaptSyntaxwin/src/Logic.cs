/*
 * Negates a parsed condition by building the condition of the opposite kind with the same
 * operands. Lesser and Greater swap with OrEqual flipped, Equals and NotEquals swap, and Between
 * and NotBetween swap. Types are compared exactly with GetType, so a subclass of these types or
 * any other condition type comes back as the same instance, not negated. A null input returns
 * null.
 */
using System.Linq;
using Obberio.Models.Conditions;

namespace Obberio.Nest
{
    public static class Logic
    {
        public static ICondition Not(ICondition condition)
        {
            if(condition == null) 
            { 
                return null; 
            }

            if(condition.GetType() == typeof(Lesser))
            {
                //Inverting less -> greater or greater -> less will typically 
                //get you to the same results, even if a few corner cases differ.

                var current = condition as Lesser;
                // Flipping OrEqual turns "less than 5" (OrEqual false) into "greater than or equal
                // to 5" (OrEqual true), and "at most 5" into "greater than 5". A null OrEqual
                // stays null.
                var newCondition = new Greater()
                {
                    ExecuteOn = current.ExecuteOn,
                    Value  = current.Value,
                    ValueFrom = current.ValueFrom,
                    OrEqual = current.OrEqual == null ? null : !current.OrEqual.Value
                };

                return newCondition;
            }

            if (condition.GetType() == typeof(Greater))
            {
                //Inverting less -> greater or greater -> less will typically 
                //get you to the same results, even if a few corner cases differ.

                var current = condition as Greater;
                var newCondition = new Lesser()
                {
                    ExecuteOn = current.ExecuteOn,
                    Value = current.Value,
                    ValueFrom = current.ValueFrom,
                    OrEqual = current.OrEqual == null ? null : !current.OrEqual.Value
                };

                return newCondition;
            }

            // Equals here is a condition type with ExecuteOn and Values, not the object.Equals
            // method.
            if (condition.GetType() == typeof(Equals))
            {
                var current = condition as Equals;
                var newCondition = new NotEquals()
                {
                    ExecuteOn = current.ExecuteOn,
                    Values = current.Values,
                    ValuesFrom = current.ValuesFrom
                };

                return newCondition;
            }

            if (condition.GetType() == typeof(NotEquals))
            {
                var current = condition as NotEquals;
                var newCondition = new Equals()
                {
                    ExecuteOn = current.ExecuteOn,
                    Values = current.Values,
                    ValuesFrom = current.ValuesFrom
                };

                return newCondition;
            }

            if (condition.GetType() == typeof(Between))
            {
                var current = condition as Between;
                // Min, Max and their From sources carry over unchanged; only the kind of range
                // test changes.
                var newCondition = new NotBetween()
                {
                    ExecuteOn = current.ExecuteOn,
                    Max = current.Max,
                    MaxFrom = current.MaxFrom,
                    Min = current.Min,
                    MinFrom = current.MinFrom
                };

                return newCondition;
            }

            if (condition.GetType() == typeof(NotBetween))
            {
                var current = condition as NotBetween;
                var newCondition = new Between()
                {
                    ExecuteOn = current.ExecuteOn,
                    Max = current.Max,
                    MaxFrom = current.MaxFrom,
                    Min = current.Min,
                    MinFrom = current.MinFrom
                };

                return newCondition;
            }

            // The caller gets the original condition back with its meaning unchanged.
            return condition;
        }

    }
}
