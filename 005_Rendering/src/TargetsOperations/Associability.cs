/*
 * Two associability directions for target operations.
 */
namespace Obberio.Rendering.TargetsOperations;

public enum Associability
{
	Left,
	Right
}
