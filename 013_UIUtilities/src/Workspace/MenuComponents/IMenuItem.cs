using System.Windows;
using System.Windows.Controls;

namespace UIUtilities.Workspace.MenuComponents
{
    /// <summary>
    /// An item of a workspace menu bar: its element, and the panel it opens below the bar if any.
    /// </summary>
    public interface IMenuItem
    {
        string Name { get; set; }
        bool Visible { get; set; }
        UIElement Element { get; }
        Panel SubMenuContent { get; }
    }
}
