/*
 * Tracks which linkers must be revalidated when another linker's value changes. For each pair, the
 * source is added to the target's list when the source's validation rules, obsolete rule or
 * conditional requirement reference the target id. A value change on the target, or a cancelled
 * change, then calls Validate on every linker in its list. Cells create no dependencies of their
 * own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obberio.Models;
using Peak.Tools;

namespace Obberio.Rendering.ModelLinkers
{
    public class ValidationMap : DependencyMap<List<ILinker>>
    {
        protected override void ListenEventOnField(ILinker linker)
        {
            linker.ValueChanged += HandleFieldLinkerValueChanged;
            linker.ValueChangedCancelled += HandleFieldLinkerValueChanged;
        }

        protected override void ListenEventOnCell(ILinker linker)
        {
            linker.ValueChanged += HandleCellLinkerValueChanged;
            linker.ValueChangedCancelled += HandleCellLinkerValueChanged;
        }

        /// <summary>
        /// A removed cell is also dropped from every field's list, so it is not validated after it
        /// leaves the map.
        /// </summary>
        protected override void StopListenEventOnCell(ILinker linker)
        {
            FieldMap.Values.ForEach(l => l.Remove(linker));
            linker.ValueChanged -= HandleCellLinkerValueChanged;
            linker.ValueChangedCancelled -= HandleCellLinkerValueChanged;
        }

        protected override void SetupUnidirectional(ILinker source,
            List<ILinker> sourceDependency, ILinker target, List<ILinker> targetDependency)
        {
            //Validate depend on condition
            if (DependOn(source, target))
                targetDependency.Add(source);
        }

        /// <summary>
        /// Cells add no validation dependencies.
        /// </summary>
        protected override void SetupDependencyFromCell(ILinker source, List<ILinker> sourceDependency, ILinker target, List<ILinker> targetDependency)
        {
        }
        
        protected override List<ILinker> Create(ILinker source)
        {
            return new List<ILinker>();
        }

        /// <summary>
        /// There is nothing to resolve for a single linker.
        /// </summary>
        public override void SelfResolve(ILinker source)
        {
            return;
        }
        
        private void HandleFieldLinkerValueChanged(ILinker modelLinker)
        {
            FieldMap[modelLinker].ForEach(l => l.Validate());
        }

        private void HandleCellLinkerValueChanged(ILinker modelLinker)
        {
            CellMap[modelLinker].ForEach(l => l.Validate());
        }
        
        private bool DependOn(ILinker depend, ILinker on)
        {
            if (depend.EditorElement == null)
            {
                return false;
            }

            // A null ValidationRules map counts as no dependency, and so does a null rule inside
            // it. The | in the Aggregate checks every rule instead of stopping at the first match.
            return depend.EditorElement.ValidationRuleObsolete?.DependentIds.Contains(on.Id) == true
                   || depend.EditorElement.Requirement.Conditional?.DependentIds.Contains(on.Id) == true
                   || depend.EditorElement.ValidationRules?.Values.Aggregate(false, (current, condition) => current | (condition?.DependentIds.Contains(on.Id) ?? false)) == true;
        }

    }
}
