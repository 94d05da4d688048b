/*
 * A key-caption entry with a Selected flag that multi-select editors toggle.
 */
using UIUtilities.Workspace;

namespace UIUtilities.Editors
{
    public class Choice : KeyCaptionModel
    {
        public bool Selected { get; set; }
    }
}
