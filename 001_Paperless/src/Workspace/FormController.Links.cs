using System;
using System.Windows;
using System.Windows.Controls;
using Obberio.Draft;
using Obberio.Models;
using ParkFramework;
using Peak.Tools;
using UIUtilities;
using UIUtilities.Optimization;

namespace Obberio.Workspace
{
    public partial class FormController : IDisposable, ICyclable<WorkspaceModel>
    {
        private static class LinkConstants
        {
            public const double LinkAnimationDuration = 0.3;
        }

        public void Cycle(WorkspaceModel model, int index, bool refreshVisuals = true)
        {
            Model = model;
            Index = index;

            if (refreshVisuals)
            {
                FormCard.Refresh();
            }
        }

        public void RemoveFromSuperview()
        {
            if (FormCard?.Parent is Panel parent)
            {
                parent.Children.Remove(FormCard);
            }
        }

        private void HandleLinkSelected(FormModelLite modelLite, FormModel model, DraftController draftController, Action callback, Action exceptionCallback)
        {
            var user = ApplicationProvider.Instance.CurrentWorkspaceManager.User;
            var previousLinkManager = CurrentLinkManager;
            FormViewManager linkManager;

            try
            {
                if (previousLinkManager == null)
                {
                    FormView.ResignTagContainer();
                }
                else
                {
                    SaveLinkedForm();
                }

                linkManager = new FormViewManager(modelLite, model, draftController, user.Permissions[UserPermissions.CanLinkDocuments], true, ReadOnly, false, false, Id, false);
            }
            catch (Exception exception)
            {
                Park.Log($"The form link [{modelLite.Name}] could not be opened, id :[{modelLite.Id}]", exception);
                exceptionCallback.Execute();
                return;
            }

            Park.Log($"Opening the form link [{modelLite.Name}], id :[{modelLite.Id}]");

            var previousView = CurrentFormView;
            CurrentLinkManager = linkManager;

            if (QuickNavigationPanel != null)
            {
                linkManager.View.HandleVisualElementVisibilityChanged += QuickNavigationPanel.HandleFormViewChanged;
            }

            CloseButton.BasicButton.Icon = Fa.Solid.Arrowleft;
            ArchiveButton?.BasicButton.ChangeButtonState(false);

            linkManager.View.Visibility = Visibility.Collapsed;
            View.AddChild(linkManager.View);

            WpfAnimation.AnimateVisibility(LinkConstants.LinkAnimationDuration, previousView, Visibility.Collapsed);
            WpfAnimation.AnimateVisibility(LinkConstants.LinkAnimationDuration, linkManager.View, Visibility.Visible, () =>
            {
                if (previousLinkManager != null)
                {
                    View.Children.Remove(previousView);
                    previousLinkManager.SafeDispose();
                }

                QuickNavigationPanel?.HandleFormViewChanged();
                callback.Execute();
            });
        }

        private void AnimateBackToOriginalForm(Action callback)
        {
            var linkManager = CurrentLinkManager;
            if (linkManager == null)
            {
                callback.Execute();
                return;
            }

            CurrentLinkManager = null;
            var linkView = linkManager.View;

            WpfAnimation.AnimateVisibility(LinkConstants.LinkAnimationDuration, linkView, Visibility.Collapsed);
            WpfAnimation.AnimateVisibility(LinkConstants.LinkAnimationDuration, FormView, Visibility.Visible, () =>
            {
                View.Children.Remove(linkView);
                linkManager.SafeDispose();

                QuickNavigationPanel?.HandleFormViewChanged();
                callback.Execute();
            });
        }
    }
}
