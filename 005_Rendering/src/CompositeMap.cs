/*
 * Wraps several dependency maps behind one: each add, remove and resolve call is forwarded to
 * every wrapped map in the order given to the constructor, while Linkers reports only the first
 * map's linkers.
 */
using Obberio.Rendering.ModelLinkers;
using Peak.Tools;
using System.Collections.Generic;
using System.Linq;
using UIUtilities.ModelLinkers;

namespace Obberio.Rendering {
    public class CompositeMap : IDependencyMap {

        public CompositeMap(params IDependencyMap[] maps) {
            var mapList = maps;
            // A null array becomes an empty sequence, so every forwarded call then does nothing
            // and Linkers is empty.
            Maps = mapList ?? Enumerable.Empty<IDependencyMap>();
        }

        private IEnumerable<IDependencyMap> Maps { get; set; }

        public IEnumerable<ILinker> Linkers {
            get {
                return Maps.Any() ? Maps.First().Linkers : Enumerable.Empty<ILinker>();
            }
        }

        public void AddField(ILinker linker) {
            Maps.ForEach(m => m.AddField(linker));
        }

        public void AddCells(ModelLinkerContainer.Row row) {
            Maps.ForEach(m => m.AddCells(row));
        }

        public void RemoveCells(ModelLinkerContainer.Row row) {
            Maps.ForEach(m => m.RemoveCells(row));
        }

        public void AddEmptyTarget(ILinker linker) {
            Maps.ForEach(m => m.AddEmptyTarget(linker));
        }

        public void SelfResolve(ILinker linker) {
            Maps.ForEach(m => m.SelfResolve(linker));
        }

    }
}
