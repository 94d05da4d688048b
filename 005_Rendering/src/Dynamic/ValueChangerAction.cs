/*
 * Copies a value into a target linker according to a value changer, optionally gated by a
 * condition. The constructor and Setup bind the target, the output linker and the condition's
 * dependencies as linkers are offered one at a time. Apply then picks the output: the current
 * time, another linker's value or the changer's fixed string. It writes that output to the target
 * and refreshes it. The class also answers the validator's value lookups for the condition from
 * the source and the collected dependencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obberio.Models.Dynamic;
using Obberio.Models.EditorElements;
using Obberio.Rendering.Converters;
using Obberio.Rendering.ModelLinkers;
using UIUtilities.Editors.Models;

namespace Obberio.Rendering.Dynamic;

public class ValueChangerAction : IDynamicMapAction, Obberio.Models.Validator.IValueGetter
{
    public ValueChangerAction(ILinker source, ValueChanger changer)
    {
        Source = source;
        Changer = changer;

        // When the changer reads its output from the source's own id, the source is bound as
        // output linker here, so Setup need not be offered it.
        if (Changer.OutputFunction == OutputFunction.None && Changer.OutputFrom == Source.Id)
        {
            OutputLinker = Source;
        }
    }

    private ValueChanger Changer { get; set; }
    private ILinker Source { get; set; }
    private ILinker Target { get; set; }
    private ILinker OutputLinker { get; set; }
    private Dictionary<string, ILinker> DependsOn { get; set; } = new();

    public bool ShouldStopActionsOfSameType { get; set; } = false;

    public string GetTargetId()
    {
        return this.Target?.GetTarget().Id;
    }

    public bool IsAdminConfirmationNeededToApply()
    {
        return false;
    }

    public void Apply(Stack<string> linkerStack, bool shouldOnlyTriggerRowDependentLinkers, string reason = null)
    {
        // Apply does nothing until Setup has bound a target that has an editor element.
        if (this.Target == null || this.Target.EditorElement == null)
        {
            return;
        }

        // Passing this as the value getter makes condition ids resolve through GetStringValueOf.
        if (this.Changer.Condition != null && !Obberio.Models.Validator.Instance.RunCondition(this.Source.Id, this.Changer.Condition, false, this, true))
        {
            return;
        }

        var output = string.Empty;
        if (Changer.OutputFunction == OutputFunction.Now)
        {
            output = ConverterManager.Convert(new DateTimeNA(DateTimeOffset.Now));
        }
        else if (OutputLinker != null)
        {
            output = OutputLinker.SerializedValue;
        }
        else
        {
            output = this.Changer.Output;
        }

        // If the converter rejects the output, the target is told of the failed value and is not
        // refreshed; the source is marked triggered on both paths.
        try
        {
            this.Target.SerializedValue = output;
        }
        catch (ConverterException)
        {
            this.Source.IsLinkerTriggered();
            this.Target.HandleValueChangedCrashed(output);
            return;
        }

        this.Source.IsLinkerTriggered();
        this.Target.RefreshValue(linkerStack, shouldOnlyTriggerRowDependentLinkers);
    }

    string Obberio.Models.Validator.IValueGetter.GetStringValueOf(string id)
    {
        if (this.Source.Id == id)
        {
            return this.Source.SerializedValue;
        }

        if (DependsOn.ContainsKey(id))
        {
            return DependsOn[id].SerializedValue;
        }

        // Ids that are neither the source nor collected by Setup yield null.
        return null;
    }

    /// <summary>
    /// Returns true only when the linker becomes the output linker or a condition dependency; being
    /// bound as target alone returns false.
    /// </summary>
    public bool Setup(ILinker linker)
    {
        var changerDepth = false;
        if (this.Target == null && this.Changer.TargetId == linker.Id)
        {
            this.Target = linker;
        }

        if (Changer.OutputFunction == OutputFunction.None && OutputLinker == null && Changer.OutputFrom == linker.Id)
        {
            OutputLinker = linker;
            changerDepth = true;
        }

        if (Changer.Condition != null && Changer.Condition.DependentIds.Contains(linker.Id))
        {
            // Offering the same dependent id twice makes Dictionary.Add throw.
            DependsOn.Add(linker.Id, linker);
            changerDepth = true;
        }

        return changerDepth;
    }
}
