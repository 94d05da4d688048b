/*
 * Represents an operand that carries only a null-or-NA flag, and counts how many operands in a
 * sequence are usable.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Rendering.TargetsOperations
{
    public class NullOrNaOperand : IOperand
    {
        public NullOrNaOperand(bool value)
        {
            this.IsNullOrNa = value;
            
        }

        public bool IsNullOrNa { get; }

        public static FloatOperand Count(IEnumerable<IOperand> operands)
        {
            // The count is returned as a FloatOperand, and an empty sequence gives 0; Range uses
            // this count.
            return new FloatOperand(operands.Count(f => !f.IsNullOrNa));
        }
    }
}
