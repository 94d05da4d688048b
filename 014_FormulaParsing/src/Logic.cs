/*
 * Negates a condition by building its opposite condition type and carrying over its operands and
 * ExecuteOn. Lesser and Greater swap into each other, as do Equals with NotEquals and Between with
 * NotBetween, so negating twice gives back the original type.
 */
namespace Obberio.Nest
{
    using Models.Conditions;
    using Obberio.Models;

    /// <summary>
    /// Contains common logic methods for conditions
    /// </summary>
    public static class Logic
    {
        public static ICondition Not(ICondition condition)
        {
            // Null input yields null rather than throwing.
            if (condition == null) return null;

            // The exact type is compared, not tested with "is", so a subclass of a listed type
            // matches no branch and comes back unchanged.
            if (condition.GetType() == typeof(Lesser))
            {
                var lesser = condition as Lesser;
                // OrEqual is inverted because negation swaps strict and inclusive bounds: taking
                // Value as the bound, Lesser 5 without OrEqual (below 5) becomes Greater 5 with
                // OrEqual (5 or above).
                return new Greater
                {
                    Value = lesser.Value,
                    ValueFrom = lesser.ValueFrom,
                    OrEqual = !lesser.OrEqual,
                    ExecuteOn = lesser.ExecuteOn
                };
            }
            if (condition.GetType() == typeof(Greater))
            {
                var greater = condition as Greater;
                // This is the same inversion in the other direction, flipping OrEqual again.
                return new Lesser
                {
                    Value = greater.Value,
                    ValueFrom = greater.ValueFrom,
                    OrEqual = !greater.OrEqual,
                    ExecuteOn = greater.ExecuteOn
                };
            }
            if (condition.GetType() == typeof(Equals))
            {
                var equals = condition as Equals;
                // Only the operands and ExecuteOn move over, and any other member of the source is
                // left unset on the result.
                return new NotEquals
                {
                    Values = equals.Values,
                    ValuesFrom = equals.ValuesFrom,
                    ExecuteOn = equals.ExecuteOn,
                };
            }
            if (condition.GetType() == typeof(NotEquals))
            {
                var notEquals = condition as NotEquals;
                return new Equals
                {
                    Values = notEquals.Values,
                    ValuesFrom = notEquals.ValuesFrom,
                    ExecuteOn = notEquals.ExecuteOn,
                };
            }
            if (condition.GetType() == typeof(Between))
            {
                var between = condition as Between;
                // Both bounds and their sources are kept, and only the inside/outside sense flips.
                return new NotBetween
                {
                    Min = between.Min,
                    Max = between.Max,
                    MinFrom = between.MinFrom,
                    MaxFrom = between.MaxFrom,
                    ExecuteOn = between.ExecuteOn,
                };
            }
            if (condition.GetType() == typeof(NotBetween))
            {
                var notBetween = condition as NotBetween;
                return new Between
                {
                    Min = notBetween.Min,
                    Max = notBetween.Max,
                    MinFrom = notBetween.MinFrom,
                    MaxFrom = notBetween.MaxFrom,
                    ExecuteOn = notBetween.ExecuteOn,
                };
            }
            // Any other condition type is returned as the same instance, without being negated.
            return condition;
        }
    }
}
