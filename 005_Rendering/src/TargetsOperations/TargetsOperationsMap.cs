/*
 * Keeps a map entry for each linked field or cell, holding that linker's own resolver and the
 * resolvers of other linkers that depend on it. Create builds the entry's resolver from the editor
 * element. Setup then adds a source's resolver to a target's list, but only when that resolver
 * accepts the target. When a field or cell finishes editing, its handler runs the resolvers in
 * that list, with validity resolvers last. Removing a cell takes its resolver out of every field's
 * list and re-runs each field resolver that was holding the cell.
 */
using Obberio.Models.EditorElements;
using Obberio.Rendering.ModelLinkers;
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Rendering.TargetsOperations
{
    public class TargetsOperationsMap : DependencyMap<TargetsOperationsMap.ResolverMap>
    {
        /// <summary>
        /// SelfResolver computes this linker's own value. ResolversToExecute holds the resolvers of
        /// other linkers that must run when this linker ends editing.
        /// </summary>
        public class ResolverMap
        {
            public ResolverMap()
            {
                ResolversToExecute = [];
            }

            public IResolver? SelfResolver
            {
                get;
                set;
            }

            public List<IResolver> ResolversToExecute
            {
                get;
                private set;
            }
        }

        protected override void ListenEventOnField(ILinker linker)
        {
            linker.EditingEnded += HandleFieldLinkerEditingEnded;
        }

        protected override void ListenEventOnCell(ILinker linker)
        {
            linker.EditingEnded += HandleCellLinkerEditingEnded;
        }

        protected override void StopListenEventOnCell(ILinker linker)
        {
            // Takes the cell's own resolver so that it can be dropped from each field's list of
            // resolvers to execute before the cell is detached.
            var linkerResolver = CellMap[linker].SelfResolver!;
            FieldMap.ForEach(fieldMap =>
            {
                var resolverMap = fieldMap.Value;
                resolverMap.ResolversToExecute.Remove(linkerResolver);

                // A field resolver that actually held this linker is executed again with an empty
                // stack, so that its result is updated without the removed cell.
                if (resolverMap.SelfResolver?.RemoveLinker(linker) == true)
                {
                    resolverMap.SelfResolver.Execute([]);
                }
            });
            linker.EditingEnded -= HandleCellLinkerEditingEnded;
        }

        protected override void SetupUnidirectional(ILinker source, ResolverMap sourceResolverMap, ILinker target, ResolverMap targetResolverMap)
        {
            // Registration depends on Setup returning true. A resolver whose Setup rejects the
            // target is never run when that target ends editing.
            if (sourceResolverMap.SelfResolver is not null && sourceResolverMap.SelfResolver.Setup(target))
                targetResolverMap.ResolversToExecute.Add(sourceResolverMap.SelfResolver);
        }

        protected override void SetupDependencyFromCell(ILinker source, ResolverMap sourceResolverMap, ILinker target, ResolverMap targetDependency)
        {
            // Cell sources are registered the same one-way as field sources.
            SetupUnidirectional(source, sourceResolverMap, target, targetDependency);
        }

        protected override ResolverMap Create(ILinker source)
        {
            var map = new ResolverMap();
            // The checks are tried in order: arithmetic, then validity, then chart. An element
            // with a non-empty arithmetic expression gets only an ArithmeticResolver, even if it
            // also has a validation. If none of the strings are set, SelfResolver stays null.
            if (source.EditorElement is IArithmeticEditor editor && !string.IsNullOrEmpty(editor.Arithmetic))
            {
                // if we are facing an input element
                map.SelfResolver = new ArithmeticResolver(source, editor);
            }
            else if (source.EditorElement is IValidityEditor validityEditor && !string.IsNullOrEmpty(validityEditor.Validation)) // for now all conditional trigger are put as validity
            {
                map.SelfResolver = new ValidityResolver(source, validityEditor);
            }
            else if (source.EditorElement is IChartEditor chartEditor && !string.IsNullOrEmpty(chartEditor.ChartXParameter))
            {
                map.SelfResolver = new ChartResolver(source, chartEditor);
            }
            return map;
        }

        public override void SelfResolve(ILinker linker)
        {
            // A linker with no field entry is ignored.
            if (FieldMap.TryGetValue(linker, out ResolverMap? op))
            {
                if (linker.EditorElement is Models.EditorElements.Chart)
                {
                    if (op.SelfResolver == null)
                    {
                        throw new RendererException(Rendering.Properties.Resources.CannotGenerateChartMissingParams);   
                    }

                    if (op.SelfResolver is ChartResolver chartResolver)
                    {
                        // Falls back to the LocalizationSystem language when the linker's language
                        // is null or the default.
                        chartResolver.Language = Models.Document.Lexicon.IsNullOrDefaultLanguage(linker.Language) ? LocalizationSystem.Language : linker.Language;
                    }
                }
                // A field with no resolver throws here. Charts hit the more specific
                // RendererException above first.
                if(op.SelfResolver == null) 
                { 
                    throw new Exception(); 
                }
                op.SelfResolver.SelfResolve([]);
            }
        }

        private void HandleCellLinkerEditingEnded(ILinker linker, Stack<string> linkerStack, bool shouldOnlyTriggerRowDependentLinkers, bool shouldOnlyTriggerVisualDynamics)
        {
            // Visual-only passes skip value resolution entirely. The row-dependent flag is not
            // consulted.
            if (shouldOnlyTriggerVisualDynamics)
                return;

            var cellResolverList = CellMap[linker].ResolversToExecute;
            // OrderBy on a bool key is stable and puts false before true. Non-validity resolvers
            // therefore run first in registration order, and validity resolvers run after them.
            foreach (var resolver in cellResolverList.OrderBy(r => r is ValidityResolver))
                resolver.Execute(linkerStack);
        }

        private void HandleFieldLinkerEditingEnded(ILinker linker, Stack<string> linkerStack, bool shouldOnlyTriggerRowDependentLinkers, bool shouldOnlyTriggerVisualDynamics)
        {
            if (shouldOnlyTriggerVisualDynamics)
                return;

            var fieldResolverList = FieldMap[linker].ResolversToExecute;
            // Same ordering as for cells: validity resolvers run after the other resolvers have
            // executed.
            foreach (var resolver in fieldResolverList.OrderBy(r => r is ValidityResolver))
                resolver.Execute(linkerStack);
        }
    }
}
