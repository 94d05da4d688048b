/*
 * Builds the map action that a dynamic definition describes for a given linker.
 */
using Obberio.Models.Dynamic;
using Obberio.Models.EditorElements;
using Obberio.Rendering.ModelLinkers;

namespace Obberio.Rendering.Dynamic;

public interface IDynamicMapActionFactory
{
    IDynamicMapAction Create(ILinker linker, IDynamic dynamic);
}
