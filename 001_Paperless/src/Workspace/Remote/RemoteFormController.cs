/*
 * Opens a form from a remote database as a read-only workspace. The constructor wraps the form in
 * a WorkspaceModel marked read-only and disposed when closed, and keeps the database, company id
 * and credentials so the links view built later reads from the same remote source.
 */
using Peak.Tools;
using Obberio.Models;
using Obberio.Models.Link;

namespace Obberio.Workspace.Remote
{
    public class RemoteFormController : FormController
    {
        public RemoteFormController(ParkFramework.IParkDB database, FormModelLite formModelLite, FormModel model, string formModelCompanyId, IRefreshableCredentials refreshableCredentials) : base(new WorkspaceModel(formModelLite, model, true, true))
        {
            Database = database;
            FormModelCompanyId = formModelCompanyId;
            RefreshableCredentials = refreshableCredentials;
        }
        protected override bool ValidateRequirementOnOpen => true;

        private ParkFramework.IParkDB Database { get; set; }
        private string FormModelCompanyId { get; set; }
        private IRefreshableCredentials RefreshableCredentials { get; set; }
        /// <summary>
        /// The button also appears for forms with no form links when their external link folder
        /// holds anything.
        /// </summary>
        public override bool ShouldShowLinkButton => FormModel.ContainsFormLinks || !FormModel.ExternalLinkFolder.IsEmpty;

        protected override LinksView CreateLinksView()
        {
            return new RemoteLinkedFormsView(FormModel.FormLinks, FormModel.ExternalLinkFolder, Database, FormModelCompanyId, RefreshableCredentials);
        }
        public override FormViewManager GetFormViewManager(bool canDiscard)
        {
            return new FormViewManager(FormModelLite, FormModel, false, true, ReadOnly, ValidateRequirementOnOpen, canDiscard);
        }
    }
}
