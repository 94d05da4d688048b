/*
 * Hides or unhides one target element according to a HiddenChanger's function and optional
 * condition. Setup binds the first linker with the changer's target id and records each linker
 * that the condition depends on, returning true for those. Apply evaluates the condition through
 * the shared Validator, passing this object as the value source. The source's own value and the
 * recorded dependencies answer id lookups through GetStringValueOf.
 */
using System.Collections.Generic;
using Obberio.Models.Dynamic;
using Obberio.Models;
using static Obberio.Models.Validator;
using Obberio.Rendering.ModelLinkers;
using System.Linq;

namespace Obberio.Rendering.Dynamic
{
    public class HiddenChangerAction : IDynamicMapAction, IValueGetter
    {

        public HiddenChangerAction(ILinker source, HiddenChanger changer, IDynamicOperator dynamicOperator)
        {
            Source = source;
            Changer = changer;
            DynamicOperator = dynamicOperator;
        }

        private HiddenChanger Changer { get; set; }
        private ILinker Source { get; set; }
        private ILinker Target { get; set; }
        private IDynamicOperator DynamicOperator { get; set; }
        
        private Dictionary<string, ILinker> DependsOn { get; set; } = new Dictionary<string, ILinker>();
        public bool ShouldStopActionsOfSameType { get; set; }
        public string GetTargetId()
        {
            return Target?.GetTarget().Id;
        }

        public bool IsAdminConfirmationNeededToApply()
        {
            return false;
        }

        public void Apply(Stack<string> linkerStack, bool shouldOnlyTriggerRowDependentLinkers, string reason = null)
        {
            if (Target == null)
                return;
            
            // If the condition fails, only UnhideWithHiddenModifier acts, by hiding the target.
            // Hide and the other functions then do nothing at all.
            if (Changer.Condition != null && !Validator.Instance.RunCondition(Source.Id, Changer.Condition, false, this, true) )
            {
                if (Changer.HideFunction == HideFunction.UnhideWithHiddenModifier)
                {
                    DynamicOperator.Hide(Target.GetTarget());
                }
                
                return;
            }
            
            if (Changer.HideFunction == HideFunction.Hide)
            {
                DynamicOperator.Hide(Target.GetTarget());

                return;
            }
            
            // When the condition holds or there is none, every function except Hide unhides the
            // target and then revalidates it.
            DynamicOperator.Unhide(Target.GetTarget());
            DynamicOperator.Validate(Target.Id);
            if (Changer.HideFunction == HideFunction.UnhideWithHiddenModifier)
            {
                // Nothing in this class resets the flag to false. Once set, it stays set for later
                // Apply calls.
                ShouldStopActionsOfSameType = true;
            }
        }

        public bool Setup(ILinker linker)
        {
            bool shouldBeDependent = false;
            if (Target == null && Changer.TargetId == linker.Id)
            {
                Target = linker;
            }

            if (Changer.Condition != null && Changer.Condition.DependentIds.Contains(linker.Id))
            {
                // Dictionary.Add throws on a duplicate key, so each dependent id must reach Setup
                // only once.
                DependsOn.Add(linker.Id, linker);
                shouldBeDependent = true;
            }

            return shouldBeDependent;
        }

        /// <summary>
        /// The source id is checked first, then the condition's dependencies. Any other id yields
        /// null.
        /// </summary>
        string IValueGetter.GetStringValueOf(string id)
        {
            if (Source.Id == id)
            {
                return Source.SerializedValue;
            }
            
            if (DependsOn.ContainsKey(id))
            {
                return DependsOn[id].SerializedValue;
            }

            return null;
        }
    }
}
