/*
 * Holds the form shown in a workspace: its summary, an optional full model and draft controller,
 * and flags for read-only and disposal on close. The constructors chain from fewest to most
 * arguments, each adding its own fields. The IWorkspaceModel name, tags and name translations read
 * and write the summary directly.
 */
using System;
using System.Collections.Generic;
using Obberio.Draft;
using Obberio.Models;
using UIUtilities.Workspace;

namespace Obberio.Workspace
{
    public class WorkspaceModel : IWorkspaceModel, IComparable<IWorkspaceModel>
    {
        public WorkspaceModel(FormModelLite formModelLite)
        {
            FormModelLite = formModelLite;
        }
        public WorkspaceModel(FormModelLite formModelLite, FormModel model) : this(formModelLite)
        {
            FormModel = model;
        }
        public WorkspaceModel(FormModelLite formModelLite, FormModel model, bool readOnly, bool shouldDisposeWhenClosed) : this(formModelLite, model)
        {
            ReadOnly = readOnly;
            ShouldDisposeAfterClosed = shouldDisposeWhenClosed;
        }
        /// <summary>
        /// The last argument sets ShouldDisposeAfterClosed through the chained constructor.
        /// </summary>
        public WorkspaceModel(FormModelLite formModelLite, FormModel model, DraftController draftController, bool readOnly, bool shouldDisposeFormController) : this(formModelLite, model, readOnly, shouldDisposeFormController)
        {
            DraftController = draftController;
        }
        public FormModel FormModel { get; set; }
        public FormModelLite FormModelLite { get; private set; }

        public DraftController DraftController { get; set; }

        public bool ReadOnly { get; set; }
        public bool ShouldDisposeAfterClosed { get; set; }
        /// <summary>
        /// Id comes from the summary, so it stays available when FormModel is null.
        /// </summary>
        public string Id => FormModelLite.Id;

        string IWorkspaceModel.Name
        {
            get => FormModelLite.Name;
            set => FormModelLite.Name = value;
        }
        List<string> IWorkspaceModel.Tags
        {
            get => FormModelLite.Tags;
            set => FormModelLite.Tags = value;
        }
        Dictionary<string, string> IWorkspaceModel.NameTranslations
        {
            get => FormModelLite.FormNameTranslations;
            set => FormModelLite.FormNameTranslations = value;
        }

        public bool ArchiveDecisionTaken { get; set; }
        public int CompareTo(IWorkspaceModel other)
        {
            // other must be a WorkspaceModel, since the cast throws for any other IWorkspaceModel.
            // Ordering is delegated to FormModelLiteComparer.PastFirst on the two summaries.
            return FormModelLiteComparer.PastFirst.Compare(FormModelLite, ((WorkspaceModel) other).FormModelLite);
        }
    }
}
