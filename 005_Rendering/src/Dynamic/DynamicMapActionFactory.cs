/*
 * Turns a dynamic model into the matching map action, giving it the source linker and, for most
 * kinds, the shared dynamic operator and equalized list provider. Kinds it does not know yield
 * null, which DynamicMap.Create drops.
 */
namespace Obberio.Rendering.Dynamic
{
    using Obberio.Models.Dynamic;
    using Obberio.Rendering.ModelLinkers;

    public class DynamicMapActionFactory : IDynamicMapActionFactory
    {
        public DynamicMapActionFactory(IDynamicOperator dynamicOperator, IEqualizedListProvider equalizedListProvider)
        {
            DynamicOperator = dynamicOperator;
            EqualizedListProvider = equalizedListProvider;
        }

        private IDynamicOperator DynamicOperator { get; set; }

        private IEqualizedListProvider EqualizedListProvider { get; set; }

        public IDynamicMapAction Create(ILinker linker, IDynamic dynamic)
        {
            // Cases are tested top to bottom, and the first pattern that matches decides the
            // action type.
            switch (dynamic)
            {
                case AiResponseInvalidator invalidatorDynamic:
                    return new AiResponseInvalidatorAction(linker, invalidatorDynamic);
                case ValueCopier valueCopier:
                    return new ValueCopierAction(linker, valueCopier);
                case ValueChanger valueChanger:
                    return new ValueChangerAction(linker, valueChanger);
                case HiddenChanger hiddenChanger:
                    return new HiddenChangerAction(linker, hiddenChanger, DynamicOperator);
                // TableFiller and ListIdChanger produce an action only when the linker's target is
                // a field; on any other target their case is not taken.
                case TableFiller tableFiller when linker.GetTarget().IsField:
                    return new TableFillerAction(linker, tableFiller, DynamicOperator, EqualizedListProvider);
                case ListIdChanger listIdChanger when linker.GetTarget().IsField:
                    return new ListIdChangerAction(linker, listIdChanger, DynamicOperator);
                case ValueChangerFromList valueChangerFromList:
                    return new ValueChangerFromListAction(linker, valueChangerFromList, DynamicOperator, EqualizedListProvider);
                case ValueChangerFromCombo valueChangerFromCombo:
                    return new ValueChangerFromComboAction(linker, valueChangerFromCombo, DynamicOperator, EqualizedListProvider);
            }

            return null;
        }
    }
}
