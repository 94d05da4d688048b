/*
 * Operand contract whose only member reports IsNullOrNa.
 */
using Obberio.Rendering.ModelLinkers;
using Obberio.Models;
using Obberio.Models.EditorElements;

namespace Obberio.Rendering.TargetsOperations;

public interface IOperand
{
	public bool IsNullOrNa { get; }
}
