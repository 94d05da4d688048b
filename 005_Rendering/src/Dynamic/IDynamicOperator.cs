/*
 * Operations that dynamic map actions perform on the rendered form. These cover table contents
 * with optional translations, the visibility and validation of targets, and the linking of
 * elements to lists. They also cover user confirmation and raising the saved form model version.
 * ValueChangerFromListAction uses it to find a list's key column and to raise the version after
 * setting translated text.
 */
using System;
using System.Collections.Generic;
using UIUtilities.Editors.Models;


using Obberio.Models;

namespace Obberio.Rendering.Dynamic;

public interface IDynamicOperator
{
    void ClearTable(string tableId, string reason = null);
    
    void SetTableFilled(string tableId);
    
    bool HasTableChanges(string tableId);
    
    void AddRow(string tableId, Dictionary<string, string> cells,
        Dictionary<string, Dictionary<string, string>> cellsTranslations = null);

    void AddRowGroup(string tableId, string rowGroupCaption, IList<Dictionary<string, string>> rows, int depth,
        Dictionary<string, Dictionary<string, string>> translationsFromList,
        Dictionary<string, string> translatedCaptions = null);

    void Hide(Target target);

    void Unhide(Target target);
    
    void Validate(string targetId);
    
    void SetListIdTo(string targetId, string listId);
    
    /// <summary>
    /// Returns the id of a key element in the list linked to the element whose id is passed
    /// </summary>
    /// <param name="targetId"></param>
    /// <returns></returns>
    string GetListKeyIdOf(string targetId);

    void ShowConfirm(string message, Action confirmAction);

    /// <summary>
    /// The version is passed as text; ValueChangerFromListAction sends "46".
    /// </summary>
    void UpgradeFormModelVersion(string formModelVersionToSave);
}
