/*
 * Shows a horizontal, scrollable strip of link cards: folder cards, external-link cards and form
 * cards, with an add button, a back button and a back-folder card in the narrow left column.
 * ReplaceCards builds every card from the form links and the root external-link folder, and
 * PositionCards rebuilds the visible strip from three sorted lists each time the set changes.
 * Opening a folder pushes the current folder on a stack and shows only that folder's external
 * links; going back pops it and restores the full strip. Tapping a form card resolves its model
 * locally or by a cloud pull, then raises LinkSelected and swaps the add button for a back button.
 * Each multi-step transition runs through an ActionQueue, and BlockInteraction keeps taps out
 * while one is running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Obberio.Draft;
using Obberio.Models;
using Obberio.Models.Link;
using Peak.Tools;
using Peak.Tools.Logger;
using Peak.Tools.Serialization;
using Peak.Tools.CloudFileStorage.Exceptions;
using Peak.Tools.Logger.Models;
using Peak.Tools.Http;
using UIUtilities;
using UIUtilities.Alerts;
using UIUtilities.Editors;
using UIUtilities.Workspace;
using static UIUtilities.UIThreadHandler;
using static UIUtilities.WpfAnimation;
using static UIUtilities.WpfExtensions;
using ParkFramework;
using ParkFramework.Models;
using static Peak.Tools.CommonExtensions;

namespace Obberio.Workspace {
    /// <summary>
    /// Grid with two columns: column 0 holds the add button, the back button and the back-folder
    /// card, and column 1 holds the scroll view of cards and its shadow.
    /// </summary>
    public class LinksView : Grid {

		#region Constructors

		/// <summary>
		/// Uses Park.Databases.Current as the database that form models are read from when a form
		/// card is opened.
		/// </summary>
		public LinksView(IEnumerable<FormLink> formLinks, ExternalLinkFolder externalLinkFolder, IAttachmentManager pdfManager, bool canAddLink, bool canRemoveLink)
			: this(formLinks, externalLinkFolder, pdfManager, Park.Databases.Current, canAddLink, canRemoveLink) { }

		/// <summary>
		/// Has no attachment manager, so tapping a video link shows a "not available when
		/// importing" warning instead of playing it.
		/// </summary>
		public LinksView(IEnumerable<FormLink> formLinks, ExternalLinkFolder externalLinkFolder, IParkDB database, bool canAddLink, bool canRemoveLink)
			: this(formLinks, externalLinkFolder, null, database, canAddLink, canRemoveLink) { }

		/// <summary>
		/// The card lists are created before ReplaceCards runs, because ReplaceCards clears them
		/// and fills them again.
		/// </summary>
		public LinksView(IEnumerable<FormLink> formLinks, ExternalLinkFolder externalLinkFolder, IAttachmentManager pdfManager, IParkDB database, bool canAddLink, bool canRemoveLink) {

			FolderCards = new List<FolderCard>();
			VisibleExternalLinkCards = new List<SmallCard.ExternalLink>();
			FormCards = new List<SmallCard.Form>();
			ParentSelectedFolderCard = new Stack<FolderCard>();
			CanAddLink = canAddLink;
			CanRemoveLink = canRemoveLink;

			// Lite models that were peeked or pulled while a form was open; OnMenuClosed pushes
			// them into their cards and then clears this list.
			ModelsToUpdate = new List<FormModelLite>();

			Database = database;
			PdfManager = pdfManager;

			// With adding allowed, column 0 is 144 wide to fit the 114-wide add button; otherwise
			// it is 0, so the cards start at the left edge.
			if (CanAddLink) {
				ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(144) });
			}
			else {
				ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });
			}
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			
			AddButton = new Border {
				Height = Constants.Height,
				Width = 114,
				Background = Brushes.Transparent,
				Cursor = Cursors.Hand,
				Child = AddCardView.CreateSeeThroughCard(114, Constants.Height)
			};
			AddButton.Visibility = CanAddLink ? Visibility.Visible : Visibility.Collapsed;

			AddButton.BindTapEvent(HandleAddCardViewTapped);
			this.AddChild(AddButton);

			// The back button sits in the same cell as the add button and stays collapsed until a
			// form card is opened.
			BackButton = new Border {
				Height = Constants.Height,
				Width = 114,
				CornerRadius = new CornerRadius(5),
				Background = new SolidColorBrush(AddCardView.Constants.BackgroundColor),
				Cursor = Cursors.Hand
			};
			BackButton.SetIcon(Fa.Solid.Reply, 60, Color.FromRgb(127, 127, 127));
			// Passes no callback because nothing needs to run after a tap on the back button
			// completes.
			BackButton.BindTapEvent(() => HandleBackToOriginalCardTapped(null));
			BackButton.Visibility = Visibility.Collapsed;
			this.AddChild(BackButton);

			ScrollView = new DraggableScrollViewer(Orientation.Horizontal);
			this.AddChild(ScrollView, 0, 1);

			// The shadow shares column 1 with the scroll view and is drawn over it.
			var shadow = new HorizontalShadowForScrollView(ScrollView, 57, Constants.ShadowWidth, "Gray128Shadow");
			this.AddChild(shadow, 0, 1);

			CardContainer = new StackPanel { Orientation = Orientation.Horizontal };
			ScrollView.Content = CardContainer;

			ReplaceCards(formLinks, externalLinkFolder);

		}

		#endregion

		/// <summary>
		/// Arguments are the lite model, the full model, the draft controller, a continuation that
		/// the handler must call before the queue goes on, and a callback that undoes the selection
		/// on failure.
		/// </summary>
		public event Action<FormModelLite, FormModel, DraftController, Action, Action> LinkSelected;
		public event Action<bool, string> FormLinkTappedCallback;
		/// <summary>
		/// Receives the form link id and a callback that takes true when the link is still in place
		/// and false when it has been removed.
		/// </summary>
		public event Action<string, Action<bool>> RemoveFormLinkTappedCallback;
        public event Action<string> CopyExternalLinkRemoved;
        /// <summary>
        /// Receives whether the card came from a local file and a callback that confirms the
        /// removal; with no subscriber, removal happens at once.
        /// </summary>
        public event Action<bool, Action<string>> RequestPermissionToRemoveCopyExternalLink;
        public event Action<Uri> VideoLinkTapped;
		public event Action TapBeginAnimation;
		public event Action TapEndAnimation;
        public event Action<FolderCard> AddCardTapped;
		public event Action<Action> BackToOriginalCardSelected;

		#region Properties

		private Border BackButton { get; }
		private Border AddButton { get; }
        private DraggableScrollViewer ScrollView { get; }
		private StackPanel CardContainer { get; }
		protected ExternalLinkFolder RootExternalLinkFolder { get; private set; }
		private FolderCard RootFolderCard { get; set; }
		/// <summary>
		/// PositionCards re-sorts this list and the two lists below and replaces them with new
		/// instances, so outside references to the old lists go stale.
		/// </summary>
		private List<FolderCard> FolderCards { get; set; }
		private List<SmallCard.ExternalLink> VisibleExternalLinkCards { get; set; }
		private List<SmallCard.Form> FormCards { get; set; }
		private IAttachmentManager PdfManager { get; }
		protected IParkDB Database { get; private set; }
		private List<FormModelLite> ModelsToUpdate { get; }
		/// <summary>
		/// Created lazily the first time a folder opens, then reused and given the title of each
		/// folder that is opened.
		/// </summary>
		private FolderCard BackFolderCard { get; set; }
		protected bool IsCurrentlyInFolder => SelectedFolderCard is not null && !SelectedFolderCard.IsRoot;
		private bool CanAddLink { get; set; }
		private bool CanRemoveLink { get; set; }
		/// <summary>
		/// True while a form card is open and the back button has taken the add button's place.
		/// </summary>
		private bool BackCardIsShown { get; set; }
		/// <summary>
		/// Set during every animated transition; taps that arrive in the meantime are ignored,
		/// except in HandleBackToOriginalCardTapped, which still runs its callback.
		/// </summary>
		private bool BlockInteraction { get; set; }
		/// <summary>
		/// The x position of the tapped folder card, measured relative to this grid, so the
		/// back-folder card can slide back to that spot when the folder closes.
		/// </summary>
		private double CurrentSelectedFolderCardPosition { get; set; }
		/// <summary>
		/// Parent folders of the open folder; the folder tap handler pushes onto it and the back
		/// handler pops from it. Its being non-empty is how the view knows it is inside a folder.
		/// </summary>
		private Stack<FolderCard> ParentSelectedFolderCard { get; set; }
		protected FolderCard SelectedFolderCard { get; private set; }
		private SmallCard.Form SelectedCard { get; set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Leaves any open folder first without animation, so the folder stack is unwound before
		/// the folder cards are replaced. Soft-deleted form links are dropped, and the remaining
		/// models are looked up in one batch; a card whose model is not found locally gets a null
		/// model and resolves it when tapped.
		/// </summary>
		public void ReplaceCards(IEnumerable<FormLink> formLinks, ExternalLinkFolder externalLinkFolder) {
			if (SelectedFolderCard is not null && IsCurrentlyInFolder) {
				HandleBackFolderCardTapped(null, false);
			}

			FormCards?.Clear();
			FolderCards?.Clear();
			VisibleExternalLinkCards.Clear();
			DisposeVisualCards();

			RootExternalLinkFolder = externalLinkFolder;
			// Root links start visible and are built with canRemove false; only the marker-path
			// override in CreateExternalLinkCards makes one removable.
			var externalLinkCards = CreateExternalLinkCards(RootExternalLinkFolder.AllLinksOfCurrentFolder, true, false, false);
			// The root folder card is never added to FolderCards, so it is not shown and cannot be
			// tapped. It only holds the root's link cards and link model lists.
			var rootFolder = new FolderCard(null, externalLinkCards, RootExternalLinkFolder.ExternalLinks, RootExternalLinkFolder.RefExternalLinks, RootExternalLinkFolder.CopyExternalLinks, false);
			VisibleExternalLinkCards.AddRange(externalLinkCards);

			RootFolderCard = rootFolder;
			SelectedFolderCard = rootFolder;

			foreach (var externalFolder in RootExternalLinkFolder.ExternalFolders) {
				// Subfolder link cards start collapsed and are shown only when their folder is
				// opened.
				var externalFolderLinkCards = CreateExternalLinkCards(externalFolder.AllLinksOfCurrentFolder, false, false, false);
				var folderCard = new FolderCard(externalFolder.Name,
												    externalFolderLinkCards,
													externalFolder.ExternalLinks,
													externalFolder.RefExternalLinks,
													externalFolder.CopyExternalLinks,
												    false);
				// Only direct subfolders of the root get folder cards, so folders nest one level
				// deep.
				folderCard.Tapped += HandleFolderCardTapped;
				FolderCards.Add(folderCard);
			}
			
			var formLinkList = formLinks.Where(f => !f.IsSoftDeleted).ToList();
			if (formLinkList.Count != 0) {
				var formLites = PeekFormLites(formLinkList.Select(l => l.Id).ToArray());
				foreach (var formLink in formLinkList) {
					var model = formLites.FirstOrDefault(m => formLink.Id == m.Id);
					CreateSmallCardForm(formLink.Name, formLink.FormDate, formLink.FormDateHasTime, formLink.Id,  model, CanRemoveLink);
				}
			}

			PositionCards(false);
		}

		public void AddExternalLinkCards(IEnumerable<ExternalLink> newExternalLinks, FolderCard parentFolderCard, bool visible) {
			AddExternalLinkCards(newExternalLinks, parentFolderCard, visible, false, false);
		}

		/// <summary>
		/// New cards are always stored in the target folder. They are shown only when that folder
		/// is the one on screen, and cards added from drafts to a non-root folder are kept hidden
		/// until the folder is opened.
		/// </summary>
		public void AddExternalLinkCards(IEnumerable<ExternalLink> newExternalLinks, FolderCard parentFolderCard, bool visible, bool fromLocalFile, bool addedFromDrafts) {
			var animatedArray = CreateExternalLinkCards(newExternalLinks, visible, true, fromLocalFile);

			parentFolderCard.ExternalLinkCards.AddRange(animatedArray);
			if (!ReferenceEquals(SelectedFolderCard, parentFolderCard) || (addedFromDrafts && !parentFolderCard.IsRoot)) {
				return;
			}
			VisibleExternalLinkCards.AddRange(animatedArray);

			foreach (var card in animatedArray) {
				// Collapsed before layout so they can fade in and scale from 0.9 to 1.0 once
				// PositionCards has put them in place.
				card.Visibility = Visibility.Collapsed;
			}

			var queue = new ActionQueue();
			queue.Enqueue(() => {
				PositionCards(IsCurrentlyInFolder);
			});
			queue.Enqueue(() => {
				foreach (var card in animatedArray) {
					AnimateVisibility(Constants.CardScaleAnimationDuration, card, Visibility.Visible);
					ScaleFromTo(Constants.CardScaleAnimationDuration, card, Constants.CardScaleDownValue, 1.0, Constants.CardScaleDownValue, 1.0);
				}
			});
			queue.Run();
		}

		/// <summary>
		/// The file name passed to the confirmation callback is not used; the confirmation only
		/// triggers removal of the card.
		/// </summary>
		private void HandleExternalLinkRemoveTapped(SmallCard.ExternalLink card, bool fromLocalFile) {

            if (RequestPermissionToRemoveCopyExternalLink is null) {
                HandleExternalLinkRemoveConfirmed(card);
                return;
            }

            RequestPermissionToRemoveCopyExternalLink.Execute(fromLocalFile, fileName => {
                HandleExternalLinkRemoveConfirmed(card);
            });
		}

        /// <summary>
        /// Removes the card from the visible list, from the selected folder's cards and from the
        /// folder's ref or copy model list. For a copy link it also raises CopyExternalLinkRemoved
        /// with the last segment of SourcePath after splitting on
        /// FolderConstants.DirectorySepartorChars.
        /// </summary>
        private void HandleExternalLinkRemoveConfirmed(SmallCard.ExternalLink card) {
            VisibleExternalLinkCards.Remove(card);
            SelectedFolderCard.ExternalLinkCards.Remove(card);
            if (card is SmallCard.RefExternalLink) {
                SelectedFolderCard.RefExternalLinks.Remove((RefExternalLink) card.ExternalLinkModel);
            }
            else {
                var copyExternalLink = (CopyExternalLink) card.ExternalLinkModel;
                SelectedFolderCard.CopyExternalLinks.Remove(copyExternalLink);
                CopyExternalLinkRemoved.Execute(copyExternalLink.SourcePath.Split(FolderConstants.DirectorySepartorChars).Last());
            }

            RemoveCardAnimationQueue(card).Run();
		}

		public void RemoveCopyExternalLink(CopyExternalLink copyExternalLink) {
			// Looks only among the cards of the folder on screen, matching by the link model.
			var card = VisibleExternalLinkCards.FirstOrDefault(c => c.ExternalLinkModel == copyExternalLink);

			VisibleExternalLinkCards.Remove(card);
			SelectedFolderCard.ExternalLinkCards.Remove(card);
			if (card.GetType() != typeof(SmallCard.RefExternalLink)) {
				SelectedFolderCard.CopyExternalLinks.Remove((CopyExternalLink) card.ExternalLinkModel);
			}

			RemoveCardAnimationQueue(card).Run();
		}

		/// <summary>
		/// An empty or null name returns the root folder card; otherwise the first folder card with
		/// that exact title, or null if none has it.
		/// </summary>
		public FolderCard GetFolderCard(string name) {
			if(!name.IsNullOrEmpty()) {
                return FolderCards.FirstOrDefault(f => f.Title == name);
            }
			return RootFolderCard;
		}

		/// <summary>
		/// Logs an error and calls exceptionCallback when no form card has the lite model's id,
		/// instead of opening anything.
		/// </summary>
		public void Select(FormModelLite formModelLite, Obberio.Models.FormModel formModel, DraftController draftController, bool animated, Action<bool> callback, Action exceptionCallback) {
			var card = FormCards.FirstOrDefault(c => c.Id == formModelLite.Id);
			if (card is null) {
				Logger.Log($"The formModelLite {formModelLite.Id} was not present in the FormLinks", LogLevel.Error);
				exceptionCallback.Execute();
			}
			else {
				HandleFormCardTapped(card, formModelLite, formModel, draftController, animated, callback, exceptionCallback);
			}
		}

		public void Select(string formLinkId, Action<bool> callback) {
			// First throws InvalidOperationException when no form card has this id.
			HandleFormCardTapped(FormCards.First(c => c.Id == formLinkId), callback);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Virtual so a subclass can supply lite models from somewhere other than
		/// ViewContainer.FormsLite.
		/// </summary>
		protected virtual IEnumerable<FormModelLite> PeekFormLites (params string[] ids) => ViewContainer.FormsLite.Peek(ids);

		/// <summary>
		/// Ref links get the ref card type; every other link gets the generic card. The remove and
		/// tap handlers capture fromLocalFile, so the tap and remove paths later know where the
		/// file lives.
		/// </summary>
		private List<SmallCard.ExternalLink> CreateExternalLinkCards(IEnumerable<ExternalLink> externalLinks, bool visible, bool canRemove, bool fromLocalFile) {
			var cards = new List<SmallCard.ExternalLink>();
			foreach (var externalLink in externalLinks) {
				SmallCard.ExternalLink externalLinkCard;
				if (externalLink is RefExternalLink) {
					externalLinkCard = new SmallCard.RefExternalLink((RefExternalLink) externalLink, canRemove);
				}
                else {
                    var copyExternalLink = externalLink as CopyExternalLink;
                    // A copy link whose source path contains this marker string is made removable
                    // whatever canRemove the caller passed.
                    if (copyExternalLink != null && copyExternalLink.SourcePath.Contains("8897d136b8824100b6b23fe67827a288")) {
                        canRemove = true;
                    }
                    externalLinkCard = new SmallCard.ExternalLink(externalLink, canRemove);
				}

				externalLinkCard.RemoveButtonTapped += externalLinkCardBase => HandleExternalLinkRemoveTapped((SmallCard.ExternalLink) externalLinkCardBase, fromLocalFile);
				externalLinkCard.Tapped += externalLinkCardBase => HandleExternalLinkCardTapped(externalLinkCardBase, fromLocalFile);
				if (!visible) {
					externalLinkCard.Visibility = Visibility.Collapsed;
				}

				// Half the spacing on each side gives 7.5 + 7.5 = 15 between neighbouring cards.
				externalLinkCard.SetRightMargin(Constants.SpaceBetweenCards / 2);
				externalLinkCard.SetLeftMargin(Constants.SpaceBetweenCards / 2);
				cards.Add(externalLinkCard);
			}

			return cards;
		}

		private SmallCard.Form CreateSmallCardForm(string name, DateTimeOffset date, bool formDateHasTime, string id, FormModelLite model, bool canRemove) {
			// The display name goes through the workspace's translation lookup using the model's
			// translations, and a null model passes null translations.
			var formCard = new SmallCard.Form(ApplicationProvider.Instance.CurrentWorkspaceManager.GetTranslatedName(name, model?.FormNameTranslations), date, formDateHasTime, id, model, canRemove);
			formCard.SetRightMargin(Constants.SpaceBetweenCards / 2);
			formCard.SetLeftMargin(Constants.SpaceBetweenCards / 2);

			// The remove tap does not remove anything by itself; it asks the subscriber, whose
			// answer decides what HandleFormCardRemoveTapped does.
			formCard.RemoveButtonTapped += card => RemoveFormLinkTappedCallback.Execute(id, linked => HandleFormCardRemoveTapped((SmallCard.Form) card, linked));
			formCard.Tapped += smallCard => HandleFormCardTapped(smallCard, linked => FormLinkTappedCallback.Execute(linked, id));

			// Registered in FormCards but not displayed until the next PositionCards.
			FormCards.Add(formCard);
			return formCard;
		}

		public void UpdateCardDate(FormModelLite modelToUpdate) {
			ModelsToUpdate.Add(modelToUpdate);
		}

		private void PositionCards(bool onlyExternalLinks) {
			PositionCards(null, onlyExternalLinks);
		}

		/// <summary>
		/// Sorts folders by title, external links by card name and forms with
		/// FormModelLiteComparer.PastFirst, then rebuilds the container in the order folders,
		/// links, forms. cardToIgnore, when given, is left out of the container.
		/// </summary>
		private void PositionCards(FrameworkElement cardToIgnore, bool onlyExternalLinks) {
			FolderCards = FolderCards.OrderBy(c => c.Title).ToList();
			VisibleExternalLinkCards = VisibleExternalLinkCards.OrderBy(c => c.CardName).ToList();
			FormCards = FormCards.OrderBy(c => c.Model, FormModelLiteComparer.PastFirst).ToList();

			DisposeVisualCards();

			foreach (var card in GetCardViewsToShow(onlyExternalLinks)) {
				if (!ReferenceEquals(card, cardToIgnore)) {
					CardContainer.Children.Add(card);
				}
			}
		}

		/// <summary>
		/// Inside a folder only external links are shown; the folder and form cards stay out.
		/// ToArray takes a snapshot, so later list changes do not affect the result.
		/// </summary>
		private IEnumerable<FrameworkElement> GetCardViewsToShow(bool onlyExternalLinks) {
			var views = Enumerable.Empty<FrameworkElement>();

			if (!onlyExternalLinks) {
				views = FolderCards;
			}

			views = views.Concat(VisibleExternalLinkCards);

			if (!onlyExternalLinks) {
				views = views.Concat(FormCards);
			}

			return views.ToArray();
		}

		/// <summary>
		/// Creates the form card when it is missing. When a folder is open, the queue first leaves
		/// the folder and then repositions the cards so the new card is on screen before it is
		/// tapped; backFolderCallback keeps what the back handler passes on and runs it before the
		/// caller's callback.
		/// </summary>
		public void AddAndSelectLink(FormModelLite model, Action<bool> callback, bool isLinkSliderOpened) {
			var card = FormCards.FirstOrDefault(c => c.Id == model.Id);
			TapBeginAnimation.Execute();
			var queue = new ActionQueue();
			Action backFolderCallback = null;
			if (card is null) {
				card = CreateSmallCardForm(model.Name, model.FormDate, model.FormDateHasTime, model.Id, model, CanRemoveLink);
				
				if (IsCurrentlyInFolder) {
					queue.Enqueue((next) => {
						HandleBackFolderCardTapped(c => {
							backFolderCallback = c;
							next();
						}, isLinkSliderOpened);
					});
				}
				queue.Enqueue(() => {
					PositionCards(false);
				});
			}
			queue.Enqueue(() => {
				HandleFormCardTapped(card, success => {
                    backFolderCallback.Execute();
                    callback.Execute(success);
                });
			});
			queue.Run();
		}
                           
		/// <summary>
		/// Runs in order: fade out every other card along with the add and back buttons, slide the
		/// back-folder card in, widen column 0, swap in the folder's links, and then re-enable
		/// input.
		/// </summary>
		private void HandleFolderCardTapped(FolderCard folderCard) {
			
			if (BlockInteraction) {
				return;
			}
			BlockInteraction = true;
			AddButton.IsEnabled = false;
			ScrollView.IsEnabled = false;

			// The previous folder is pushed before the switch so the back handler can restore it.
			ParentSelectedFolderCard.Push(SelectedFolderCard);
			SelectedFolderCard = folderCard;

			var queue = new ActionQueue();
			queue.Enqueue(next => {
				foreach (var card in GetCardViewsToShow(false)) {
					if (!ReferenceEquals(card, folderCard)) {
						AnimateVisibility(Constants.CardScaleAnimationDuration, card, Visibility.Collapsed);
					}
				}
				AnimateVisibility(Constants.CardScaleAnimationDuration, AddButton, Visibility.Collapsed);
				// Only the last fade gets next, so the queue moves on when the back button's
				// animation completes.
				AnimateVisibility(Constants.CardScaleAnimationDuration, BackButton, Visibility.Collapsed, next);
			});

			queue.Enqueue(next => {
				if(BackFolderCard is null) {
					BackFolderCard = new FolderCard(folderCard.Title, true);
					BackFolderCard.Tapped += card => HandleBackFolderCardTapped(null, true);
					BackFolderCard.IsEnabled = false;
					this.AddChild(BackFolderCard);
				}
				BackFolderCard.Title = folderCard.Title;
				BackFolderCard.Visibility = Visibility.Visible;
				folderCard.Visibility = Visibility.Collapsed;
				if (!CanAddLink) {
					// Without an add button, column 0 opens to 129 to hold only the back-folder
					// card.
					ColumnDefinitions[0].Width = new GridLength(129);
				}
				// Captured before anything moves, offset by half the card spacing (-7.5) so the
				// return slide lands on the card's outer edge.
				CurrentSelectedFolderCardPosition = folderCard.GetRelativePositionFrom(this, new Point(-(Constants.SpaceBetweenCards / 2), 0)).X;
				TranslateToX(Constants.CardScaleAnimationDuration, BackFolderCard, 0, next);
			});

			queue.Enqueue(() => {
				if (CanAddLink) {
					BackFolderCard.SetRightMargin(144);
					AddButton.SetLeftMargin(144);
					// 273 = 144 + 129: the back-folder card and the add button sit side by side,
					// each given 144 of margin from the other.
					ColumnDefinitions[0].Width = new GridLength(273);
				}
			});

            queue.Enqueue(next => {
				ScrollView.ScrollToLeftEnd();
				// The visible link list becomes the opened folder's cards, and PositionCards(true)
				// shows only those cards.
				VisibleExternalLinkCards.Clear();
				VisibleExternalLinkCards.AddRange(folderCard.ExternalLinkCards);
				PositionCards(true);

				foreach (var externalLinkCard in GetCardViewsToShow(true)) {
					AnimateVisibility(Constants.CardScaleAnimationDuration, externalLinkCard, Visibility.Visible);
				}

				if (CanAddLink) {
					AnimateVisibility(Constants.CardScaleAnimationDuration, AddButton, Visibility.Visible);
				}
				AnimateVisibility(Constants.CardScaleAnimationDuration, BackFolderCard.BackArrow.Element, Visibility.Visible, next);
			});

            queue.Enqueue(next => {
				AddButton.IsEnabled = true;
				ScrollView.IsEnabled = true;
				BackFolderCard.IsEnabled = true;
				BlockInteraction = false;
			});

            queue.Run();
        }

		/// <summary>
		/// Pops ParentSelectedFolderCard, so it runs only while inside a folder; ReplaceCards and
		/// AddAndSelectLink check IsCurrentlyInFolder first. With animated false every step uses a
		/// zero duration, so the state changes without visible motion.
		/// </summary>
		private void HandleBackFolderCardTapped(Action<Action> callback, bool animated) {
			if (BlockInteraction) {
				return;
			}
			BlockInteraction = true;
			var oldSelectedFolderCard = SelectedFolderCard;
			SelectedFolderCard = ParentSelectedFolderCard.Pop();
			AddButton.IsEnabled = false;
			ScrollView.IsEnabled = false;
			BackFolderCard.IsEnabled = false;

			var queue = new ActionQueue();
			var animationsTime = animated ? Constants.CardScaleAnimationDuration : 0;

			queue.Enqueue(next => {
				foreach (var externalLinkCard in GetCardViewsToShow(true)) {
					AnimateVisibility(animationsTime, externalLinkCard, Visibility.Collapsed);
				}
				if (CanAddLink) {
					AnimateVisibility(animationsTime, AddButton, Visibility.Collapsed);
				}
				AnimateVisibility(animationsTime, BackFolderCard.BackArrow.Element, Visibility.Collapsed, next);
			});
			queue.Enqueue(() => {
				if (CanAddLink) {
					// Puts back the spacing and the 144 width that were used before the folder
					// opened.
					AddButton.SetLeftMargin(Constants.SpaceBetweenCards);
					BackFolderCard.SetRightMargin(Constants.SpaceBetweenCards);
					ColumnDefinitions[0].Width = new GridLength(144);
				}
			});

			queue.Enqueue(next => {
				ScrollView.ScrollToLeftEnd();
				VisibleExternalLinkCards.Clear();
				VisibleExternalLinkCards.AddRange(SelectedFolderCard.ExternalLinkCards);
				PositionCards(false);
				// Slides the back-folder card back to the recorded folder position when it is on
				// screen or when column 0 stays open; otherwise the queue goes on at once.
				if (CanAddLink || BackCardIsShown || BackFolderCard.IsVisible) {
					TranslateToX(animationsTime, BackFolderCard, CurrentSelectedFolderCardPosition, next);
				}
				else {
					next.Execute();
				}
			});
			queue.Enqueue(next => {
				BackFolderCard.Visibility = Visibility.Collapsed;
				oldSelectedFolderCard.Visibility = Visibility.Visible;

				// Column 0 collapses only when neither the add button nor the form back button
				// needs it.
				if (!CanAddLink && !BackCardIsShown) {
					ColumnDefinitions[0].Width = new GridLength(0);
				}

				foreach (var card in GetCardViewsToShow(false)) {
					AnimateVisibility(animationsTime, card, Visibility.Visible);
				}

				// If a form is still open the back button returns; otherwise the add button
				// returns when adding is allowed.
				if (BackCardIsShown) {
					AnimateVisibility(animationsTime, BackButton, Visibility.Visible, next);
				}
				else if (CanAddLink) {
					AnimateVisibility(animationsTime, AddButton, Visibility.Visible, next);
				}
				else {
					next.Execute();
				}
			});

			queue.Enqueue(() => {
				AddButton.IsEnabled = true;
				ScrollView.IsEnabled = true;
				BackFolderCard.IsEnabled = true;
				BlockInteraction = false;
				// The callback receives null, so AddAndSelectLink stores null as its
				// backFolderCallback.
				callback.Execute(null);
			});

			queue.Run();
		}

        private void HandleAddCardViewTapped() {
             AddCardTapped.Execute(SelectedFolderCard);
		}

		/// <summary>
		/// Runs RemoveSelection, then lets the BackToOriginalCardSelected subscriber finish its
		/// part through next, then restores the buttons and the column. A blocked call runs the
		/// callback at once and does nothing else.
		/// </summary>
		public void HandleBackToOriginalCardTapped(Action callback) {
			if (BlockInteraction) {
				callback.Execute();
				return;
			}
			BlockInteraction = true;
			var selectedCard = SelectedCard;
			var queue = new ActionQueue();
			queue.Enqueue(RemoveSelection);
			queue.Enqueue(next => {
				BackToOriginalCardSelected.Execute(next);
			});
			queue.Enqueue(() => {
				BackCardIsShown = false;
				ScrollView.ScrollToLeftEnd();
				BackButton.Visibility = Visibility.Collapsed;
				if (CanAddLink) {
					// The add button stays hidden while any parent folder is on the stack.
					AddButton.Visibility = ParentSelectedFolderCard.Any() ? Visibility.Collapsed : Visibility.Visible;
					FormCards.ForEach(c => c.ShowRemoveButton());
				}
				else {
				    // Keeps 129 for the back-folder card inside a folder; otherwise the column
				    // closes.
				    ColumnDefinitions[0].Width = new GridLength(ParentSelectedFolderCard.Any() ? 129 : 0);
					AddButton.Visibility = Visibility.Collapsed;
					FormCards.ForEach(c => c.HideRemoveButton());
				}

                PositionCards(IsCurrentlyInFolder);
                BlockInteraction = false;
                callback.Execute();

                // selectedCard is read before RemoveSelection clears SelectedCard, so this log
                // line can still name the card that was closed.
                Park.Log($"The form link [{selectedCard.CardName}] is closed, id :[{selectedCard.Id}]");
            });
            queue.Run();
        }

        /// <summary>
        /// Shows an activity indicator until the path is resolved. Videos are played through
        /// VideoLinkTapped from a remote URI; other files are opened with the shell default
        /// application.
        /// </summary>
        private void HandleExternalLinkCardTapped(SmallCard card, bool cardIsFromLocalFile) {
            var externalLinkCard = (SmallCard.ExternalLink) card;
            externalLinkCard.ShowActivity();
            if (Media.IsVideo(externalLinkCard.Path)) {
                if (PdfManager is null) {
                    externalLinkCard.HideActivity();
                    Alert.ShowOk(Properties.Resources.Warning, Properties.Resources.FeatureNotAvailableWhenImporting, true);
                    return;
                }
                var videoUriPath = string.Empty;
                var errorMessage = string.Empty;
                var queue = new ActionQueue();
                // First asks the attachment manager for a remote path, and falls back to a shared
                // link from cloud storage when it returns nothing.
                queue.EnqueueAsync(async () => {
                    if (PdfManager is not null) {
                        (videoUriPath, errorMessage) = await PdfManager.GetRemoteFormAttachmentPathAsync(externalLinkCard.Path).ConfigureAwait(false);
                    }
                    if (videoUriPath.IsNullOrEmpty()) {
                        try {
                            videoUriPath = await GetExternalLinkFilePathAsync(externalLinkCard, false).ConfigureAwait(false);
                        }
                        catch (Exception exception) when (exception.IsOrContainsExceptionOf<CloudFileStorageException>()) {
                            errorMessage = Properties.Resources.UnexpectedError;
                            if (!exception.IsDueToOffline(true)) {
                                Logger.Log(errorMessage, exception);
                            }                            
                        }
                    }
                });
                queue.Enqueue(() => {
                    // An empty path after both attempts shows the not-existing alert.
                    if (videoUriPath.IsNullOrEmpty()) {
                        ShowAlert(Properties.Resources.NotExistingDocumentTitle, Properties.Resources.NotExistingDocumentMessage);
                    }
                    else {
                        VideoLinkTapped.Execute(new Uri(videoUriPath));
                    }

                    externalLinkCard.HideActivity();
                });
                queue.Run();
            }
            else {
                string filePath = null;
                var queue = new ActionQueue();
                queue.EnqueueAsync(async () => {
                    // Local-file copies open straight from their source path; other links use the
                    // local external-link path.
                    if (cardIsFromLocalFile) {
                        filePath = ((CopyExternalLink) externalLinkCard.ExternalLinkModel).SourcePath;
                    }
                    else {
                        filePath = await GetExternalLinkFilePathAsync(externalLinkCard, false).ConfigureAwait(false);
                    }
                });
                queue.Enqueue(() => {
                    try {
                        // UseShellExecute lets Windows open the document with its associated
                        // application; any failure shows the not-existing alert.
                        Process.Start(new ProcessStartInfo {
                            FileName = filePath,
                            UseShellExecute = true
                        });
                    }
                    catch (Exception) {
                        ShowAlert(Properties.Resources.NotExistingDocumentTitle, Properties.Resources.NotExistingDocumentMessage);
                    }
                    externalLinkCard.HideActivity();
                });
                queue.Run();
            }
		}

		/// <summary>
		/// linked true means the link is still in place, so the card is only repositioned. false
		/// drops the card and any pending model updates for it, so OnMenuClosed does not look up a
		/// removed card.
		/// </summary>
		private void HandleFormCardRemoveTapped(SmallCard.Form card, bool linked) {
			ActionQueue queue;
			if (!linked) {
				FormCards.Remove(card);

				if (ModelsToUpdate.Contains(c => c.Id == card.Id)) {
					ModelsToUpdate.RemoveAll(m => m.Id == card.Id);
				}
				queue = RemoveCardAnimationQueue(card);
			}
			else {
				queue = new ActionQueue();
				queue.Enqueue(() => {
					PositionCards(IsCurrentlyInFolder);
				});
			}
			queue.Run();
		}

		/// <summary>
		/// Fades the card while scaling it to 0.9, then animates its width to 0 so its neighbours
		/// close the gap, then rebuilds the strip. The queue is returned without running, and the
		/// caller must call Run.
		/// </summary>
		private ActionQueue RemoveCardAnimationQueue(SmallCard card) {
			BlockInteraction = true;

			var queue = new ActionQueue();
			queue.Enqueue(next => {
				AnimateVisibility(Constants.CardScaleAnimationDuration, card, Visibility.Collapsed);
				ScaleTo(Constants.CardScaleAnimationDuration, card, Constants.CardScaleDownValue, next);
			});
			queue.Enqueue(next => {
				AnimateDouble(Constants.CardScaleAnimationDuration, card, FrameworkElement.WidthProperty, 0, next);
			});
			queue.Enqueue(() => {
				PositionCards(IsCurrentlyInFolder);
				BlockInteraction = false;
			});

			return queue;
		}

        private void HandleFormCardTapped(SmallCard card, Action<bool> callback) {
			HandleFormCardTapped(card, null, null, null, true, callback, null);
		}

        /// <summary>
        /// First throws when no form card has formId. The pulled model is not applied here; the
        /// callback runs after the activity indicator is hidden.
        /// </summary>
        public void PullFormModelLiteWithActivity(string formId, Action callback) {
            var smallCardForm = FormCards.First(fc => fc.Id == formId);
            smallCardForm.ShowActivity();
            PostAsync(async () => {
                await PullFormModelLiteAsync(formId).ConfigureAwait(false);
            }, () => {
                smallCardForm.HideActivity();
                callback?.Invoke();
            });
        }

        /// <summary>
        /// Ignores taps while blocked or on the card that is already open.
        /// </summary>
        private void HandleFormCardTapped(SmallCard card, FormModelLite modelLite, Obberio.Models.FormModel model, DraftController draftController, bool animated, Action<bool> callback, Action exceptionCallback) {
			
			var formCard = (SmallCard.Form) card;

			if (BlockInteraction || (SelectedCard is not null && SelectedCard.Id == formCard.Id)) {
				return;
			}
			BlockInteraction = true;
			TapBeginAnimation.Execute();
			formCard.ShowActivity();
			if (animated) {
				// Scrolls so the card, once scaled by 1.1, fits in view. For example, a card 600
				// from the view's left with width 200 ends at 600 + 220 = 820; in an 800-wide view
				// the offset grows by 20.
				var rightPosition = formCard.GetRelativePositionFrom(ScrollView, new Point(0, 0)).X;
				rightPosition += formCard.Width * Constants.CardScaleUpValue;
				if (rightPosition > ScrollView.ActualWidth) {
					ScrollView.AnimateHorizontalOffset(Constants.CardScaleAnimationDuration, rightPosition - ScrollView.ActualWidth + ScrollView.ContentHorizontalOffset);
				}
			}

			string errorMessage = null;
			// Runs in the background: a missing or archived model is peeked locally and pulled
			// from the cloud when it is still missing, or when it is archived and the workspace
			// has no archive access. Any model found is queued for OnMenuClosed.
			PostAsync(async () => {
                modelLite = formCard.Model;
                if (modelLite is null || modelLite.IsArchived) {
                    modelLite = PeekFormLites(formCard.Id).FirstOrDefault();
                    if (modelLite is null || (modelLite.IsArchived && !ApplicationProvider.Instance.CurrentWorkspaceManager.HasAccessToArchives)) {
                        (modelLite, errorMessage) = await PullFormModelLiteAsync(formCard.Id).ConfigureAwait(false);
                    }
                    if (modelLite is not null) {
                        ModelsToUpdate.Add(modelLite);
                    }
                }
			}, () => {
				var queue = new ActionQueue();
                
                // The full model must be in Database; otherwise the not-available path runs.
                if (modelLite is null || !Database.TryGet(modelLite.Id, out model)) {
					queue.Enqueue(() => {
						// When Park.Exists is false with true and true with false, the
						// soft-deleted message is shown and the callback gets false. Any other
						// case shows the pull error or the default message and gets true.
						if (!Park.Exists(formCard.Id, true) && Park.Exists(formCard.Id, false)) {
							HandleModelNotAvailable(Properties.Resources.NotExistingLinkTitle, Properties.Resources.NotExistingLinkSoftDeletedMessage, formCard, false, callback);	
						}
						else {
							HandleModelNotAvailable(Properties.Resources.NotExistingLinkTitle, errorMessage ?? Properties.Resources.NotExistingLinkMessage, formCard, true, callback);
                        }
					});
				}
				else {
					queue.Enqueue(() => {
						// Enlarges the tapped card, un-scales any earlier selection and hides the
						// remove buttons while a form is open.
						ScaleTo(Constants.CardScaleAnimationDuration, formCard, Constants.CardScaleUpValue);
						RemoveSelection();
						PositionCards(IsCurrentlyInFolder);
						FormCards.ForEach(c => c.HideRemoveButton());
					});
					// Undoes the selection step by step if the LinkSelected handler reports
					// failure, and releases the interaction lock.
					Action formCardExceptionCallback = () => {
						exceptionCallback.Execute();
						formCard.HideActivity();
						ScaleTo(Constants.CardScaleAnimationDuration, formCard, 1.0);
						FormCards.ForEach(c => c.ShowRemoveButton());
						TapEndAnimation.Execute();
						BackCardIsShown = false;
						BlockInteraction = false;
					};
					queue.Enqueue(next => {
						LinkSelected.Execute(modelLite, model, draftController, next, formCardExceptionCallback);
					});
					queue.Enqueue(() => {
						formCard.HideActivity();
					});

					// Only the first open swaps the add button for the back button. With adding
					// allowed, the add button slides off to the left by its width plus 15.
					// Otherwise the scroll view shifts by 144 so that column 0 can open to 144 for
					// the back button.
					if (!BackCardIsShown) {
						BackCardIsShown = true;
						if (CanAddLink) {
							queue.EnqueueTranslateToX(Constants.MenuItemsAnimationTime, AddButton, -AddButton.ActualWidth - Constants.SpaceBetweenCards);
							queue.Enqueue(() => {
								AddButton.Visibility = Visibility.Collapsed;
								AddButton.RenderTransform = null;
							});
						}
						else {
							queue.Enqueue(next => {
								ScrollView.ScrollToHorizontalOffset(ScrollView.HorizontalOffset - 144);
								TranslateToX(Constants.MenuItemsAnimationTime, ScrollView, 144, next);
							});
							queue.Enqueue(() => {
								ScrollView.RenderTransform = null;
								ColumnDefinitions[0].Width = new GridLength(144);
							});
						}
						queue.Enqueue(() => {
							BackButton.Visibility = Visibility.Visible;
						});
						queue.EnqueueTranslateToX(Constants.MenuItemsAnimationTime, BackButton, 0);
					}
					queue.Enqueue(() => {
						SelectedCard = formCard;
						BlockInteraction = false;
						callback.Execute(true);
					});
				}

				queue.Enqueue(() => {
					TapEndAnimation.Execute();
				});

				// The final queue is run with the caller's animated flag.
				queue.Run(animated);
			});
		}

        /// <summary>
        /// Returns the lite model, or null, together with an error message that is set only when
        /// the document's version is rejected.
        /// </summary>
        private async Task<(FormModelLite, string)> PullFormModelLiteAsync(string formCardId) {
            FormModelLite modelLite = null;
            var syncOptions = new SyncOptions {
                RefreshRate = RefreshRate.Slow,
                Version = DateTimeOffset.Now.ToString(),
                CustomAffixCheckpointName = Constants.CustomAffixPullFormLite
            };
            syncOptions.DocStringIds.Add(formCardId);
            try {
                var doc = await PeakHttpClient.Global.GetAsync(ParkHelper.Instance.GetCloudDatabaseUri(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId).Append(formCardId), ApplicationProvider.Instance.RefreshableCredentials, CancellationToken.None).ConfigureAwait(false);
                // When Entity.FormModelVersion is above 51, VersionNotSupported is returned and no
                // pull is made.
                if (PeakSerializer.GetValue<int>("Entity.FormModelVersion", doc) > 51) {
                    return (null, Properties.Resources.VersionNotSupported);
                }

                // A one-shot pull limited to this document id, using a checkpoint affix specific
                // to this view.
                await Park.Sync.OneShot.PullAsync(ParkHelper.Instance.GetCloudDatabaseUri(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId), ApplicationProvider.Instance.RefreshableCredentials, syncOptions).ConfigureAwait(false);
                const int timeout = 5000;
                const int timeInterval = 100;

                var count = 0;
                // Polls up to 50 times at 100 ms (50 × 100 = 5000), so it waits about five seconds
                // for the pulled model to show up locally.
                while (count * timeInterval < timeout) {
                    // We need to wait for the modelLite to be processed
                    await Task.Delay(timeInterval).ConfigureAwait(false);
                    modelLite = PeekFormLites(formCardId).FirstOrDefault();
                    if (modelLite is not null) {
                        break;
                    }
                    count++;
                }

                // Pulled archived models get their pull time recorded.
                if (modelLite is not null && modelLite.IsArchived) {
                    DatabaseInformations.AddPullTimeById(modelLite.Id, DateTimeOffset.Now);
                }
            }
            catch (Exception exception) {
                // Offline and authentication failures are not logged; every failure returns
                // whatever model was found with no message.
                if (!exception.IsDueToOffline(false) && !exception.IsDueToAuthentication()) {
                    Park.Log($"An error occurred while trying to pull the document with id {formCardId} to open as link", exception);
                }
            }
            return (modelLite, null);
        }

		/// <summary>
		/// Releases the interaction lock and reports through the callback whether the link is still
		/// in place.
		/// </summary>
		private void HandleModelNotAvailable(string title, string message, SmallCard formCard, bool isStillLinked, Action<bool> callback) {
			ShowAlert(title, message);
			formCard.HideActivity();
			BlockInteraction = false;
			callback.Execute(isStillLinked);
		}

		/// <summary>
		/// Shaped as a queue step: it un-scales and clears the selected card, then continues the
		/// queue through the callback.
		/// </summary>
		private void RemoveSelection(Action callback = null) {
			if (SelectedCard is not null) {
				ScaleTo(Constants.CardScaleAnimationDuration, SelectedCard, 1.0);
				SelectedCard = null;
			}
			callback.Execute();
        }

        private void ShowAlert(string title, string message) {
            Alert.ShowBlockingOK(title, message);
        }

        /// <summary>
        /// Videos get a shared cloud link for OriginalPath, and the storage object is disposed once
        /// the link is obtained. Other files map to their local external-link path.
        /// </summary>
        protected virtual async Task<string> GetExternalLinkFilePathAsync(SmallCard.ExternalLink externalLinkCard, bool cardIsFromLocalFile) {
            if (Media.IsVideo(externalLinkCard.Path)) {
                using var storage = ParkHelper.Instance.GetStorage(ApplicationProvider.Instance.CloudFileStorageSystem, ApplicationProvider.Instance.RefreshableCredentials, ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId);
                return await storage.GetSharedLinkForFileAsync(externalLinkCard.OriginalPath, CancellationToken.None).ConfigureAwait(false);
            }
            
            return FolderConstants.GetExternalLinkLocalFilePath(externalLinkCard.Path);
        }

		/// <summary>
		/// Applies the queued lite models to the cards that have their ids, then re-lays out the
		/// strip. First throws if a queued id has no card.
		/// </summary>
		public void OnMenuClosed() {
			if (ModelsToUpdate.Any()) {
				ModelsToUpdate.ForEach(model => {
					FormCards.First(card => card.Id == model.Id).UpdateModel(model);
				});
				ModelsToUpdate.Clear();
				PositionCards(IsCurrentlyInFolder);
			}
		}

		private void DisposeVisualCards() {
			if (CardContainer.Children.Count > 0) {
				CardContainer.Children.Clear();
			}
		}

        #endregion

        #region Constants

        /// <summary>
        /// Sizes in device-independent pixels and animation durations in seconds.
        /// </summary>
        public static class Constants {
            public const int Height = 150;
			public const double SpaceBetweenCards = 15;

			public const int CardOffsetY = 20;
			public const int ShadowWidth = 40;
			public const int ScrollViewMargin = 5;

			public const double CardScaleAnimationDuration = 0.3;
			/// <summary>
			/// Scale factor for an open form card, also used in the scroll-into-view calculation.
			/// </summary>
			public const double CardScaleUpValue = 1.1;
			/// <summary>
			/// Starting scale for cards that appear and final scale for cards that are removed.
			/// </summary>
			public const double CardScaleDownValue = 0.9;
			public const double MenuItemsAnimationTime = 0.25;

			// Strings Constants
			public const string CustomAffixPullFormLite = "pullformlite";

		}

		#endregion
	}
}
