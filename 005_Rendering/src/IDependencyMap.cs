using System.Collections.Generic;
using Obberio.Models.Dynamic;
using Obberio.Rendering.Dynamic;
using Obberio.Rendering.ModelLinkers;
using UIUtilities.ModelLinkers;


using Row = UIUtilities.ModelLinkers.ModelLinkerContainer.Row;

namespace Obberio.Rendering;

public interface IDependencyMap
{
    IEnumerable<ILinker> Linkers { get; }

    void AddField(ILinker linker);

    void AddCells(Row row);

    void RemoveCells(Row row);

    void AddEmptyTarget(ILinker linker);

    /// <summary>
    /// It's called if linker not resolved to add it to dynamic model
    /// Needs for dynamic convert method changer to resolve itself
    /// </summary>
    /// <param name="linker"></param>
    void SelfResolve(ILinker linker);
}
