/*
 * Marks AI discussions on a target linker as invalidated by a configured caption when their
 * display question matches, then raises change notifications. Setup is called once per linker: the
 * first linker whose id equals the invalidator's target id becomes Target, and later linkers with
 * that same id are collected in Targets. Apply reads Target's discussions, or, when those are
 * null, the discussions of every collected linker that has one. Notifications fire only if a
 * caption was actually added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obberio.Models.Dynamic;
using Obberio.Rendering.ModelLinkers;
using Peak.Tools;

namespace Obberio.Rendering.Dynamic
{
    public class AiResponseInvalidatorAction : IDynamicMapAction
    {

        /// <summary>
        /// Extra linkers sharing Target's id. They supply discussions when Target has none, and
        /// each is notified on change.
        /// </summary>
        private List<ILinker> Targets { get; set; } = new List<ILinker>();

        public AiResponseInvalidatorAction(ILinker source, AiResponseInvalidator aiResponseInvalidator)
        {
            Source = source;
            AiResponseInvalidator = aiResponseInvalidator;
        }

        public ILinker Source { get; }
        public ILinker Target { get; set; }
        private AiResponseInvalidator AiResponseInvalidator { get; }
        public bool ShouldStopActionsOfSameType { get; set; }

        public void Apply(Stack<string> linkerStack, bool shouldOnlyTriggerRowDependentLinkers, string reason = null)
        {
            if (Target == null)
                return;

            var hadChange = false;
            // The ?? fallback is taken only when Target.AiDiscussions is null. An empty list is
            // used as is, so nothing is then read from Targets.
            foreach (var aiDiscussion in Target.AiDiscussions ??
                Targets.Where(target => target.HasAiDiscussion).SelectMany(target => target.AiDiscussions))
            {
                if (aiDiscussion.DisplayQuestion != AiResponseInvalidator.DisplayQuestion)
                    continue;

                // A null list is skipped. The Contains guard keeps each caption at most once, so a
                // repeated Apply with nothing new leaves hadChange false and raises no events.
                if (aiDiscussion.InvalidatedTargets != null && !aiDiscussion.InvalidatedTargets.Contains(AiResponseInvalidator.Caption))
                {
                    hadChange = true;
                    aiDiscussion.InvalidatedTargets.Add(AiResponseInvalidator.Caption);
                }
                if (aiDiscussion.InvalidatedTargetsWhileAskingAi != null && !aiDiscussion.InvalidatedTargetsWhileAskingAi.Contains(AiResponseInvalidator.Caption))
                {
                    hadChange = true;
                    aiDiscussion.InvalidatedTargetsWhileAskingAi.Add(AiResponseInvalidator.Caption);
                }
            }

            if (hadChange)
            {
                Target.TriggerAiDiscussionsChanged();
                Targets.ForEach(target => target.TriggerAiDiscussionsChanged());
            }
        }

        public string GetTargetId()
        {
            return AiResponseInvalidator.TargetId;
        }

        public bool IsAdminConfirmationNeededToApply()
        {
            return false;
        }

        /// <summary>
        /// Matches by id only and always returns false. A linker is added to Targets only while
        /// Target is already set and has the same id.
        /// </summary>
        public bool Setup(ILinker linker)
        {
            if (Target == null && AiResponseInvalidator.TargetId == linker.Id)
            {
                Target = linker;
            }
            else if (Target?.Id == linker.Id && AiResponseInvalidator.TargetId == linker.Id)
            {
                Targets.Add(linker);
            }

            return false;
        }
    }
}
