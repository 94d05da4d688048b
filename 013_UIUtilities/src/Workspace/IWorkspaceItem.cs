using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using UIUtilities.Workspace.MenuComponents;

namespace UIUtilities.Workspace
{
    /// <summary>
    /// The data shown by a workspace card: a name in several languages and tags to search on.
    /// </summary>
    public interface IWorkspaceModel
    {
        string Id { get; }
        string Name { get; set; }
        List<string> Tags { get; set; }
        Dictionary<string, string> NameTranslations { get; set; }
    }

    /// <summary>
    /// An item of a workspace section: a card in the list, and the view opened over the section when tapped.
    /// </summary>
    public interface IWorkspaceItem
    {
        string Id { get; }
        string Name { get; }
        Dictionary<string, string> NameTranslations { get; }
        IEnumerable<string> Tags { get; }
        Card CardView { get; }
        Grid View { get; }
        bool ArchiveOnClose { get; }
        bool DiscardOnClose { get; }
        bool SoftDeleteOnClose { get; }
        void SetMenuItemContainer(MenuItemContainer menuItemContainer);
        bool OnOpening(bool canDiscard);
        Task<bool> OnClosingAsync();
        ActionQueue EnqueueClosingAnimation(ActionQueue queue);
        void OnClosed();
    }

    public interface IWorkspaceItem<TModel> : IWorkspaceItem, IComparable<IWorkspaceItem<TModel>>
    {
        TModel Model { get; set; }
    }
}
