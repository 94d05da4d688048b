/*
 * Holds two overlay pieces for form cards. ApplyNoProductionController is a panel that asks for a
 * reason before applying no-production to a document. It raises ApplyTapped only when the text is
 * non-empty, and otherwise flashes a red border. FlipperManager grows a PlanificationView (due
 * date, repeat, reminder) over a card while dimming the rest of the window. On close it writes any
 * edits back to the stored form model. For a repeating form, a changed date or repeat replaces the
 * model with a standalone copy and re-points every linked form at the new id. The expected
 * sequence is construct, FlipAnimation, then Unflip, which ends in UnflipAnimation and the
 * Unflipped event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Obberio.AI;
using Obberio.Models;
using Obberio.Models.Link;
using Obberio.Properties;
using Obberio.Workspace;
using ParkFramework;
using ParkFramework.Exceptions;
using Peak.Tools;
using Peak.Tools.Http;
using Peak.Tools.Logger.Models;
using Peak.Tools.Serialization;
using UIUtilities;
using UIUtilities.Ai;
using static UIUtilities.Fa;

namespace Obberio.Workspace
{
	public class ApplyNoProductionController : Border, IDisposable
	{
		private static class Constants
		{
			public const int ButtonsPadding = 10;
			public const int TextPadding = 6;
			public const int MarginSize = 15;
			public const int LabelFontSize = 18;
			public const int ModalContentWidth = 490;
			/// <summary>
			/// Opaque, near-white bluish fill given as scRGB (linear) components.
			/// </summary>
			public static readonly global::System.Windows.Media.Color TextBoxBackgroundColor = global::System.Windows.Media.Color.FromScRgb(1f, 0.948f, 0.96f, 0.976f);
		}

		public event Action CancelTapped;

		public event Action ApplyTapped;

		/// <summary>
		/// Read live from the box; whitespace-only text passes the empty check in
		/// HandleApplyButtonTapped.
		/// </summary>
		public string Reason => ReasonText.Text;

		public BasicButton ApplyButton { get; }

		public BasicButton CancelButton { get; }

		private TextBlock ReasonLabel { get; }

		private BasicTextBox ReasonText { get; }

		private Border ReasonTextBorder { get; }

		public ApplyNoProductionController(string documentName, DateTime noProductionDate)
		{
			base.Background = Brushes.White;
			base.Padding = new Thickness(15.0);
			StackPanel stackPanel = new StackPanel();
			stackPanel.Orientation = Orientation.Vertical;
			ApplyButton = new BasicButton
			{
				FontSize = 12.0,
				Padding = new Thickness(10.0, 0.0, 10.0, 0.0),
				Caption = Obberio.Properties.Resources.Apply,
				Icon = Solid.Check
			};
			ApplyButton.Tapped += delegate
			{
				HandleApplyButtonTapped();
			};
			CancelButton = new BasicButton
			{
				FontSize = 12.0,
				Padding = new Thickness(10.0, 0.0, 10.0, 0.0),
				Caption = Obberio.Properties.Resources.Cancel,
				Icon = Regular.Circlexmark,
				BackgroundColor = BasicButton.Constants.RedBackgroundColor
			};
			CancelButton.Tapped += delegate
			{
				this.CancelTapped?.Invoke();
			};
			ReasonLabel = new TextBlock
			{
				TextWrapping = TextWrapping.Wrap,
				Width = 490.0,
				FontSize = 18.0,
				Text = string.Format(Obberio.Properties.Resources.NoProductionApplicationMessage, documentName, noProductionDate.ToString(Obberio.Properties.Resources.DateDisplayFormat + ", " + LocalizationSystem.TimeFormat))
			};
			stackPanel.Children.Add(ReasonLabel);
			ReasonText = new BasicTextBox
			{
				Width = 490.0,
				Height = 130.0,
				Margin = new Thickness(2.0),
				Padding = new Thickness(6.0),
				Background = new SolidColorBrush(Constants.TextBoxBackgroundColor),
				BorderThickness = new Thickness(0.0),
				FontSize = 14.0,
				TextWrapping = TextWrapping.Wrap
			};
			// Hidden red frame that sits behind the text box in the same grid cell and is used
			// only as the empty-reason highlight.
			ReasonTextBorder = new Border
			{
				BorderBrush = Brushes.Red,
				BorderThickness = new Thickness(1.0),
				Visibility = Visibility.Hidden
			};
			Grid grid = new Grid
			{
				Margin = new Thickness(0.0, 10.0, 0.0, 0.0)
			};
			// The border is added first so the text box draws over it; the box's 2-pixel margin
			// leaves the 1-pixel red edge visible around it.
			grid.AddChild(ReasonTextBorder);
			grid.AddChild(ReasonText);
			stackPanel.Children.Add(grid);
			base.Child = stackPanel;
		}

		private void HandleApplyButtonTapped()
		{
			if (ReasonText.Text.IsNullOrEmpty())
			{
				// Fades the red frame in over 0.1 s, then out over 0.3 s, and does not raise
				// ApplyTapped.
				WpfAnimation.AnimateVisibility(0.1, ReasonTextBorder, Visibility.Visible, delegate
				{
					WpfAnimation.AnimateVisibility(0.3, ReasonTextBorder, Visibility.Hidden);
				});
				return;
			}
			this.ApplyTapped?.Invoke();
		}

		public void FocusText()
		{
			ReasonText.Focus();
		}

		/// <summary>
		/// Clears subscribers of both events; the button Tapped handlers stay attached but then
		/// invoke nothing.
		/// </summary>
		public void Dispose()
		{
			ApplyTapped = null;
			CancelTapped = null;
		}
	}
	internal class FlipperManager : IDisposable
	{
		private FormCard Card { get; set; }

		private PlanificationView PlanificationView { get; set; }

		private Obberio.Models.FormModel FormModel { get; set; }

		private Grid Container { get; set; }

		private SizeChangedEventHandler AutoWidthAndHeightHandler { get; set; }

		/// <summary>
		/// Set once an unflip goes ahead, and nothing here resets it, so later taps on the dark
		/// background are ignored.
		/// </summary>
		private bool DarkAlreadyTapped { get; set; }

		private Rectangle DarkBackgroundView { get; set; }

		public FrameworkElement OverlayElement => Container;

		public event Action<Action> Unflipped;

		public FlipperManager(FormCard card)
		{
			Card = card;
			// Loads the full model by the card's id, and the view is seeded from it below.
			FormModel = Park.Get<Obberio.Models.FormModel>(Card.FormModelLite.Id);
			PlanificationView = new PlanificationView(!string.IsNullOrEmpty(FormModel.TemplateId));
			PlanificationView.DueDate = FormModel.DueDate?.LocalDateTime;
			PlanificationView.Repeat = FormModel.Repeat;
			if (FormModel.Reminder != null)
			{
				// The reminder is rebuilt as a new object with the same Id, so edits in the view
				// leave the model's reminder untouched until Unflip compares and assigns it.
				PlanificationView.Reminder = new Obberio.Models.Planification.Reminder(FormModel.Reminder.Time, FormModel.Reminder.Unit)
				{
					Id = FormModel.Reminder.Id
				};
			}
			InitFlipperManager();
		}

		public void InitFlipperManager()
		{
			DarkBackgroundView = new Rectangle
			{
				Fill = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 50, 50, 50)),
				Opacity = 0.0,
				Stretch = Stretch.Fill,
				Visibility = Visibility.Hidden
			};
			DarkBackgroundView.BindTapEvent(HandleDarkBackgroundTapped);
			// Recomputes the clip whenever the main window resizes so the cut-out keeps matching
			// the card; Dispose calls UnbindAutoSize on this handler.
			AutoWidthAndHeightHandler = delegate
			{
				DarkBackgroundView.Clip = GetRectangleWithoutCardGeometry();
			};
			Application.Current.MainWindow.SizeChanged += AutoWidthAndHeightHandler;
			Container = new Grid();
			Container.AddChild(DarkBackgroundView);
			PlanificationView.VerticalAlignment = VerticalAlignment.Bottom;
		}

		/// <summary>
		/// A GeometryGroup fills by EvenOdd by default, so the card rectangle inside the window
		/// rectangle becomes a hole. For example, in a 1000×800 window with a 300×150 card at (100,
		/// 200), everything is dimmed except that card area.
		/// </summary>
		private Geometry GetRectangleWithoutCardGeometry()
		{
			GeometryGroup geometryGroup = new GeometryGroup();
			geometryGroup.Children.Add(new RectangleGeometry(new Rect(UIConstants.GetMainWindowSize())));
			geometryGroup.Children.Add(new RectangleGeometry(new Rect(Card.PointToMainWindow(), new Size(Card.Width, Card.Height))));
			return geometryGroup;
		}

		/// <summary>
		/// Three queued steps: set-up with input disabled, a 0.25 s dim to 0.45 opacity while the
		/// view grows to the card height (the height animation's completion calls next), then input
		/// is re-enabled and callback runs.
		/// </summary>
		public void FlipAnimation(Action callback)
		{
			ActionQueue actionQueue = new ActionQueue();
			actionQueue.Enqueue(delegate ()
			{
				ApplicationProvider.FileCustomTrackerOutput.Print("False in FlipAnimation");
				UIThreadHandler.InteractionEnabled = false;
				DarkBackgroundView.Clip = GetRectangleWithoutCardGeometry();
				// Starts at zero height so the view visibly grows from nothing once added to the
				// card.
				PlanificationView.Height = 0.0;
				Card.AddChild(PlanificationView, 0, 0);
				DarkBackgroundView.Visibility = Visibility.Visible;
				// Pushed onto the modal adorner stack; UnflipAnimation pops it, so each flip must
				// be matched by one unflip.
				CustomAdornerDecorator.DefaultDecorator.ModalAdornerContents.Push(Container);
			});
			actionQueue.Enqueue(delegate(Action next)
			{
				WpfAnimation.AnimateDouble(0.25, DarkBackgroundView, UIElement.OpacityProperty, 0.45);
				WpfAnimation.AnimateDouble(0.25, PlanificationView, FrameworkElement.HeightProperty, Card.Height, EasingFunctions.CosineEaseInOut, next);
			});
			actionQueue.Enqueue(delegate ()
			{
				Card.HidePlanificationActivity();
				ApplicationProvider.FileCustomTrackerOutput.Print("True in FlipAnimation");
				UIThreadHandler.InteractionEnabled = true;
				callback?.Invoke();
			});
			actionQueue.Run();
		}

		/// <summary>
		/// Mirrors FlipAnimation: it fades the dim and shrinks the view, then removes the view and
		/// overlay and re-enables input.
		/// </summary>
		public void UnflipAnimation(Action callback)
		{
			ActionQueue actionQueue = new ActionQueue();
			actionQueue.Enqueue(delegate ()
			{
				ApplicationProvider.FileCustomTrackerOutput.Print("False in UnflipAnimation");
				UIThreadHandler.InteractionEnabled = false;
			});
			actionQueue.Enqueue(delegate(Action next)
			{
				WpfAnimation.AnimateDouble(0.25, DarkBackgroundView, UIElement.OpacityProperty, 0.0);
				WpfAnimation.AnimateDouble(0.25, PlanificationView, FrameworkElement.HeightProperty, 0.0, EasingFunctions.CosineEaseInOut, next);
			});
			actionQueue.Enqueue(delegate ()
			{
				DarkBackgroundView.Visibility = Visibility.Hidden;
				CustomAdornerDecorator.DefaultDecorator.ModalAdornerContents.Pop();
				Card.Children.Remove(PlanificationView);
				ApplicationProvider.FileCustomTrackerOutput.Print("True in UnflipAnimation");
				UIThreadHandler.InteractionEnabled = true;
				// The callback is handed to Unflipped subscribers rather than run here, so it runs
				// only if a subscriber invokes it.
				this.Unflipped?.Invoke(callback);
			});
			actionQueue.Run();
		}

		public void Dispose()
		{
			AutoWidthAndHeightHandler.UnbindAutoSize();
		}

		private void HandleDarkBackgroundTapped()
		{
			if (DarkAlreadyTapped)
			{
				return;
			}
			Unflip(forceFlip: false, callback: null);
		}

		public void Unflip(bool forceFlip, Action callback)
		{
			bool hasChanges = false;
			// Unless forced, the view can veto closing; the callback then runs at once, there is
			// no animation, and DarkAlreadyTapped stays false so the user can tap again.
			if (!forceFlip && !PlanificationView.CanUnflip())
			{
				callback?.Invoke();
				return;
			}
			DarkAlreadyTapped = true;
			if (FormModel.Repeat != null)
			{
				DateTimeOffset? newDueDate = PlanificationView.DueDate;
				// For a repeating form, changing the due date or repeat does not edit the model in
				// place. A standalone copy takes over, and each model's action details record the
				// other's id.
				if (FormModel.DueDate != newDueDate || !FormModel.Repeat.SafeEquals(PlanificationView.Repeat))
				{
					hasChanges = true;
					PlanificationView.ShowActivity();
					string id = FormModel.Id;
					Obberio.Models.FormModel standalone = FormModel.CreateStandalone();
					User user = ApplicationProvider.Instance.CurrentWorkspaceManager.User;
					FormModel.ActionDetails.Add(new ActionDetail
					{
						UserLinkId = user.LinkId,
						FullName = user.FullName,
						DeviceId = Licensing.DeviceId,
						DeviceName = DeviceHardware.DeviceName,
						Date = DateTimeOffset.Now,
						Type = ActionType.RepeatChanged,
						AdditionalData = PeakSerializer.Serialize(new
						{
							newFormModelId = standalone.Id
						})
					});
					standalone.ActionDetails.Add(new ActionDetail
					{
						UserLinkId = user.LinkId,
						FullName = user.FullName,
						DeviceId = Licensing.DeviceId,
						DeviceName = DeviceHardware.DeviceName,
						Date = DateTimeOffset.Now,
						Type = ActionType.RepeatChanged,
						AdditionalData = PeakSerializer.Serialize(new
						{
							oldFormModelId = id
						})
					});
					// The old model is deleted here, and the new one is only written by the
					// Park.Save further down, which runs because hasChanges is already true.
					Park.Delete(FormModel);
					FormModel = standalone;
					FormModel.DueDateAndRepeatLastModified = DateTimeOffset.Now;
					FormModel.DueDate = PlanificationView.DueDate;
					FormModel.Repeat = PlanificationView.Repeat;
					// Clearing notified users lets the reminder fire again for the new due date.
					FormModel.Reminder?.NotifiedUsers.Clear();
					if (FormModel.FormLinks.Count > 0)
					{
						// Each linked form is loaded and its link to the old id is soft-deleted. A
						// new link to the new id is added, copying name, dates and targets. A
						// missing linked form is logged and skipped. A missing back-link yields a
						// fresh link built from the new model. Any other failure is logged as an
						// error, and the loop continues with the next link.
						foreach (FormLink formLink in FormModel.FormLinks)
						{
							try
							{
								Obberio.Models.FormModel formModel;
								try
								{
									formModel = Park.Get<Obberio.Models.FormModel>(formLink.Id, true);
								}
								catch (NoSqlNotFoundException)
								{
									Park.Log("The linked formModel " + formLink.Id + " could not be found", LogLevel.Stat);
									continue;
								}
								FormLink link;
								try
								{
									FormLink oldLink = formModel.FormLinks[id];
									oldLink.IsSoftDeleted = true;
									link = new FormLink
									{
										Id = FormModel.Id,
										Name = oldLink.Name,
										FormDate = oldLink.FormDate,
										FormDateHasTime = oldLink.FormDateHasTime,
										CreatedByImportationConflict = oldLink.CreatedByImportationConflict
									};
									link.Targets.AddRange(oldLink.Targets);
								}
								catch (KeyNotFoundException)
								{
									Park.Log("The formModel " + formModel.Id + " didn't have bidirectionnal link with the old formModel " + id, LogLevel.Stat);
									link = new FormLink
									{
										Id = FormModel.Id,
										Name = FormModel.Name,
										FormDate = FormModel.FormDate,
										FormDateHasTime = FormModel.FormDateHasTime
									};
								}
								formModel.FormLinks.Add(link);
								DateTimeOffset now = DateTimeOffset.Now;
								// Records a change for the new link with every target stamped now,
								// then touches the old id's entry too.
								FormLinkChange newFormLinkChange = formModel.AddOrUpdateFormLinkChange(link.Id, now);
								link.Targets.ForEach(delegate(Target t)
								{
									newFormLinkChange.Changes.Add(t, now);
								});
								formModel.AddOrUpdateFormLinkChange(id, now);
								// Math.Max raises the version to at least 34 and never lowers a
								// higher one.
								formModel.FormModelVersion = Math.Max(34, formModel.FormModelVersion);
								Park.Save(formModel);
								Park.Log($"Updated the formLink in {formModel.Id}, old link {id} deleted and new link with id {FormModel.Id} created", LogLevel.Stat);
							}
							catch (Exception)
							{
								Park.Log("The formLink in " + formLink.Id + " had problems while being treated after a repeat modification, it might not be correctly link to the new formModel " + FormModel.Id, LogLevel.Error);
							}
						}
					}
					// The card now points at the new model id.
					Card.FormModelLite.Id = FormModel.Id;
					Park.Log($"Due date was changed on a form with repeat, current branch of document with id {id} deleted and new branch with id {FormModel.Id} created", LogLevel.Stat);
				}
			}
			else
			{
				// Non-repeating forms keep the same model; date and repeat are compared
				// separately, so adding a repeat here does not create a copy.
				DateTimeOffset? newDueDate = PlanificationView.DueDate;
				if (FormModel.DueDate != newDueDate)
				{
					hasChanges = true;
					FormModel.DueDateAndRepeatLastModified = DateTimeOffset.Now;
					FormModel.DueDate = PlanificationView.DueDate;
					FormModel.Reminder?.NotifiedUsers.Clear();
				}
				if (!FormModel.Repeat.SafeEquals(PlanificationView.Repeat))
				{
					hasChanges = true;
					FormModel.DueDateAndRepeatLastModified = DateTimeOffset.Now;
					FormModel.Repeat = PlanificationView.Repeat;
				}
			}
			// The reminder is compared for both branches, so a reminder-only edit still counts as
			// a change.
			if (!Obberio.Models.Planification.ConflictReminderEqualityComparer.Instance.Equals(FormModel.Reminder, PlanificationView.Reminder))
			{
				hasChanges = true;
				FormModel.ReminderLastModified = DateTimeOffset.Now;
				FormModel.Reminder = PlanificationView.Reminder;
			}
			if (hasChanges)
			{
				if (FormModel.Repeat is Obberio.Models.Planification.CustomRepeat customRepeat)
				{
					// Version floors: any custom repeat raises it to at least 29, and a yearly
					// custom repeat with Time of -1 raises it to at least 32.
					FormModel.FormModelVersion = Math.Max(29, FormModel.FormModelVersion);
					if (customRepeat.Unit == Obberio.Models.Planification.TimeUnit.Year && customRepeat.Time == -1)
					{
						FormModel.FormModelVersion = Math.Max(32, FormModel.FormModelVersion);
					}
				}
				PlanificationView.ShowActivity();
				// Stamps the model id with the current time in the shared block-refresh table,
				// under its lock, before saving.
				lock (ApplicationProvider.Instance.BlockRefreshFormModelLock)
				{
					ApplicationProvider.Instance.BlockRefreshFormModels[FormModel.Id] = DateTime.Now;
				}
				User user = ApplicationProvider.Instance.CurrentWorkspaceManager.User;
				FormModel.ActionDetails.Add(new ActionDetail
				{
					UserLinkId = user.LinkId,
					FullName = user.FullName,
					DeviceId = Licensing.DeviceId,
					DeviceName = DeviceHardware.DeviceName,
					Date = DateTimeOffset.Now,
					Type = ActionType.RepeatChanged
				});
				Park.Save(FormModel);
			}
			// These steps run whether or not anything changed, so the card always refreshes and
			// the view always closes.
			Card.FormModelLite.DueDate = FormModel.DueDate;
			Card.Refresh();
			FirstResponder.Current = null;
			PlanificationView.HideActivity();
			UnflipAnimation(callback);
		}
	}
}
