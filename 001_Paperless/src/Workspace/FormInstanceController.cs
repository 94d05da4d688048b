/*
 * Lists the non-archived form instances of one template that the current user may see, newest
 * first. Each row shows a formatted date and the form's tags, reordered so the tags that are
 * rarest across the list come first. The constructor picks one of two layouts, once, from the
 * user's CanCreateDocuments permission: a tappable "create new" cell that raises CreateNewInstance
 * with the current template, or a centred label shown when no forms exist. UpdateForms must be
 * called with a template before the add cell is tapped, because the tap passes Model. UpdateForms
 * rebuilds CachedTemplates and the tag counts together, then sets CanBeSkipped and the label's
 * visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Peak.Tools;
using Obberio.Models;
using Obberio.Properties;
using UIUtilities;
using UIUtilities.Workspace;

namespace Obberio.Workspace
{
    public class FormInstanceController : NewFormController
    {
        /// <summary>
        /// True only when the last UpdateForms produced an empty list and the user may create
        /// documents.
        /// </summary>
        public bool CanBeSkipped { get; private set; }

        public string TemplateName
        {
            get { return Model.Name; }
        }

        private TemplateModel Model { get; set; }
        private bool CanCreateDocuments { get; set; }
        /// <summary>
        /// Maps each tag to how many listed forms carry it; UpdateForms clears and refills it on
        /// every call.
        /// </summary>
        private Dictionary<string, int> FrequencyTagsTable { get; set; }

        public event Action<TemplateModel> CreateNewInstance;

        public FormInstanceController() : base(String.Empty, null, false)
        {
            FrequencyTagsTable = new Dictionary<string, int>();
            // Read only here, so exactly one of AddCellBottomBorder and NoExistingFormLabel is
            // built, and the other stays null for the life of this controller.
            CanCreateDocuments = ApplicationProvider.Instance.CurrentWorkspaceManager.User.Permissions[UserPermissions.CanCreateDocuments];
            if (CanCreateDocuments)
            {
                AddCell = new StackPanel();
                AddCell.Height = Constants.CellHeight;
                AddCell.Background = Brushes.White;
                AddCell.Orientation = Orientation.Horizontal;

                AddIcon = new Border();
                AddIcon.SetIcon(Fa.Solid.Circleplus, 35, (Color)BasicButton.Constants.DefaultBackgroundColor, new Thickness(10, 0, 10, 0));
                AddIcon.VerticalAlignment = VerticalAlignment.Center;
                AddCell.Children.Add(AddIcon);

                AddText = new TextBlock();
                AddText.VerticalAlignment = VerticalAlignment.Center;
                AddText.FontSize = 16;
                AddCell.Children.Add(AddText);

                AddCellBottomBorder = new Border();
                AddCellBottomBorder.BorderThickness = new Thickness(0, 0, 0, 1);
                AddCellBottomBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(76, 0, 0, 0));
                // A tap raises CreateNewInstance with the template last passed to UpdateForms; a
                // press turns the cell grey and leaving turns it white again.
                AddCellBottomBorder.BindTapEvent((args) =>
                {
                    CreateNewInstance.Execute(Model);
                }, MouseDownOnAddCell, MouseLeaveOnAddCell);
                AddCellBottomBorder.Child = AddCell;
                AddCellBottomBorder.Cursor = Cursors.Hand;
            }
            else
            {
                NoExistingFormLabel = new TextBlock();
                NoExistingFormLabel.Foreground = Brushes.Black;
                NoExistingFormLabel.Text = Properties.Resources.NoExistingDocuments;
                NoExistingFormLabel.TextAlignment = TextAlignment.Center;
                this.AddChild(NoExistingFormLabel, 1, 0);
            }
        }

        private StackPanel AddCell { get; set; }
        private Border AddIcon { get; set; }
        private TextBlock AddText { get; set; }
        private Border AddCellBottomBorder { get; set; }
        private TextBlock NoExistingFormLabel { get; set; }

        private void MouseDownOnAddCell()
        {
            AddCell.Background = new SolidColorBrush(Color.FromRgb(204, 204, 204));
        }

        private void MouseLeaveOnAddCell()
        {
            AddCell.Background = Brushes.White;
        }

        protected override ListController<EscapedElement> CreateListController()
        {
            // The add cell is handed to the list; it is null when the user lacks the create
            // permission.
            return new ListController<CellWithTag, EscapedElement>(Constants.ModalWidth, Constants.CellHeight, AddCellBottomBorder);
        }

        private void UpdateNoExistingFormLabelVisibility()
        {
            if (NoExistingFormLabel != null)
            {
                // The label is null when the user can create, so this applies only to users
                // without that permission.
                NoExistingFormLabel.Visibility = (!CachedTemplates.Any() && !CanCreateDocuments) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public override void Initialize()
        {

        }

        public override void UpdateTemplates()
        {
            // do nothing ..
        }

        public void UpdateForms(TemplateModel model, string formInstanceToIgnore)
        {
            Model = model;
            if(CanCreateDocuments)
            {
                var allowCreateForms = ApplicationProvider.Instance.CurrentWorkspaceManager.User.HasAccessToTags(model.Tags);
                // The add cell is shown only when the user has access to the template's tags; the
                // text is updated only in that case, so a hidden cell can keep an earlier
                // template's name.
                SearchListController.SetTopViewVisibility(allowCreateForms);
                if (allowCreateForms)
                {
                    AddText.Text = string.Format(Properties.Resources.CreateNew, ApplicationProvider.Instance.CurrentWorkspaceManager.GetTranslatedName(Model.Name, Model.FormNameTranslations));
                }
            }
            
            CachedTemplates.Clear();
            FrequencyTagsTable.Clear();
            // The key false.ToString() is "False", which selects non-archived forms of this
            // template; the ignored instance and forms with inaccessible tags are dropped.
            var forms = ViewContainer.FormsLiteByIsArchivedAndTemplateId.Peek(false.ToString(), model.TemplateId)
                .Where(f => f.Id != formInstanceToIgnore && ApplicationProvider.Instance.CurrentWorkspaceManager.User.HasAccessToTags(f.Tags))
                .OrderByDescending(f => f.FormDate.DateTime);
            foreach (var form in forms)
            {
                ComputeFrequencyOfTags(form);
                string date;
                // The relative words Today and Yesterday are used only when the device is in the
                // company time zone; otherwise the plain date string is used.
                if (ApplicationProvider.Instance.CurrentWorkspaceManager.DeviceIsAtCompanyTimeZone)
                {
                    date = DateHelper.GetDateString(form.FormDate.DateTime, Obberio.Rendering.Properties.Resources.Today, Obberio.Rendering.Properties.Resources.Yesterday, String.Empty, form.FormDateHasTime);
                }
                else
                {
                    date = DateHelper.GetDateString(form.FormDate.DateTime, String.Empty, form.FormDateHasTime);
                }

                var element = new EscapedElement(form.Id, date, form.Tags.ToArray(), false);
                CachedTemplates.Add(element);
            }

            NeedRefresh = true;

            // A second pass is needed because the counts are complete only after every form has
            // been counted.
            foreach (var element in CachedTemplates)
            {
                var currentTagsFrequency = new Dictionary<string, int>();
                foreach (var tag in element.Tags)
                {
                    // Every tag here was counted in the first pass, so the lookup finds it; a tag
                    // repeated on one form collapses to a single key.
                    currentTagsFrequency[tag] = FrequencyTagsTable[tag];
                }
                // Rarest first, with ties ordered by tag name; for example, with forms tagged
                // {A,B} and {A}, A=2 and B=1, so the first form's tags become B, A.
                element.SetTags(currentTagsFrequency.OrderBy(p => p.Value).ThenBy(k=>k.Key).Select(p => p.Key).ToArray());
            }

            CanBeSkipped = !CachedTemplates.Any() && CanCreateDocuments;
            UpdateNoExistingFormLabelVisibility();
        }

        protected override bool UpdateLastSelectedTemplate()
        {
            // We never want to select the last visited form when opening a template
            return true;
        }

        /// <summary>
        /// Counts every occurrence, so a tag listed twice on one form adds 2.
        /// </summary>
        private void ComputeFrequencyOfTags(FormModelLite model)
        {
            foreach (var tag in model.Tags)
            {
                if (FrequencyTagsTable.ContainsKey(tag)) FrequencyTagsTable[tag]++;
                else FrequencyTagsTable.Add(tag, 1);
            }
        }
    }
}
