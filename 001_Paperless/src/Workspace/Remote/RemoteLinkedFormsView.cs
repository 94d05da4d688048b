/*
 * Lists a remote form's linked forms and external link files. Form summaries are read through a
 * remote view of the database. Files come from an "azure" storage that the constructor builds from
 * the credentials, the company id and the current user's link id, and a local cached copy is
 * preferred when one exists.
 */
using Newtonsoft.Json;
using ParkFramework;
using Peak.Tools;
using Obberio.Models;
using Obberio.Models.Link;
using Obberio.Workspace.Nest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Serialization;
using Duende.IdentityModel.OidcClient;
using System.IO;

namespace Obberio.Workspace.Remote
{
    public class RemoteLinkedFormsView : NestLinksView
    {
        public RemoteLinkedFormsView(IEnumerable<FormLink> formLinks, ExternalLinkFolder externalLinkFolder, ParkFramework.IParkDB database, string formModelCompanyId, IRefreshableCredentials refreshableCredentials) : base(ParkHelper.Instance.GetStorage("azure", refreshableCredentials, formModelCompanyId, ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId), formLinks, externalLinkFolder, database, false, false)
        {
        }
        private IView<FormModelLite> _formsLite;
        /// <summary>
        /// Created on first use and reused afterwards, so the remote view is set up once per links
        /// view.
        /// </summary>
        private IView<FormModelLite> FormsLite
        {
            get
            {
                if (_formsLite == null)
                {
                    // Database must be an IRemoteParkDB; the cast throws otherwise, which
                    // PeekFormLites catches.
                    _formsLite = ((IRemoteParkDB)Database).Views.Remote<FormModelLite>(PeakConstants.View.FormModelLite.DesignDocumentName, PeakConstants.View.FormModelLite.Name);
                }
                return _formsLite;
            }
        }
        protected override IEnumerable<FormModelLite> PeekFormLites(params string[] ids)
        {
            IEnumerable<FormModelLite> forms = Enumerable.Empty<FormModelLite>();
            // An exception from building the view or from Get is swallowed, leaving the empty
            // sequence, so callers see no summaries instead of an error.
            try
            {
                forms = FormsLite.Get(ids);
            }
            catch (Exception)
            {
            }
            return forms;
        }
        protected override async  Task<string> GetExternalLinkFilePathAsync(SmallCard.ExternalLink externalLinkCard, bool cardIsFromLocalFile)
        {
            string cachePath = FolderConstants.GetExternalLinkLocalFilePath(externalLinkCard.Path);
            // A file already at the local cache path for the card's path is returned without the
            // base lookup.
            if (File.Exists(cachePath))
            {
                return cachePath;
            }
            // The continuation resumes on the captured context only when the card came from a
            // local file.
            return await base.GetExternalLinkFilePathAsync(externalLinkCard, cardIsFromLocalFile).ConfigureAwait(cardIsFromLocalFile);
        }
    }
}
