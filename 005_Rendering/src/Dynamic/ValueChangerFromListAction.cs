/*
 * Copies a value from an equalized list into a target form field, based on the list selection held
 * by a source linker. Setup is offered candidate linkers and keeps the first whose id matches the
 * changer's form target id; until that happens, Apply does nothing. Apply reads the source's list
 * id and key and finds the list row whose key column equals that key. It takes that row's cell for
 * the changer's list target id and writes it, with any translations, to the target before
 * refreshing it.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Obberio.Models.Dynamic;
using Obberio.Models.EditorElements;
using Obberio.Rendering.Converters;
using Obberio.Rendering.ModelLinkers;
using UIUtilities.Editors.Models;

namespace Obberio.Rendering.Dynamic;

public class ValueChangerFromListAction : IDynamicMapAction
{
    public ValueChangerFromListAction(ILinker source, ValueChangerFromList changer, 
        IDynamicOperator dynamicOperator, IEqualizedListProvider equalizedListProvider)
    {
        Source = source;
        Changer = changer;
        DynamicOperator = dynamicOperator;
        EqualizedListProvider = equalizedListProvider;
    }

    private IEqualizedListProvider EqualizedListProvider { get; set; }
    private IDynamicOperator DynamicOperator { get; set; }
    private ValueChangerFromList Changer { get; set; }
    private ILinker Source { get; set; }
    /// <summary>
    /// Null until Setup binds a matching linker.
    /// </summary>
    private ILinker Target { get; set; }

    /// <summary>
    /// Defaults to false; nothing in this class sets it.
    /// </summary>
    public bool ShouldStopActionsOfSameType { get; set; } = false;

    public string GetTargetId()
    {
        // Returns null while no target is bound.
        return this.Target?.GetTarget().Id;
    }

    public bool IsAdminConfirmationNeededToApply()
    {
        return false;
    }

    public void Apply(Stack<string> linkerStack, bool shouldOnlyTriggerRowDependentLinkers, string reason = null)
    {
        // Apply can run only after Setup has bound a target that has an editor element.
        if (this.Target == null || this.Target.EditorElement == null)
        {
            return;
        }

        string listId = null;
        string listKey = null;
        string output = null;
        Dictionary<string, string> outputTranslations = new Dictionary<string, string>();
        
        // This call sits outside the try below, so a ConverterException raised here is not handled
        // and leaves Apply.
        var listValue = ConverterManager.Convert<ListComboModel>(Source.SerializedValue);

        if (listValue != null)
        {
            listId = listValue.ListId;
            listKey = listValue.Key;
        }

        // Both id and key must be non-empty; otherwise output stays null and the target is left
        // untouched.
        if (!string.IsNullOrEmpty(listId) && !string.IsNullOrEmpty(listKey))
        {
            var list = EqualizedListProvider.GetList(listId);

            if (list != null)
            {
                // The id of the key column comes from the operator, not from the list itself.
                var listKeyid = DynamicOperator.GetListKeyIdOf(Source.Id);

                // Takes the first row in Content whose key column equals the selected key. For
                // example, key "B" matches the row {keyId: "B", target: "x"}, which gives output
                // "x".
                var rows =
                    list.Content.Select(x => x.Value)
                        .FirstOrDefault(i => i.ContainsKey(listKeyid) && i[listKeyid] == listKey);

                if (rows != null && rows.ContainsKey(Changer.ListTargetId))
                {
                    output = rows[Changer.ListTargetId];
                    
                    // Handle translations
                    list.Translations.TryGetValue(output, out var translations);
                    // When output has no translations entry, TryGetValue leaves translations null,
                    // so outputTranslations becomes null; the check below allows for that.
                    outputTranslations = translations;
                }
            }
        }

        if (output != null)
        {
            try
            {
                // When DynamicHelper reports a default form of output for this element, that form
                // is stored instead of the raw list text.
                if (DynamicHelper.TranslateEditorElementToDefault(Target.EditorElement, output, out var defaultValue))
                {
                    Target.SerializedValue = defaultValue;
                }
                else
                {
                    Target.SerializedValue = output;
                }
                
                // Set translations if any and if Target is a readonly Text from Report model
                if (outputTranslations != null && outputTranslations.Any() && Target.EditorElement.ReadOnly 
                                                                          && Target.EditorElement is Text)
                {
                    Target.TranslatedValues = 
                        outputTranslations;
                    Target.ResetInitialValue();
                    
                    // Need to change version cause this version add new Z tag to text equalized list which will causes crash if it used in version before. 
                    if (Target.Model.FormModelVersion < 46)
                    {
                        // The model and the operator are both raised to 46, and models already at
                        // 46 or higher are left as they are.
                        Target.Model.FormModelVersion = 46;
                        DynamicOperator.UpgradeFormModelVersion(46.ToString());
                    }
                }
            }
            catch (ConverterException e)
            {
                // Dictionary.Add throws if one of these keys is already in Context, which would
                // replace this exception with a new one.
                e.Context.Add("ListEditor", Obberio.Models.Target.Convert(Source.GetTarget()));
                e.Context.Add("ListId", listId);
                e.Context.Add("ListKey", listKey);
                
                // IsLinkerTriggered runs on both the failure path and the success path, but the
                // failure path returns before RefreshValue is called.
                Source.IsLinkerTriggered();
                // The target receives the output that could not be applied.
                Target.HandleValueChangedCrashed(output);
                return;
            }

            Source.IsLinkerTriggered();
            // The linker stack and the row-dependent flag are passed through unchanged to the
            // target's refresh.
            Target.RefreshValue(linkerStack, shouldOnlyTriggerRowDependentLinkers);
        }
    }

    /// <summary>
    /// Binds the first linker whose id equals FormTargetId and ignores any later match; it returns
    /// false in every case.
    /// </summary>
    public bool Setup(ILinker linker)
    {
        if (this.Target == null && Changer.FormTargetId == linker.Id)
        {
            this.Target = linker;
        }

        return false;
    }
}
