/*
 * Points a target element at another list id, built from a fixed prefix followed by the source
 * linker's serialized value; it never needs confirmation and never attaches to other linkers.
 */
namespace Obberio.Rendering.Dynamic
{
    using System.Collections.Generic;
    using Obberio.Models.Dynamic;
    using Obberio.Rendering.ModelLinkers;

    public class ListIdChangerAction : IDynamicMapAction
    {
        public ListIdChangerAction(ILinker source, ListIdChanger changer, IDynamicOperator dynamicOperator)
        {
            Source = source;
            Changer = changer;
            DynamicOperator = dynamicOperator;
        }

        private ILinker Source { get; set; }

        private ListIdChanger Changer { get; set; }

        private IDynamicOperator DynamicOperator { get; set; }

        public bool ShouldStopActionsOfSameType { get; set; }

        public string GetTargetId()
        {
            return Changer.TargetId;
        }

        public bool IsAdminConfirmationNeededToApply()
        {
            return false;
        }

        /// <summary>
        /// For example, prefix "country_" with a serialized value "FR" sets the target's list id to
        /// "country_FR". A null value leaves only the prefix, because string concatenation treats
        /// null as empty.
        /// </summary>
        public void Apply(Stack<string> linkerStack, bool shouldOnlyTriggerRowDependentLinkers = false, string? reason = null)
        {
            DynamicOperator.SetListIdTo(Changer.TargetId, Changer.ListPrefix + Source.SerializedValue);
        }

        public bool Setup(ILinker linker)
        {
            return false;
        }
    }
}
