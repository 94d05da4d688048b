/*
 * Builds, for each field or cell linker, a cache of actions made from its editor element's
 * end-of-editing dynamics, and runs them when that linker raises EditingEnded. Create fills a
 * cache's own Actions. SetupUnidirectional copies a source's actions into a target's
 * OtherActionsToExecute when an action accepts that target, so they also run when the target
 * finishes editing. Before running, the field handler may ask for permission to clear a table, and
 * snapshots the value so a cancel can restore it. Every run goes through ApplyActionsIfNeeded,
 * which filters by trigger mode and lets an action suppress later actions of its type on the same
 * target within one event.
 */
namespace Obberio.Rendering.Dynamic
{
    using Obberio.Models.Dynamic;
    using Obberio.Rendering.ModelLinkers;
    using Peak.Tools;
    using Peak.Tools.Serialization;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Linq;

    public class DynamicMap : DependencyMap<DynamicMap.Cache>
    {
        public DynamicMap(IDynamicMapActionFactory factory)
        {
            Factory = factory;
        }

        private IDynamicMapActionFactory Factory { get; set; }

        /// <summary>
        /// Each of the source's actions decides through Setup whether it must also run when the
        /// target ends editing. Actions that return false, as ListIdChangerAction and
        /// TableFillerAction always do, stay attached only to their own linker.
        /// </summary>
        protected override void SetupUnidirectional(ILinker source, Cache sourceDependency, ILinker target, Cache targetDependency)
        {
            foreach (IDynamicMapAction action in sourceDependency.Actions)
            {
                if (action.Setup(target))
                {
                    targetDependency.OtherActionsToExecute.Add(action);
                }
            }
        }

        /// <summary>
        /// Dependencies coming from a cell are wired exactly like unidirectional ones.
        /// </summary>
        protected override void SetupDependencyFromCell(ILinker source, Cache sourceDependency, ILinker target, Cache targetDependency)
        {
            SetupUnidirectional(source, sourceDependency, target, targetDependency);
        }

        protected override Cache Create(ILinker source)
        {
            Cache dependency = new Cache();

            // A linker without an editor element gets an empty cache, so its handlers have nothing
            // to apply.
            if (source.EditorElement != null)
            {
                foreach (IDynamic @dynamic in source.EditorElement.OnEditingEnded.Values)
                {
                    IDynamicMapAction action = Factory.Create(source, @dynamic);

                    // The factory returns null for dynamics it has no action for; those are
                    // dropped.
                    if (action != null)
                    {
                        dependency.Actions.Add(action);
                    }
                }
            }

            return dependency;
        }

        public override void SelfResolve(ILinker source)
        {
            // nothing to do here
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
            List<IDynamicMapAction> linkActions = CellMap[linker].Actions;

            // Before the cell is detached, its AiResponseInvalidator actions are applied once,
            // with an empty linker stack and no row-only filter.
            foreach (AiResponseInvalidatorAction action in linkActions.OfType<AiResponseInvalidatorAction>())
            {
                action.Apply(new Stack<string>(), false);
            }
            // Drops this cell's actions from the OtherActionsToExecute list of every field cache,
            // so later field edits no longer run them.
            FieldMap.Values.ForEach(c => c.OtherActionsToExecute.RemoveRange(linkActions));
            linker.EditingEnded -= HandleCellLinkerEditingEnded;
        }


        private void HandleFieldLinkerEditingEnded(ILinker linker, Stack<string> triggeredLinkers, bool shouldOnlyTriggerRowDependentLinkers, bool shouldOnlyTriggerVisualDynamics)
        {
            // One flag covers the whole event: if any own or attached action needs confirmation,
            // the whole run waits for the answer.
            if (FieldMap[linker].Actions.Any(o => o.IsAdminConfirmationNeededToApply()) ||
                FieldMap[linker].OtherActionsToExecute.Any(o => o.IsAdminConfirmationNeededToApply()))
            {
                // The applying state and the snapshot are set before asking, so the cancel
                // callback can stop applying and restore the previous value.
                linker.StartApplyingLinker();
                linker.SnapshotValue();
                linker.RequestPermissionToClearTable(HandleConfirmationClear, HandleCancellationClear);
            }
            else
            {
                InternalTriggerFieldDynamics();
            }

            void HandleConfirmationClear(string reason)
            {
                InternalTriggerFieldDynamics(reason);
                linker.StopApplyingLinker();
                // SaveErasedRows receives the "Display" property of the serialized value when
                // there is one, otherwise the raw serialized value.
                string value = PeakSerializer.GetValue<string>("Display", linker.SerializedValue) ?? linker.SerializedValue;
                linker.SaveErasedRows?.Execute(value);
            }
            void HandleCancellationClear()
            {
                linker.StopApplyingLinker();
                linker.RestoreToSnapshotValue();
            }
            void InternalTriggerFieldDynamics(string reason = null)
            {
                // A new suppression dictionary is made for each event, so suppression never
                // carries over to the next edit.
                Dictionary<string, List<string>> shouldStopActionsOfTypeOnTargetIds = new();
                FieldMap[linker].Actions.ForEach(action => ApplyActionsIfNeeded(action, shouldStopActionsOfTypeOnTargetIds, triggeredLinkers, shouldOnlyTriggerRowDependentLinkers, shouldOnlyTriggerVisualDynamics, reason));
                // Attached actions run after the linker's own actions and never receive the
                // confirmation reason.
                FieldMap[linker].OtherActionsToExecute.ForEach(action => ApplyActionsIfNeeded(action, shouldStopActionsOfTypeOnTargetIds, triggeredLinkers, shouldOnlyTriggerRowDependentLinkers, shouldOnlyTriggerVisualDynamics));
                linker.DynamicActionsCallback?.Execute();
            }
        }

