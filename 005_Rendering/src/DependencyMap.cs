/*
 * Files every registered linker in one of three dictionaries (fields, row cells, empty targets),
 * each paired with a dependency object from the subclass's Create. Each newly added linker is
 * wired to those already present through the abstract Setup hooks, whose arguments run source
 * first, then target. Fields and cells feed each other and feed empty targets, while empty targets
 * only receive. Subclasses supply the hooks and the event listening; this class only decides which
 * pairs get linked.
 */
using Obberio.Rendering.ModelLinkers;
using Peak.Tools;
using System.Collections.Generic;
using System.Linq;
using UIUtilities.ModelLinkers;

namespace Obberio.Rendering {
    public abstract class DependencyMap<T> : IDependencyMap {
        
        public DependencyMap() {
            EmptyTargetMap = new Dictionary<ILinker, T>();
            FieldMap = new Dictionary<ILinker, T>();
            CellMap = new Dictionary<ILinker, T>();
        }

        protected Dictionary<ILinker, T> EmptyTargetMap { get; private set; }

        protected Dictionary<ILinker, T> FieldMap { get; private set; }

        protected Dictionary<ILinker, T> CellMap { get; private set; }

        public IEnumerable<ILinker> Linkers {
            get {
                // Union drops duplicates, so a linker held in more than one dictionary is listed
                // once.
                return FieldMap.Keys.Union(CellMap.Keys).Union(EmptyTargetMap.Keys);
            }
        }

        protected abstract void ListenEventOnField(ILinker linker);
        protected abstract void ListenEventOnCell(ILinker linker);
        protected abstract void StopListenEventOnCell(ILinker linker);

        protected abstract void SetupUnidirectional(ILinker source, T sourceDependency, ILinker target, T targetDependency);
        protected abstract void SetupDependencyFromCell(ILinker source, T sourceDependency, ILinker target, T targetDependency);

        protected abstract T Create(ILinker source);
        
        /// <summary>
        /// The new target is registered only after the loops, so it is never linked to itself or to
        /// other empty targets; Dictionary.Add throws if the linker was already added as an empty
        /// target.
        /// </summary>
        public void AddEmptyTarget(ILinker linker) {
            T newDependency = Create(linker);
            foreach (var data in FieldMap) {
                SetupUnidirectional(data.Key, data.Value, linker, newDependency);
            }
            foreach (var data in CellMap) {
                SetupUnidirectional(data.Key, data.Value, linker, newDependency);
            }
            EmptyTargetMap.Add(linker, newDependency);
        }

        public void AddField(ILinker linker) {
            T newDependency = Create(linker);
            SetupUnidirectional(linker, newDependency, linker, newDependency);
            foreach (var data in EmptyTargetMap) {
                SetupUnidirectional(linker, newDependency, data.Key, data.Value);
            }
            foreach (var data in FieldMap) {
                // The new field enters FieldMap only after this loop, so it is paired both ways
                // with each earlier field but not with itself, which the explicit self link above
                // covers.
                SetupBidirectional(linker, newDependency, data.Key, data.Value);
            }
            foreach (var data in CellMap) {
                SetupUnidirectional(data.Key, data.Value, linker, newDependency);
                // Each existing cell feeds the field, and SetupDependencyFromCell receives the
                // field first and the cell second.
                SetupDependencyFromCell(linker, newDependency, data.Key, data.Value);
            }
            FieldMap.Add(linker, newDependency);
            ListenEventOnField(linker);
        }

        public void AddCells(UIUtilities.ModelLinkers.ModelLinkerContainer.Row row) {
            IEnumerable<ILinker> modelLinkers = row.GetModelLinkers().Cast<ILinker>();
            // Cells of the same row are collected here so they are linked both ways to each other;
            // cells of other rows already in CellMap are not linked to the new ones.
            Dictionary<ILinker, T> tmpCells = new();
            foreach (ILinker m in modelLinkers) {
                T newDependency = Create(m);
                SetupUnidirectional(m, newDependency, m, newDependency);
                foreach (var data in tmpCells) {
                    SetupBidirectional(m, newDependency, data.Key, data.Value);
                }
                foreach (var data in FieldMap) {
                    SetupUnidirectional(m, newDependency, data.Key, data.Value);
                    SetupDependencyFromCell(data.Key, data.Value, m, newDependency);
                }
                foreach (var data in EmptyTargetMap) {
                    SetupUnidirectional(m, newDependency, data.Key, data.Value);
                }
                tmpCells.Add(m, newDependency);
                CellMap.Add(m, newDependency);
                ListenEventOnCell(m);
            }
        }

        /// <summary>
        /// Only stops listening and drops the CellMap entries, and no Setup hook runs; Remove
        /// returns false rather than throwing for a linker not in CellMap.
        /// </summary>
        public void RemoveCells(UIUtilities.ModelLinkers.ModelLinkerContainer.Row row) {
            row.GetModelLinkers().Cast<ILinker>().ForEach(
                l => {
                    StopListenEventOnCell(l);
                    CellMap.Remove(l);
                });
        }

        public abstract void SelfResolve(ILinker source);

        /// <summary>
        /// Overridable pairing used for field-to-field and same-row cell links: one unidirectional
        /// setup in each direction, linker1 to linker2 first.
        /// </summary>
        protected virtual void SetupBidirectional(ILinker linker1, T dependency1, ILinker linker2, T dependency2) {
            SetupUnidirectional(linker1, dependency1, linker2, dependency2);
            SetupUnidirectional(linker2, dependency2, linker1, dependency1);
        }
    }
}
