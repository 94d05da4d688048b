/*
 * Resolvers register and remove linkers, each call returning a bool, and run against a linker
 * stack.
 */
using System.Collections.Generic;
using Obberio.Rendering.ModelLinkers;

namespace Obberio.Rendering.TargetsOperations;

public interface IResolver
{
	public bool Setup(ILinker linker);
	public bool RemoveLinker(ILinker linker);
	public void Execute(Stack<string> linkerStack);
	public void SelfResolve(Stack<string> linkerStack);
}