        private void HandleCellLinkerEditingEnded(ILinker linker, Stack<string> triggeredLinkers, bool shouldOnlyTriggerRowDependentLinkers, bool shouldOnlyTriggerVisualDynamics)
        {
            // Cells ask for no confirmation, so every action runs at once with a null reason.
            Dictionary<string, List<string>> shouldStopActionsOfTypeOnTargetIds = new();
            CellMap[linker].Actions.ForEach(action => ApplyActionsIfNeeded(action, shouldStopActionsOfTypeOnTargetIds, triggeredLinkers, shouldOnlyTriggerRowDependentLinkers, shouldOnlyTriggerVisualDynamics));
            CellMap[linker].OtherActionsToExecute.ForEach(action => ApplyActionsIfNeeded(action, shouldStopActionsOfTypeOnTargetIds, triggeredLinkers, shouldOnlyTriggerRowDependentLinkers, shouldOnlyTriggerVisualDynamics));
            linker.DynamicActionsCallback?.Execute();
        }

        /// <summary>
        /// Skips the action if an earlier action of the same runtime type in this event has
        /// suppressed its target id. For example, if a first TableFillerAction on table "T" ends
        /// with ShouldStopActionsOfSameType set, "T" is recorded under the TableFillerAction type
        /// name, and a second TableFillerAction on "T" in the same event returns here.
        /// </summary>
        private void ApplyActionsIfNeeded(IDynamicMapAction dynamicMapAction, Dictionary<string, List<string>> shouldStopActionsOfTypeOnTargetIds, Stack<string> triggeredLinkers, bool shouldOnlyTriggerRowDependentLinkers, bool shouldOnlyTriggerVisualDynamics, string reason = null)
        {
            if (shouldStopActionsOfTypeOnTargetIds.TryGetValue(dynamicMapAction.GetType().ToString(), out List<string> targetIdsToExclude) &&
                targetIdsToExclude.Contains(dynamicMapAction.GetTargetId()))
            {
                return;
            }

            // Visual-only mode wins over row-dependent mode. It applies only HiddenChangerAction,
            // while row-dependent mode applies only ValueChangerFromComboAction. Both pass a null
            // reason.
            if (shouldOnlyTriggerVisualDynamics)
            {
                if (dynamicMapAction is HiddenChangerAction)
                {
                    dynamicMapAction.Apply(triggeredLinkers, shouldOnlyTriggerRowDependentLinkers, null);
                }
            }
            else if (shouldOnlyTriggerRowDependentLinkers)
            {
                if (dynamicMapAction is ValueChangerFromComboAction)
                {
                    dynamicMapAction.Apply(triggeredLinkers, shouldOnlyTriggerRowDependentLinkers, null);
                }
            }
            else
            {
                dynamicMapAction.Apply(triggeredLinkers, shouldOnlyTriggerRowDependentLinkers, reason);
            }
            // The flag is read even when the filter did not apply the action. It is reset so that
            // the next event starts without suppression.
            if (dynamicMapAction.ShouldStopActionsOfSameType)
            {
                dynamicMapAction.ShouldStopActionsOfSameType = false;
                if (!shouldStopActionsOfTypeOnTargetIds.TryGetValue(dynamicMapAction.GetType().ToString(), out targetIdsToExclude))
                {
                    targetIdsToExclude = new List<string>();
                    shouldStopActionsOfTypeOnTargetIds.Add(dynamicMapAction.GetType().ToString(), targetIdsToExclude);
                }
                targetIdsToExclude.Add(dynamicMapAction.GetTargetId());
            }
        }

        /// <summary>
        /// Actions holds the actions built from this linker's own dynamics. OtherActionsToExecute
        /// holds actions from other linkers whose Setup accepted this linker.
        /// </summary>
        public class Cache
        {
            public Cache()
            {
                Actions = new List<IDynamicMapAction>();
                OtherActionsToExecute = new List<IDynamicMapAction>();
            }

            public List<IDynamicMapAction> Actions { get; private set; }

            public List<IDynamicMapAction> OtherActionsToExecute { get; private set; }
        }
    }
}
