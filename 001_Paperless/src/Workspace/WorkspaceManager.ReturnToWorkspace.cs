using System;
using Peak.Tools;
using UIUtilities;

namespace Obberio.Workspace;

public abstract partial class WorkspaceManager
{
    public virtual void ReturnToWorkspace(Action callback)
    {
        UIThreadHandler.Post(() =>
        {
            ActionQueue queue = new();

            if (Workspace.CurrentSection.SearchOpened)
            {
                queue.Enqueue(next => Workspace.CurrentSection.CloseSearch(next));
            }

            if (OpenedFormController != null && OpenedFormController.IsLinkOpened)
            {
                queue.Enqueue(next => OpenedFormController.LinksView.HandleBackToOriginalCardTapped(next));
            }

            if (Workspace.CurrentSection.ItemIsOpened)
            {
                queue.Enqueue(next => Workspace.CurrentSection.CloseItem(next));
            }

            ReturnToWorkspaceProtected(queue);

            queue.Enqueue(callback);
            queue.Run();
        });
    }

    public void HandleShuttingDown()
    {
        OpenedFormController?.HandleShuttingDown();
    }
}
