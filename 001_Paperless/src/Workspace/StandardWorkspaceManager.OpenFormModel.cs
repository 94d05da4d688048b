using System;
using Obberio.Draft;
using Obberio.Models;
using UIUtilities;

namespace Obberio.Workspace;

public partial class StandardWorkspaceManager
{
    private void OpenFormModel(FormModel formModel, DraftController? draftController, bool canDiscard, bool animated, Action<FormController>? callback, Action? exceptionCallback)
    {
        UIThreadHandler.Post(() =>
        {
            var formModelLite = FormModelLite.FromFormModel(formModel);
            var formController = Workspace.CurrentSection.GetFormControllerFromModel(new WorkspaceModel(formModelLite, formModel));

            if (formController == null)
            {
                OpenOutsider(formModelLite, formModel, draftController, animated, false, canDiscard, callback, exceptionCallback);
                return;
            }

            formController.Model.FormModel = formModel;
            formController.Model.DraftController = draftController;

            Workspace.CurrentSection.FocusOn(formController, () => Workspace.CurrentSection.OpenItem(formController, animated, canDiscard, callback, exceptionCallback), animated);
        });
    }
}
