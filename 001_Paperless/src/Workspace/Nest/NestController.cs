/*
 * Hosts the workspace screen that imports a spreadsheet template, previews it through a
 * LiveFeedController, attaches linked files and saves the result to the server. The constructor
 * reads the storage configuration, builds the feed, the menu buttons and the file dialogs, and
 * wires feed events to alerts and to a quick navigation panel. CloudFileStorageSelect opens a
 * chain of modals that ends in HandlePickLocalFileSelected or HandleExcelListItemSelected, and
 * each of those starts the feed with a local or a cloud file. Saving runs from
 * HandleSaveButtonTapped through a confirmation alert to SaveTemplate, which validates links and
 * lists, posts the template and pulls the saved document back. TemplateToEdit, ExternalLinkFolder
 * and the UI interaction flag are shared across these steps, and SetMenuItemContainer must run
 * before OnClosed or CloudFileStorageSelect.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obberio.Models;
using Obberio.Models.Dynamic;
using Obberio.Models.EditorElements;
using Obberio.Models.Link;
using Obberio.Models.VisualElements;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ParkFramework;
using ParkFramework.Exceptions;
using ParkFramework.Models;
using DatabaseHelper.Models;
using Obberio.Nest;
using Target = Obberio.Models.Target;
using Obberio.Notification;
using Obberio.Rendering;
using Obberio.Workspace.SelectByFolder;
using Peak.Tools;
using Peak.Tools.Attachments;
using Peak.Tools.Http;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.CloudFileStorage.Exceptions;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;
using Peak.Tools.Serialization;
using UIUtilities;
using static UIUtilities.BigButton;
using UIUtilities.Alerts;
using UIUtilities.Editors;
using UIUtilities.ModalManagement;
using UIUtilities.Workspace;
using UIUtilities.Workspace.MenuComponents;

namespace Obberio.Workspace.Nest
{
	/// <summary>
	/// Acts as its own view: InitNestController sets View to this instance. It is also the
	/// exception and confirmation handler that the LiveFeedController reports parsing failures,
	/// duplicate captions and ignored rules to.
	/// </summary>
	public class NestController : Grid, IWorkspaceItem, IExceptionHandler, IConfirmationHandler, IDisposable
	{
		/// <summary>
		/// Raised from OnClosed after the menu items added by SetMenuItemContainer have been
		/// removed.
		/// </summary>
		public event Action Closed;
		/// <summary>
		/// Raised from the action that OnOpening posts, after LinkedFormsView has been created, so
		/// subscribers can rely on that view existing.
		/// </summary>
		public event Action Opening;
		// ReSharper disable once EventNeverSubscribedTo.Global
		public event Action<string> Saved;
		// ReSharper disable once EventNeverSubscribedTo.Global
		public event Action<string> Deleted;
		/// <summary>
		/// Raised with the new template's name at the end of the feed's TemplateChanged handler,
		/// after translation state has been updated.
		/// </summary>
		public event Action<string> TemplateChanged;

		/// <summary>
		/// Points at this same grid once InitNestController has run; the quick navigation panel is
		/// added to and removed from its children.
		/// </summary>
		public Grid View { get; private set; }
		public Card CardView { get; private set; }
		public bool ArchiveOnClose { get; private set; }
		public bool DiscardOnClose { get; private set; }
		public bool SoftDeleteOnClose { get; private set; }
		/// <summary>
		/// Reset to false each time the remote link modal is built and set to true after its first
		/// folder load, so a repeated FinishedShowing does not load the hierarchy again.
		/// </summary>
		public bool IsFolderHierachyLoaded { get; private set; }

		/// <summary>
		/// Maps attachment ids to cloud paths. LinkAttachmentPathToId fills it during a cloud
		/// import, and TryLoadAttachment, which the feed holds as a delegate, reads it. Being a
		/// concurrent dictionary, it takes writes from the posted async import and reads from the
		/// feed without a lock.
		/// </summary>
		private ConcurrentDictionary<string, string> ExternalLinkPathsById { get; } = new ConcurrentDictionary<string, string>();

		private MenuItemContainer ButtonManager { get; set; }
		private MenuItemButton SaveButton { get; set; }
		private MenuItemButton CloudFileStorageListingButton { get; set; }
		private MenuItemLabel LastRefreshedLabel { get; set; }
		/// <summary>
		/// Time of the last feed refresh or query, set by ResetTimer and turned into the "last
		/// refreshed" caption by UpdateLabel.
		/// </summary>
		private DateTime LastUpdated { get; set; }
		/// <summary>
		/// Holds the previous caption so that DateHelper can compare it with the new one, and is
		/// the value the UI thread copies into LastRefreshedLabel.
		/// </summary>
		private string UpdateLabelCaption { get; set; }

		public string Name => string.Empty;
		public Dictionary<string, string> NameTranslations => null;
		public IEnumerable<string> Tags => Enumerable.Empty<string>();
		public string Id => "WHAT";

		private LiveFeedController LiveFeed { get; set; }

		/// <summary>
		/// Reused for every template pick, so InitialDirectory and FileName set for one edit stay
		/// in place for later picks.
		/// </summary>
		private OpenFileDialog TemplateFileDialog { get; set; }
		private OpenFileDialog LinkedFileFileDialog { get; set; }
		/// <summary>
		/// Built once in the constructor and shared by the feed, NestLinksView, the pickers and the
		/// attachment loader; Dispose releases it and sets it to null.
		/// </summary>
		private ICloudFileStorage CloudFileStorage { get; set; }
		/// <summary>
		/// Decides whether new or edited templates come from local files, from cloud files, or from
		/// a choice between the two.
		/// </summary>
		private ImportationConfiguration ImportationConfiguration { get; set; }

		/// <summary>
		/// Built on first use in HandleUpdateExistingTemplateSelected and reused afterwards; later
		/// openings only refresh its template list.
		/// </summary>
		private Modal TemplateSelectionModal { get; set; }
		private Modal DeleteTemplateSelectionModal { get; set; }
		/// <summary>
		/// Rebuilt on every Languages tap around the single LanguageSelectionController created in
		/// the constructor.
		/// </summary>
		private Modal LanguagesSelectionModal { get; set; }

		private TemplateSelectionController TemplateSelectionController { get; set; }
		private TemplateSelectionController DeleteTemplateSelectionController { get; set; }
		private LanguageSelectionController LanguageSelectionController { get; set; }


		private Modal ExcelModal { get; set; }
		/// <summary>
		/// Cloud spreadsheet picker for the current import. DisposeExcelModal sets it and
		/// ExcelModal back to null once the modal has hidden.
		/// </summary>
		private SelectByFolderController.Single ExcelList { get; set; }

		/// <summary>
		/// Holds either the edit/create/decommission chooser or the local/cloud chooser for an
		/// update, because both assign this property and both clear it through
		/// DisposeEditOrCreateModal.
		/// </summary>
		private Modal EditOrCreateTemplateModal { get; set; }
		private Modal AddNewTemplateChoiceModal { get; set; }

		private BigButtonsController EditOrCreateTemplateController { get; set; }
		private BigButtonsController AddNewTemplateChoiceController { get; set; }
		private BigButtonsController UpdateTemplateChoiceController { get; set; }

		/// <summary>
		/// Root cloud folder for imports. When it is empty CloudFileStorageSelect refuses to go on,
		/// and it is also the limit that decides whether an edited template's source lies inside
		/// the allowed tree.
		/// </summary>
		private string CloudFolderFullPathAsId { get; set; }
		private string CompanyName { get; set; }
		private List<string> RootFoldersToIgnore { get; set; }
		/// <summary>
		/// Calls UpdateLabel on the period 30 * 1000 given in the constructor, and is restarted by
		/// ResetTimer whenever the feed refreshes or is queried.
		/// </summary>
		private PeakTimer Timer { get; set; }

		public NestLinksView LinkedFormsView { get; private set; }
		private ImageViewer ImageViewer { get; set; }

		/// <summary>
		/// Working folder tree of linked files for the template on screen. Each successful file
		/// pick replaces it, and HandleSaveButtonTapped copies it into the template only when it is
		/// not empty.
		/// </summary>
		private ExternalLinkFolder ExternalLinkFolder { get; set; }
		/// <summary>
		/// Fetched by SetMenuItemContainer; CloudFileStorageSelect closes it before opening its
		/// modal, so the container must be set first.
		/// </summary>
		private MenuItemSlider LinkedMenuItemSlider { get; set; }

		/// <summary>
		/// The error form and its detail label are built once by IExceptionHandler.Handle and then
		/// reused; only the caption and the dates change on later errors.
		/// </summary>
		private FormModel ErrorModel { get; set; }
		private VisualLabel ErrorDetail { get; set; }
		/// <summary>
		/// Null while creating a new template and set to the stored template while editing one.
		/// HandleSaveButtonTapped uses it to choose between saving under its id and replacing a
		/// template that has the same name.
		/// </summary>
		private TemplateModel TemplateToEdit { get; set; }
		/// <summary>
		/// Filled by the site selection modal that nest users pass through before saving, and sent
		/// with the save request as SelectedNestPropagationSites.
		/// </summary>
		private IEnumerable<string> NestPropagationSites { get; set; }
		private MenuItemButton LanguagesButton { get; set; }
		private MenuItemLabel AfterSaveLabel { get; set; }
		/// <summary>
		/// Recomputed each time the feed's template changes; HandleLanguagesButtonTapped does
		/// nothing while it is false.
		/// </summary>
		private bool CanTranslate { get; set; }

		public FormViewQuickNavigationPanel QuickNavigationPanel { get; set; }

		/// <summary>
		/// Windows message that the owner window receives when a modal dialog's loop goes idle;
		/// HandlePickLocalFileSelected listens for it to type into the open file dialog.
		/// </summary>
		private const int WM_ENTERIDLE = 0x0121;

		private static class Constants
		{
			public const string SaveButtonName = "SaveButton";
			public const string CloudFileStorageListingButtonName = "CloudFileStorageListingButton";
			public const string LanguagesButtonName = "LanguagesButton";

			public const string AfterSaveLabel = "AfterSaveLabel";

			/// <summary>
			/// Caps how many list validation errors SaveTemplate prints in full; the rest are only
			/// counted.
			/// </summary>
			public const int MaximumNumberOfErrorsToShow = 2;

		}

		/// <summary>
		/// Reads the configuration again on each call and reports whether the cloud folder path is
		/// set. CloudFileStorageSelect applies the same test to the cached value.
		/// </summary>
		public static bool HasCloudFileStorageFolderPath()
		{
			TemplateImportationHelper.GetConfigurationInformation(out var cloudFolderFullPathAsId, out _, out _, out _, out _, out _);
			return !string.IsNullOrEmpty(cloudFolderFullPathAsId);
		}

		/// <summary>
		/// Needs LiveFeed to exist already, which is why the constructor calls it as its last step.
		/// </summary>
		public void InitNestController()
		{
			View = this;
			Children.Add(LiveFeed);
		}

		/// <summary>
		/// Releases the timer, the media viewer, the feed, the links view and the storage.
		/// LinkedFormsView and CloudFileStorage are nulled afterwards.
		/// </summary>
		public void Dispose()
		{
			Timer.SafeDispose();
			ImageViewer.SafeDispose();
			LiveFeed.SafeDispose();
			LinkedFormsView?.Dispose();
			LinkedFormsView = null;
			CloudFileStorage.SafeDispose();
			CloudFileStorage = null;
		}

		public NestController()
		{
			// Only the folder path and the company name are kept; the other values feed the ignore
			// list and the storage choice below.
			TemplateImportationHelper.GetConfigurationInformation(out var cloudFolderFullPathAsId, out var companyName, out var rootFolder, out var templateCompanyFolder, out var configuredFileSystem, out var companyFolder);
			CloudFolderFullPathAsId = cloudFolderFullPathAsId;
			CompanyName = companyName;

			CardView = new DummyCard();

			RootFoldersToIgnore = TemplateImportationHelper.GetRootFoldersToIgnore(rootFolder, templateCompanyFolder, companyFolder);
			ImportationConfiguration = ApplicationProvider.Instance.CurrentWorkspaceManager.ImportationConfiguration;
			HighlightManager.SetHighlightAccess(HighlightType.IssueWhileGettingOrSavingFromCloud, true);

			LanguageSelectionController = new LanguageSelectionController();
			// Runs when a language is picked. With no template loaded it does nothing; otherwise
			// it translates the content and the form name and closes the language modal.
			LanguageSelectionController.LanguageSelected += (language, shouldValidateMissingTranslation) =>
			{
				if (LiveFeed?.Template != null)
				{
					LiveFeed.Translate(language, shouldValidateMissingTranslation);
					LiveFeed.TranslateFormName(language, shouldValidateMissingTranslation);
					ModalContainer.Instance.HideModal();
				}
			};


			// Storage is chosen from the configured file system, the refreshable credentials, the
			// company id and the user's link id; everything else in this class reuses this
			// instance.
			CloudFileStorage = ParkHelper.Instance.GetStorage(configuredFileSystem, ApplicationProvider.Instance.RefreshableCredentials, ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId, ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId);
			// TryLoadAttachment is handed to the feed so it can resolve attachment ids through
			// ExternalLinkPathsById.
			LiveFeed = new LiveFeedController(CloudFileStorage, Obberio.Properties.Resources.SelectXlsxFile, ApplicationProvider.Instance.CurrentWorkspaceManager.User, ParkEqualizedListProvider.Instance, ApplicationProvider.Instance.LibVlc, TryLoadAttachment);
			LiveFeed.ExceptionHandler = this;
			LiveFeed.ConfirmationHandler = this;
			LiveFeed.Refreshed += FeedWasUpdated;
			LiveFeed.Queried += FeedWasQueried;
			LiveFeed.HandleRendererErrors += HandleRendererErrors;
			LiveFeed.FeatureUnavailableAtImportation += ShowInvalidAtImportationModal;
			LiveFeed.ValueChangedCrashed += ShowErrorModalWhenValueChangedCrashed;
			LiveFeed.InvalidImageName += ShowErrorModalWhenInvalidImageName;
			LiveFeed.ParseTemplateOnWeb += ParseTemplateOnWeb;
			// Runs each time the feed loads a template. It sets up the quick navigation panel,
			// refreshes the Languages button and applies a language before raising
			// TemplateChanged.
			LiveFeed.TemplateChanged += () =>
			{
				// The panel is created on the first template change and reused afterwards; its
				// lambda reads CurrentRender at call time, so it always follows the latest render.
				QuickNavigationPanel ??= new FormViewQuickNavigationPanel(() => LiveFeed.CurrentRender);
				// If rendering throws, the panel is taken off the view at Loaded priority, after
				// the pending layout work.
				LiveFeed.OnTemplateRenderingException += () => UIThreadHandler.Post(() =>
				{
					View.Children.Remove(QuickNavigationPanel);
				}, System.Windows.Threading.DispatcherPriority.Loaded);
				// The Contains check keeps the panel from being added twice when the template
				// changes again.
				if (!View.Children.Contains(QuickNavigationPanel))
				{
					View.AddChild(QuickNavigationPanel, 0, 0, 1);
				}
				QuickNavigationPanel.ClosePanel();
				// Hooks the panel to the new render so it refreshes when element visibility
				// changes; the direct call then syncs it once at the start.
				LiveFeed.CurrentRender.HandleVisualElementVisibilityChanged += QuickNavigationPanel.HandleFormViewChanged;
				QuickNavigationPanel.HandleFormViewChanged();

				// Translation is offered only when Lexicon.CanTranslate accepts the template's
				// supported languages; the button is then enabled, faded or coloured to match.
				CanTranslate = Obberio.Models.Document.Lexicon.CanTranslate(LiveFeed.Template.SupportedLanguages);
				LanguagesButton.BasicButton.IsEnabled = CanTranslate;
				LanguagesButton.BasicButton.IsFaded = !CanTranslate;
				LanguagesButton.BasicButton.BackgroundColor = CanTranslate ? UIUtilities.BasicButton.Constants.DefaultBackgroundColor : UIUtilities.BasicButton.Constants.DefaultDisabledCaptionColor;

				// Falls back to the application's UI language when the user has no preferred form
				// language.
				var userPreferredLanguage = ApplicationProvider.Instance.CurrentWorkspaceManager.User.PreferredFormLanguage ?? LocalizationSystem.Language;
				if (CanTranslate)
				{
					LanguageSelectionController.Populate(LiveFeed.Template.SupportedLanguages);
					LanguageSelectionController.UserPreferredFormLanguage = userPreferredLanguage;

					// Select receives null when the template does not list the user's language,
					// for example a user who prefers "de" with a template supporting only "en" and
					// "fr".
					string preferredLanguage = null;
					if (LiveFeed.Template.SupportedLanguages != null && LiveFeed.Template.SupportedLanguages.Contains(userPreferredLanguage))
					{
						preferredLanguage = userPreferredLanguage;
					}

					LanguageSelectionController.Select(preferredLanguage);
				}
				else
				{
					// A template that cannot be translated is still passed through Translate with
					// the user's language, with missing-translation validation turned off.
					LiveFeed.Translate(userPreferredLanguage, false);
				}

				TemplateChanged.Execute(LiveFeed.Template.Name);
			};
			LastRefreshedLabel = new MenuItemLabel() { Name = "LastRefreshedLabel" };
			// The final true argument is passed straight to PeakTimer; the callback updates the
			// "last refreshed" caption.
			Timer = new PeakTimer(30 * 1000, UpdateLabel, true);

			SaveButton = new MenuItemButton() { Name = Constants.SaveButtonName };
			LanguagesButton = new MenuItemButton() { Name = Constants.LanguagesButtonName };

			SaveButton.BasicButton.Icon = Fa.Solid.Floppydisk;
			LanguagesButton.BasicButton.Icon = Fa.Solid.Language;
			SaveButton.BasicButton.Tapped += _ => HandleSaveButtonTapped();
			LanguagesButton.BasicButton.Tapped += _ => HandleLanguagesButtonTapped();

			// The filter accepts the three spreadsheet extensions listed, under the localized
			// caption.
			TemplateFileDialog = new OpenFileDialog() { RestoreDirectory = true, Filter = Obberio.Properties.Resources.ExcelFiles + "|*.xls;*.xlsx;*.xlsm" };
			// Multiselect lets one tap attach several PDFs or images; each selected file is
			// handled in HandleLinkedAddCardTapped.
			LinkedFileFileDialog = new OpenFileDialog() { RestoreDirectory = true, Multiselect = true, Filter = Obberio.Properties.Resources.PdfsAndImages + "|*.pdf; *.jpg; *.jpeg; *.png; *.bmp; *.gif; *.tif" };

			CloudFileStorageListingButton = new MenuItemButton() { Name = Constants.CloudFileStorageListingButtonName };
			CloudFileStorageListingButton.BasicButton.Icon = Fa.Solid.Folderopen;
			// CloudFileStorageSelect runs synchronously between ShowActivity and HideActivity, so
			// the activity indicator covers only the time it takes to build and show the modal.
			CloudFileStorageListingButton.BasicButton.Tapped += _ =>
			{
				CloudFileStorageListingButton.ShowActivity();
				CloudFileStorageSelect();
				CloudFileStorageListingButton.HideActivity();
			};
			InitNestController();
		}

		/// <summary>
		/// Hooks the log header at once, then posts the creation of the links view at Loaded
		/// priority. LinkedFormsView stays null until that post runs, and Opening is raised only
		/// after it exists.
		/// </summary>
		public bool OnOpening(bool canDiscard)
		{
			Logger.LogOptions.HeaderDetails += AddImportInfoInLogHeader;
			UIThreadHandler.Post(() =>
			{
				LinkedFormsView = new NestLinksView(CloudFileStorage);
				LinkedFormsView.AddCardTapped += HandleLinkedAddCardTapped;
				LinkedFormsView.VideoLinkTapped += ShowVideoInViewer;
				LinkedFormsView.CopyExternalLinkRemoved += HandleCopyExternalLinkRemoved;
				Opening.Execute();
			}, System.Windows.Threading.DispatcherPriority.Loaded);

			return true;
		}

		/// <summary>
		/// Resolves an attachment id through the map filled during cloud import. For a known id it
		/// downloads the bytes, stores them as a default image and returns true; an unknown id
		/// returns false without touching storage.
		/// </summary>
		private bool TryLoadAttachment(string id)
		{
			if (ExternalLinkPathsById.TryGetValue(id, out string path))
			{
				byte[] fileContent = ExternalLinkUtilities.GetFileContentFromCloudStorage(CloudFileStorage, path, id);
				LiveFeed.MemoryAttachmentManager.WriteDefaultImage(fileContent, id);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Stops the feed and always allows closing.
		/// </summary>
		public Task<bool> OnClosingAsync()
		{
			LiveFeed?.StopFeed();
			return Task.FromResult(true);
		}

		public ActionQueue EnqueueClosingAnimation(ActionQueue queue) => queue;

		/// <summary>
		/// Undoes SetMenuItemContainer: shows the archive button again and removes the five items
		/// it added by name. It then raises Closed and unhooks the log header, so it needs
		/// ButtonManager and AfterSaveLabel to have been set.
		/// </summary>
		public void OnClosed()
		{
			var archiveButton = ButtonManager.GetMenuItem("ArchiveButtonName");
			if (archiveButton != null)
			{
				archiveButton.Visible = true;
			}
			ButtonManager.RemoveMenuItemLeft(SaveButton.Name, false);
			ButtonManager.RemoveMenuItemLeft(CloudFileStorageListingButton.Name, false);
			ButtonManager.RemoveMenuItemLeft(LastRefreshedLabel.Name, false);
			ButtonManager.RemoveMenuItemLeft(AfterSaveLabel.Name, false);
			ButtonManager.RemoveMenuItemLeft(LanguagesButton.Name, false);
			Closed.Execute();
			Logger.LogOptions.HeaderDetails -= AddImportInfoInLogHeader;
		}

		/// <summary>
		/// Hides the archive button while this screen is open and places the listing, save,
		/// separator and language items at left positions 0 to 3. The refresh label has no
		/// position. The "LinkButtonName" item is cast to a slider, so it must be one.
		/// </summary>
		public void SetMenuItemContainer(MenuItemContainer buttonManager)
		{
			ButtonManager = buttonManager;
			var archiveButton = ButtonManager.GetMenuItem("ArchiveButtonName");
			if (archiveButton != null)
			{
				archiveButton.Visible = false;
			}

			AfterSaveLabel = new MenuItemLabel() { Caption = "|", Name = "AfterSaveLabel" };

			ButtonManager.AddButton(CloudFileStorageListingButton, MenuItemContainer.Position.Left, 0);
			ButtonManager.AddButton(SaveButton, MenuItemContainer.Position.Left, 1);
			ButtonManager.AddLabel(AfterSaveLabel, MenuItemContainer.Position.Left, 2);
			ButtonManager.AddButton(LanguagesButton, MenuItemContainer.Position.Left, 3);
			ButtonManager.AddLabel(LastRefreshedLabel, MenuItemContainer.Position.Left);
			LinkedMenuItemSlider = (MenuItemSlider)ButtonManager.GetMenuItemLeft("LinkButtonName");
		}

		/// <summary>
		/// Clears earlier invalidity markers before validating, so only the current result is
		/// shown.
		/// </summary>
		public bool Validate()
		{
			LiveFeed.HideInvalidityIndicators();
			return LiveFeed.Validate();
		}

		private void HandleCopyExternalLinkRemoved(string id)
		{
			UIThreadHandler.Post(() => LiveFeed.MemoryAttachmentManager.DeleteDefaultImage(id));
		}

		/// <summary>
		/// The viewer and its video support are created on the first video and reused afterwards.
		/// </summary>
		private void ShowVideoInViewer(Uri uri)
		{
			if (ImageViewer == null)
			{
				ImageViewer = new ImageViewer() { LibVlc = ApplicationProvider.Instance.LibVlc };
				ImageViewer.InitVideoViewer();
			}
			ImageViewer.ShowMedia(new VideoData(uri), true);
		}

		/// <summary>
		/// Templates loaded from a local file take local PDFs and images through a file dialog;
		/// cloud templates open the remote selection modal instead.
		/// </summary>
		private void HandleLinkedAddCardTapped(FolderCard parentFolderCard)
		{
			if (LiveFeed.TemplateIsFromLocalFile)
			{
				if (LinkedFileFileDialog.ShowDialog() == true)
				{
					const ExternalLink.TypeLink pdf = ExternalLink.TypeLink.Pdf;
					const ExternalLink.TypeLink other = ExternalLink.TypeLink.Image;

					var newExternalLinks = new List<CopyExternalLink>();
					foreach (var path in LinkedFileFileDialog.FileNames)
					{
						try
						{
							var fileBytes = System.IO.File.ReadAllBytes(path);
							// An empty file is turned into an IOException so the catch below
							// treats it like a read failure: an alert is shown and no link from
							// this batch is added, because the method returns before
							// AddRangeIgnoringDuplicates.
							if (fileBytes.Length == 0)
							{
								throw new IOException();
							}

							// Any path containing ".pdf" is a PDF. Otherwise Media.IsVideo decides
							// between Video and Image; for example "scan.png" becomes Image.
							var fileType = path.Contains(".pdf") ? pdf : Media.IsVideo(path) ? ExternalLink.TypeLink.Video : other;

							// Splits on both slash kinds and drops the extension, so
							// "C:\docs\plan.pdf" gives the link name "plan".
							var pathComponents = path.Split('/', '\\');
							var actualFileName = Path.GetFileNameWithoutExtension(pathComponents[pathComponents.Length - 1]);

							// A link with the same name in this folder is replaced: the old card's
							// removal is posted and the new link is added to the batch.
							var alreadyLinkedExternalLink = parentFolderCard.CopyExternalLinks.FirstOrDefault(m => m.Name == actualFileName);

							if (alreadyLinkedExternalLink != null)
							{
								UIThreadHandler.Post(() => LinkedFormsView.RemoveCopyExternalLink(alreadyLinkedExternalLink));
							}

							newExternalLinks.Add(new CopyExternalLink(path, path, actualFileName, fileType, fileBytes));

							// Only images are written to the memory attachment manager, keyed by
							// the file name with its extension, so the preview can show them
							// straight away.
							if (fileType == other)
							{
								LiveFeed.MemoryAttachmentManager.WriteDefaultImage(fileBytes, path.Split(FolderConstants.DirectorySepartorChars).Last());
							}
						}
						catch (IOException)
						{
							Alert.ShowOk(Obberio.Properties.Resources.ErrorReadingFileTitle, Obberio.Properties.Resources.ErrorReadingFile, true);
							return;
						}
					}

					// The links are added to the folder model and then their cards are posted to
					// the view in one call.
					parentFolderCard.CopyExternalLinks.AddRangeIgnoringDuplicates(newExternalLinks);
					UIThreadHandler.Post(() => LinkedFormsView.AddExternalLinkCards(newExternalLinks, parentFolderCard, true, true, false));
				}
			}
			else
			{
				ShowRemoteExternalLinkModal(parentFolderCard);
			}
		}

		/// <summary>
		/// Builds a multi-select PDF picker for the company folder tree. Choosing "keep up to date"
		/// adds reference links, otherwise copies are made; the folder tree loads once the modal
		/// has finished showing.
		/// </summary>
		private void ShowRemoteExternalLinkModal(FolderCard parentFolderCard)
		{
			var pdfList = new SelectByFolderController.Multi(CompanyName, Obberio.Properties.Resources.PdfSelection, new[] { "pdf" });
			pdfList.LoadFailed += ShowCloudFileStorageErrorGettingMetaData;
			pdfList.AddTapped += (selectedMetaDatas, keepUpToDate, requestSignatureOnPdfChange) =>
			{
				if (keepUpToDate)
				{
					HandleImportExternalLinkByRef(selectedMetaDatas, parentFolderCard, requestSignatureOnPdfChange);
				}
				else
				{
					HandleImportExternalLinkByCopy(selectedMetaDatas, parentFolderCard);
				}
			};
			var modal = new Modal(pdfList);
			IsFolderHierachyLoaded = false;
			modal.FinishedShowing += () =>
			{
				if (!IsFolderHierachyLoaded)
				{
					pdfList.LoadFolderHierarchy(CloudFolderFullPathAsId, CloudFileStorage, RootFoldersToIgnore, CloudFolderFullPathAsId, null);
					IsFolderHierachyLoaded = true;
				}
			};
			ModalContainer.Instance.ShowModal(modal);
		}

		/// <summary>
		/// Rejects the whole selection when any chosen file is already copied into this folder,
		/// matched by SourcePath, and names the first such file in the warning.
		/// </summary>
		private void HandleImportExternalLinkByCopy(IEnumerable<IMetaData> selectedMetaDatas, FolderCard parentFolderCard)
		{
			var refOfCopyMetaData = selectedMetaDatas.FirstOrDefault(m => parentFolderCard.CopyExternalLinks.Contains(c => c.SourcePath == m.FullPathAsId));
			if (refOfCopyMetaData != null)
			{
				Alert.ShowOk(Obberio.Properties.Resources.Warning, string.Format(Obberio.Properties.Resources.LinkAlreadyAdded, refOfCopyMetaData.Name), true);
				return;
			}

			// A copy link created here uses the cloud path both as its path and as its source path
			// and carries no file bytes.
			Func<string, string, CopyExternalLink> externalLinkCreator = (path, name) => new CopyExternalLink(path, path, name, ExternalLink.TypeLink.Pdf);
			var newExternalLinks = AddNewExternalLinks(selectedMetaDatas, parentFolderCard.CopyExternalLinks, externalLinkCreator);
			// AddNewExternalLinks returns null when nothing new was added; the modal is closed in
			// both cases.
			if (newExternalLinks != null)
			{
				UIThreadHandler.Post(() => LinkedFormsView.AddExternalLinkCards(newExternalLinks, parentFolderCard, true));
			}
			ModalContainer.Instance.HideModal();
		}

		/// <summary>
		/// Same flow as the copy import, but duplicates are matched on Path and every new reference
		/// link gets a fresh Guid.
		/// </summary>
		private void HandleImportExternalLinkByRef(IEnumerable<IMetaData> selectedMetaDatas, FolderCard parentFolderCard, bool requestSignatureOnPdfChange)
		{
			var refLinkMetaData = selectedMetaDatas.FirstOrDefault(m => parentFolderCard.RefExternalLinks.Contains(c => c.Path == m.FullPathAsId));
			if (refLinkMetaData != null)
			{
				Alert.ShowOk(Obberio.Properties.Resources.Warning, string.Format(Obberio.Properties.Resources.LinkAlreadyAdded, refLinkMetaData.Name), true);
				return;
			}

			// The last argument is the negation of requestSignatureOnPdfChange.
			Func<string, string, RefExternalLink> externalLinkCreator = (path, name) => new RefExternalLink(Guid.NewGuid(), path, name, ExternalLink.TypeLink.Pdf, true, !requestSignatureOnPdfChange);
			var newExternalLinks = AddNewExternalLinks(selectedMetaDatas, parentFolderCard.RefExternalLinks, externalLinkCreator);
			if (newExternalLinks != null)
			{
				UIThreadHandler.Post(() => LinkedFormsView.AddExternalLinkCards(newExternalLinks, parentFolderCard, true));
			}
			ModalContainer.Instance.HideModal();
		}

		/// <summary>
		/// Keeps the selected files whose Path equals no existing link's Path, builds links from
		/// FullPathAsId and the name without extension, and appends them to the folder. For
		/// example, picking a.pdf and b.pdf while a.pdf is linked returns only b; when nothing
		/// remains it returns null.
		/// </summary>
		private IEnumerable<T> AddNewExternalLinks<T>(IEnumerable<IMetaData> selectedMetaDatas, SortedListBy<T,string> parentFolderExternalLinks, Func<string,string,T> externalLinkCreator) where T : ExternalLink
		{
			var externalLinks = selectedMetaDatas.Where(s => parentFolderExternalLinks.All(e => e.Path != s.Path)).Select(selectedMetaData => externalLinkCreator(selectedMetaData.FullPathAsId, Path.GetFileNameWithoutExtension(selectedMetaData.Name))).ToList();
			if (!externalLinks.Any())
			{
				return null;
			}

			parentFolderExternalLinks.AddRange(externalLinks);
			return externalLinks;
		}

		private void FeedWasUpdated()
		{
			ResetTimer();
			UpdateLabel();
		}

		/// <summary>
		/// Restarting the timer makes the next tick count from this refresh rather than from the
		/// previous one.
		/// </summary>
		private void ResetTimer()
		{
			LastUpdated = DateTime.Now;
			Timer.Stop();
			Timer.Start();
		}

		/// <summary>
		/// The queried path is not used; a query refreshes the label exactly as a feed update does.
		/// </summary>
		private void FeedWasQueried(string path)
		{
			ResetTimer();
			UpdateLabel();
		}

		private void HandleRendererErrors(string errorMessage)
		{
			Alert.ShowOk(Obberio.Properties.Resources.Error, errorMessage, true);
		}

		/// <summary>
		/// When the source caption is null the field name appears in the message instead.
		/// </summary>
		private void ShowErrorModalWhenValueChangedCrashed(string value, string field, string sourceCaption = null)
		{

			Alert.ShowOk(Obberio.Properties.Resources.InvalidValueTypeTitle, string.Format(Obberio.Properties.Resources.InvalidValueTypeMessage, value, sourceCaption ?? field), true);
		}

		private void ShowInvalidAtImportationModal()
		{
			Alert.ShowOk(Obberio.Properties.Resources.Warning, Obberio.Properties.Resources.FeatureNotAvailableWhenImporting, true);
		}

		private void ShowErrorModalWhenInvalidImageName(string imageName, string columnName)
		{
			// The message names the image, its column and the invalid characters found in the
			// image name.
			Alert.ShowOk(Obberio.Properties.Resources.InvalidCharsInImageName, string.Format(Obberio.Properties.Resources.InvalidImageNameMessage, imageName, columnName, CharacterHelper.GetInvalidCharacterInDocumentIdAndFileNames(imageName)), true);
		}

		/// <summary>
		/// DateHelper returns false when there is nothing new to show, and nothing is posted then.
		/// Otherwise the caption is stored and written to the label on the UI thread, whichever
		/// thread called this method.
		/// </summary>
		private void UpdateLabel()
		{
			if (!DateHelper.GetLastUpdatedText(LastUpdated, UpdateLabelCaption, out var caption, true)) return;

			UpdateLabelCaption = caption;

			UIThreadHandler.Post(() =>
			{
				if (LastRefreshedLabel != null)
				{
					LastRefreshedLabel.Caption = UpdateLabelCaption;
				}
			});
		}

		/// <summary>
		/// Does nothing until a template has rendered successfully, and refuses a template with a
		/// blank name.
		/// </summary>
		private void HandleSaveButtonTapped()
		{
			var template = LiveFeed.Template;
			if (template == null || !LiveFeed.HasSuccessfullyRendered)
			{
				return;
			}
			if (string.IsNullOrWhiteSpace(template.Name))
			{
				Alert.ShowOk(Obberio.Properties.Resources.NestErrorInExcelTitle, Obberio.Properties.Resources.NestDocumentHasNoTitleMessage, true);
				return;
			}

			// The feed's path becomes the template's source, which HandlePickLocalFileSelected and
			// ShowCloudFileStorageFileSelection later use to start in the right place when the
			// template is edited.
			template.SourceId = LiveFeed.FullPathAsId;

			if (!ExternalLinkFolder.IsEmpty)
			{
				template.ExternalLinkFolder = ExternalLinkFolder;
			}

			// Names are compared lowercased with accents removed, so "Électricité" matches
			// "electricite". The template being edited is left out by name, and among several
			// matches the one with the lowest TemplateId is chosen.
			var escapedTemplateName = template.Name.ToLower().RemoveAccents();
			var matchingTemplates = ViewContainer.TemplatesLite.Peek().Where(j => j.Name != TemplateToEdit?.Name).OrderBy(i => i.TemplateId).FirstOrDefault(t => t.Name.ToLower().RemoveAccents() == escapedTemplateName);

			// Nest users choose propagation sites first, and the same save decision then runs from
			// the site modal's callback.
			if (ApplicationProvider.Instance.CurrentWorkspaceManager.User.IsNestUser)
			{
				SelectPropagationSites(() =>
				{
					// Editing with a name clash stops with a blocking error; editing saves under
					// the edited id; a new template that clashes offers replacement of the match;
					// otherwise it saves with an empty id.
					if (TemplateToEdit != null)
					{
						if (matchingTemplates != null)
						{
							Alert.ShowBlockingOK(Obberio.Properties.Resources.NestMatchingFormTitle, Obberio.Properties.Resources.NestMatchingError);
							return;
						}
						SaveWithConfirm(template, TemplateToEdit.TemplateId);
					}
					else if (matchingTemplates != null)
					{
						SaveWithReplace(template, matchingTemplates.TemplateId);
					}
					else
					{
						SaveWithConfirm(template, string.Empty);
					}
				});
			}
			else
			{
				if (TemplateToEdit != null)
				{
					if (matchingTemplates != null)
					{
						Alert.ShowBlockingOK(Obberio.Properties.Resources.NestMatchingFormTitle, Obberio.Properties.Resources.NestMatchingError);
						return;
					}
					SaveWithConfirm(template, TemplateToEdit.TemplateId);
				}
				else if (matchingTemplates != null)
				{
					SaveWithReplace(template, matchingTemplates.TemplateId);
				}
				else
				{
					SaveWithConfirm(template, string.Empty);
				}
			}
		}

		/// <summary>
		/// Ignored while no template is loaded or when the template cannot be translated.
		/// </summary>
		private void HandleLanguagesButtonTapped()
		{
			if (LiveFeed.Template == null)
			{
				return;
			}

			if (!CanTranslate)
			{
				return;
			}

			LiveFeed.HideInvalidityIndicators();
			LanguagesSelectionModal = new Modal(LanguageSelectionController);

			// If the modal closes with the selection unchanged, Select is called again with that
			// same language.
			var currentLanguage = LanguageSelectionController.SelectedLanguage;
			LanguagesSelectionModal.FinishedHiding += () =>
			{
				if (currentLanguage == LanguageSelectionController.SelectedLanguage)
				{
					LanguageSelectionController.Select(LanguageSelectionController.SelectedLanguage);
				}
			};

			LanguagesSelectionModal.ModalTitle = Obberio.Properties.Resources.SelectALanguage;
			LanguagesSelectionModal.AnimationScale = 1.1;
			ModalContainer.Instance.ShowModal(LanguagesSelectionModal);

			// Selection UI is set up after the modal is shown.
			LanguageSelectionController.SetupSelectionUI();
		}

		/// <summary>
		/// The confirmation stays open after Import, because SaveTemplate and its steps close the
		/// modal themselves on every outcome that shows a result.
		/// </summary>
		private void SaveWithConfirm(TemplateModel newTemplate, string templateId)
		{
			var translatedFormName = ApplicationProvider.Instance.CurrentWorkspaceManager.GetTranslatedName(newTemplate.Name, newTemplate.FormNameTranslations);
			Alert.ShowModal(new AlertSettings(Obberio.Properties.Resources.Importation, string.Format(Obberio.Properties.Resources.AreYouSureToImport, translatedFormName), Fa.Solid.Question)
			{
				LeftButtonText = Obberio.Properties.Resources.Cancel,
				LeftButtonAction = () => UIThreadHandler.Post(ModalContainer.Instance.HideModal),
				RightButtonAction = () => SaveTemplate(newTemplate, templateId),
				RightButtonText = Obberio.Properties.Resources.Import,
				RightButtonIcon = Fa.Solid.Floppydisk,
				HideModalAfterRightButtonClick = false,
				HideModalAfterLeftButtonClick = false
			});
		}

		/// <summary>
		/// Sends the file path with the credentials, company, storage system and UI language to the
		/// parse service and rebuilds the template from its reply. A null reply raises
		/// NestParsingException; ignored rules, autoincrement key names and default image or video
		/// values are merged into the template.
		/// </summary>
		private TemplateModel ParseTemplateOnWeb(string templateFilePath)
		{
			var url = PeakConstants.WebSiteUri.ParseTemplateUri;
			var data = new { ApplicationProvider.Instance.RefreshableCredentials.Username, ApplicationProvider.Instance.RefreshableCredentials.Password, ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId, ApplicationProvider.Instance.CurrentWorkspaceManager.Configurations.CloudFileStorageSystem, templateFilePath, LocalizationSystem.Culture.TwoLetterISOLanguageName };

			using (var client = new PeakHttpClient())
			{
				var templateWithAdditionnalInfo = Park.Deserialize<TemplateWithAdditionnalInfo>(client.Post(url, Park.Serialize(data)));
				if (templateWithAdditionnalInfo == null)
				{
					throw new NestParsingException(Obberio.Properties.Resources.WebsiteError);
				}

				var newTemplate = Park.Deserialize<TemplateModel>(templateWithAdditionnalInfo.SerializedTemplate);
				newTemplate.IgnoredRules = templateWithAdditionnalInfo.IgnoredRules;
				if (templateWithAdditionnalInfo.AutoincrementKeyNames != null)
				{
					newTemplate.AutoincrementKeyNames.AddRange(templateWithAdditionnalInfo.AutoincrementKeyNames);
				}

				if (!string.IsNullOrEmpty(templateWithAdditionnalInfo.SerializedDefaultImageOrVideoValuesByTarget))
				{
					// Default values arrive as an array of target/value pairs and are added to the
					// template's map one at a time.
					var dictionary = Park.Deserialize<KeyValuePair<Target, string>[]>(templateWithAdditionnalInfo.SerializedDefaultImageOrVideoValuesByTarget);
					foreach (var item in dictionary)
					{
						newTemplate.DefaultImageOrVideoValuesByTarget.Add(item.Key, item.Value);
					}
				}

				return newTemplate;
			}
		}

		/// <summary>
		/// Asks before overwriting the template with id templateId; Replace reruns SaveTemplate
		/// with that id.
		/// </summary>
		private void SaveWithReplace(TemplateModel template, string templateId)
		{
			var errorMessage = Obberio.Properties.Resources.NestMatchingFormMessage;
			var translatedTemplateName = ApplicationProvider.Instance.CurrentWorkspaceManager.GetTranslatedName(template.Name, template.FormNameTranslations);
			Alert.ShowModal(new AlertSettings(Obberio.Properties.Resources.NestMatchingFormTitle, string.Format(errorMessage, translatedTemplateName), Fa.Solid.Pencil)
			{
				HideModalAfterRightButtonClick = false,
				HideModalAfterLeftButtonClick = false,
				LeftButtonText = Obberio.Properties.Resources.Cancel,
				LeftButtonAction = () => UIThreadHandler.Post(ModalContainer.Instance.HideModal),
				RightButtonAction = () => SaveTemplate(template, templateId),
				RightButtonText = Obberio.Properties.Resources.Replace
			});
		}

		/// <summary>
		/// Adds the "save anyway" text to the message and runs callback when Save is pressed.
		/// </summary>
		private void AskForSaveConfirmationAfterError(string message, Action callback)
		{
			message += Obberio.Properties.Resources.SaveAnyway;
			Alert.ShowModal(new AlertSettings(Obberio.Properties.Resources.ErrorSavingTitle, message, Fa.Solid.Triangleexclamation)
			{
				HideModalAfterRightButtonClick = false,
				HideModalAfterLeftButtonClick = false,
				LeftButtonText = Obberio.Properties.Resources.Cancel,
				LeftButtonAction = () => UIThreadHandler.Post(ModalContainer.Instance.HideModal),
				RightButtonAction = callback,
				RightButtonText = Obberio.Properties.Resources.Save
			});
		}

		/// <summary>
		/// Only HTTP status exceptions are inspected: their body is parsed as JSON and its
		/// ExceptionMessage is returned. Any other exception, a missing field or a body that fails
		/// to parse gives the generic message, and a parse failure is also logged.
		/// </summary>
		private static string ExtractSavingErrorMessage(Exception exception)
		{
			if (exception is HttpRequestStatusCodeException httpException)
			{
				try
				{
					return JObject.Parse(httpException.RequestMessage)?["ExceptionMessage"]?.ToString() ?? Obberio.Properties.Resources.ErrorSavingMessageUnexpected;
				}
				catch (Exception ex)
				{
					var details = new Dictionary<string, string>
					{
						{ "message of the exception that could not be extracted", exception.Message }
					};
					Logger.Log("An error occurred when extracting an error message when saving a template", ex, details);
				}
			}
			return Obberio.Properties.Resources.ErrorSavingMessageUnexpected;
		}

		/// <summary>
		/// Runs the save in order: upload local files, check default image and video links,
		/// validate lists, confirm warnings, post. Interaction is disabled at the start, and each
		/// step that stops with an alert turns it back on before showing it.
		/// </summary>
		[SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
		private void SaveTemplate(TemplateModel newTemplate, string templateId)
		{
			// Each tracker print records the value the interaction flag is about to take, together
			// with where that happens.
			ApplicationProvider.FileCustomTrackerOutput.Print("False in SaveTemplate");
			UIThreadHandler.InteractionEnabled = false;
			// Only templates loaded from local files upload their linked files here; a returned
			// message aborts the save.
			if (LiveFeed.TemplateIsFromLocalFile)
			{
				string errorMessage = SaveExternalLinksFromLocalFiles(newTemplate);

				if (!string.IsNullOrEmpty(errorMessage))
				{
					ApplicationProvider.FileCustomTrackerOutput.Print("True in SaveTemplate SaveExternalLinksFromLocalFiles error");
					UIThreadHandler.InteractionEnabled = true;
					UIThreadHandler.Post(() =>
					{
						ModalContainer.Instance.HideModal(() => Alert.ShowOk(Obberio.Properties.Resources.ErrorSavingTitle, errorMessage, true));
					});
					return;
				}
			}

			// Collects the image and video links from near and copy links; the result is null when
			// the template has no link folder, and every default value then fails the check below.
			var imageAndVideoExternalLinks = newTemplate.ExternalLinkFolder?.AllNearLinks.Union(newTemplate.ExternalLinkFolder?.AllCopyLinks).Where(e => e.Type == ExternalLink.TypeLink.Image || e.Type == ExternalLink.TypeLink.Video).ToArray();

			// Each default value is split into file names and passes when at least one of them
			// equals the file name of a collected link. For example, values [a.png, b.png] with a
			// link to .../a.png pass.
			foreach (var target in newTemplate.DefaultImageOrVideoValuesByTarget)
			{
				var values = AttachmentValueHelper.SplitValues(target.Value).ToArray();
				if (imageAndVideoExternalLinks == null || !imageAndVideoExternalLinks.Any(l => values.Contains(Path.GetFileName(l.Path))))
				{
					ApplicationProvider.FileCustomTrackerOutput.Print("True in SaveTemplate ErrorFindingDefaultImage");
					UIThreadHandler.InteractionEnabled = true;
					UIThreadHandler.Post(() =>
					{
						ModalContainer.Instance.HideModal(() => Alert.ShowOk(Obberio.Properties.Resources.ErrorSavingTitle, string.Format(Obberio.Properties.Resources.ErrorFindingDefaultImage, target.Value), true));
					});
					return;
				}
			}

			// Both folder checks show their own alert and re-enable interaction before returning
			// false.
			if (!ValidateExternalImagesInDefaultImagesFolder(newTemplate))
			{
				return;
			}

			if (!ValidateExternalVideosInDefaultVideosFolder(newTemplate))
			{
				return;
			}

			List<string> errors = new List<string>();

			ValidateInformationFromLists(newTemplate, errors);

			// The first two errors are shown in full and the rest are counted; with 5 errors the
			// message shows 2 and the RemainingErrors line reports 3.
			if (errors.Count > 0)
			{
				var remainingErrors = errors.Count - Constants.MaximumNumberOfErrorsToShow;

				// Runs when the user chooses to save anyway: it disables interaction again and
				// resumes at the warning checks.
				void continueSaving()
				{
					ApplicationProvider.FileCustomTrackerOutput.Print("False in SaveTemplate after confirmation of ValidateInformationFromLists");
					UIThreadHandler.InteractionEnabled = false;
					confirmContinueSaving(SaveTemplateAsync);
				}

				ApplicationProvider.FileCustomTrackerOutput.Print("True in SaveTemplate ValidateInformationFromLists error");
				UIThreadHandler.InteractionEnabled = true;
				UIThreadHandler.Post(() =>
				{
					var errorMessage = string.Join(Environment.NewLine + Environment.NewLine, errors.Take(Constants.MaximumNumberOfErrorsToShow)) + (remainingErrors > 0 ? Environment.NewLine + Environment.NewLine + string.Format(Obberio.Properties.Resources.RemainingErrors, errors.Count - Constants.MaximumNumberOfErrorsToShow) : string.Empty);
					AskForSaveConfirmationAfterError(errorMessage, continueSaving);
				});
				return;
			}

			confirmContinueSaving(SaveTemplateAsync);

			// Queues the duplicate caption check, the ignored rule check and the save itself. Each
			// check calls next to continue, so a check that never calls it ends the chain there.
			void confirmContinueSaving(Func<Task> confirmCallbackAsync)
			{
				ActionQueue queue = new ActionQueue();
				queue.Enqueue(confirmContinueCheckForWarnings);
				queue.Enqueue(confirmContinueCheckForIgnoredRuleWarnings);
				queue.EnqueueAsync(confirmCallbackAsync);
				queue.Run();

				// Duplicate captions need confirmation; Cancel has no action, so next is never
				// called and the save stops.
				void confirmContinueCheckForWarnings(Action next)
				{
					if (LiveFeed.DuplicatedTargetCaptions.Any())
					{
						ApplicationProvider.FileCustomTrackerOutput.Print("True in SaveTemplate to confirmContinueCheckForWarnings");
						UIThreadHandler.InteractionEnabled = true;
						((IConfirmationHandler)this).HandleDuplicateCaptions(LiveFeed.DuplicatedTargetCaptions, () =>
						{
							ApplicationProvider.FileCustomTrackerOutput.Print("False in SaveTemplate after confirmContinueCheckForWarnings");
							UIThreadHandler.InteractionEnabled = false;
							next();
						});
					}
					else
					{
						next();
					}
				}

				// Ignored rules show an OK-only warning; interaction is re-enabled while it is
				// displayed and disabled again before moving on.
				void confirmContinueCheckForIgnoredRuleWarnings(Action next)
				{
					if (LiveFeed.Template.IgnoredRules.Any())
					{
						UIThreadHandler.InteractionEnabled = true;
						((IConfirmationHandler)this).HandleIgnoredRules(LiveFeed.Template.IgnoredRules, () =>
						{
							UIThreadHandler.InteractionEnabled = false;
							next();
						});
					}
					else
					{
						next();
					}
				}
			}

			// Posts the template and pulls the saved document into the local database. Failures
			// are reported through ExtractSavingErrorMessage, and Saved is raised only after a
			// successful pull.
			async Task SaveTemplateAsync()
			{
				string importedTemplateId = null;
				var url = PeakConstants.WebSiteUri.CheckForIdenticallyNamedTemplateUri;
				var verificationData = new
				{
					ApplicationProvider.Instance.RefreshableCredentials.Username,
					ApplicationProvider.Instance.RefreshableCredentials.Password,
					ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId,
					ApplicationProvider.Instance.CurrentWorkspaceManager.Configurations.CloudFileStorageSystem,
					FormName = newTemplate.Name
				};

				// An empty templateId means a new template, so the server is first asked whether a
				// template with the same name exists.
				bool useReplaceResource = string.IsNullOrEmpty(templateId);

				var urlSaveTemplate = PeakConstants.WebSiteUri.SaveTemplateUri;
				var dataToSend = new
				{
					ApplicationProvider.Instance.RefreshableCredentials.Username,
					ApplicationProvider.Instance.RefreshableCredentials.Password,
					ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId,
					ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId,
					DeviceId = Licensing.DeviceId,
					DeviceName = DeviceHardware.DeviceName,
					TemplateId = templateId,
					SerializedTemplate = Park.Serialize(newTemplate),
					TemplateIsFromLocalFile = LiveFeed.TemplateIsFromLocalFile,
					SerializedDefaultImagesOrVideosReferences = Park.Serialize(newTemplate.DefaultImageOrVideoValuesByTarget.ToArray()),
					SerializedAutoincrementKeysNames = Park.Serialize(newTemplate.AutoincrementKeyNames),
					Locale = CultureInfo.CurrentCulture.TwoLetterISOLanguageName,
					SelectedNestPropagationSites = NestPropagationSites?.ToList()
				};

				try
				{
					var response = string.Empty;
					using (var httpClient = new PeakHttpClient())
					{
						if (useReplaceResource)
						{
							// The quotes are stripped from the reply; the literal "null" means no
							// match. Any other value is an id, which reopens the replace prompt,
							// and because that prompt saves with a non-empty id the name check is
							// skipped on the second pass.
							string responseTemplateId = httpClient.Post(url, Park.Serialize(verificationData)).Replace("\"", string.Empty);

							if (responseTemplateId != "null")
							{
								ApplicationProvider.FileCustomTrackerOutput.Print("True in SaveTemplate to confirm SaveWithReplace");
								UIThreadHandler.InteractionEnabled = true;
								UIThreadHandler.Post(() =>
								{
									ModalContainer.Instance.HideModal(() => SaveWithReplace(newTemplate, responseTemplateId));
								});
								return;
							}
						}

						response = httpClient.Post(urlSaveTemplate, Park.Serialize(dataToSend));
					}

					// The saved id is read from TemplateId inside the Data field of the response;
					// a missing id is treated as a failure.
					importedTemplateId = PeakSerializer.GetValue<string>("TemplateId", PeakSerializer.GetValue<string>("Data", response));
					if (importedTemplateId == null)
					{
						throw new Exception("responseTemplateId was null when trying to fetch in the Data response");
					}

					// Only the saved document is pulled from the company's cloud database.
					await Park.Sync.OneShot.PullAsync(ParkHelper.Instance.GetCloudDatabaseUri(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId), ApplicationProvider.Instance.RefreshableCredentials, new SyncOptions { DocStringIds = { importedTemplateId } }).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					// finish saving process
					ApplicationProvider.FileCustomTrackerOutput.Print("True in SaveTemplate in catch");
					UIThreadHandler.InteractionEnabled = true;
					UIThreadHandler.Post(() =>
					{
						ModalContainer.Instance.HideModal(() => Alert.ShowOk(Obberio.Properties.Resources.ErrorSavingTitle, ExtractSavingErrorMessage(ex), true));
						Logger.Log("An error occurred while trying to save a template", ex);
					});
					return;
				}

				// Tags are recorded before the modal is hidden and Saved is raised.
				ParkHelper.Instance.AddTagsInDatabase(newTemplate.Tags);

				UIThreadHandler.Post(() =>
				{
					ModalContainer.Instance.HideModal();
				});

				Saved.Execute(importedTemplateId);

				// finish saving process
				ApplicationProvider.FileCustomTrackerOutput.Print("True in SaveTemplate when success");
				UIThreadHandler.InteractionEnabled = true;
			}
		}

		/// <summary>
		/// Stores the chosen sites and then runs the save decision; closing the modal without
		/// choosing never calls the callback.
		/// </summary>
		private void SelectPropagationSites(Action saveTemplateCallback)
		{
			var selectSiteModal = new Modal(new SiteSelectionController(sites =>
			{
				NestPropagationSites = sites;
				saveTemplateCallback.Execute();
			}));
			selectSiteModal.ModalTitle = Obberio.Properties.Resources.SelectSites;
			ModalContainer.Instance.ShowModal(selectSiteModal);
		}

		/// <summary>
		/// Walks every visual element. Image columns are recorded by caption and image fields by
		/// id, and each list combo is validated; the table filler ids collected on the way are then
		/// checked against default files. Combos are visited in the order of VisualElements.Values,
		/// and a combo can depend on value lists recorded by earlier ones.
		/// </summary>
		private void ValidateInformationFromLists(TemplateModel template, List<string> errors)
		{
			var imageIdsInZone = new List<string>();
			var tableFillerIds = new Dictionary<string, string>();
			var listItemsByValueChangerFromComboTarget = new Dictionary<string, string[]>();

			foreach (var zone in template.VisualElements.Values)
			{
				switch (zone)
				{
					case VisualTable visualTable:
						foreach (var column in visualTable.Columns.Values)
						{
							if (column.EditorElement is Obberio.Models.EditorElements.Image)
							{
								imageIdsInZone.Add(column.Caption);
							}
							else if (column.EditorElement is ListCombo listCombo)
							{
								ValidateListExistenceAndFindDefaultImages(column.Id, column.Caption, listCombo, tableFillerIds, listItemsByValueChangerFromComboTarget, errors);
							}
						}

						break;
					case VisualField visualField when visualField.EditorElement is ListCombo listCombo:
						ValidateListExistenceAndFindDefaultImages(visualField.Id, visualField.Caption, listCombo, tableFillerIds, listItemsByValueChangerFromComboTarget, errors);
						break;
					case VisualField visualField when visualField.EditorElement is Obberio.Models.EditorElements.Image:
						imageIdsInZone.Add(zone.Id); break;
				}
			}

			ValidateDefaultFilesFromTableFiller(template, tableFillerIds, imageIdsInZone, errors);
		}

		/// <summary>
		/// Adds errors for combos without a list or with an unknown list, then records what their
		/// editing-ended actions need. Combos updated by copy are skipped.
		/// </summary>
		private void ValidateListExistenceAndFindDefaultImages(string targetId, string caption, ListCombo listCombo, Dictionary<string, string> tableFillerIds, Dictionary<string, string[]> listItemsByValueChangerFromComboTarget, List<string> errors)
		{
			if (listCombo.IsUpdatedByCopy)
			{
				return;
			}

			if (listCombo.ListId == null)
			{
				errors.Add(string.Format(Obberio.Properties.Resources.EmptyListError, caption));
				return;
			}

			var equalizedListsToValidate = new List<EqualizedList>();
			// A combo whose own list is missing can still pass when an earlier
			// ValueChangerFromCombo targets it: each state it listed must then exist as a list.
			var listFound = ParkEqualizedListProvider.Instance.GetList(listCombo.ListId);
			if (listFound != null)
			{
				equalizedListsToValidate.Add(listFound);
			}
			else
			{
				if (listItemsByValueChangerFromComboTarget.TryGetValue(targetId, out string[] presenceStates))
				{
					foreach (var listPresenceStateFound in presenceStates)
					{
						var list = ParkEqualizedListProvider.Instance.GetList(listPresenceStateFound);
						if (list == null)
						{
							addError(listPresenceStateFound);
						}
						else
						{
							equalizedListsToValidate.Add(list);
						}
					}
				}
				else
				{
					addError(listCombo.ListId);
				}
			}

			foreach (var item in listCombo.OnEditingEnded.Values)
			{
				switch (item)
				{
					// Each displayed row value maps to the filler prefix plus the value trimmed
					// and lowercased, so " Pump A" becomes prefix + "pump a"; the first filler to
					// register a value keeps it.
					case TableFiller tableFiller:
						var validDefaultImages = equalizedListsToValidate.SelectMany(l => l.Content.Values).Where(dic => dic.ContainsKey(listCombo.ListDisplayId)).Select(data => data[listCombo.ListDisplayId]);
						foreach (var defaultImages in validDefaultImages)
						{
							if (!tableFillerIds.ContainsKey(defaultImages))
							{
								tableFillerIds.Add(defaultImages, tableFiller.ListIdPrefix + defaultImages.Trim().ToLower());
							}
						}
						break;
					// Row values are lowercased with spaces and newlines replaced by underscores
					// and then deduplicated, so "Pump A" becomes "pump_a"; these names are looked
					// up as lists when the targeted combo is validated.
					case ValueChangerFromCombo valueChanger:
						var listItems = equalizedListsToValidate.SelectMany(l => l.Content.Values).Where(dic => dic.ContainsKey(listCombo.ListDisplayId)).Select(data => data[listCombo.ListDisplayId].ToLower().Replace(" ", "_").Replace("\n", "_")).Distinct().ToArray();
						listItemsByValueChangerFromComboTarget.Add(valueChanger.FormTargetId, listItems);
						break;
				}
			}

			void addError(string missingListId)
			{
				errors.Add(string.Format(Obberio.Properties.Resources.ListNeitherFoundNorAvailable, missingListId));
			}
		}

		/// <summary>
		/// For each table filler list, checks that every image or video named in its rows is linked
		/// and sits in the matching default folder, adding one message per kind of problem.
		/// </summary>
		private void ValidateDefaultFilesFromTableFiller(TemplateModel template, Dictionary<string, string> tableFillerIds, IReadOnlyCollection<string> imageIds, List<string> errors)
		{
			// Skip(1).Any() is true for two or more values, which selects the plural wording that
			// lists every name; a single value uses the singular wording.
			string getMissingImagesOrVideosMessage(string concerningListCaption, IReadOnlyCollection<string> missingValues, string pluralResource, string singularResource)
			{
				var response = new StringBuilder(256);
				response.AppendLine(string.Format(Obberio.Properties.Resources.ConcerningSpecificList, concerningListCaption));

				if (missingValues.Skip(1).Any())
				{
					response.AppendLine(pluralResource);
					missingValues.ForEach(image => response.AppendLine(image));
				}
				else
				{
					response.AppendLine(singularResource);
					response.AppendLine(missingValues.First());
				}
				return response.ToString();
			}

			foreach (var keyValuePair in tableFillerIds)
			{
				// A filler whose autocomplete list is missing adds a ThereIsNoColumnFor error and
				// skips its rows.
				var tableFillerAutocompleteData = ParkEqualizedListProvider.Instance.GetList(keyValuePair.Value);
				if (tableFillerAutocompleteData == null)
				{
					errors.Add(string.Format(Obberio.Properties.Resources.ThereIsNoColumnFor, keyValuePair.Key));
					continue;
				}
				
				List<string> externalImagesNotFoundInNearLinks = new List<string>();
				List<string> externalImagesNotFoundInDefaultImagesFolder = new List<string>();
				List<string> externalVideosNotFoundInDefaultVideosFolder = new List<string>();

				foreach (var content in tableFillerAutocompleteData.Content.Values)
				{
					// Only row values under captions recorded as image columns or fields are read,
					// and empty values are dropped.
					var imageValuesInTable = content.Keys.Where(caption => imageIds.Contains(caption)).Select(caption => content[caption]).Where(value => !value.IsNullOrEmpty());
					
					foreach (var singularValue in imageValuesInTable.SelectMany(value => AttachmentValueHelper.SplitValues(value)))
					{
						// When the template has a link folder, a value that matches no near or
						// copy image or video link is reported as unlinked and gets no folder
						// check.
						if (template.ExternalLinkFolder != null && template.ExternalLinkFolder.AllNearLinks.Union(template.ExternalLinkFolder.AllCopyLinks).Where(e => e.Type == ExternalLink.TypeLink.Image || e.Type == ExternalLink.TypeLink.Video).All(link => Path.GetFileName(link.Path) != singularValue))
						{
							externalImagesNotFoundInNearLinks.Add(singularValue);
							continue;
						}

						// Images must be in the default images folder and videos in the default
						// videos folder; values that are neither are not checked.
						if (singularValue.IsImage())
						{
							var list = GetExternalLinksFromFolder(template, FolderConstants.IsDefaultImagesFolder, ExternalLink.TypeLink.Image);
							if (list == null || !list.Any(link => Path.GetFileName(link.Path) == singularValue))
							{
								externalImagesNotFoundInDefaultImagesFolder.Add(singularValue);
							}
						}
						else if (singularValue.IsVideo())
						{
							var list = GetExternalLinksFromFolder(template, FolderConstants.IsDefaultVideosFolder, ExternalLink.TypeLink.Video);
							if (list == null || !list.Any(link => Path.GetFileName(link.Path) == singularValue))
							{
								externalVideosNotFoundInDefaultVideosFolder.Add(singularValue);
							}
						}
					}
				}

				if (externalImagesNotFoundInNearLinks.Any())
				{
					var response = new StringBuilder(256);
					response.AppendLine(string.Format(Obberio.Properties.Resources.ConcerningSpecificList, keyValuePair.Key));

					if (externalImagesNotFoundInNearLinks.Skip(1).Any())
					{
						response.AppendLine(Obberio.Properties.Resources.ErrorFindingDefaultImages);
						externalImagesNotFoundInNearLinks.ForEach(image => response.AppendLine(image));
					}
					else
					{
						response.AppendLine(string.Format(Obberio.Properties.Resources.ErrorFindingDefaultImage, externalImagesNotFoundInNearLinks.First()));
					}
					errors.Add(response.ToString());
				}

				if (externalImagesNotFoundInDefaultImagesFolder.Any())
				{
					string pluralMessage = Obberio.Properties.Resources.ErrorDefaultImagesNotInFolder;
					string singularMessage = Obberio.Properties.Resources.ErrorDefaultImageNotInFolder;
					errors.Add(getMissingImagesOrVideosMessage(keyValuePair.Key, externalImagesNotFoundInDefaultImagesFolder, pluralMessage, singularMessage));
				}

				if (externalVideosNotFoundInDefaultVideosFolder.Any())
				{
					string pluralMessage = Obberio.Properties.Resources.ErrorDefaultVideosNotInFolder;
					string singularMessage = Obberio.Properties.Resources.ErrorDefaultVideoNotInFolder;
					errors.Add(getMissingImagesOrVideosMessage(keyValuePair.Key, externalVideosNotFoundInDefaultVideosFolder, pluralMessage, singularMessage));
				}
			}
		}

		/// <summary>
		/// Checks that every image named in the template's default values is in the default images
		/// folder, and shows an error alert listing the missing ones. With no link folder it
		/// returns true.
		/// </summary>
		private bool ValidateExternalImagesInDefaultImagesFolder(TemplateModel template)
		{
			if (template.ExternalLinkFolder == null) return true;

			var metadatas = new List<string>();
			// Only whole values that IsImage accepts are split into file names and checked.
			foreach (var value in template.DefaultImageOrVideoValuesByTarget.Values.Where(val => val.IsImage()))
			{
				metadatas.AddRange(AttachmentValueHelper.SplitValues(value));
			}

			var externalImagesFromFolder = GetExternalLinksFromFolder(template, FolderConstants.IsDefaultImagesFolder, ExternalLink.TypeLink.Image);
			var notInDefaultImageFolder = metadatas.Where(image => !externalImagesFromFolder.Contains(link => Path.GetFileName(link.Path) == image));
			if (!notInDefaultImageFolder.Any())
			{
				return true;
			}

			var notInDefaultImageFolderMessage = new StringBuilder(256);
			notInDefaultImageFolderMessage.AppendLine(notInDefaultImageFolder.HasMoreThan(1) ? Obberio.Properties.Resources.ErrorDefaultImagesNotInFolder : Obberio.Properties.Resources.ErrorDefaultImageNotInFolder);
			notInDefaultImageFolder.ForEach(img => notInDefaultImageFolderMessage.AppendLine(img));

			ApplicationProvider.FileCustomTrackerOutput.Print("True in SaveTemplate ValidateExternalImagesInDefaultImagesFolder error");
			UIThreadHandler.InteractionEnabled = true;
			UIThreadHandler.Post(() => ModalContainer.Instance.HideModal(() => Alert.ShowOk(Obberio.Properties.Resources.ErrorSavingTitle, notInDefaultImageFolderMessage.ToString(), true)));
			return false;
		}

		/// <summary>
		/// Video counterpart of the image check; it also returns true when the template has no link
		/// folder.
		/// </summary>
		private bool ValidateExternalVideosInDefaultVideosFolder(TemplateModel template)
		{
			if (template.ExternalLinkFolder == null) return true;

			var metadatas = template.DefaultImageOrVideoValuesByTarget.Values.Where(val => val.IsVideo()).SelectMany(val => AttachmentValueHelper.SplitValues(val)).ToArray();

			var externalVideosFromFolder = GetExternalLinksFromFolder(template, FolderConstants.IsDefaultVideosFolder, ExternalLink.TypeLink.Video);

			var notInDefaultVideoFolder = metadatas.Where(val => !externalVideosFromFolder.Contains(link => Path.GetFileName(link.Path) == val));
			if (!notInDefaultVideoFolder.Any())
			{
				return true;
			}

			var notInDefaultVideoFolderMessage = new StringBuilder(256);
			notInDefaultVideoFolderMessage.AppendLine(notInDefaultVideoFolder.HasMoreThan(1) ? Obberio.Properties.Resources.ErrorDefaultVideosNotInFolder : Obberio.Properties.Resources.ErrorDefaultVideoNotInFolder);
			notInDefaultVideoFolder.ForEach(img => notInDefaultVideoFolderMessage.AppendLine(img));

			UIThreadHandler.InteractionEnabled = true;
			UIThreadHandler.Post(() => ModalContainer.Instance.HideModal(() => Alert.ShowOk(Obberio.Properties.Resources.ErrorSavingTitle, notInDefaultVideoFolderMessage.ToString(), true)));
			return false;
		}

		/// <summary>
		/// Returns null with no link folder, an empty list when no top-level subfolder passes
		/// isFileInFolder, and otherwise the near and copy links of the given type from the first
		/// subfolder that passes.
		/// </summary>
		private static List<ExternalLink> GetExternalLinksFromFolder(TemplateModel template, Func<string, bool> isFileInFolder, ExternalLink.TypeLink type)
		{
			if (template.ExternalLinkFolder == null)
			{
				return null;
			}

			var result = new List<ExternalLink>();
			var externalFolder = template.ExternalLinkFolder.ExternalFolders.FirstOrDefault(f => isFileInFolder(f.Name));
			if (externalFolder != null)
			{
				result.AddRange(externalFolder.AllNearLinks.Union(externalFolder.AllCopyLinks).Where(e => e.Type == type));
			}
			return result;
		}

		/// <summary>
		/// Uploads local file bytes of copy links to cloud storage while holding a server lock, and
		/// returns an error message or an empty string. The lock is taken with a random token,
		/// renewed in the background and released in finally.
		/// </summary>
		private string SaveExternalLinksFromLocalFiles(TemplateModel newTemplate)
		{
			if (newTemplate.ExternalLinkFolder != null)
			{
				// Upload runs only when the folder has links and at least one near link, copy link
				// or new reference link.
				if (newTemplate.ExternalLinkFolder.HasLink && (newTemplate.ExternalLinkFolder.HasNearLink || newTemplate.ExternalLinkFolder.HasCopyLink || newTemplate.ExternalLinkFolder.AllRefLinks.Any(l => l.IsNew)))
				{
					var remoteFolder = newTemplate.ExternalLinkFolder;
					var userDb = ApplicationProvider.Instance.CurrentWorkspaceManager.User.DatabaseId;
					var remoteCredentials = ApplicationProvider.Instance.RefreshableCredentials;
					var userDbWithCredentials = ParkHelper.Instance.GetRemoteCompanyDatabase(userDb, remoteCredentials);
					// The "N" format gives 32 hexadecimal digits without hyphens; the same token
					// identifies this save when the lock is taken, renewed and released.
					var token = Guid.NewGuid().ToString("N");
					var operationIsFinished = false;
					using (var cloudFileStorage = ParkHelper.Instance.GetStorage("azure", remoteCredentials, userDb))
					using (var http = new PeakHttpClient())
					{
						try
						{
							bool renewalSucceeded;
							var acquisitionAndRenewalJson = Park.Serialize(new { ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId, Token = token });
							Uri lockAcquisitionUri = PeakConstants.WebSiteUri.LockAcquisitionExternalLinkUri;
							http.Post(lockAcquisitionUri, acquisitionAndRenewalJson);

							renewalSucceeded = true;
							// Renews the lock every 15 seconds after an initial 15-second wait,
							// until the upload ends or a renewal returns false. Exceptions end the
							// loop silently, and renewalSucceeded then keeps the value it last
							// received.
							Task.Run(async () =>
							{
								try
								{
									Uri lockRenewalUri = PeakConstants.WebSiteUri.LockRenewalExternalLinkUri;
									await Task.Delay(1000 * 15);
									while (!operationIsFinished & renewalSucceeded)
									{
										renewalSucceeded = await http.PostAsync<bool>(lockRenewalUri, acquisitionAndRenewalJson, CancellationToken.None);
										await Task.Delay(1000 * 15);
									}
								}
								catch (Exception)
								{
								}
							});

							// Verify if there's new MD5 to prevent sending server request later on
							var md5Data = ExternalLinkUtilities.GetCloudFileStorageMD5(userDbWithCredentials);
							// The hash count before uploading lets the hashes be saved only when
							// uploads added new ones.
							int originalMD5Size = md5Data.MD5s.Count;

							foreach (var copyExternalLink in newTemplate.ExternalLinkFolder.CopyExternalLinks.Where(c => c.FileBytes != null))
							{
								// Before each file, a failed renewal aborts with the saving error
								// message; the finally block still releases the lock.
								if (!renewalSucceeded)
								{
									return Obberio.Properties.Resources.ErrorSavingMessage;
								}
								// The link's path is replaced with the cloud path returned by the
								// upload.
								copyExternalLink.Path = ExternalLinkUtilities.CopyCloudFileStorageLink(copyExternalLink.Path, copyExternalLink.Name, copyExternalLink.FileBytes, cloudFileStorage, md5Data, userDb);
							}

							// Files in the top-level default images folder are uploaded in the
							// same way and flagged as default images.
							var defaultImagesFolder = newTemplate.ExternalLinkFolder.ExternalFolders.FirstOrDefault(f => FolderConstants.IsDefaultImagesFolder(f.Name));
							if (defaultImagesFolder != null)
							{
								foreach (var copyExternalLink in defaultImagesFolder.CopyExternalLinks.Where(c => c.FileBytes != null))
								{
									if (!renewalSucceeded)
									{
										return Obberio.Properties.Resources.ErrorSavingMessage;
									}
									copyExternalLink.Path = ExternalLinkUtilities.CopyCloudFileStorageLink(copyExternalLink.Path, copyExternalLink.Name, copyExternalLink.FileBytes, cloudFileStorage, md5Data, userDb, isDefaultImage: true, isDefaultVideo: false);
								}
							}

							if (md5Data.MD5s.Count != originalMD5Size)
							{
								userDbWithCredentials.Save(md5Data);
							}
						}
						catch (Exception exception)
						{
							var errorMesage = Obberio.Properties.Resources.ErrorSavingMessage;

							// Offline failures give the plain saving message and are not logged;
							// any other failure is logged and gives the unexpected-error message.
							if (!exception.IsDueToOffline())
							{
								Park.Log("An error occurred while trying to save external link", exception);
								errorMesage = Obberio.Properties.Resources.ErrorSavingMessageUnexpected;
							}

							return errorMesage;
						}
						finally
						{
							// Setting the flag stops the renewal loop at its next check, and the
							// lock is released even after an error; a release failure caused by
							// being offline is not logged.
							operationIsFinished = true;
							Uri lockReleaseUri = PeakConstants.WebSiteUri.LockReleaseExternalLinkUri;
							try
							{
								var releaseData = Park.Serialize(new { Token = token });
								http.Post(lockReleaseUri, releaseData);
							}
							catch (Exception ex)
							{
								if (!ex.IsDueToOffline(true))
								{
									Park.Log("An error occurred while trying to release external link lock", ex);
								}
							}
						}
					}
					// After the upload, new reference links are marked as no longer new.
					newTemplate.ExternalLinkFolder.AllRefLinks.Where(l => l.IsNew).ForEach(l => l.IsNew = false);
					newTemplate.ExternalLinkFolder = remoteFolder;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Entry point of the import flow: closes the link slider, refuses when no cloud folder is
		/// configured, and shows the edit, new and decommission choices.
		/// </summary>
		public void CloudFileStorageSelect()
		{
			LinkedMenuItemSlider.Close(false, null);

			if (string.IsNullOrEmpty(CloudFolderFullPathAsId))
			{
				Park.Log($"The path for the {CloudFileStorage.System} folder is empty", LogLevel.Warning);
				Alert.ShowOk(Obberio.Properties.Resources.StorageError, Obberio.Properties.Resources.ErrorGettingFiles, true);
				return;
			}

			var updateButton = new BigButtonOption(Obberio.Properties.Resources.EditExistingTemplate, Fa.Solid.Pencil, HandleUpdateExistingTemplateSelected);
			var newTemplateButton = new BigButtonOption(Obberio.Properties.Resources.StartNewTemplate, Fa.Solid.Squareplus, HandleAddNewTemplateSelected);
			var decommissionButton = new BigButtonOption(Obberio.Properties.Resources.Decommission, Fa.Solid.Trashcan, UIUtilities.BasicButton.Constants.RedBackgroundColor, HandleDecommissionTemplateSelected);
			EditOrCreateTemplateController = new BigButtonsController(new[] { updateButton, newTemplateButton, decommissionButton });
			EditOrCreateTemplateModal = new Modal(EditOrCreateTemplateController);
			// Hiding the chooser drops the references to it and its controller.
			EditOrCreateTemplateModal.FinishedHiding += DisposeEditOrCreateModal;
			
			ModalContainer.Instance.ShowModal(EditOrCreateTemplateModal);
		}

		/// <summary>
		/// Builds the decommission picker on first use and reuses it afterwards, refreshing its
		/// list on later openings.
		/// </summary>
		private void HandleDecommissionTemplateSelected()
		{
			if (DeleteTemplateSelectionModal == null)
			{
				DeleteTemplateSelectionController = new TemplateSelectionController(Obberio.Properties.Resources.Decommission, UIUtilities.BasicButton.Constants.RedBackgroundColor, Fa.Solid.Trashcan);
				// Picking a template opens a password confirmation; its completion delegate raises
				// Deleted with the template id.
				DeleteTemplateSelectionController.TemplateSelected += (templateId, callback) =>
				{
					var confirmationWithPasswordController = new ConfirmationWithPasswordController(Obberio.Properties.Resources.Warning, Obberio.Properties.Resources.SoftDeleteTemplate, Fa.Solid.Trashcan,
						_ => Deleted.Execute(templateId)
					);
					confirmationWithPasswordController.RightButtonTapped += () =>
					{
						TemplateModel template = null;
						// A template that is already deleted or cannot be found makes Get throw;
						// those two exceptions are swallowed and nothing is deleted.
						try
						{
							template = Park.Get<TemplateModel>(templateId);
						}
						catch (NoSqlDocumentDeletedException) { }
						catch (NoSqlNotFoundException) { }
						if (template != null)
						{
							var user = ApplicationProvider.Instance.CurrentWorkspaceManager.User;
							template.ActionDetails.Add(new ActionDetail() { UserLinkId = user.LinkId, FullName = user.FullName, DeviceId = Licensing.DeviceId, DeviceName = DeviceHardware.DeviceName, Date = DateTimeOffset.Now, Type = ActionType.SoftDelete });
							// The version is raised to at least 25 and higher values are kept, so
							// 20 becomes 25 and 30 stays 30.
							template.TemplateModelVersion = Math.Max(template.TemplateModelVersion, 25);
							Park.SoftDelete(template);

							// For nest users the decommission is also sent to the server; a
							// failure re-enables interaction and shows the extracted message after
							// the modal hides.
							if (ApplicationProvider.Instance.CurrentWorkspaceManager.User.IsNestUser)
							{
								var url = PeakConstants.WebSiteUri.DecommissionNestUserTemplateUri;

								var dataToSend = new
								{
									ApplicationProvider.Instance.RefreshableCredentials.Username,
									ApplicationProvider.Instance.RefreshableCredentials.Password,
									ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId,
									ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId,
									TemplateId = templateId,
									Locale = CultureInfo.CurrentCulture.TwoLetterISOLanguageName
								};

								try
								{
									using (var httpClient = new PeakHttpClient())
									{
										httpClient.Post(url, Park.Serialize(dataToSend));
									}
								}
								catch (Exception ex)
								{
									UIThreadHandler.InteractionEnabled = true;
									UIThreadHandler.Post(() =>
									{
										ModalContainer.Instance.HideModal(() => Alert.ShowOk(Obberio.Properties.Resources.Error, ExtractSavingErrorMessage(ex), true));
										Logger.Log("An error occurred while trying to decommission a Nest user template", ex);
									});
								}
							}
						}
					};
					// Cancel closes the confirmation and returns to the top-level import chooser.
					confirmationWithPasswordController.LeftButtonTapped += () => UIThreadHandler.Post(() =>
					{
						ModalContainer.Instance.HideModal();
						CloudFileStorageSelect();
					});

					var modal = new Modal(confirmationWithPasswordController);
					modal.ModalTitle = Obberio.Properties.Resources.Warning;
					modal.FinishedHiding += () =>
					{
						confirmationWithPasswordController.SafeDispose();
						modal.SafeDispose();
					};
					// The picker's callback runs once the confirmation modal has finished showing.
					modal.FinishedShowing += callback;
					ModalContainer.Instance.ShowModal(modal);
				};
				DeleteTemplateSelectionModal = new Modal(DeleteTemplateSelectionController);
				DeleteTemplateSelectionModal.ModalTitle = Obberio.Properties.Resources.SelectADocument;
				DeleteTemplateSelectionModal.AnimationScale = 1.1;
				DeleteTemplateSelectionModal.BeginShowing += () => DeleteTemplateSelectionController.OnEnter();
				DeleteTemplateSelectionModal.FinishedHiding += () => DeleteTemplateSelectionController.OnLeave();
			}
			else
			{
				DeleteTemplateSelectionController.UpdateTemplates();
			}
			ModalContainer.Instance.ShowModal(DeleteTemplateSelectionModal);
		}

		/// <summary>
		/// Local-only configurations go straight to the file dialog; the either-or configuration
		/// offers a choice; any other value opens the cloud picker.
		/// </summary>
		private void HandleAddNewTemplateSelected()
		{
			switch (ImportationConfiguration)
			{
				case ImportationConfiguration.OnlyLocalFiles:
					HandlePickLocalFileSelected();
					break;
				case ImportationConfiguration.EitherLocalOrRemoteFiles:
					var buttonOptions = new[]
					{
						new BigButtonOption(Obberio.Properties.Resources.PickLocalFile, Fa.Solid.Folderopen, () => HandlePickLocalFileSelected()),
						new BigButtonOption(Obberio.Properties.Resources.ImportFromCloud, Fa.Solid.Cloudarrowdown, () => ShowCloudFileStorageFileSelection())
					};
					AddNewTemplateChoiceController = new BigButtonsController(buttonOptions);
					AddNewTemplateChoiceModal = new Modal(AddNewTemplateChoiceController);
					AddNewTemplateChoiceModal.FinishedHiding += DisposeAddNewTemplateChoiceModal;
					ModalContainer.Instance.ShowModal(AddNewTemplateChoiceModal);
					break;
				default:
					ShowCloudFileStorageFileSelection();
					break;
			}
		}

		/// <summary>
		/// Opens the local spreadsheet dialog, pre-selecting the last source file when editing, and
		/// starts the feed on the chosen file while rebuilding the link folder.
		/// </summary>
		private void HandlePickLocalFileSelected(string templateId = null)
		{
			TemplateModel templateModel = null;
			var fileToHighlight = string.Empty;
			
			if (templateId != null)
			{
				templateModel = Park.Get<TemplateModel>(templateId);

				var sourceId = templateModel.SourceId;
				// Pre-selection is used only when the stored source is not under the clients share
				// prefix and the file still exists on this machine.
				if (!sourceId.StartsWith($"{CloudPath.DirectorySeparatorChar}{PeakConstants.CloudFileStorage.ClientsShare}") && File.Exists(templateModel.SourceId))
				{
					var fileName = Path.GetFileName(templateModel.SourceId);
					TemplateFileDialog.InitialDirectory = Path.GetDirectoryName(templateModel.SourceId);
					TemplateFileDialog.FileName = fileName;
					fileToHighlight = fileName;
				}
			}

			// Set before the dialog opens so the linked-file and save flows treat the template as
			// local.
			LiveFeed.TemplateIsFromLocalFile = true;

			bool? fileDialogResult;
			// The listener runs once, on the first idle message while the dialog is open, and
			// types the file name into it; disposing it after ShowDialog stops the listening.
			using (new SystemMessageListener(this, WM_ENTERIDLE,
			() =>
			{
				HighlightFileInDialog(fileToHighlight);
			}, SystemMessageListener.CallbackPolicy.OnlyOnce))
			{
				fileDialogResult = TemplateFileDialog.ShowDialog();
			}

			if (fileDialogResult == true)
			{
				// Each pick starts from a fresh folder containing an empty default images
				// subfolder.
				var defaultImagesFolder = new ExternalLinkFolder() { Name = Obberio.Properties.Resources.DefaultImagesFolderName };
				ExternalLinkFolder = new ExternalLinkFolder();
				ExternalLinkFolder.ExternalFolders.Add(defaultImagesFolder);

				LiveFeed.MemoryAttachmentManager.ClearAllImages();
				if (templateId != null)
				{
					// When editing, the stored folder is kept, a default images subfolder is added
					// if missing, and both copy link lists are cleared and re-added through posts,
					// so their cards are rebuilt after the views reset.
					TemplateToEdit = templateModel;
					if (templateModel.ExternalLinkFolder != null)
					{
						ExternalLinkFolder = templateModel.ExternalLinkFolder;

						List<CopyExternalLink> defaultImagesLinks = new();
						var existingDefaultImagesFolder = ExternalLinkFolder.ExternalFolders.FirstOrDefault(f => FolderConstants.IsDefaultImagesFolder(f.Name));
						if (existingDefaultImagesFolder != null)
						{
							defaultImagesLinks = existingDefaultImagesFolder.CopyExternalLinks.ToList();
						}
						else
						{
							ExternalLinkFolder.ExternalFolders.Add(defaultImagesFolder);
							existingDefaultImagesFolder = defaultImagesFolder;
						}

						var copyExternalLinks = ExternalLinkFolder.CopyExternalLinks.ToList();
						ExternalLinkFolder.CopyExternalLinks.Clear();
						ExternalLinkFolder.ExternalFolders[existingDefaultImagesFolder.Name].CopyExternalLinks.Clear();
						UIThreadHandler.Post(() => LinkedFormsView.ReplaceCards(Enumerable.Empty<FormLink>(), ExternalLinkFolder));

						if (copyExternalLinks.Any())
						{
							UIThreadHandler.Post(() =>
							{
								ExternalLinkFolder.CopyExternalLinks.AddRange(copyExternalLinks);
								LinkedFormsView.AddExternalLinkCards(copyExternalLinks, LinkedFormsView.GetFolderCard(ExternalLinkFolder.Name), true);
							});
						}

						if (defaultImagesLinks.Any())
						{
							UIThreadHandler.Post(() =>
							{
								existingDefaultImagesFolder.CopyExternalLinks.AddRange(defaultImagesLinks);
								LinkedFormsView.AddExternalLinkCards(defaultImagesLinks, LinkedFormsView.GetFolderCard(existingDefaultImagesFolder.Name), true);
							});
						}
					}
				}
				else
				{
					UIThreadHandler.Post(() => LinkedFormsView.ReplaceCards(Enumerable.Empty<FormLink>(), ExternalLinkFolder));
				}

				// Forces pending UI work to render before the feed starts.
				UIThreadHandler.ForceRefresh();

				// When the feed starts, the modal closes and the view scrolls to the top; a
				// failure shows the file read error.
				UIThreadHandler.PostAsync(() => LiveFeed.StartFeedAsync(TemplateFileDialog.FileName), () =>
				{
					ModalContainer.Instance.HideModal();
					LiveFeed.CurrentRender.ScrollToTop();
				}, exception =>
				{
					Alert.ShowOk(Obberio.Properties.Resources.ErrorReadingFileTitle, Obberio.Properties.Resources.ErrorReadingFile, true);
				});
			}
			else
			{
				// A cancelled dialog only closes the current modal.
				UIThreadHandler.Post(ModalContainer.Instance.HideModal);
			}
		}

		/// <summary>
		/// Shows the template picker; the chosen template is then reopened from a local or a cloud
		/// file according to the importation configuration.
		/// </summary>
		private void HandleUpdateExistingTemplateSelected()
		{
			if (TemplateSelectionModal == null)
			{
				TemplateSelectionController = new TemplateSelectionController();

				TemplateSelectionController.TemplateSelected += (templateId, callback) =>
				{
					switch (ImportationConfiguration)
					{
						case ImportationConfiguration.OnlyLocalFiles:
							HandlePickLocalFileSelected(templateId);
							break;
						case ImportationConfiguration.EitherLocalOrRemoteFiles:
							var buttonOptions = new[]
							{
								new BigButtonOption(Obberio.Properties.Resources.PickLocalFile, Fa.Solid.Folderopen, () => HandlePickLocalFileSelected(templateId)),
								new BigButtonOption(Obberio.Properties.Resources.ImportFromCloud, Fa.Solid.Cloudarrowdown, () => ShowCloudFileStorageFileSelection(templateId))
							};
							UpdateTemplateChoiceController = new BigButtonsController(buttonOptions);
							EditOrCreateTemplateModal = new Modal(UpdateTemplateChoiceController);
							EditOrCreateTemplateModal.FinishedHiding += DisposeEditOrCreateModal;
							ModalContainer.Instance.ShowModal(EditOrCreateTemplateModal);
							break;
						default:
							ShowCloudFileStorageFileSelection(templateId);
							break;
					}
					// The picker's callback is executed after the branch has opened its next step.
					callback.Execute();
				}; 
				TemplateSelectionModal = new Modal(TemplateSelectionController)
				{
					ModalTitle = Obberio.Properties.Resources.SelectADocument,
					AnimationScale = 1.1
				};
				TemplateSelectionModal.BeginShowing += () => TemplateSelectionController.OnEnter();
				TemplateSelectionModal.FinishedHiding += () => TemplateSelectionController.OnLeave();
			}
			else
			{
				TemplateSelectionController.UpdateTemplates();
			}
			ModalContainer.Instance.ShowModal(TemplateSelectionModal);
		}

		/// <summary>
		/// Opens the cloud spreadsheet picker. When editing, it starts in the folder of the
		/// template's source and focuses that file when it still exists under the root folder.
		/// </summary>
		private void ShowCloudFileStorageFileSelection(string templateId = null)
		{
			LiveFeed.TemplateIsFromLocalFile = false;

			TemplateModel templateToEdit = null;
			if (templateId != null)
			{
				templateToEdit = Park.Get<TemplateModel>(templateId);
			}

			// Only files with the xlsx and gsheet extensions are offered.
			ExcelList = new SelectByFolderController.Single(CompanyName, Obberio.Properties.Resources.ExcelSelection, new[] { "xlsx", "gsheet" });

			ExcelList.ItemSelected += (selectedMetaData, parentMetaData) =>
			{
				// TemplateToEdit changes only when a file is actually chosen, so cancelling keeps
				// the earlier value.
				TemplateToEdit = templateToEdit;
				HandleExcelListItemSelected(selectedMetaData, parentMetaData);
			};

			ExcelList.LoadFailed += ShowCloudFileStorageErrorGettingMetaData;
			ExcelModal = new Modal(ExcelList);
			var startingFolderFullPathAsId = CloudFolderFullPathAsId;
			string fileFullPathAsIdToFocus = null;
			ExcelModal.FinishedShowing += () =>
			{
				UIThreadHandler.PostAsync(
					async () =>
					{
						// Not-found and unreachable errors are ignored and other storage errors
						// are logged; in all of these the picker starts at the root folder with
						// nothing focused.
						if (templateToEdit?.SourceId != null && CloudFileStorage.IsParent(templateToEdit.SourceId, CloudFolderFullPathAsId))
						{
							IMetaData metaData = null;
							try
							{
								metaData = await CloudFileStorage.GetMetaDataAsync(templateToEdit.SourceId, CancellationToken.None).ConfigureAwait(false);
							}
							catch (Exception ex) when (ex.IsOrContainsExceptionOf<CloudFileNotFoundException>() || ex.IsOrContainsExceptionOf<CloudFileStorageUnreachableException>()) { }
							catch (Exception ex) when (ex.IsOrContainsExceptionOf<CloudFileStorageException>())
							{
								Park.Log($"Failed to load the {CloudFileStorage.System} file from sourcePath :" + templateToEdit.SourceId, ex);
							}

							if (metaData != null && !metaData.IsDirectory)
							{
								fileFullPathAsIdToFocus = metaData.FullPathAsId;
								startingFolderFullPathAsId = metaData.ParentFullPathAsId;
							}
						}

						ExcelList.LoadFolderHierarchy(startingFolderFullPathAsId, CloudFileStorage, RootFoldersToIgnore, CloudFolderFullPathAsId, fileFullPathAsIdToFocus);
					});
			};
			ExcelModal.FinishedHiding += DisposeExcelModal;
			ModalContainer.Instance.ShowModal(ExcelModal);
		}

		/// <summary>
		/// Later registrations of the same id overwrite the earlier path.
		/// </summary>
		private void LinkAttachmentPathToId(string id, string path)
		{
			ExternalLinkPathsById[id] = path;
		}

		/// <summary>
		/// Builds the link folder from the chosen file's parent folder, carries over links from the
		/// template being edited, and then starts the feed.
		/// </summary>
		private void HandleExcelListItemSelected(IMetaData selectedMetaData, IMetaData parentMetaData)
		{
			ExcelList.ShowActivityOverlay();
			LiveFeed.MemoryAttachmentManager.ClearAllImages();
			UIThreadHandler.ForceRefresh();
			UIThreadHandler.PostAsync(
				async () =>
				{
					var externalLinkFolder = new ExternalLinkFolder();
					try
					{
						externalLinkFolder = await TemplateImportationHelper.ConstructExternalLinkFolderAsync(parentMetaData, CloudFileStorage, RootFoldersToIgnore, LinkAttachmentPathToId);

						// A corrupted folder stops the import and lists each bad file on its own
						// "- " line in the error alert.
						if (externalLinkFolder.IsFolderCorrupted)
						{
							UIThreadHandler.Post(() =>
							{
								var sb = new StringBuilder("\n");
								externalLinkFolder.CorruptedFiles.ForEach(file =>
								{
									sb.Append("\n- ");
									sb.Append(file);
								});
								ModalContainer.Instance.HideModal(() =>
								{
									Alert.ShowOk(Obberio.Properties.Resources.ImportErrorTitle, string.Format(Obberio.Properties.Resources.ImportErrorMessage, sb.ToString()), true);
								});
							});
							return;
						}
					}
					catch (Exception ex) when (ex.IsOrContainsExceptionOf<CloudFileStorageException>())
					{
						ShowCloudFileStorageErrorGettingMetaData(ex);
						return;
					}

					// Folders holding reference or copy links are created first, so the cards are
					// reset on a complete tree and the transfers below find every subfolder they
					// look up.
					ExternalLinkFolder = externalLinkFolder;
					if (TemplateToEdit?.ExternalLinkFolder != null)
					{
						if (TemplateToEdit.ExternalLinkFolder.HasRefLink || TemplateToEdit.ExternalLinkFolder.HasCopyLink)
						{
							TransferAllMissingFoldersWithRefLinkOrCopyLinkRecursive(TemplateToEdit.ExternalLinkFolder, ExternalLinkFolder);
						}
					}
					UIThreadHandler.Post(() => LinkedFormsView.ReplaceCards(Enumerable.Empty<FormLink>(), ExternalLinkFolder));
					if (TemplateToEdit?.ExternalLinkFolder != null)
					{
						if (TemplateToEdit.ExternalLinkFolder.HasRefLink)
						{
							TransferAllRefLinkRecursive(TemplateToEdit.ExternalLinkFolder, ExternalLinkFolder, true);
						}
						// Copy links are carried over only while their source file still exists;
						// storage errors stop the import.
						if (TemplateToEdit.ExternalLinkFolder.HasCopyLink)
						{
							try
							{
								await TransferAllCopyLinkRecursiveAsync(TemplateToEdit.ExternalLinkFolder, ExternalLinkFolder, true).ConfigureAwait(false);
							}
							catch (Exception ex) when (ex.IsOrContainsExceptionOf<CloudFileStorageException>())
							{
								ShowCloudFileStorageErrorGettingMetaData(ex);
								return;
							}
						}
					}

					await LiveFeed.StartFeedAsync(selectedMetaData.FullPathAsId).ConfigureAwait(false);

					UIThreadHandler.Post(() =>
					{
						ModalContainer.Instance.HideModal();
						LiveFeed.CurrentRender.ScrollToTop();
					});
				});
		}

		/// <summary>
		/// Creates, by name, every subfolder of the destination that holds reference or copy links
		/// in the source, at every depth. For example, a source holding A/B with links gets A and
		/// A/B created under the destination.
		/// </summary>
		private void TransferAllMissingFoldersWithRefLinkOrCopyLinkRecursive(ExternalLinkFolder sourceFolder, ExternalLinkFolder destinationFolder)
		{
			foreach (var subSourceFolder in sourceFolder.ExternalFolders.Where(f => f.HasRefLink || f.HasCopyLink))
			{
				var subDestinationFolder = destinationFolder.ExternalFolders.FirstOrDefault(f => f.Name == subSourceFolder.Name);
				if (subDestinationFolder == null)
				{
					subDestinationFolder = new ExternalLinkFolder() { Name = subSourceFolder.Name };
					destinationFolder.ExternalFolders.Add(subDestinationFolder);
				}
				TransferAllMissingFoldersWithRefLinkOrCopyLinkRecursive(subSourceFolder, subDestinationFolder);
			}
		}

		/// <summary>
		/// Adds all reference links of the source folder to the destination and posts the card
		/// creation, then recurses into subfolders that have reference links. First() depends on
		/// the folders created by TransferAllMissingFoldersWithRefLinkOrCopyLinkRecursive.
		/// </summary>
		private void TransferAllRefLinkRecursive(ExternalLinkFolder sourceFolder, ExternalLinkFolder destinationFolder, bool isRoot)
		{
			foreach (var link in sourceFolder.RefExternalLinks)
			{
				destinationFolder.RefExternalLinks.Add(link);
			}
			UIThreadHandler.Post(() => LinkedFormsView.AddExternalLinkCards(destinationFolder.RefExternalLinks, LinkedFormsView.GetFolderCard(destinationFolder.Name), isRoot));
			foreach (var subSourceFolder in sourceFolder.ExternalFolders.Where(f => f.HasRefLink))
			{
				var subDestinationFolder = destinationFolder.ExternalFolders.First(f => f.Name == subSourceFolder.Name);
				UIThreadHandler.Post(() => TransferAllRefLinkRecursive(subSourceFolder, subDestinationFolder, false));
			}
		}

		/// <summary>
		/// Awaits an existence check for each copy link in turn, so only links whose source exists
		/// are carried over; subfolders are processed the same way.
		/// </summary>
		private async Task TransferAllCopyLinkRecursiveAsync(ExternalLinkFolder sourceFolder, ExternalLinkFolder destinationFolder, bool isRoot)
		{
			foreach (var link in sourceFolder.CopyExternalLinks)
			{
				if (await CloudFileStorage.FileExistsAsync(link.SourcePath, CancellationToken.None).ConfigureAwait(false))
				{
					destinationFolder.CopyExternalLinks.Add(link);
				}
			}
			UIThreadHandler.Post(() => LinkedFormsView.AddExternalLinkCards(destinationFolder.CopyExternalLinks, LinkedFormsView.GetFolderCard(destinationFolder.Name), isRoot));
			foreach (var subSourceFolder in sourceFolder.ExternalFolders.Where(f => f.HasCopyLink))
			{
				var subDestinationFolder = destinationFolder.ExternalFolders.First(f => f.Name == subSourceFolder.Name);
				await TransferAllCopyLinkRecursiveAsync(subSourceFolder, subDestinationFolder, false).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Adds the feed path and the edited template id to log headers while the screen is open.
		/// </summary>
		private void AddImportInfoInLogHeader(Dictionary<string, string> header)
		{
			if (LiveFeed != null && !LiveFeed.FullPathAsId.IsNullOrEmpty())
			{
				header["FullPathAsId"] = LiveFeed.FullPathAsId;
			}
			if (TemplateToEdit != null)
			{
				header["TemplateModelId"] = TemplateToEdit.TemplateId;
			}
		}

		private void DisposeEditOrCreateModal()
		{
			EditOrCreateTemplateModal = null;
			EditOrCreateTemplateController = null;
		}

		private void DisposeAddNewTemplateChoiceModal()
		{
			AddNewTemplateChoiceModal = null;
			AddNewTemplateChoiceController = null;
		}

		private void DisposeExcelModal()
		{
			ExcelModal = null;
			ExcelList = null;
		}

		/// <summary>
		/// Unreachable storage is not logged; every error closes the modal and shows the generic
		/// storage alert.
		/// </summary>
		private void ShowCloudFileStorageErrorGettingMetaData(Exception ex)
		{
			if (!ex.IsOrContainsExceptionOf<CloudFileStorageUnreachableException>())
			{
				Park.Log($"Getting MetaData of {CloudFileStorage.System} for nest failed", ex, LogLevel.Error);
			}

			UIThreadHandler.Post(() =>
			{
				ModalContainer.Instance.HideModal();
				Alert.ShowOk(Obberio.Properties.Resources.StorageError, Obberio.Properties.Resources.ErrorGettingFiles, true);
			});
		}

		/// <summary>
		/// Renders any parsing failure as an error form in the feed instead of throwing. Other
		/// exceptions are wrapped with their message and the frames of the call stack at the time
		/// Handle runs, each frame followed by " at line N" when a line number is known.
		/// </summary>
		bool IExceptionHandler.Handle(Exception exception)
		{
			var nestParsingException = exception as NestParsingException;
			if (nestParsingException == null)
			{
				var exceptionMessage = new StringBuilder(256);
				exceptionMessage.AppendLine(exception.Message);
				var stackFrames = new StackTrace(true).GetFrames();
				if (stackFrames != null)
				{
					foreach (var frame in stackFrames)
					{
						exceptionMessage.Append(frame.GetMethod());
						var fileLineNumber = frame.GetFileLineNumber();
						exceptionMessage.AppendLine(fileLineNumber != 0 ? $" at line {fileLineNumber}" : string.Empty);
					}
				}
				nestParsingException = new NestParsingException(exceptionMessage.ToString());
			}

			// The error form is built once with a bold header and a label, and only the label's
			// caption changes on later errors.
			if (ErrorModel == null)
			{
				ErrorModel = new FormModel();
				ErrorModel.Name = Obberio.Properties.Resources.NestErrorInExcelTitle;
#pragma warning disable CS0612 // Type or member is obsolete
				ErrorModel.TemplateVersionObsolete = 1;
#pragma warning restore CS0612 // Type or member is obsolete
				ErrorModel.VisualElements.Add(new VisualHeader() { Caption = NestParsingException.GetBoldErrorMessage(LocalizationSystem.Culture) });
				ErrorDetail = new VisualLabel();
				ErrorModel.VisualElements.Add(ErrorDetail);
			}
#pragma warning disable CS0612 // Type or member is obsolete
			ErrorModel.FooterDateObsolete = DateTime.Now;
#pragma warning restore CS0612 // Type or member is obsolete
			ErrorModel.FormDate = DateTime.Now;

			var stackTrace = new StringBuilder(256);
			stackTrace.Append(nestParsingException.ExceptionDetailsMessage);
			ErrorDetail.Caption = stackTrace.ToString();

			// HasSuccessfullyRendered is set to false so the save button ignores the error form.
			UIThreadHandler.Post(() =>
			{
				if (LiveFeed != null)
				{
					LiveFeed.Render(ErrorModel);
					LiveFeed.HasSuccessfullyRendered = false;
				}
			});

			return true;
		}

		/// <summary>
		/// Lists at most five duplicated captions; OK runs callback and Cancel has no action.
		/// </summary>
		void IConfirmationHandler.HandleDuplicateCaptions(IEnumerable<string> duplicatedTargetCaptions, Action callback)
		{
			var duplicateCaptionsMessage = new StringBuilder(256);
			duplicateCaptionsMessage.Append(Obberio.Properties.Resources.DuplicateCaptionsMessage);
			duplicateCaptionsMessage.Append($"\n\n{string.Join("\n", duplicatedTargetCaptions.Take(5))}");
			UIThreadHandler.Post(() =>
			{
				Alert.ShowBlockingModal(new AlertSettings(Obberio.Properties.Resources.Warning, duplicateCaptionsMessage.ToString(), Fa.Solid.Triangleexclamation)
				{
					LeftButtonText = Obberio.Properties.Resources.Cancel,
					LeftButtonAction = null,
					RightButtonText = Obberio.Properties.Resources.OK,
					RightButtonAction = callback,
					HideModalAfterRightButtonClick = false,
				});
			});
		}

		/// <summary>
		/// Each rule is written with the wording that matches what it has: no reason, a reason but
		/// no rule, or both.
		/// </summary>
		void IConfirmationHandler.HandleIgnoredRules(List<IgnoredRule> ignoredRules, Action callback)
		{
			var duplicateCaptionsMessage = new StringBuilder(256);
			duplicateCaptionsMessage.Append(Obberio.Properties.Resources.IgnoredRulesMessage);
			duplicateCaptionsMessage.Append("\n");

			foreach (var ignoredRule in ignoredRules)
			{
				if(ignoredRule.Reason.IsNullOrEmpty())
				{
					duplicateCaptionsMessage.Append("\n" + string.Format(Obberio.Properties.Resources.IgnoredRuleWarning, ignoredRule.Line, ignoredRule.Caption, ignoredRule.Rule) + "\n");
				}
				else if (ignoredRule.Rule.IsNullOrEmpty())
				{
					duplicateCaptionsMessage.Append("\n" + string.Format(Obberio.Properties.Resources.IgnoredRuleWarningWithoutRuleWithReason, ignoredRule.Line, ignoredRule.Caption, ignoredRule.Reason) + "\n");
				}
				else
				{
					duplicateCaptionsMessage.Append("\n" + string.Format(Obberio.Properties.Resources.IgnoredRuleWarningWithReason, ignoredRule.Line, ignoredRule.Caption, ignoredRule.Rule, ignoredRule.Reason) + "\n");
				}
				
			}
			UIThreadHandler.Post(() =>
			{
				Alert.ShowBlockingModal(new AlertSettings(Obberio.Properties.Resources.Warning, duplicateCaptionsMessage.ToString(), Fa.Solid.Triangleexclamation)
				{
					ShowLeftButton = false,
					RightButtonText = Obberio.Properties.Resources.OK,
					RightButtonAction = callback,
					HideModalAfterRightButtonClick = false,
				});
			});
		}

		/// <summary>
		/// Does nothing for an empty name. Otherwise it sends Shift+Tab twice and then types the
		/// escaped name into the focused control.
		/// </summary>
		internal static void HighlightFileInDialog(string fileName)
		{
			if (fileName.IsNullOrEmpty())
			{
				return;
			}

			System.Windows.Forms.SendKeys.SendWait("+{TAB}");
			System.Windows.Forms.SendKeys.SendWait("+{TAB}");
			System.Windows.Forms.SendKeys.SendWait(EscapeSendKeysText(fileName));
		}

		/// <summary>
		/// Braces the SendKeys modifier and grouping characters so they are typed literally, for
		/// example "a+b (1).xlsx" becomes "a{+}b {(}1{)}.xlsx".
		/// </summary>
		internal static string EscapeSendKeysText(string text)
		{
			text = text.Replace("+", "{+}");
			text = text.Replace("^", "{^}");
			text = text.Replace("%", "{%}");
			text = text.Replace("~", "{~}");
			text = text.Replace("(", "{(}");
			text = text.Replace(")", "{)}");
			return text;
		}
	}
}
