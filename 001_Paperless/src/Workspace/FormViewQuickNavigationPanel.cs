/*
 * Ties a quick-navigation panel to whichever FormView is current. Each action calls the supplied
 * getter when it runs, so after a screen change the panel acts on the new view without being
 * rebuilt. HandleFormViewChanged shows the button only if the current view has visible headers or
 * table row groups, and hides it otherwise.
 */
using System;
using System.Windows;
using Peak.Tools;
using Obberio.Rendering;
using UIUtilities;

namespace Obberio.Workspace
{
    public class FormViewQuickNavigationPanel : QuickNavigationPanel
    {
        public FormViewQuickNavigationPanel(Func<FormView> getCurrentFormView)
        {
            GetCurrentFormView = getCurrentFormView;
            GetQuickLinkInfosAction = () => GetCurrentFormView.Execute().GetQuickLinkInfos();
            ScrollToQuickLinkAction = (element) => GetCurrentFormView.Execute().ScrollToElement(element);

            ScrollToTopAction = () => GetCurrentFormView.Execute().AnimateScrollToTop();
        }

        private Func<FormView> GetCurrentFormView { get; set; }

        /// <summary>
        /// Handle changes in FormView - called by the WorkspaceController when the user change screens
        /// </summary>
        public void HandleFormViewChanged()
        {
            if (GetCurrentFormView().HasVisibleHeadersOrTableRowgroups())
            {
                ShowButton();
                return;
            }
            HideButton();
        }
    }
}
