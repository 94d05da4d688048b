/*
 * Runs one opened document in the workspace. On opening it builds a FormViewManager, with any
 * draft found for the document, and takes the FormModel from it. It mounts the manager's view, a
 * quick-navigation panel and a LinksView under the Grid in View, and wires the close and languages
 * buttons. On closing it saves, discards or soft-deletes the document. Linking works in both
 * directions: picking a document adds a FormLink to this FormModel and to the picked one, and
 * unlinking changes both sides, saving the other model through Park. SetMenuItemContainer must run
 * before OnOpening, which reads the close button from that container, and OnClosed releases what
 * OnOpening set up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using Duende.IdentityModel.OidcClient;
using Microsoft.Win32;
using Newtonsoft.Json;
using ParkFramework;
using Obberio.Draft;
using Obberio.Models;
using Obberio.Models.Document;
using Obberio.Models.Link;
using Obberio.Notification;
using Obberio.Properties;
using Obberio.Rendering;
using Obberio.Rendering.ModelLinkers;
using Peak.Tools;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;
using Peak.Tools.Serialization;
using UIUtilities;
using static UIUtilities.BigButton;
using UIUtilities.Alerts;
using UIUtilities.Editors;
using UIUtilities.Limit;
using UIUtilities.ModalManagement;
using UIUtilities.Optimization;
using UIUtilities.Workspace;
using UIUtilities.Workspace.MenuComponents;
using static UIUtilities.Workspace.SectionConstants;

namespace Obberio.Workspace
{
    public partial class FormController : IWorkspaceItem<WorkspaceModel>
    {
        /// <summary>
        /// Opening is raised through a UI-thread post at the end of OnOpening, Closing inside
        /// OnClosingAsync before the save, and Closed in OnClosed; Dispose sets all four events to
        /// null.
        /// </summary>
        public event Action Opening;
        public event Action Closing;
        public event Action Closed;
        public event Action<Action> CloseLinkSubMenu;

        /// <summary>
        /// Created in OnOpening by GetFormViewManager and released by DisposeFormViewManager;
        /// FormView and most handlers below dereference it, so they only work between those two
        /// points.
        /// </summary>
        private FormViewManager FormViewManager { get; set; }
        private FormView FormView => FormViewManager.View;

        public FormViewQuickNavigationPanel QuickNavigationPanel { get; set; }

        /// <summary>
        /// Built by ShowNotifyUserModal and kept, together with NotifyModal, so a repeated request
        /// for the same target reopens the same modal instead of building a new one.
        /// </summary>
        private NotifyUserController NotifyUserController { get; set; }
        private Modal NotifyModal { get; set; }
        /// <summary>
        /// Replaced on every ShowNotifyUserModal call, so the modal's FinishedHiding handler, which
        /// reads this property, always reports to the most recent caller.
        /// </summary>
        private Action<bool> NotifyUserCallback { get; set; }
        public UndoCard UndoCard { get; private set; }

        private WorkspaceModel _model;
        /// <summary>
        /// Setting the model also hands its FormModelLite to FormCard, and Id, Name, Tags and
        /// FormModelLite are read back from that card; the constructors create FormCard first, so
        /// the setter can rely on it.
        /// </summary>
        public WorkspaceModel Model
        {
            get => _model;
            set
            {
                _model = value;
                FormCard.FormModelLite = _model.FormModelLite;
            }
        }

        /// <summary>
        /// Reads and writes go through Model, so Model must be set before this is used; OnOpening
        /// replaces it with the manager's model and OnClosed sets it to null.
        /// </summary>
        public FormModel FormModel
        {
            get => Model.FormModel;
            private set => Model.FormModel = value;
        }

        public bool ReadOnly => Model.ReadOnly;
        public bool ShouldDisposeAfterClosed => Model.ShouldDisposeAfterClosed;

        /// <summary>
        /// Id gives null when the card or its lite model is missing, but Name, NameTranslations and
        /// Tags dereference FormModelLite directly and need it to be set.
        /// </summary>
        public string Id => FormModelLite?.Id;
        public string Name => FormModelLite.Name;
        public Dictionary<string, string> NameTranslations => FormModelLite.FormNameTranslations;
        public IEnumerable<string> Tags => FormModelLite.Tags;

        public FormModelLite FormModelLite => FormCard?.FormModelLite;

        public Card CardView => FormCard;
        public FormCard FormCard { get; private set; }

        /// <summary>
        /// Non-null only while a linked document is open on top of the main one; CurrentFormView,
        /// Validate, OnClosingAsync, HandleCloseTapped and the back-to-original flow all branch on
        /// it.
        /// </summary>
        private FormViewManager CurrentLinkManager { get; set; }
        public FormView CurrentFormView => CurrentLinkManager == null ? FormView : CurrentLinkManager.View;

        public bool IsLinkOpened => CurrentLinkManager != null;
        public LinksView LinksView { get; private set; }
        /// <summary>
        /// Looked up by name in MenuItemContainer on every access, so it needs SetMenuItemContainer
        /// to have run and the container to hold that item.
        /// </summary>
        private MenuItemSlider LinkSlider => (MenuItemSlider) MenuItemContainer.GetMenuItem("LinkButtonName");

        public Grid View { get; set; }
        private ImageViewer ImageViewer { get; set; }
        private Target NotifyUserLastTarget { get; set; }
        public bool IsTakenForAnimations { get; set; }
        public int Index { get; set; }
        public float Position { get; set; }
        public float Length { get; set; }
        public bool UserInteractionEnabled { get; set; }
        public bool Hidden { get; set; }
        /// <summary>
        /// Set by HandleFormSelectedAndFinished and read by the link modal's FinishedHiding
        /// handler, which uses it to decide whether the pending callback must still be told that
        /// nothing was linked; that handler resets it after each modal.
        /// </summary>
        private bool IsLinked { get; set; }

        public virtual bool ShouldShowLinkButton => true;

        
        /// <summary>
        /// Records whether FormCard or UndoCard is on top, so SwitchToUndoCard and SwitchToFormCard
        /// add or remove UndoCard at most once per switch.
        /// </summary>
        private bool IsFormCardShown { get; set; }
        private MenuItemContainer MenuItemContainer { get; set; }
        /// <summary>
        /// Like LinkSlider, the close and archive buttons are fetched by name from the container on
        /// each access rather than cached.
        /// </summary>
        private MenuItemButton CloseButton => (MenuItemButton) MenuItemContainer.GetMenuItem("close");
        private MenuItemButton ArchiveButton => (MenuItemButton) MenuItemContainer.GetMenuItem("ArchiveButtonName");
        private MenuItemButton LanguagesButton { get; set; }

        /// <summary>
        /// These hold the cell or field target and the caller's callback from
        /// ShowAddLinkedDocumentModal until a document is picked or the modal closes;
        /// HandleFormSelectedAndFinished consumes and clears both.
        /// </summary>
        private Target TargetWhenOpeningAddLinkedDocument { get; set; }
        private Action<bool> CallbackToExecuteWhenClosingAddLinkedDocument { get; set; }

        /// <summary>
        /// Passed on to every FormViewManager built in GetFormViewManager; subclasses can override
        /// it.
        /// </summary>
        protected virtual bool ValidateRequirementOnOpen => false;

        /// <summary>
        /// Created on the first PDF import and kept, so later imports reuse the same dialog with
        /// its filter and RestoreDirectory setting.
        /// </summary>
        OpenFileDialog OpenFileDialog { get; set; }

        /// <summary>
        /// All four are set to false in OnOpening. DiscardOnClose makes OnClosingAsync skip the
        /// save. SoftDeleteOnClose makes it call SoftDelete with SoftDeleteReason, and lets closing
        /// go on while the password modal is still current. ArchiveOnClose is only set through
        /// SetArchiveOnClose.
        /// </summary>
        public bool ArchiveOnClose { get; private set; }
        public bool DiscardOnClose { get; private set; }
        public bool SoftDeleteOnClose { get; private set; }
        public string SoftDeleteReason { get; private set; }

        /// <summary>
        /// Cached draft for this document: GetFormViewManager loads it only while it is null, and a
        /// close that saves, as well as DiscardDraft, set it back to null so the next opening looks
        /// it up again.
        /// </summary>
        private DraftController DraftController { get; set; }

        /// <summary>
        /// Assigned the same FormViewManager, seen through IAttachmentManager, so PDF writes and
        /// deletes made here go through the manager.
        /// </summary>
        private IAttachmentManager PdfManager { get; set; }

        private static class Constants
        {
            public const float DonutOffset = 10;
            /// <summary>
            /// Used both to add the languages button in InitilizeLanguagesButton and to find and
            /// remove it in OnClosed, so both must keep the same name.
            /// </summary>
            public const string LanguagesButtonName = "LanguagesButton";
        }

        private Modal LanguagesSelectionModal { get; set; }
        private LanguageSelectionController LanguageSelectionController { get; set; }
        /// <summary>
        /// CanDiscard is stored in OnOpening and handed to GetFormViewManager; CanTranslate is
        /// computed in SetupLanguageSelection and gates both the languages button and its modal.
        /// </summary>
        private bool CanDiscard { get; set; }
        private bool CanTranslate { get; set; }

        /// <summary>
        /// Builds the cards and the root Grid; the constructor taking a WorkspaceModel chains to
        /// this one, so the Model setter finds FormCard ready.
        /// </summary>
        public FormController()
        {
            FormCard = new FormCard();
            UndoCard = new UndoCard();
            IsFormCardShown = true;
            IsLinked = false;

            InitFormController();
        }

        public FormController(WorkspaceModel workspaceModel) : this()
        {
            Model = workspaceModel;
        }

        /// <summary>
        /// Sorting defers to FormModelLiteComparer.PastFirst on the two lite models; against any
        /// workspace item that is not a FormController it reports 0, equal.
        /// </summary>
        public int CompareTo(IWorkspaceItem<WorkspaceModel> other)
        {
            return other is FormController otherController
                ? FormModelLiteComparer.PastFirst.Compare(FormModelLite, otherController.FormModelLite)
                : 0;
        }

        /// <summary>
        /// Validates the linked document's view while one is open, otherwise the main view.
        /// </summary>
        public bool Validate()
        {
            return CurrentLinkManager?.View.Validate() ?? FormView.Validate();
        }

        /// <summary>
        /// Routes a tap on a limited item: UnlockToLink enters the link flow, NotifyUser opens the
        /// notification modal, and any other action is ignored.
        /// </summary>
        private void HandleLimitItemTapped(Target target, Action<bool> callback, LimitAction action, string shownValue)
        {
            switch (action)
            {
                case LimitAction.UnlockToLink:
                    HandleLinkTapped(target, callback);
                    break;
                case LimitAction.NotifyUser:
                    ShowNotifyUserModal(target, callback, shownValue);
                    break;
            }
        }

        /// <summary>
        /// Refresh is paused here and resumed in OnClosed. The manager is built, its FormModel
        /// taken, and the default media folders stripped before the posted UI block builds the
        /// links view from that model. The close button is armed last. The method always returns
        /// true.
        /// </summary>
        public bool OnOpening(bool canDiscard)
        {
            CanDiscard = canDiscard;
            // The header hook is removed in OnClosed, so log lines written while this form is open
            // carry its id and name.
            Logger.LogOptions.HeaderDetails += AddFormModelIdInLogHeader;
            Park.Log($"Opening the form [{Name}], id :[{Id}]");
            ApplicationProvider.Instance.PauseRefresh();
            ParkEqualizedListProvider.Instance.ResetCache();

            FormViewManager = GetFormViewManager(CanDiscard);

            FormViewManager.View.LimitItemTapped += HandleLimitItemTapped;
            // Deleting a row needs a password-and-reason confirmation; the view's second argument
            // is ignored.
            FormViewManager.View.AskForDeleteRowConfirmation += (reasonModalCallback, _) =>
            {
                HandleDeleteRowConfirmation(reasonModalCallback);
            };

            // PdfManager and FormModel must be taken from the manager here, because
            // CreateLinksView, run in the posted block below, reads both.
            PdfManager = FormViewManager;
            FormModel = FormViewManager.FormModel;

            // The default images folder, and below the default videos folder, are removed from the
            // model's external folders, so the links view built afterwards does not show them;
            // only the first match of each is removed.
            var defaultImagesFolder =
                FormModel.ExternalLinkFolder.ExternalFolders.FirstOrDefault(f =>
                    FolderConstants.IsDefaultImagesFolder(f.Name));

            if (defaultImagesFolder != null)
            {
                FormModel.ExternalLinkFolder.ExternalFolders.Remove(defaultImagesFolder);
            }

            var defaultVideosFolder =
                FormModel.ExternalLinkFolder.ExternalFolders.FirstOrDefault(f =>
                    FolderConstants.IsDefaultVideosFolder(f.Name));

            if (defaultVideosFolder != null)
            {
                FormModel.ExternalLinkFolder.ExternalFolders.Remove(defaultVideosFolder);
            }

            // Everything in this block touches visual elements, so it is posted to the UI thread.
            // The quick-navigation panel is created once per controller and reused on later
            // openings. It reads CurrentFormView lazily, so it follows a linked document when one
            // is open.
            UIThreadHandler.Post(() =>
            {
                View.AddChild(FormView);

                if (QuickNavigationPanel == null)
                {
                    QuickNavigationPanel = new(() =>
                    {
                        return CurrentFormView;
                    });

                    View.AddChild(QuickNavigationPanel, 0, 0);
                }

                // Subscribing and then calling the handler once brings the panel in line with the
                // current view before any visibility change has fired.
                FormView.HandleVisualElementVisibilityChanged += QuickNavigationPanel.HandleFormViewChanged;
                QuickNavigationPanel.HandleFormViewChanged();
                LinksView = CreateLinksView();
                LinksView.LinkSelected += HandleLinkSelected;

                LinksView.BackToOriginalCardSelected += HandleBackToOriginalFormSelected;
                LinksView.AddCardTapped += HandleLinkedAddCardTapped;

                LinksView.CopyExternalLinkRemoved += HandleCopyExternalLinkRemoved;
                LinksView.RequestPermissionToRemoveCopyExternalLink +=
                    FormViewManager.HandleRequestPermissionToRemoveCopyExternalLink;

                // A form link card reporting that it is no longer linked is soft-deleted through
                // UnlinkFormLink; a true value changes nothing.
                LinksView.FormLinkTappedCallback += (linked, linkId) =>
                {
                    if (!linked)
                    {
                        UnlinkFormLink(linkId);
                    }
                };

                // Removal from the links view passes no cell or field target, so
                // ConfirmRemoveFormLink builds its detailed message that counts targets on both
                // sides.
                LinksView.RemoveFormLinkTappedCallback += (link, callback) =>
                {
                    ConfirmRemoveFormLink(link, null, callback);
                };

                LinksView.VideoLinkTapped += ShowVideoInViewer;
                // The close button is faded and disabled while a card tap animation runs, so
                // closing cannot start in the middle of it; the end event restores it.
                LinksView.TapBeginAnimation += () =>
                {
                    CloseButton.BasicButton.IsFaded = true;
                    CloseButton.BasicButton.IsEnabled = false;
                };
                LinksView.TapEndAnimation += () =>
                {
                    CloseButton.BasicButton.IsFaded = false;
                    CloseButton.BasicButton.IsEnabled = true;
                };

                // Draft attachments can only be restored once LinksView exists, because they are
                // added as cards into its folder cards.
                AddCopyExternalLinksFromDrafts(FormViewManager.DraftExternalLinks);

                // The languages button must exist before SetupLanguageSelection, which enables,
                // fades and colours it.
                InitilizeLanguagesButton(FormView);
                SetupLanguageSelection(FormView);
            });

            CloseButton.BasicButton.Tapped += HandleCloseTapped;

            // The long-press menu for discard or delete is wired only for editable documents whose
            // user may discard or holds the soft-delete permission; OnClosed unsubscribes it.
            if (!ReadOnly && (canDiscard || ApplicationProvider.Instance.CurrentWorkspaceManager.User.Permissions[UserPermissions.CanSoftDelete]))
            {
                CloseButton.BasicButton.LongPressed += HandleLongPressCloseButton;
            }

            // Reset so that choices made in an earlier session of the same controller do not carry
            // into this one.
            DiscardOnClose = false;
            SoftDeleteOnClose = false;
            ArchiveOnClose = false;
            UIThreadHandler.Post(() => Opening.Execute());

            return true;
        }

        /// <summary>
        /// The viewer is created with the application's LibVlc instance on the first video and
        /// reused for later ones; Dispose releases it.
        /// </summary>
        private void ShowVideoInViewer(Uri uri)
        {
            if (ImageViewer == null)
            {
                ImageViewer = new ImageViewer {LibVlc = ApplicationProvider.Instance.LibVlc};
                ImageViewer.InitVideoViewer();
            }

            ImageViewer.ShowMedia(new VideoData(uri), true);
        }

        private void InitilizeLanguagesButton(FormView formView)
        {
            // Highlight access for navigation targets is switched off before the button is added
            // to the left side of the menu.
            HighlightManager.SetHighlightAccess(HighlightType.NavigationTarget, false);
            LanguagesButton = new();
            LanguagesButton.Name = Constants.LanguagesButtonName;
            LanguagesButton.BasicButton.Icon = Fa.Solid.Language;
            MenuItemContainer.AddButton(LanguagesButton, MenuItemContainer.Position.Left);
            LanguagesButton.BasicButton.Tapped += _ => HandleLanguagesButtonTapped();
        }

        /// <summary>
        /// A null first entry in SupportedLanguages is replaced in place with "default" before
        /// Lexicon.CanTranslate sees the list, so [null, "fr"] becomes ["default", "fr"]. When
        /// translation is not possible, the button stays in the menu but is disabled, faded and
        /// drawn in the disabled colour.
        /// </summary>
        private void SetupLanguageSelection(FormView formView)
        {
            var languages = formView.FormModel.SupportedLanguages;

            if (languages != null && languages.Any() && languages[0] == null)
            {
                languages[0] = "default";
            }

            CanTranslate = Lexicon.CanTranslate(languages);
            LanguagesButton.BasicButton.IsEnabled = CanTranslate;
            LanguagesButton.BasicButton.IsFaded = !CanTranslate;
            
            LanguagesButton.BasicButton.BackgroundColor = CanTranslate ?
                BasicButton.Constants.DefaultBackgroundColor :
                BasicButton.Constants.DefaultDisabledCaptionColor;
            
            InitializeLanguageSelectionController(formView);
            TryToApplyPreferredFormLanguage(formView);
        }

        private void InitializeLanguageSelectionController(FormView formView)
        {
            LanguageSelectionController = new ();
            // Picking a language closes the modal, then translates both the rendered content and
            // the form name to that language.
            LanguageSelectionController.LanguageSelected += (language, _) =>
            {
                ModalContainer.Instance.HideModal();
                formView.Renderer.Translate(language);
                formView.TranslateFormName(language);
            };
        }

        /// <summary>
        /// The user's preferred form language wins over the application language. For a
        /// translatable form, the list is filled and that language is preselected only if the form
        /// supports it. With preferred "fr" and supported ["default", "en"], Select gets null. For
        /// a form that cannot be translated, the renderer is still translated to that language.
        /// </summary>
        private void TryToApplyPreferredFormLanguage(FormView formView)
        {
            var oldLanguage = ApplicationProvider.Instance.CurrentWorkspaceManager.User.PreferredFormLanguage 
                                ?? LocalizationSystem.Language;

            if (CanTranslate)
            {
                LanguageSelectionController.Populate(formView.FormModel.SupportedLanguages);
                LanguageSelectionController.UserPreferredFormLanguage = oldLanguage;
                
                string textToSelect = null;
                
                if (formView.FormModel.SupportedLanguages != null &&
                    formView.FormModel.SupportedLanguages.Contains(oldLanguage))
                {
                    textToSelect = oldLanguage;
                }

                LanguageSelectionController.Select(textToSelect);
            }
            else
            {
                formView.Renderer.Translate(oldLanguage);
            }
        }
        
        /// <summary>
        /// A fresh modal is built on each tap around the single LanguageSelectionController, and
        /// SetupSelectionUI runs only after the modal is shown.
        /// </summary>
        private void HandleLanguagesButtonTapped()
        {
            if (!CanTranslate)
                return;
            
            LanguagesSelectionModal = new Modal(LanguageSelectionController);
            LanguagesSelectionModal.ModalTitle = Resources.SelectALanguage;
            LanguagesSelectionModal.AnimationScale = 1.1;
            
            ModalContainer.Instance.ShowModal(LanguagesSelectionModal);
            LanguageSelectionController.SetupSelectionUI();
        }

        /// <summary>
        /// Must run before OnOpening, because CloseButton, ArchiveButton, LinkSlider and the
        /// languages button all go through this container.
        /// </summary>
        void IWorkspaceItem.SetMenuItemContainer(MenuItemContainer menuItemContainer)
        {
            MenuItemContainer = menuItemContainer;
        }

        /// <summary>
        /// In draft recovery mode the manager is built from the lite model alone, without a draft
        /// controller. Otherwise the draft for Id is looked up once and handed to the manager. In
        /// both cases, linking ability comes from the user's CanLinkDocuments permission.
        /// </summary>
        public virtual FormViewManager GetFormViewManager(bool canDiscard)
        {
            if (ApplicationProvider.Instance.RunObberioInDraftRecoveryMode)
            {
                return new FormViewManager(
                    FormModelLite,
                    ApplicationProvider.Instance.CurrentWorkspaceManager.User.Permissions[UserPermissions.CanLinkDocuments],
                    true,
                    ReadOnly,
                    ValidateRequirementOnOpen,
                    canDiscard
                );
            }
            
            if (DraftController == null)
            {
                DraftController = DraftController.GetDraft(Id);
                
                // A blocking alert tells the user that the document was restored from a draft,
                // unless the draft is itself recovering documents; the message names the draft's
                // author when its UserLinkId is not the current user's.
                if (DraftController != null && !DraftController.IsRecoveringDocuments)
                {
                    string message;

                    var time = DraftController.Draft.LastChangeDate.DateTime.ToString(LocalizationSystem.TimeFormat);
                    // The date shown is the day-and-month text, the localized "at" word, then the
                    // time, all taken from the draft's last change date.
                    var oldDraftDate = $"{DraftController.Draft.LastChangeDate.DateTime.ToString(Resources.DateFormatDayAndFullMonth)} {Resources.At} {time}";

                    if (DraftController.Draft.UserLinkId == ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId)
                    {
                        message = string.Format(Resources.DocumentRecoveredMessage, oldDraftDate);
                    }
                    else
                    {
                        message = string.Format(Resources.DocumentRecoveredMessageOtherMadeChanges, DraftController.Draft.UserFullName, oldDraftDate);
                    }

                    UIThreadHandler.Post(() => { Alert.ShowInformationBlockingOk(Resources.DocumentRecovered, message); });
                }
            }

            return new FormViewManager(
                FormModelLite,
                FormModel,
                DraftController,
                ApplicationProvider.Instance.CurrentWorkspaceManager.User.Permissions[UserPermissions.CanLinkDocuments],
                true,
                ReadOnly,
                ValidateRequirementOnOpen,
                canDiscard
            );
        }

        /// <summary>
        /// Each draft attachment path holds a folder part and a PDF part separated by the fixed
        /// marker string that TryConvertPdfToExternalLink writes. Attachments are grouped by the
        /// text before the first marker, which selects the folder card, and keyed by the text after
        /// it. Every path must contain the marker. A null dictionary means there is nothing to
        /// restore.
        /// </summary>
        private void AddCopyExternalLinksFromDrafts(Dictionary<string, FormViewManager.AttachmentInfo> attachments)
        {
            if (attachments == null)
            {
                return;
            }

            //For the moment every attachments are copy external links
            var folders = from a in attachments.Values
                          group a by a.Path.Substring(0, a.Path.IndexOf("8897d136b8824100b6b23fe67827a288", StringComparison.Ordinal));

            foreach (var folder in folders)
            {
                var pdfs = folder.ToDictionary(a => a.Path.Substring(a.Path.IndexOf("8897d136b8824100b6b23fe67827a288", StringComparison.Ordinal) + "8897d136b8824100b6b23fe67827a288".Length), a => a.Data);
                var card = LinksView.GetFolderCard(folder.Key);
                AddCopyExternalLinksInParent(pdfs, card, true);
            }
        }

        /// <summary>
        /// Opens the file picker and adds the chosen PDFs to the given folder; a cancelled picker
        /// yields an empty dictionary, which adds nothing.
        /// </summary>
        private void ShowAddLinkedPdfModal(FolderCard parentFolderCard)
        {
            ChooseLocalPdf(pdfs =>
            {
                AddCopyExternalLinksInParent(pdfs, parentFolderCard);
            });
        }

        /// <summary>
        /// Cards are all or nothing: if any PDF fails to convert, because its bytes are missing or
        /// its name already exists in the folder, the collected list is cleared and no card is
        /// added. A change is recorded in the manager only for PDFs the user adds, not for ones
        /// restored from drafts.
        /// </summary>
        private void AddCopyExternalLinksInParent(Dictionary<string, byte[]> pdfBytesByPaths, FolderCard parentFolderCard, bool addedFromDrafts = false)
        {
            var pdfLinks = new List<CopyExternalLink>();

            foreach (var pdfBytesByPath in pdfBytesByPaths)
            {
                if (!TryConvertPdfToExternalLink(pdfBytesByPath, parentFolderCard, addedFromDrafts, out var pdfLink))
                {
                    pdfLinks.Clear();
                    break;
                }

                pdfLinks.Add(pdfLink);

                // The change is recorded under the last segment of the link's source path, split
                // on the directory separator characters.
                var name = pdfLink.SourcePath.Split(FolderConstants.DirectorySepartorChars).Last();

                if (!addedFromDrafts)
                {
                    FormViewManager.AddCopyExternalLinkChange(name);
                }
            }

            if (pdfLinks.Any())
            {
                parentFolderCard.CopyExternalLinks.AddRange(pdfLinks);
                LinksView.AddExternalLinkCards(pdfLinks, parentFolderCard, true, true, addedFromDrafts);
            }
        }

        /// <summary>
        /// The duplicate test compares the file name without extension against the folder's
        /// existing links, so "a.pdf" clashes with an existing "a". A duplicate alerts only on user
        /// imports, while null bytes always alert. Otherwise the bytes are written through
        /// PdfManager under the folder title, the marker and the name. The file name is the text
        /// after the last '&amp;' of the returned path, so "x&amp;y.pdf" gives "y.pdf".
        /// </summary>
        private bool TryConvertPdfToExternalLink(KeyValuePair<string, byte[]> pdfBytesByPath, FolderCard parentFolderCard, bool addedFromDrafts, out CopyExternalLink pdfLink)
        {
            pdfLink = null;

            var pdfPath = pdfBytesByPath.Key;
            var pdfName = Path.GetFileNameWithoutExtension(pdfPath);
            var pdfBytes = pdfBytesByPath.Value;

            if (pdfBytes != null)
            {
                if (parentFolderCard.CopyExternalLinks.Contains(c => c.Name == pdfName))
                {
                    if (!addedFromDrafts)
                    {
                        Alert.ShowOk(Resources.Warning, string.Format(Resources.LinkAlreadyAdded, pdfName), true);
                    }

                    return false;
                }

                var pdfPathInCloud = PdfManager.Write(pdfBytes, "pdf", null, parentFolderCard.Title + "8897d136b8824100b6b23fe67827a288" + pdfName);
                var fileName = pdfPathInCloud.Substring(pdfPathInCloud.LastIndexOf('&') + 1);
                var pdfClientPath = PeakConstants.CloudFileStorage.GetClientPdfFilePath(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId, fileName);
                // The same cloud path also gives the draft attachment path, so the new link can be
                // found again when a draft is restored through AddCopyExternalLinksFromDrafts.
                var draftAttachmentPath = FormViewManager.GetDraftAttachmentPath(pdfPathInCloud);

                pdfLink = new CopyExternalLink(pdfClientPath, draftAttachmentPath, pdfName, ExternalLink.TypeLink.Pdf, pdfBytes);
            }
            else
            {
                Alert.ShowOk(Resources.Warning, string.Format(Resources.ErrorGettingFiles, pdfName), true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The target and callback are stored for HandleFormSelectedAndFinished and for the modal's
        /// FinishedHiding handler. Suggested tags come from the whole document when there is no
        /// target, otherwise from the target's id; a target with no entry leaves them null.
        /// </summary>
        private void ShowAddLinkedDocumentModal(Target target, Action<bool> callback)
        {
            TargetWhenOpeningAddLinkedDocument = target;
            CallbackToExecuteWhenClosingAddLinkedDocument = callback;

            List<string> suggestedTags = null;

            if (target == null)
            {
                suggestedTags = FormModel.SuggestedTagsForDocument;
            }
            else
            {
                FormModel.SuggestedTagsByEditor.TryGetValue(target.Id, out suggestedTags);
            }

            var controller = new NavigableController(FormModel.Id, suggestedTags, true);
            var modal = CreateLinkModal(controller);

            controller.FormSelectedAndFinished += HandleFormSelectedAndFinished;
            ModalContainer.Instance.ShowModal(modal);
        }

        public void ForceSaveFormActionDetails()
        {
            FormViewManager.ShouldSaveNextActionsDetails = true;
        }

        /// <summary>
        /// Finds the link whose targets include this target. With no link, a read-only document
        /// does nothing and an editable one opens the add-document modal. With a link, users
        /// holding the soft-delete permission choose between unlinking and opening it, while other
        /// users open it directly. Tapping outside that choice passes true to the callback and
        /// hides the modal.
        /// </summary>
        private void HandleLinkTapped(Target target, Action<bool> linkCallback)
        {
            // The soft-delete test sits inside Any, so a link marked soft-deleted never matches,
            // whatever its targets.
            var link = FormModel.FormLinks.FirstOrDefault(l => l.Targets.Any(t => t.Is(target) && !l.IsSoftDeleted));

            //If no link and readonly, do nothing
            if (link == null && ReadOnly)
            {
                return;
            }
            else if (link == null)
            {
                ShowAddLinkedDocumentModal(target, linkCallback);
            }
            //If user has the permission to consult and edit, propose to edit or consult
            else if (ApplicationProvider.Instance.CurrentWorkspaceManager.User.Permissions[UserPermissions.CanSoftDelete])
            {
                var bigButtonsController = new BigButtonsController(
                    new BigButtonOption(Resources.UnlinkDocument, Fa.Solid.Circlexmark, BasicButton.Constants.RedBackgroundColor, HandleUnlinkClicked),
                    new BigButtonOption(Resources.OpenLinkedDocument, Fa.Regular.File, HandleConsultingClicked));

                var modal = new Modal(bigButtonsController);
                modal.ShouldCloseWhenTappingOutside = true;
                modal.OnDarkForegroundTapped += () =>
                {
                    var isCanceled = true;
                    linkCallback.Execute(isCanceled);
                    ModalContainer.Instance.HideModal();
                };
                modal.FinishedHiding += () => modal.SafeDispose();
                ModalContainer.Instance.ShowModal(modal);
            }
            //Else show link without proposing to edit it
            else
            {
                ConsultLinkForm(link, linkCallback);
            }

            return;

            // These local functions capture link, target and linkCallback from the enclosing call;
            // they are only reached when a link was found.
            void HandleUnlinkClicked()
            {
                ConfirmRemoveFormLink(link.Id, target, linkCallback);
            }

            void HandleConsultingClicked()
            {
                ConsultLinkForm(link, linkCallback);
                ModalContainer.Instance.HideModal();
            }
        }

        /// <summary>
        /// Opens the link in the links view; when the view reports that it is no longer linked, the
        /// link is soft-deleted here before the caller's callback receives the same flag.
        /// </summary>
        internal void ConsultLinkForm(FormLink link, Action<bool> linkCallback)
        {
            LinksView.Select(link.Id, linked =>
            {
                if (!linked)
                    UnlinkFormLink(link.Id);
                
                linkCallback.Execute(linked);
            });
        }

        /// <summary>
        /// OnEnter runs when the modal starts showing. On hide, OnLeave runs and the selection
        /// handler is detached, so a later modal's controller does not fire it a second time. The
        /// pending callback gets false if nothing was linked, and IsLinked is reset for the next
        /// modal.
        /// </summary>
        Modal CreateLinkModal(NavigableController navigableController)
        {
            var linkModal = new Modal(navigableController);
            linkModal.AnimationScale = 1.1;
            linkModal.BeginShowing += () =>
            {
                navigableController.OnEnter();
            };
            linkModal.FinishedHiding += () =>
            {
                navigableController.OnLeave();
                navigableController.FormSelectedAndFinished -= HandleFormSelectedAndFinished;

                if (!IsLinked)
                {
                    CallbackToExecuteWhenClosingAddLinkedDocument.Execute(false);
                }

                IsLinked = false;
                linkModal = null;
                navigableController = null;
            };

            return linkModal;
        }

        /// <summary>
        /// Returning false holds the close. That happens while a password-confirmation modal is
        /// current, unless a soft delete is pending, and while a linked document is open. Otherwise
        /// the renderer is told, the tag container is resigned on the UI thread and Closing is
        /// raised. The document is then saved, with a Save action detail, unless it is being
        /// discarded, and soft-deleted if requested. The task completes synchronously.
        /// </summary>
        public Task<bool> OnClosingAsync()
        {
            if (ModalContainer.IsInitialized() && ModalContainer.Instance.CurrentModal?.ModalContent is 
                    ConfirmationWithPasswordAndUserPermissionsController && !SoftDeleteOnClose)
            {
                return Task.FromResult(false);
            }

            if (CurrentLinkManager != null)
            {
                Park.Log($"Closing the form link [{Name}], id :[{Id}]");
                return Task.FromResult(false);
            }

            FormView.Renderer.OnFormClosing();

            if (FormViewManager != null)
            {
                UIThreadHandler.Post(FormView.ResignTagContainer);
            }

            Park.Log($"Closing the form [{Name}], id :[{Id}]");
            Closing.Execute();

            //Do not save the alias if it is selected as all form changes will be discarded anyway!
            if (!DiscardOnClose)
            {
                FormViewManager.AddActionDetail(ActionType.Save);
                FormViewManager.Save();
                DraftController = null;
            }

            if (SoftDeleteOnClose)
            {
                SoftDelete(SoftDeleteReason);
            }

            return Task.FromResult(true);
        }

        public ActionQueue EnqueueClosingAnimation(ActionQueue queue)
        {
            // The duration grows with how far the form is scrolled: VerticalOffset / 500 × 0.1,
            // rounded to three decimals and capped at 0.75. An offset of 2000 gives 0.4, and 10000
            // gives 2.0, capped to 0.75. The offset then animates to 0 before the queue moves on.
            var animationDuration = (FormView.VerticalOffset / 500d) * 0.1;
            animationDuration = Math.Min(0.75, Math.Round(animationDuration, 3));

            return queue.Enqueue(next =>
            {
                FormView.AnimateVerticalOffset(animationDuration, 0, next);
            });
        }

        /// <summary>
        /// Posted to the UI thread: removes whichever form view is current from the Grid, then
        /// disposes the manager.
        /// </summary>
        private void DisposeView()
        {
            UIThreadHandler.Post(() =>
            {
                if (View.Children.Count > 0)
                {
                    View.Children.Remove(CurrentFormView);
                }

                DisposeFormViewManager();
            });
        }

        /// <summary>
        /// Saves at shutdown only when the manager reports changes and the user is not a nest user.
        /// </summary>
        public void HandleShuttingDown()
        {
            if (!FormViewManager.HasChanges() || ApplicationProvider.Instance.CurrentWorkspaceManager.User.IsNestUser)
            {
                return;
            }

            FormViewManager.Save();
        }

        /// <summary>
        /// Drops the links view and disposes the manager of any open linked document, which also
        /// makes IsLinkOpened false.
        /// </summary>
        private void DisposeLinks()
        {
            LinksView = null;
            CurrentLinkManager.SafeDispose();
            CurrentLinkManager = null;
        }

        /// <summary>
        /// Clears the event lists so subscribers are not kept alive, then disposes the card, the
        /// video viewer, the links and the manager.
        /// </summary>
        public void Dispose()
        {
            Opening = null;
            Closed = null;
            Closing = null;
            CloseLinkSubMenu = null;

            FormCard.SafeDispose();
            FormCard = null;
            ImageViewer?.SafeDispose();

            DisposeLinks();
            DisposeFormViewManager();
        }

        /// <summary>
        /// Does nothing while a linked document is open. It offers discard when the manager allows
        /// it, otherwise delete when the user holds the soft-delete permission, otherwise nothing.
        /// The save option taps the close button, running the normal close path. Focus is cleared,
        /// and the close button stays disabled until the modal has hidden.
        /// </summary>
        private void HandleLongPressCloseButton()
        {
            if (IsLinkOpened)
            {
                return;
            }

            BigButtonOption discardOrDeleteOption;

            if (FormViewManager.CanDiscard)
            {
                discardOrDeleteOption = new BigButtonOption(Resources.DiscardChanges, Fa.Solid.Clockrotateleft,
                    HandleDiscardButtonTapped);
            }
            else if (ApplicationProvider.Instance.CurrentWorkspaceManager.User.Permissions[UserPermissions.CanSoftDelete])
            {
                discardOrDeleteOption = new BigButtonOption(Resources.Delete, Fa.Solid.Trashcan,
                    BasicButton.Constants.RedBackgroundColor, HandleSoftDeleteButtonTapped);
            }
            else
            {
                return;
            }

            FirstResponder.Current = null;
            CloseButton.BasicButton.IsEnabled = false;
            
            var saveOption = new BigButtonOption(Resources.SaveChanges, Fa.Solid.Floppydisk, () =>
            {
                CloseButton.BasicButton.Tap();
                ModalContainer.Instance.HideModal();
            });

            var bigButtonsController = new BigButtonsController(discardOrDeleteOption, saveOption);

            var modal = new Modal(bigButtonsController);
            modal.FinishedHiding += () =>
            {
                CloseButton.BasicButton.IsEnabled = true;
                modal.SafeDispose();
            };
            ModalContainer.Instance.ShowModal(modal);
        }

        public void SetArchiveOnClose()
        {
            ArchiveOnClose = true;
        }

        /// <summary>
        /// The choice modal is hidden first. If the form holds unsaved autoincrement keys, a
        /// warning with Cancel and OK appears, and only OK goes on to discard.
        /// </summary>
        private void HandleDiscardButtonTapped()
        {
            ModalContainer.Instance.HideModal(() =>
            {
                if (FormModel.HasUnsavedAutoincrementKeys())
                {
                    Alert.ShowBlockingModal(new AlertSettings(Resources.Warning, Resources.AutoincrementKeyDiscardWarning, Fa.Solid.Triangleexclamation)
                    {
                        LeftButtonText = Resources.Cancel,
                        LeftButtonAction = null,
                        RightButtonText = Resources.OK,
                        RightButtonAction = DiscardForm
                    });
                }
                else
                {
                    DiscardForm();
                }
            });
        }

        /// <summary>
        /// DiscardOnClose is set before the tap, so OnClosingAsync, run by that close, skips the
        /// save.
        /// </summary>
        private void DiscardForm()
        {
            Park.Log($"Discarding form with id {FormModel.Id}");
            DiscardOnClose = true;
            FormViewManager.DiscardDraft();
            CloseButton.BasicButton.Tap();
        }

        /// <summary>
        /// The reason is passed back with the approval text for the confirming user appended after
        /// a space; confirming needs a user with CanAccessAdminSections.
        /// </summary>
        private void HandleDeleteRowConfirmation(Action<string> reasonModalCallback)
        {
            ShowConfirmationWithPasswordAndReasonModal(Resources.DeletingRowConfirmation,
                (user, reason) =>
                {
                    reasonModalCallback.Execute(reason + " " + string.Format(Resources.ApprovedBy, user.FullName));
                }, UserPermissions.CanAccessAdminSections);
        }

        /// <summary>
        /// The soft delete is deferred to closing: the flags are set, then the close button is
        /// tapped. OnClosingAsync lets that close through while the password modal is current
        /// because SoftDeleteOnClose is true.
        /// </summary>
        private void HandleSoftDeleteButtonTapped()
        {
            ShowConfirmationWithPasswordAndReasonModal(Resources.SoftDeleteForm,
                (_, reason) =>
                {
                    SoftDeleteOnClose = true;
                    SoftDeleteReason = reason;
                    CloseButton.BasicButton.Tap();
                }, UserPermissions.CanSoftDelete);
        }

        /// <summary>
        /// Builds the password-and-permissions confirmation, focuses its reason field once the
        /// modal is shown, and disposes both the controller and the modal when it hides.
        /// </summary>
        private void ShowConfirmationWithPasswordAndReasonModal(
            string message,
            Action<User, string> confirmationCallback,
            UserPermissions requiredPermissions)
        {
            var alertSettings = new AlertSettings(Resources.Warning, message, Fa.Solid.Trashcan);

            var controller = new ConfirmationWithPasswordAndUserPermissionsController(
                alertSettings,
                confirmationCallback,
                true,
                requiredPermissions);

            var modal = new Modal(controller);
            modal.ModalTitle = controller.AlertSettings.Title;
            modal.FinishedShowing += () => { controller.FocusOnReasonField(); };
            modal.FinishedHiding += () =>
            {
                controller.SafeDispose();
                modal.SafeDispose();
            };
            ModalContainer.Instance.ShowModal(modal);
        }

        /// <summary>
        /// Name and Id are captured before FormModel is cleared, for the final log line. Links are
        /// disposed, refresh resumes, the languages button is removed if present and the close
        /// handlers are detached. Closed is raised, then the view is torn down on the UI thread.
        /// The controller disposes itself when the model asks for it.
        /// </summary>
        public void OnClosed()
        {
            var name = Name;
            var id = Id;
            DisposeLinks();
            ApplicationProvider.Instance.ResumeRefresh();
            if (MenuItemContainer.GetMenuItemLeft(Constants.LanguagesButtonName) != null)
            {
                MenuItemContainer.RemoveMenuItemLeft(Constants.LanguagesButtonName, true);
            }
            
            CloseButton.BasicButton.Tapped -= HandleCloseTapped;
            Closed.Execute();
            FormModel = null;
            Park.Log($"The form [{name}] is closed, id :[{id}]");
            Logger.LogOptions.HeaderDetails -= AddFormModelIdInLogHeader;
            CloseButton.BasicButton.LongPressed -= HandleLongPressCloseButton;
            DisposeView();

            if (ShouldDisposeAfterClosed)
            {
                this.SafeDispose();
            }
        }

        /// <summary>
        /// Discards the given controller's draft and database, then drops the cached draft, so the
        /// next GetFormViewManager call looks it up again.
        /// </summary>
        public void DiscardDraft(DraftController draftController)
        {
            DraftController.DiscardDraft(draftController.Draft, draftController.DraftChangesDatabase);
            DraftController = null;
        }

        private void DisposeFormViewManager()
        {
            FormViewManager.SafeDispose();
            FormViewManager = null;
        }

        private void InitFormController()
        {
            View = new Grid();
        }

        /// <summary>
        /// Adds UndoCard on top of FormCard; a second call while it is already shown does nothing.
        /// </summary>
        public void SwitchToUndoCard()
        {
            if (!IsFormCardShown)
            {
                return;
            }

            FormCard.AddChild(UndoCard);
            IsFormCardShown = false;
        }

        /// <summary>
        /// Closes the card's button panel and removes UndoCard; does nothing if FormCard is already
        /// on top.
        /// </summary>
        public void SwitchToFormCard()
        {
            if (IsFormCardShown)
            {
                return;
            }
            
            FormCard.CloseButtonPanel(false);
            FormCard.Children.Remove(UndoCard);
            IsFormCardShown = true;
        }

        /// <summary>
        /// A new controller and modal are built only when the target differs from the last one, so
        /// reopening for the same target keeps the recipient and text entered earlier. After a
        /// send, the last target is cleared, so the next request builds afresh. The callback
        /// receives whether a notification was sent.
        /// </summary>
        public void ShowNotifyUserModal(Target target, Action<bool> callback, string shownValue)
        {
            if (!TargetEqualityComparer.Instance.Equals(NotifyUserLastTarget, target))
            {
                NotifyUserController = new NotifyUserController(Name, target, FormModel.VisualElements.CaptionOf(target), shownValue);
                NotifyUserController.ClearRecipient();

                var notificationSent = false;

                NotifyUserController.NotificationSent += () =>
                {
                    notificationSent = true;
                    ModalContainer.Instance.HideModal();
                    NotifyUserLastTarget = null;
                };

                NotifyModal = new Modal(NotifyUserController);
                NotifyModal.ModalTitle = Resources.Notification;
                NotifyModal.AnimationScale = 1.1;
                NotifyModal.RightButton = NotifyUserController.SendButton;
                NotifyModal.FinishedShowing += NotifyUserController.OnOpen;
                NotifyModal.FinishedHiding += () => NotifyUserCallback.Execute(notificationSent);
                NotifyUserLastTarget = target;
            }

            NotifyUserCallback = callback;
            ModalContainer.Instance.ShowModal(NotifyModal);
        }


        /// <summary>
        /// A cancelled dialog passes an empty dictionary to the callback. A read failure on any
        /// file shows an alert and returns without calling the callback at all.
        /// </summary>
        private void ChooseLocalPdf(Action<Dictionary<string, byte[]>> resultCallback)
        {
            var pdfsByPath = new Dictionary<string, byte[]>();

            if (OpenFileDialog == null)
            {
                OpenFileDialog = new();
                OpenFileDialog.RestoreDirectory = true;
                OpenFileDialog.Multiselect = true;
                OpenFileDialog.Filter = "Pdf Files|*.pdf";
            }

            var result = OpenFileDialog.ShowDialog();

            if (result.HasValue && result.Value == true)
            {
                foreach (var fileName in OpenFileDialog.FileNames)
                {
                    try
                    {
                        var pdfBytes = File.ReadAllBytes(fileName);
                        pdfsByPath.Add(fileName, pdfBytes);
                    }
                    catch (IOException)
                    {
                        Alert.ShowOk(Resources.ImportErrorTitle, string.Format(Resources.ImportErrorMessage, fileName), true);
                        //If one file was not imported, it`s safest to cancel the operation entirely
                        return;
                    }
                }
            }

            resultCallback.Execute(pdfsByPath);
        }

        /// <summary>
        /// Subscribed to the logger's header details while the form is open; existing keys are
        /// overwritten with this form's id and name.
        /// </summary>
        private void AddFormModelIdInLogHeader(Dictionary<string, string> header)
        {
            header["FormModelId"] = Id;
            header["FormModelName"] = Name;
        }

        /// <summary>
        /// Builds the links view from the model's links and external folder, with PdfManager for
        /// attachments and the user's link and unlink permissions; subclasses can override it.
        /// </summary>
        protected virtual LinksView CreateLinksView()
        {
            return new (FormModel.FormLinks,
                FormModel.ExternalLinkFolder,
                PdfManager,
                ApplicationProvider.Instance.CurrentWorkspaceManager.User.Permissions[UserPermissions.CanLinkDocuments],
                ApplicationProvider.Instance.CurrentWorkspaceManager.User.Permissions[UserPermissions.CanUnlinkDocuments]);
        }

        /// <summary>
        /// A non-root folder can only take PDFs, so it opens the picker directly. The root folder
        /// offers a choice between a PDF and a linked document. The document path passes no target
        /// and no callback, so the link is not tied to a cell or field.
        /// </summary>
        private void HandleLinkedAddCardTapped(FolderCard parentFolderCard)
        {
            if (!parentFolderCard.IsRoot)
            {
                ShowAddLinkedPdfModal(parentFolderCard);
                return;
            }

            var bigButtonsController = new BigButtonsController(
                new BigButtonOption(Resources.AddPDF, Fa.Regular.Filepdf, ()=>
                {
                    ModalContainer.Instance.HideModal();
                    ShowAddLinkedPdfModal(parentFolderCard);
                }),
                new BigButtonOption(Resources.AddDocument, Fa.Regular.File, ()=>
                {
                    ShowAddLinkedDocumentModal(null, null);
                    ModalContainer.Instance.HideModal();
                })
            );

            var modal = new Modal(bigButtonsController);
            modal.ShouldCloseWhenTappingOutside = true;
            
            modal.OnDarkForegroundTapped += () =>
            {
                ModalContainer.Instance.HideModal();
            };
            modal.FinishedHiding += () => modal.SafeDispose();
            
            ModalContainer.Instance.ShowModal(modal);
        }

        /// <summary>
        /// Saves the open linked document after resigning its tag container; its card date is
        /// refreshed first when that document's date changed.
        /// </summary>
        private void SaveLinkedForm()
        {
            if (CurrentLinkManager != null)
            {
                CurrentLinkManager.View.ResignTagContainer();

                if (CurrentLinkManager.FormDateHasChanged)
                {
                    LinksView.UpdateCardDate(CurrentLinkManager.FormModelLite);
                }

                CurrentLinkManager.Save();
            }
        }

        /// <summary>
        /// Marks the link state as changed, stamps the change with the current time, tells the
        /// manager, then deletes the stored file through PdfManager.
        /// </summary>
        private void HandleCopyExternalLinkRemoved(string id)
        {
            FormViewManager.LinkHasChanged = true;
            FormModel.AddOrUpdateFormLinkChange(id, DateTimeOffset.Now);

            FormViewManager.CopyExternalLinkRemoved(id);
            PdfManager.Delete(id);
        }

        /// <summary>
        /// The link is marked soft-deleted rather than removed, and the change is stamped.
        /// FormModelVersion is raised to at least 34, so 30 becomes 34 and 40 stays 40. The cards
        /// are then rebuilt from the model.
        /// </summary>
        private void UnlinkFormLink(string linkId)
        {
            FormModel.FormLinks[linkId].IsSoftDeleted = true;
            FormViewManager.LinkHasChanged = true;
            FormModel.AddOrUpdateFormLinkChange(linkId, DateTimeOffset.Now);
            FormModel.FormModelVersion = Math.Max(34,
                FormModel.FormModelVersion);

            LinksView.ReplaceCards(FormModel.FormLinks, FormModel.ExternalLinkFolder);
        }

        /// <summary>
        /// `linked` starts true and turns false only when the confirmation is accepted. If the
        /// linked model is found locally, the confirmation shows at once. Otherwise it is pulled
        /// first, and a missing document reports true to the callback without asking.
        /// </summary>
        private void ConfirmRemoveFormLink(string linkId, Target target, Action<bool> callback)
        {
            var linked = true;

            if (ParkFramework.Park.TryGet<FormModel>(linkId, out var linkedFormModel))
            {
                ShowRemoveFormLinkConfirmation();
                return;
            }

            TryPullLinkedForm(linkId, pulledForm =>
            {
                if (pulledForm == null)
                {
                    callback.Execute(linked);
                    return;
                }

                linkedFormModel = pulledForm;
                ShowRemoveFormLinkConfirmation();
            });

            void ShowRemoveFormLinkConfirmation()
            {
                var message = string.Empty;
                string[] textInBold = null;
                
                // Without a target, the link's cell and field targets on both sides are counted.
                // When all four counts are zero the plain confirmation is used; otherwise the
                // message names both documents in bold and lists the counts.
                if (target == null)
                {
                    var currentTargetsCount = FormModel.FormLinks[linkId].Targets.Count(c => c.IsCell);
                    var currentTargetsFieldsCount = FormModel.FormLinks[linkId].Targets.Count(c => c.IsField);

                    var otherTargetsCount = linkedFormModel.FormLinks[FormModel.Id].Targets.Count(c => c.IsCell);
                    var otherTargetsFieldsCount = linkedFormModel.FormLinks[FormModel.Id].Targets.Count(c => c.IsField);
                    if (currentTargetsFieldsCount == 0 && currentTargetsCount == 0 && otherTargetsCount == 0 &&
                        otherTargetsFieldsCount == 0)
                    {
                        message = Resources.UnlinkDocumentConfirmation;
                    }
                    else
                    {
                        var builder = new StringBuilder(256);
                        builder.Append(string.Format(Resources.UnlinkFromOtherForm, $"\n{linkedFormModel.Name},\n",
                            $"\n{Name}."));
                        builder.AppendLine();
                        textInBold = new[] { linkedFormModel.Name, Name };

                        var otherFormTargetsBuilder = new StringBuilder(256);

                        otherFormTargetsBuilder.Append(currentTargetsFieldsCount == 0 ? string.Empty :
                            string.Format(Resources.UnlinkFromFields, currentTargetsFieldsCount));
                        // The conjunction appears only when both counts are nonzero. Two fields
                        // and three cells give the fields text, the "and" text, then the cells
                        // text; zero fields and three cells give only the cells text.
                        otherFormTargetsBuilder.Append(currentTargetsCount == 0 || currentTargetsFieldsCount == 0 ? string.Empty :
                            Resources.UnlinkAnd);
                        otherFormTargetsBuilder.Append(currentTargetsCount == 0 ? string.Empty :
                            string.Format(Resources.UnlinkFromCells, currentTargetsCount));

                        builder.Append(currentTargetsFieldsCount == 0 && currentTargetsCount == 0 ? string.Empty :
                            $"\n{string.Format(Resources.UnlinkCurrentWithTarget, otherFormTargetsBuilder.ToString())}");

                        var currentFormTargetsBuilder = new StringBuilder(256);

                        currentFormTargetsBuilder.Append(otherTargetsFieldsCount == 0 ? string.Empty :
                            string.Format(Resources.UnlinkFromFields, otherTargetsFieldsCount));
                        currentFormTargetsBuilder.Append(otherTargetsCount == 0 || otherTargetsFieldsCount == 0 ? string.Empty :
                            Resources.UnlinkAnd);
                        currentFormTargetsBuilder.Append(otherTargetsCount == 0 ? string.Empty :
                            string.Format(Resources.UnlinkFromCells, otherTargetsCount));

                        builder.Append(otherTargetsFieldsCount == 0 && otherTargetsCount == 0 ? string.Empty :
                            $"\n{string.Format(Resources.UnlinkLinkedWithTarget, currentFormTargetsBuilder.ToString())}");

                        // The closing sentence is singular only when the four counts add up to
                        // exactly 1; it is never reached with 0, because that case took the plain
                        // branch.
                        var count = currentTargetsFieldsCount + currentTargetsCount + otherTargetsCount +
                                    otherTargetsFieldsCount;
                        builder.AppendLine();
                        builder.Append(count == 1
                            ? Resources.UnlinkFromOneLink
                            : Resources.UnlinkFromMultipleLinks);
                        message = builder.ToString();
                    }
                }
                else
                {
                    message = Resources.UnlinkDocumentConfirmation;
                }

                var alertController = new AlertController(new AlertSettings(Resources.UnlinkDocument, message, Fa.Solid.Circlexmark)
                {
                    TextInBold = textInBold
                });

                // Accepting removes the link and sets linked to false; FinishedHiding then reports
                // it, so any other way of dismissing reports true.
                alertController.RightButtonTapped += () =>
                {
                    RemoveFormLink(linkId, target, linkedFormModel);
                    linked = false;
                };

                var modal = new Modal(alertController);
                modal.FinishedHiding += () => callback.Execute(linked);
                modal.ModalTitle = alertController.AlertSettings.Title;
                ModalContainer.Instance.ShowModal(modal);
            }
        }

        /// <summary>
        /// Pulls the linked document with an activity shown. When it does not exist, an alert is
        /// shown and the callback gets null.
        /// </summary>
        private void TryPullLinkedForm(string linkId, Action<FormModel> callback)
        {
            LinksView.PullFormModelLiteWithActivity(linkId, () =>
            {
                FormModel linkedFormModel = null;

                try
                {
                    linkedFormModel = ParkFramework.Park.Get<FormModel>(linkId);
                }
                catch (ParkFramework.Exceptions.NoSqlNotFoundException)
                {
                    Alert.ShowBlockingOK(Resources.Error, Resources.NotExistingDocumentMessage);
                }

                callback.Execute(linkedFormModel);
            });
        }

        /// <summary>
        /// The change is stamped on this side first. With a target, only that target is removed,
        /// provided this link keeps other targets or the other side still has targets. Otherwise
        /// the whole link is dropped and all its targets are recorded as changed.
        /// </summary>
        private void RemoveFormLink(string linkId, Target target, FormModel linkedFormModel)
        {
            var time = DateTimeOffset.Now;
            var linkChange = FormModel.AddOrUpdateFormLinkChange(linkId, time);
            List<Target> targetsChanged = new();

            if (target != null
                && (FormModel.FormLinks[linkId].Targets.Count > 1
                    || linkedFormModel.FormLinks[Id].Targets.Any()))
            {
                FormModel.FormLinks[linkId].Targets.Remove(target);
                targetsChanged.Add(target);
                linkChange.Changes[target] = time;
            }
            else
            {
                targetsChanged.AddRange(FormModel.FormLinks[linkId].Targets);
                FormModel.FormLinks.RemoveKey(linkId);
                linkChange.UpdateTargetsLastChanged(time, targetsChanged);
            }

            // When this side no longer holds the link, the reverse link is removed from the other
            // document. A Save action detail naming this document and a stamped change are added
            // to it, its version is raised to at least 34, and it is saved directly.
            if (!FormModel.FormLinks.ContainsKey(linkId))
            {
                List<Target> childTargets = new();
                childTargets.AddRange(linkedFormModel.FormLinks[Id].Targets);
                linkedFormModel.FormLinks.RemoveKey(Id);
                linkedFormModel.ActionDetails.Add(new ActionDetail
                {
                    UserLinkId = ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId,
                    DeviceId = Licensing.DeviceId,
                    DeviceName = DeviceHardware.DeviceName,
                    Date = DateTimeOffset.Now,
                    Type = ActionType.Save,
                    AdditionalData = PeakSerializer.Serialize(new {LinkId = Id})
                });
                linkedFormModel.AddOrUpdateFormLinkChange(Id, time).UpdateTargetsLastChanged(time, childTargets);
                linkedFormModel.FormModelVersion = Math.Max(34,
                    linkedFormModel.FormModelVersion);
                ParkFramework.Park.Save(linkedFormModel);
            }

            FormViewManager.LinkHasChanged = true;

            // Linkers showing any changed target are revalidated on the UI thread, so cells and
            // fields drop their link state.
            FormViewManager.View.Renderer.AllLinkers
                .Where(c => targetsChanged.Contains(c.GetTarget(), TargetEqualityComparer.Instance))
                .ForEach(c =>
                {
                    UIThreadHandler.Post(() => c.Validate(false));
                });

            // Cards are rebuilt only while the link slider is closed.
            if (!LinkSlider.IsOpened)
            {
                UIThreadHandler.Post(() => LinksView.ReplaceCards(FormModel.FormLinks, FormModel.ExternalLinkFolder));
            }

            FormModel.FormModelVersion = Math.Max(34,
                FormModel.FormModelVersion);
            // The Save action detail carries the link id and the converted target, or an empty
            // string when the whole link went; the document is then saved and its draft
            // reinitialized.
            FormViewManager.AddActionDetail(ActionType.Save,
                PeakSerializer.Serialize(new {LinkId = linkId, Target = target == null ? string.Empty : Target.Convert(target)}));
            FormViewManager.Save();
            FormViewManager.ReinitializeDraft();
        }

        /// <summary>
        /// Picking a document disables discard, because linking also writes to the other document.
        /// The link is created or revived on both sides, the pending target is attached, and the
        /// new link is selected in the links view. The pending callback is handed to the links view
        /// and then cleared. IsLinked keeps the modal's hide handler from also reporting false.
        /// </summary>
        private void HandleFormSelectedAndFinished(FormModel linkedFormModel)
        {
            FormViewManager.CanDiscard = false;

            var previousFormLink = FormModel.FormLinks
                .FirstOrDefault(l => l.Id == linkedFormModel.Id);
            IsLinked = true;

            var time = DateTimeOffset.Now;
            var linkChange = FormModel.AddOrUpdateFormLinkChange(linkedFormModel.Id, time);

            var linkedPreviousFormLink = linkedFormModel.FormLinks
                .FirstOrDefault(l => l.Id == FormModel.Id);

            // True when exactly one side already holds a link to the other; that is logged as a
            // warning and then repaired by the creation steps below.
            if (previousFormLink == null ^ linkedPreviousFormLink == null)
            {
                Park.Log($"The FormLink was not bidirectional between forms", LogLevel.Warning, new Dictionary<string, string>
                {
                    { "Form1 Id", FormModel.Id },
                    { "Form2 Id", linkedFormModel.Id }
                });
            }

            // A missing link is created from the picked document's name and date, and the version
            // is raised to at least 34; an existing one is revived by clearing its soft-deleted
            // flag.
            if (previousFormLink == null)
            {
                previousFormLink = new()
                {
                    Id = linkedFormModel.Id,
                    Name = linkedFormModel.Name,
                    FormDate = linkedFormModel.FormDate,
                    FormDateHasTime = linkedFormModel.FormDateHasTime
                };

                FormModel.FormLinks.Add(previousFormLink);
                FormModel.FormModelVersion = Math.Max(34, FormModel.FormModelVersion);
            }
            else
            {
                previousFormLink.IsSoftDeleted = false;
            }

            // Only a missing reverse link causes a write to the other document: the link, a
            // stamped change, a version of at least 34 and a Save action detail are added, then it
            // is saved.
            if (linkedPreviousFormLink == null)
            {
                linkedPreviousFormLink = new()
                {
                    Id = FormModel.Id,
                    Name = Name,
                    FormDate = FormModelLite.FormDate,
                    FormDateHasTime = FormModelLite.FormDateHasTime
                };

                linkedFormModel.FormLinks.Add(linkedPreviousFormLink);
                var linkedLinkChange = linkedFormModel.AddOrUpdateFormLinkChange(linkedPreviousFormLink.Id, time);
                // The stamp is applied to every target already listed in that change record.
                linkedLinkChange.UpdateTargetsLastChanged(time, linkedLinkChange.Changes.Keys.ToList());
                linkedFormModel.FormModelVersion = Math.Max(34, linkedFormModel.FormModelVersion);

                linkedFormModel.ActionDetails.Add(new ()
                {
                    UserLinkId = ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId,
                    FullName = ApplicationProvider.Instance.CurrentWorkspaceManager.User.FullName,
                    DeviceId = Licensing.DeviceId,
                    DeviceName = DeviceHardware.DeviceName,
                    Date = time,
                    Type = ActionType.Save,
                    AdditionalData = PeakSerializer.Serialize(new {LinkId = Id})
                });

                ParkFramework.Park.Save(linkedFormModel);
            }

            // The cell or field that started the link is added once to this side's targets,
            // stamped, and then forgotten.
            if (TargetWhenOpeningAddLinkedDocument != null)
            {
                previousFormLink.Targets.AddIgnoringDuplicates(TargetWhenOpeningAddLinkedDocument);
                linkChange.Changes[TargetWhenOpeningAddLinkedDocument] = time;
                TargetWhenOpeningAddLinkedDocument = null;
            }

            FormViewManager.LinkHasChanged = true;
            ModalContainer.Instance.HideModal();
            // The pending callback goes to the links view, which calls it once the link is
            // selected, so it is cleared here to avoid a second call.
            LinksView.AddAndSelectLink(FormModelLite.FromFormModel(linkedFormModel), 
                CallbackToExecuteWhenClosingAddLinkedDocument, 
                LinkSlider.IsOpened);
            CallbackToExecuteWhenClosingAddLinkedDocument = null;
        }

        /// <summary>
        /// Leaving a linked document: an Open action naming the main document is logged on the
        /// linked manager, the linked document is saved, and the main manager's draft information
        /// is prepared. The stored link date is then synchronized. The close icon is restored
        /// before animating back, and the archive button is re-enabled before the callback runs.
        /// </summary>
        private void HandleBackToOriginalFormSelected(Action callback)
        {
            if (CurrentLinkManager == null)
            {
                return;
            }

            CurrentLinkManager.AddActionDetail(ActionType.Open, PeakSerializer.Serialize(new { DocumentId = FormViewManager.FormModel.Id }));

            SaveLinkedForm();
            FormViewManager.PrepareDraftInfo();

            var currentLink = FormModel.FormLinks[CurrentLinkManager.FormModel.Id];

            // The stored link date is copied from the linked document when that document reports a
            // date change or the dates differ, and the link state is marked changed.
            if (CurrentLinkManager.FormDateHasChanged || currentLink.FormDate != CurrentLinkManager.FormModel.FormDate)
            {
                currentLink.FormDate = CurrentLinkManager.FormModel.FormDate;
                currentLink.FormDateHasTime = CurrentLinkManager.FormModel.FormDateHasTime;
                FormViewManager.LinkHasChanged = true;
            }

            CloseButton.BasicButton.Icon = SectionConstants.CloseButtonIcon;
            AnimateBackToOriginalForm(() =>
            {
                ArchiveButton.BasicButton.ChangeButtonState(true);
                callback.Execute();
            });
        }

        /// <summary>
        /// Only acts while a linked document is open: the close button is disabled, the links view
        /// goes back to the original card, and the button is re-enabled when that finishes;
        /// otherwise the tap does nothing here.
        /// </summary>
        private void HandleCloseTapped(BasicButton button = null)
        {
            if (CurrentLinkManager != null && LinksView != null)
            {
                CloseButton.BasicButton.IsEnabled = false;
                LinksView.HandleBackToOriginalCardTapped(() =>
                {
                    CloseButton.BasicButton.IsEnabled = true;
                });
            }
        }

        /// <summary>
        /// Returns without effect for read-only documents or users without the soft-delete
        /// permission. Otherwise a SoftDelete action detail carrying the reason is added, the
        /// version is raised to at least 20, and the model is soft-deleted through Park.
        /// </summary>
        private void SoftDelete(string reason)
        {
            if (ReadOnly || !ApplicationProvider.Instance.CurrentWorkspaceManager.User.Permissions[UserPermissions.CanSoftDelete])
            {
                return;
            }

            Park.Log($"Soft delete form with id {FormModel.Id}");
            var user = ApplicationProvider.Instance.CurrentWorkspaceManager.User;
            FormModel.ActionDetails.Add(new ActionDetail
            {
                UserLinkId = user.LinkId,
                FullName = user.FullName,
                DeviceId = Licensing.DeviceId,
                DeviceName = DeviceHardware.DeviceName,
                Date = DateTimeOffset.Now,
                Type = ActionType.SoftDelete,
                AdditionalData = reason
            });

            FormModel.FormModelVersion = Math.Max(FormModel.FormModelVersion, 20);
            ParkFramework.Park.SoftDelete(FormModel);
        }
    }
}
