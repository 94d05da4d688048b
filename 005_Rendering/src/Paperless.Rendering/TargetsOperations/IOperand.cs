using Obberio.Models.Extensions;
using Obberio.Rendering.ModelLinkers;
using Obberio.Models;
using Obberio.Models.EditorElements;
using Tools;
using Tools.Extensions;
using Tools.Extensions.Objects;

namespace Obberio.Rendering.TargetsOperations;

public interface IOperand
{
	public bool IsNullOrNa { get; }
}
