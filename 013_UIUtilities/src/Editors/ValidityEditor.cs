/*
 * Adds nothing to StateEditorRound, imported here under the alias StateEditorCell.
 */
using StateEditorCell = UIUtilities.Editors.StateEditorRound;

namespace UIUtilities.Editors
{
    public class ValidityEditor : StateEditorCell
    {
    }
}
