/*
 * Copies one linker's value into another when an optional condition holds, converting it to
 * display text if the two editor types differ. The constructor's linker triggers the condition.
 * Setup binds the destination and copied linkers by the ValueCopier ids and records each linker
 * the condition depends on. Apply evaluates the condition through the Validator with this object
 * as the value source, builds the value, assigns it to the destination, and refreshes the
 * destination along the linker stack.
 */
using System;
using System.Collections.Generic;
using Obberio.Models.Dynamic;
using Obberio.Models.EditorElements;
using Obberio.Models;
using static Obberio.Models.Validator;
using Obberio.Rendering.Converters;
using Obberio.Rendering.ModelLinkers;
using Peak.Tools;
using UIUtilities;
using UIUtilities.Editors.Models;

namespace Obberio.Rendering.Dynamic
{
    public class ValueCopierAction : IDynamicMapAction, IValueGetter
    {
        public ValueCopierAction(ILinker linker, ValueCopier copier)
        {
            CopyConditionTriggerLinker = linker;
            ValueCopier = copier;
        }

        private ValueCopier ValueCopier { get; set; }
        private ILinker CopyDestinationLinker { get; set; }
        private ILinker CopiedTargetLinker { get; set; }
        private ILinker CopyConditionTriggerLinker { get; set; }
        public bool ShouldStopActionsOfSameType { get; set; }
        private Dictionary<string, ILinker> DependsOn { get; } = new Dictionary<string, ILinker>();
        public string GetTargetId()
        {
            return CopyDestinationLinker?.GetTarget().Id;
        }

        public bool IsAdminConfirmationNeededToApply()
        {
            return false;
        }

        public void Apply(Stack<string> linkerStack, bool shouldOnlyTriggerRowDependentLinkers, string reason = null)
        {
            // Apply does nothing until Setup has bound both linkers and both have editor elements.
            if (CopyDestinationLinker == null || CopyDestinationLinker.EditorElement == null || CopiedTargetLinker == null ||
                CopiedTargetLinker.EditorElement == null)
                return;
            
            if (ValueCopier.Condition != null &&
                !Validator.Instance.RunCondition(CopyConditionTriggerLinker.Id, ValueCopier.Condition, false, this, true))
                return;

            string valueToCopy;
            // The serialized value is copied verbatim only when both editor elements have exactly
            // the same runtime type. Otherwise it is rendered per source linker type.
            if (CopiedTargetLinker.EditorElement.GetType() == CopyDestinationLinker.EditorElement.GetType())
                valueToCopy = CopiedTargetLinker.SerializedValue;
            else
            {
                switch (CopiedTargetLinker)
                {
                    // A signature is copied as an empty string rather than its data.
                    case Linker<SignatureModel>:
                        valueToCopy = string.Empty;
                        break;
                    case Linker<ComboModel> combo:
                        valueToCopy = ComboFormatter.GetStringValue(combo.Value);
                        break;
                    case Linker<ListComboModel> listLinker:
                        // A list combo copies its display text, or null when it has no value.
                        valueToCopy = listLinker.Value?.Display;
                        break;
                    case Linker<DateTimeNA> dateTimeLinker:
                        // NA or null dates are passed through unformatted.
                        if (dateTimeLinker.SerializedValue.IsNA() || dateTimeLinker.SerializedValue == null)
                        {
                            valueToCopy = CopiedTargetLinker.SerializedValue;
                            break;
                        }

                        // The format follows the source editor. DateAndTime gives date and time,
                        // Time gives time only, JulianDate gives a Julian date with its WithYear
                        // option, and any other type, such as Date, gives a date only.
                        switch (CopiedTargetLinker.EditorElement)
                        {
                            case DateAndTime:
                                valueToCopy = dateTimeLinker.Value.Date.GetFormattedDateTimeValue();
                                break;
                            case Time:
                                valueToCopy = dateTimeLinker.Value.Date.GetFormattedTimeValue();
                                break;
                            case JulianDate julianDate:
                                valueToCopy = dateTimeLinker.Value.Date.GetFormattedJulianDateValue(julianDate.WithYear);
                                break;
                            default:
                                valueToCopy = dateTimeLinker.Value.Date.GetFormattedDateValue();
                                break;
                        }
                        break;
                    default:
                        valueToCopy = CopiedTargetLinker.SerializedValue;
                        break;
                }
            }

            // The setter can throw ConverterException when the destination cannot take the value.
            // The rejected value then goes to HandleValueChangedCrashed, and no refresh follows.
            try
            {
                CopyDestinationLinker.SerializedValue = valueToCopy;
            }
            catch (ConverterException)
            {
                CopyConditionTriggerLinker.IsLinkerTriggered();
                CopyDestinationLinker.HandleValueChangedCrashed(valueToCopy,null);
                return;
            }

            // IsLinkerTriggered is called on the trigger linker on both the success and failure
            // paths.
            CopyConditionTriggerLinker.IsLinkerTriggered();
            CopyDestinationLinker.RefreshValue(linkerStack, shouldOnlyTriggerRowDependentLinkers, false);
        }

        /// <summary>
        /// Each slot keeps its first match. One linker can fill both slots if the ids are equal.
        /// Only condition dependencies return true, and a duplicate dependent id would make
        /// DependsOn.Add throw.
        /// </summary>
        public bool Setup(ILinker linker)
        {
            bool shouldBeDependent = false;
            if (CopyDestinationLinker == null && ValueCopier.CopyDestinationId == linker.Id)
            {
                CopyDestinationLinker = linker;
            }
                
            if (CopiedTargetLinker == null && ValueCopier.CopiedTargetId == linker.Id)
            {
                CopiedTargetLinker = linker;
            }

            if (ValueCopier.Condition != null && ValueCopier.Condition.DependentIds.Contains(linker.Id))
            {
                DependsOn.Add(linker.Id, linker);
                shouldBeDependent = true;
            }
            
            return shouldBeDependent;
        }

        /// <summary>
        /// The trigger linker's id is checked first, then the dependencies. Unknown ids give null.
        /// </summary>
        string IValueGetter.GetStringValueOf(string id)
        {
            if (CopyConditionTriggerLinker.Id == id)
            {
                return CopyConditionTriggerLinker.SerializedValue;
            }
            
            if (DependsOn.ContainsKey(id))
            {
                return DependsOn[id].SerializedValue;
            }

            return null;
        }

    }
}
