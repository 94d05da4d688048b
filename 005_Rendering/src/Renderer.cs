/*
 * Turns a form model into an on-screen form and keeps the two in step while the user edits it or
 * dynamic rules act on it. Render walks the model's visual elements in order and builds fields,
 * tables, headers and labels into one root view. Each editor receives its settings and a model
 * linker once it is built, and every linker joins a composite dependency map. The lookup
 * dictionaries filled during rendering let the IDynamicOperator members and the public row methods
 * reach the right view and data later. Linker, row and signature activity is passed on to the host
 * through the public events.
 */
using System.Collections.Generic;
using System.Linq;
using UIUtilities.Editors.Models;
using UIUtilities.Fields;
using Obberio.Models;
using static Obberio.Models.Data;
using Obberio.Models.Document;
using Obberio.Models.Dynamic;
using Obberio.Models.EditorElements;
using Obberio.Models.VisualElements;
using Obberio.Rendering.Dynamic;
using Obberio.Rendering.ModelLinkers;
using Peak.Tools;
using Peak.Tools.Attachments;
using Obberio.Rendering.TargetsOperations;
using Text = Obberio.Models.EditorElements.Text;
using Time = Obberio.Models.EditorElements.Time;
using System;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;
using UIUtilities;
using UIUtilities.Editors;
using UIUtilities.Table;
using UIUtilities.Titles;
using UIUtilities.Ai;
using UIUtilities.Limit;
using UIUtilities.ModelLinkers;

namespace Obberio.Rendering
{
	/// <summary>
	/// Owns the root view and every linker it creates. It subscribes to the static FirstResponder
	/// event when it is constructed, so Dispose must be called to release that subscription.
	/// </summary>
	public class Renderer : IDisposable, IDynamicOperator
	{
		/// <summary>
		/// Passed into every field and table so that editors can ask the host to scroll the form by
		/// an offset.
		/// </summary>
		public event Action<double, Action> AddVerticalScrollOffset;
		public event Action<ILinker> LinkerValueChanged;
		public event Action<ILinker> LinkerValueChangedCancelled;
		public event Action<ILinker, string, string> LinkerValueChangedCrashed;
		public event Action<ILinker, string, string> LinkerInvalidImageName;
		public event Action<Target, Action<bool>, LimitAction, string> LimitItemTapped;
		public event Action<string, string> RowGroupAdded;
		public event Action<string, string> RowGroupRemoved;
		/// <summary>
		/// The boolean is false for rows the user adds and true for rows added by dynamic actions.
		/// </summary>
		public event Action<Guid, string, Dictionary<string,string>, bool> RowAdded;
		public event Action<Row, string, RowGroup, string, bool, bool> RowRemoved;
		public event Action<Action<string>, Action> AskForDeleteRowConfirmation;
		public event Action<string> TableFilled;
		public event Action<string> SaveErasedRows;
		public event Action<string> HandleRendererErrors;
		public event Action<bool, bool, Action<string>, Action, string> RequestPermissionToUnlockSignature;
		public event Action<Action<string>, Action> RequestPermissionToClearTable;
		public event Action<User> UserSignatureChanged;
		public event Action<string, Action> DynamicShowConfirm;
		public event Action<string> FormModelVersionUpgraded;
		public event Action<ILinker> LinkerAiDiscussionsChanged;
		public event Action<Target, bool> HandleVisualElementWasShownOrHidden;
		
		/// <summary>
		/// Every editor receives this token. OnFormClosing cancels it so that work tied to the form
		/// can stop.
		/// </summary>
		CancellationTokenSource ClosingFormCancellationTokenSource { get; set; } = new();

		/// <summary>
		/// These are static, so every renderer shares the same AI delegates. Image and text editors
		/// only receive them when their element defines prompt questions.
		/// </summary>
		public static AskAiDelegate AskAi { get; set; }
		public static Func<bool> CanUseAi { get; set; }
		/// <summary>
		/// Asked whether a table has unsaved draft rows. When it is unset, the answer is taken as
		/// false.
		/// </summary>
		public Func<string, bool> HasDraftChangesInTable { get; set; }

		FormModel FormModel { get; }
		public bool CanAddLink { get; private set; }
		bool CanSeeLinkedDocument { get; set; }
		public BuilderView RootView { get; private set; }
		public IEnumerable<ILinker> AllLinkers => LinkerMap.Linkers;
		BuilderView CurrentContainerView { get; set; }
		FormFields CurrentFormFields { get; set; }
		/// <summary>
		/// Groups each run of consecutive fields under the FormFields container that holds them, so
		/// Hide and Unhide can find the container for a field id.
		/// </summary>
		Dictionary<FormFields, List<VisualField>> AllFormFields { get; }
		Dictionary<string, FormAndVisualHeader> AllFormHeaders { get; }
		Dictionary<string, FormAndVisualLabel> AllFormLabels { get; }
		Dictionary<string, FormAndVisualTable> AllFormTables { get; }
		float ContentWidth { get; }
		/// <summary>
		/// A composite of validation, dynamic and target-operation maps. Every field, cell and
		/// title linker is registered here.
		/// </summary>
		IDependencyMap LinkerMap { get; }
		bool ReadOnly { get; }
		User User { get; }
		/// <summary>
		/// Maps a field or column id to every list-combo editor built for it. A table column gets
		/// one entry per row, which SetListIdTo and GetListKeyIdOf search by row id.
		/// </summary>
		Dictionary<string, List<EditorAndSettings>> AllListComboEditors { get; }
		IEqualizedListProvider EqualizedListProvider { get; }
		List<SignatureEditor> AllSignatureEditors { get; }
		IAttachmentManager AttachmentManager { get; }
		IAutoincrementManager AutoincrementManager { get; }
		public ILinkerFactory LinkerFactory { get; }
		/// <summary>
		/// The lazy group captures the text between each pair of braces in an AI prompt. For
		/// example, "Sum of {Weight}" yields the caption Weight.
		/// </summary>
		private readonly Regex _aiPromptRegex = new Regex(@"{(.*?)}", RegexOptions.Compiled);
		public string Language { get; set; }
		/// <summary>
		/// Stored so that SetTableFilled can translate newly filled rows with the same setting as
		/// the last Translate call.
		/// </summary>
		private bool ShouldValidateMissingTranslation { get; set; }

		private static class Constants
		{
			public const int MaxVisibleRow = 10;
			public const int RowBuffer = 1;
		}

		public Renderer(FormModel formModel, float contentWidth, User user, IEqualizedListProvider equalizedListProvider, IAttachmentManager attachmentManager, ILinkerFactory linkerFactory, bool canAddLink, bool canSeeLinkedDocument, bool readOnly)
			: this(formModel, contentWidth, user, equalizedListProvider, attachmentManager, null, linkerFactory, canAddLink, canSeeLinkedDocument, readOnly) {}
		/// <summary>
		/// The shorter overload passes null here for the autoincrement manager.
		/// </summary>
		public Renderer(FormModel formModel, float contentWidth, User user, IEqualizedListProvider equalizedListProvider, IAttachmentManager attachmentManager, IAutoincrementManager autoincrementManager, ILinkerFactory linkerFactory, bool canAddLink, bool canSeeLinkedDocument, bool readOnly)
		{
			FormModel = formModel;
			ContentWidth = contentWidth;
			// Validation, dynamic actions and target operations each keep their own map, and the
			// composite feeds every linker to all three. The dynamic map's action factory gets
			// this renderer as its IDynamicOperator.
			LinkerMap = new CompositeMap(new IDependencyMap[]
			{
				new ValidationMap(),
				new DynamicMap(new DynamicMapActionFactory(this, equalizedListProvider)),
				new TargetsOperationsMap()
			});
			CanAddLink = canAddLink;
			CanSeeLinkedDocument = canSeeLinkedDocument;
			ReadOnly = readOnly;
			User = user;
			EqualizedListProvider = equalizedListProvider;
			AttachmentManager = attachmentManager;
			AutoincrementManager = autoincrementManager;
			LinkerFactory = linkerFactory;
			AllSignatureEditors = new List<SignatureEditor>();
			AllFormTables = new Dictionary<string, FormAndVisualTable>();
			AllFormLabels = new Dictionary<string, FormAndVisualLabel>();
			AllFormHeaders = new Dictionary<string, FormAndVisualHeader>();
			AllFormFields = new Dictionary<FormFields, List<VisualField>>();
			AllListComboEditors = new Dictionary<string, List<EditorAndSettings>>();
			FirstResponder.FirstResponderChanged += HandleFirstResponderChanged;
		}
		
		/// <summary>
		/// Clears every registered linker's initial value by calling ResetInitialValue on each one.
		/// </summary>
		public void ResetAllInitialValues()
		{
			LinkerMap.Linkers.ForEach(l => l.ResetInitialValue());
		}

		/// <summary>
		/// Returns the cached root view unless resetRootView is true. On a rebuild, the four lookup
		/// dictionaries and the current field group are cleared before the elements are walked
		/// again.
		/// </summary>
		public BuilderView Render(bool validateRequirementOnRender, bool resetRootView = false)
		{
			if (!resetRootView && RootView != null)
			{
				return RootView;
			}

			AllFormTables.Clear();
			AllFormLabels.Clear();
			AllFormHeaders.Clear();
			AllFormFields.Clear();
			CurrentFormFields = null;
			RootView = CurrentContainerView = new BuilderView();

			foreach (IVisualElement visualElem in FormModel.VisualElements.Values)
			{
				RenderRecursive(visualElem);
			}

			// LoadView runs only after every element has been added. Validation runs after that,
			// so linkers created in EditorBuilt handlers during loading are included.
			RootView.LoadView();

			// Passing the negation means requirement checks are skipped when
			// validateRequirementOnRender is false.
			AllLinkers.ForEach(l => l.Validate(!validateRequirementOnRender));

			return RootView;
		}

		/// <summary>
		/// Any editor that gains focus closes the limit view that is currently open. A null
		/// responder, meaning focus was lost, leaves it open.
		/// </summary>
		private void HandleFirstResponderChanged(IResponder responder)
		{
			if (responder != null)
			{
				OpenedLimitView.CloseCurrent();
				OpenedLimitView.Current = null;
			}
		}

		/// <summary>
		/// Dispatches on the runtime type. An element of any other type is skipped without output.
		/// </summary>
		void RenderRecursive(IVisualElement visualElement)
		{
			if (visualElement is VisualField visualField)
			{
				Render(visualField);
			}
			else if (visualElement is VisualTable visualTable)
			{
				Render(visualTable);
			}
			else if (visualElement is VisualHeader visualHeader)
			{
				Render(visualHeader);
			}
			else if (visualElement is VisualLabel visualLabel)
			{
				Render(visualLabel);
			}
		}

		/// <summary>
		/// Consecutive fields share one FormFields container. Tables, headers and labels reset
		/// CurrentFormFields, so the next field after them starts a new container.
		/// </summary>
		private void Render(VisualField field)
		{
			if (CurrentFormFields == null)
			{
				CurrentFormFields = new FormFields();
				CurrentContainerView.CreateChild(CurrentFormFields);
			}
			
			var editor = field.EditorElement;

			// Each branch selects an editor type and its value type, then defers the
			// element-specific setup until the editor is built.
			if (editor is Check check)
			{
				AddField<BoolEditor, bool>(field).EditorBuilt += editor => SetupIEditor(editor, check);
			}
			else if (editor is Combo combo)
			{
				// Multi-select combos use a separate editor type, and only the single-select setup
				// adds the list warning.
				if(combo.MultiSelect)
					AddField<ComboEditorMultiSelect, ComboModel>(field).EditorBuilt += editor => SetupEditor(editor, combo);
				else
					AddField<ComboEditor, ComboModel>(field).EditorBuilt += editor => SetupEditor(editor, combo);
			}
			else if (editor is JulianDate julianDate)
			{
				AddField<JulianDateEditor, DateTimeNA>(field).EditorBuilt += editor => SetupEditor(editor, julianDate);
			}
			else if (editor is Date date)
			{
				AddField<DateEditor, DateTimeNA>(field).EditorBuilt += editor => SetupEditor(editor, date);
			}
			else if (editor is DateAndTime dateAndTime)
			{
				AddField<DateTimeEditor, DateTimeNA>(field).EditorBuilt += editor => SetupEditor(editor, dateAndTime);
			}
			else if (editor is TimeDifference timeDifference)
			{
				AddField<TimeSpanEditor, TimeSpanNA>(field).EditorBuilt += editor => SetupEditor(editor, timeDifference);
			}
			else if (editor is Numeric numeric)
			{
				AddField<FloatEditor, float?>(field).EditorBuilt += editor => SetupEditor(editor, numeric);
			}
			else if (editor is OptionButton button)
			{
				// The round editor is used only when choice texts and their translations pass the
				// length checks. Otherwise the flat editor is used. A plain State is checked only
				// on its choice texts.
				if (ChoicesLengthIsBelowThreeOrCustom(button) && ChoicesTranslationsLengthIsBelowThree(button))
				{
					AddField<StateEditorRound, string>(field).EditorBuilt += editor => SetupEditor(editor, button); 
				}
				else
				{
					AddField<StateEditorFlat, string>(field).EditorBuilt += editor => SetupEditor(editor, button);
				}
			}
			else if (editor is State state)
			{
				if (ChoicesLengthIsBelowThreeOrCustom(state))
				{
					AddField<StateEditorRound, string>(field).EditorBuilt += editor => SetupEditor(editor, state);
				}
				else
				{
					AddField<StateEditorFlat, string>(field).EditorBuilt += editor => SetupEditor(editor, state);
				}
			}
			else if (editor is Validity validity)
			{
				AddField<ValidityEditor, string>(field).EditorBuilt += editor => SetupEditor(editor, validity);
			}
			else if (editor is Result result)
			{
				AddField<MemoEditor, string>(field).EditorBuilt += editor => SetupEditor(editor, result);
			}
			else if (editor is Text text)
			{
				// The field id is copied onto the memo editor before setup.
				AddField<MemoEditor, string>(field).EditorBuilt += editor =>
				{
					editor.Id = field.Id;
					SetupEditor(editor, text);
				};
			}
			else if (editor is Time time)
			{
				AddField<TimeEditor, DateTimeNA>(field).EditorBuilt += editor => SetupEditor(editor, time);
			}
			else if (editor is ListCombo listCombo)
			{
				// The entry must exist before the editor is built, because SetupEditor for list
				// combos appends to this list through the indexer.
				AllListComboEditors[field.Id] = new List<EditorAndSettings>();
				AddField<ListComboEditor, ListComboModel>(field).EditorBuilt += editor => 
					SetupEditor(field.Id, editor, listCombo);
			}
			else if (editor is Autoincrement autoincrement)
			{
				AddField<AutoincrementEditor, string>(field).EditorBuilt += editor => SetupEditor(editor, autoincrement);
			}
			else if (editor is Signature signature)
			{
				// The caption is copied onto the editor because the signature unlock request
				// passes editor.Caption to the host.
				AddField<SignatureEditor, SignatureModel>(field).EditorBuilt += editor =>
				{
					editor.Caption = field.Caption;
					SetupEditor(editor, signature);
				};
			}
			else if (editor is Image image)
			{
				AddField<ImageEditor, string>(field).EditorBuilt += editor => SetupEditor(editor, image);
			}
			else if (editor is Chart chart)
			{
				AddField<ChartEditor, string>(field).EditorBuilt += editor => SetupEditor(editor, chart);
			}
		}

		/// <summary>
		/// Returns false when a choice text longer than three characters comes after the last
		/// choice whose key is in the listed set. Such a key sets the result back to true, but a
		/// later long choice clears it again. For example, with choices "Yes", "Pending" and then a
		/// listed key, the result is true; if the listed key comes first, the result is false.
		/// </summary>
		private bool ChoicesLengthIsBelowThreeOrCustom(State state)
		{
			bool areChoicesSmall = true;
			foreach (var choice in state.Choices.Values)
			{
				if (choice.Value.Length > 3)
				{
					areChoicesSmall = false;
				}
				//This if overrides the previous one if the state has Created/Modified/CreatedAndModified/Signature definition
				if (choice.Key == "80f08e55-9c43-4e4d-bfb3-ebddfe7c6f3d" // Created
				    || choice.Key == "7bbad075-eaae-44d8-8eed-35b912dfc3d1" // Modified
				    || choice.Key == "0d553400-2e24-4e8d-a3f9-b97ea2673962" // CreatedAndModified
				    || choice.Key == "77fa0022-0ab5-46db-8c16-b423bbb6a7a3" // Signature
				    || choice.Key == "1d690702-27eb-4216-b97f-d27d1ba84124")// InvestigationStatus
				{
					areChoicesSmall = true;
				}
			}

			return areChoicesSmall;
		}

		/// <summary>
		/// Returns false as soon as any translation of any choice is longer than three characters.
		/// Choices whose translation dictionary is null are skipped, so an element with no
		/// translations returns true.
		/// </summary>
		private bool ChoicesTranslationsLengthIsBelowThree(State state)
		{
			bool areChoicesSmall = true;
			foreach (var translations in state.ChoicesTranslations.Values)
			{
				if(translations == null)
				{
					continue;
				}
				if (translations.Values.Contains(s=>s.Length > 3))
				{
					areChoicesSmall = false;
				}
			}

			return areChoicesSmall;
		}
		
		void Render(VisualTable visualTable)
		{
			// A table ends the current field group, so any field after the table opens a new
			// group.
			CurrentFormFields = null;

			// currentTable stays null when the data has no rows for this table yet. In that case
			// the width heuristic runs without data and no rows are added.
			FormModel.Data.Tables.TryGetValue(visualTable.Id, out var currentTable);

			var widths = WidthHeuristic.ComputeColumnsWidth(visualTable, currentTable, FormModel.Data.Signatures, ContentWidth, 45);

			var modelLinkerContainer = new ModelLinkerContainer();
			// Rows can be added or deleted only when the table allows it and the renderer is not
			// read-only.
			var formTable = new FormTable(visualTable.Id, visualTable.CanAddDeleteRow && !ReadOnly, modelLinkerContainer, AddVerticalScrollOffset);
			// Runs for each row the table translates. It sets the renderer's current language on
			// every cell editor and re-checks missing-translation highlights.
			formTable.ApplyTranslation += (row, shouldValidateMissingTranslation) =>
			{
				foreach (var cell in row.RowCells)
				{
					cell.Editor.TranslatedLanguage = Language;
					switch (cell.Editor)
					{
						case ComboEditor comboEditor:
							if (comboEditor.ModelLinker is CellLinker<ComboModel> linker)
							{
								// Combo cells are validated with the language held by their own
								// linker, not with Language.
								comboEditor.ValidateIfMissingTranslations(linker.Language,
									shouldValidateMissingTranslation);
							}

							break;
						case StateEditor stateEditor:
							stateEditor.ValidateIfMissingTranslations(Language, shouldValidateMissingTranslation);
							break;
						// In C#, continue inside this switch moves to the next cell, so image
						// cells skip the linker and highlight logic below.
						case ImageEditor:
							continue;
					}

					if (cell.Editor.ModelLinker is CellLinker<string> viewLinker)
					{
						viewLinker.ResetInitialValue();
						viewLinker.Language = Language;
						// The highlight is removed when the value can be translated or when
						// validation is off. It is added only for a non-null value in a language
						// other than the default.
						if (viewLinker.CanTranslate() || !shouldValidateMissingTranslation)
						{
							cell.HighlightManager.Remove(HighlightType.MissingTranslation);
						}
						else if (viewLinker.Value != null && !Lexicon.IsNullOrDefaultLanguage(viewLinker.Language))
						{
							cell.HighlightManager.TryAdd(new Highlight(() => cell.ShowHighlight(HighlightType.MissingTranslation),
								() => cell.HideHighlight(), HighlightType.MissingTranslation));
						}
					}
				}
			};

			AllFormTables.Add(visualTable.Id, new()
			{
				FormTable = formTable,
				VisualTable = visualTable
			});
			
			foreach(var column in visualTable.Columns.Values)
			{
				// A column-level string linker is registered as an empty target, so dependencies
				// can refer to the column id before any row exists.
				var cellLinker = LinkerFactory.CreateLinker<string>(FormModel, column.Id);
				LinkerMap.AddEmptyTarget(cellLinker);
				
				if (column.EditorElement is Check)
				{
					// Every column branch passes the same id, width, caption, translations, sticky
					// flag and hidden flag. Only the editor type and its setup differ.
					formTable.AddColumn<BoolEditor>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor =>
					{
						SetupIEditor(editor, column.EditorElement);
					};
				}
				else if (column.EditorElement is Combo combo)
				{
					if (combo.MultiSelect)
						formTable.AddColumn<ComboEditorMultiSelect>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor =>
					{
						SetupEditor(editor, combo);
					};
				else
					formTable.AddColumn<ComboEditor>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor =>
					{
						SetupEditor(editor, combo);
					};
				}
				else if (column.EditorElement is JulianDate julianDate)
				{
					formTable.AddColumn<JulianDateEditor>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor =>
					{
						SetupEditor(editor, julianDate);
					};
				}
				else if (column.EditorElement is Date date)
				{
					formTable.AddColumn<DateEditor>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor =>
					{
						SetupEditor(editor, date);
					};
				}
				else if (column.EditorElement is DateAndTime dateAndTime)
				{
					formTable.AddColumn<DateTimeEditor>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor =>
					{
						SetupEditor(editor, dateAndTime);
					};
				}
				else if (column.EditorElement is TimeDifference timeDifference)
				{
					formTable.AddColumn<TimeSpanEditor>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor => 
					{
						SetupEditor(editor, timeDifference);
					};
				}
				else if (column.EditorElement is Numeric numeric)
				{
					formTable.AddColumn<FloatEditor>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor =>
					{
						SetupEditor(editor, numeric);
					};
				}
				else if (column.EditorElement is OptionButton button)
				{
					if(ChoicesLengthIsBelowThreeOrCustom(button) && ChoicesTranslationsLengthIsBelowThree(button))
					{
						formTable.AddColumn<StateEditorRound>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor =>
						{
							SetupEditor(editor, button);
						};
					}
					else
					{
						formTable.AddColumn<StateEditorFlat>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor =>
						{
							SetupEditor(editor, button);
						};
					}
				}
				else if (column.EditorElement is State state)
				{
					if (ChoicesLengthIsBelowThreeOrCustom(state))
					{
						formTable.AddColumn<StateEditorRound>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor =>
						{
							SetupEditor(editor, state);
						};
					}
					else
					{
						formTable.AddColumn<StateEditorFlat>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor =>
						{
							SetupEditor(editor, state);
						};
					}
				}
				else if (column.EditorElement is Result)
				{
					formTable.AddColumn<MemoEditor>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor =>
					{
						SetupEditor(editor, (Result) column.EditorElement);
					};
				}
				else if (column.EditorElement is Text)
				{
					formTable.AddColumn<MemoEditor>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor =>
					{
						SetupEditor(editor, (Text) column.EditorElement, visualTable.Id);
					};
				}
				else if (column.EditorElement is Time)
				{
					formTable.AddColumn<TimeEditor>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor =>
					{
						SetupEditor(editor,(Time)column.EditorElement );
					};
				}
				else if (column.EditorElement is ListCombo listCombo)
				{
					AllListComboEditors[column.Id] = new List<EditorAndSettings>();
					formTable.AddColumn<ListComboEditor>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor => 
					{
						// For row-dependent list combos, the shared settings lose their ListId
						// before setup, so a row starts without a list until SetListIdTo assigns
						// one.
						if (listCombo.IsRowDependent)
						{
							listCombo.ListId = null;
						}

						SetupEditor(column.Id, editor, listCombo);
					};
				}
				else if (column.EditorElement is Signature signature)
				{
					formTable.AddColumn<SignatureEditor>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor => 
					{
						editor.Caption = column.Caption;
						SetupEditor(editor, signature);
					};
				}
				else if(column.EditorElement is Image image)
				{
					formTable.AddColumn<ImageEditor>(column.Id, widths[column], column.Caption, column.TranslatedCaptions, column.IsSticky, column.IsHidden).EditorBuilt += editor => 
					{
						// The table id is captured so that AI prompts from this column can resolve
						// captions against the cells of the same row.
						SetupEditor(editor, image, visualTable.Id);
					};
				}
			}

			//Add rows
			if (currentTable != null)
			{
				// Rows are rebuilt from the stored data. Each one gets its linkers before its view
				// row is added.
				AddRowsRecursive(formTable, visualTable, modelLinkerContainer, currentTable.Values, 0);
			}

			//Row Removed Event by Form
			formTable.RowGroupDeleted += caption => HandleRowGroupDeleted(visualTable, caption);
			// Rows added by the user get a new GUID. CreateRow adds them to the data and builds
			// their linkers.
			formTable.AddingNewRow += () => HandleAddingNewRow(modelLinkerContainer, visualTable);
			formTable.RowDeleted += (rowIndex, reason, fromTableFiller, hadChanges) => HandleRowDeleting(modelLinkerContainer, visualTable, rowIndex, reason, fromTableFiller, hadChanges);
			formTable.AskForDeleteRowConfirmation += (reasonModalCallback, displaySimpleYesNoModalCallback) => AskForDeleteRowConfirmation?.Execute(reasonModalCallback, displaySimpleYesNoModalCallback);
			CurrentContainerView.CreateChild(formTable);
		}

		/// <summary>
		/// The first element decides whether this level holds groups or rows. Each level is
		/// expected to hold only groups or only rows, because the foreach casts every element to
		/// the type of the first. An empty level returns at once.
		/// </summary>
		void AddRowsRecursive(FormTable formTable, VisualTable visualTable, ModelLinkerContainer modelLinkerContainer, IEnumerable<IRow> rows, int depth)
		{
			var row = rows.FirstOrDefault();
			if (row == null)
			{
				return;
			}

			if (row is RowGroup)
			{
				foreach (RowGroup rowGroup in rows)
				{
					// depth++ passes the current depth and then increments it. A group that has
					// children resets it to zero before recursing into them.
					formTable.AddRowGroup(rowGroup.Caption, rowGroup.TranslatedCaptions, depth++);

					if (rowGroup.Childs.Any())
					{
						depth = 0;
					}

					AddRowsRecursive(formTable, visualTable, modelLinkerContainer, rowGroup.Childs.Values, depth);
				}
			}
			else
			{

				foreach (Row row1 in rows)
				{
					// Linkers for the row are created before the view row, so the view can bind to
					// them by index.
					AddModelLinkerOfRow(modelLinkerContainer, visualTable, row1.Id);
					formTable.AddRow();
				}
			}
		}

		void Render(VisualHeader visualHeader)
		{
			CurrentFormFields = null;
			var formHeader = new FormHeader(visualHeader.Caption, visualHeader.TranslatedCaptions)
			{
				IsHidden = visualHeader.IsHidden
			};
			CurrentContainerView.CreateChildHeader(formHeader);
			// Headers without an id are drawn but cannot be hidden, shown or targeted by linkers.
			if (visualHeader.Id != null)
			{
				AllFormHeaders.Add(visualHeader.Id, new FormAndVisualHeader { FormHeader = formHeader, VisualHeader = visualHeader });
				AddTitleLinker(visualHeader);
			}
		}

		void Render(VisualLabel visualLabel)
		{
			CurrentFormFields = null;
			var formLabel = new FormLabel(visualLabel.Caption, visualLabel.TranslatedCaptions) { IsHidden = visualLabel.IsHidden };
			CurrentContainerView.CreateChildLabel(formLabel);
			if (visualLabel.Id != null)
			{
				AllFormLabels.Add(visualLabel.Id, new FormAndVisualLabel { FormLabel = formLabel, VisualLabel = visualLabel });
				AddTitleLinker(visualLabel);
			}
		}

		/// <summary>
		/// Registers a string linker for a header or label id, so dynamic rules can target the
		/// title.
		/// </summary>
		void AddTitleLinker(IVisualElement element)
		{
			var cellLinker = LinkerFactory.CreateLinker<string>(FormModel, element.Id);
			LinkerMap.AddEmptyTarget(cellLinker);
		}

		/// <summary>
		/// Stores the language and validation flag so they can be reused when tables are filled
		/// later. It then updates every linker before translating the view.
		/// </summary>
		public void Translate(string language, bool shouldValidateMissingTranslation = false)
		{
			Language = language;
			ShouldValidateMissingTranslation = shouldValidateMissingTranslation;
			
			var fieldLinkerTranslations = new Dictionary<string, Dictionary<string, string>>();
			LinkerMap.Linkers.ForEach(linker =>
			{
				linker.Language = language;
				// Read-only text cells and option-button cells reset their initial value so that
				// it is taken again in the new language.
				if (linker is CellLinker<string> { EditorElement: Text { ReadOnly: true } or OptionButton } cellLinker)
				{
					cellLinker.ResetInitialValue();
				}
				else if (linker is FieldLinker<string> { EditorElement: Text { ReadOnly: true } } fieldLinker)
				{
					fieldLinker.ResetInitialValue();
					// Collects the translations of read-only text fields, keyed by the field's
					// current value. When two fields share a value, the first one found is kept.
					if (fieldLinker.Value != null && !fieldLinkerTranslations.ContainsKey(fieldLinker.Value))
					{
						fieldLinkerTranslations.Add(fieldLinker.Value, fieldLinker.TranslatedValues);
					}
					
				}
			});

			RootView.TranslateView(language, shouldValidateMissingTranslation, fieldLinkerTranslations);
		}

		/// <summary>
		/// Creates the field view and records the VisualField under its container. The linker is
		/// created only when the editor is built, so fields that are never built get no linker.
		/// </summary>
		IEditorBuilder<TEditor> AddField<TEditor, TValue>(VisualField field) where TEditor : EditorBase<TValue>, new()
		{
			float referenceLength = WidthHeuristic.GetEditorBestWidth(field.EditorElement, true, ContentWidth, true, out _);
			// For example, with a content width of 400 the cap is 280, so a heuristic width of 350
			// becomes 280.
			referenceLength = Math.Min(referenceLength, ContentWidth * 0.7f); // field doesn't take more than 70% of the content's width

			var editor = CurrentFormFields.Add<TEditor>(field.Id, 
				field.Caption, 
				field.TranslatedCaptions,
				field.IsHidden, 
				referenceLength, AddVerticalScrollOffset);

			if (!AllFormFields.TryGetValue(CurrentFormFields, out var visualFields))
			{
				AllFormFields.Add(CurrentFormFields, visualFields = new List<VisualField>());
			}

			visualFields.Add(field);

			// This handler is attached before the caller attaches its own setup to EditorBuilt. If
			// the handlers run in that order, ModelLinker is already set when setup code such as
			// SetupListErrorWarning reads it.
			editor.EditorBuilt += builtEditor =>
			{
				var linker = LinkerFactory.CreateLinker<TValue>(FormModel, field.EditorElement, field.Id);
				linker.ValueChanged += HandleLinkerValueChanged;
				linker.ValueChangedCancelled += HandleLinkerValueChangedCancelled;
				linker.ValueChangedCrashed += HandleLinkerValueChangedCrashed;
				linker.InvalidImageName += HandleLinkerInvalidImageName;
				linker.DynamicActionsCallback += HandleDynamicActionsCallback;
				linker.SaveErasedRows += SaveErasedRows;
				linker.AiDiscussionsChanged += HandleAiDiscussionsChanged;
				linker.LimitItemTapped += (target, callback, action, shownValue) => LimitItemTapped?.Invoke(target, callback, action, shownValue);
				linker.RequestPermissionToClearTable += (positiveCallback, negativeCallback) => RequestPermissionToClearTable(positiveCallback, negativeCallback);
				
				// The linker is attached to the editor before it is added to the map.
				builtEditor.ModelLinker = linker;
				LinkerMap.AddField(linker);
			};

			return editor;
		}

		/// <summary>
		/// Cancels the token that all editors received in SetupIEditor.
		/// </summary>
		public void OnFormClosing()
		{
			ClosingFormCancellationTokenSource.Cancel();
		}
		
		/// <summary>
		/// Replaces each {caption} in the prompt with display text taken from form data. Lookup
		/// tries, in order: the cell in the given table row, then a field with that caption, then,
		/// only when no table and no row are given, all values of a column with that caption across
		/// all tables. Captions that resolve to nothing are recorded and left unchanged.
		/// </summary>
		ProcessedAiResponse ProcessAiPrompt(string aiPrompt, string tableId = null, string rowId = null)
		{
			if (aiPrompt.IsNullOrEmpty())
			{
				return new ProcessedAiResponse{ProcessedPrompt = aiPrompt};
			}

			var processedAiResponse = new ProcessedAiResponse();
			processedAiResponse.ProcessedPrompt = _aiPromptRegex.Replace(aiPrompt, match =>
			{
				// After an image fails to load, the remaining placeholders are left unchanged.
				if (processedAiResponse.HasError)
				{
					return match.Value;
				}
				
				string caption = match.Groups[1].Value;
				if (tableId != null && rowId != null)
				{
					// rowId must be a GUID string here, because Guid.Parse throws on any other
					// format.
					if (FormModel.VisualElements.FirstOrDefault(e => e.Value is VisualTable t && t.Id == tableId).Value is VisualTable table &&
						table.Columns.FirstOrDefault(c => c.Value.Caption == caption).Value is {} column &&
						FormModel.Data[new Target(tableId, Guid.Parse(rowId), column.Id)] is {} value)
					{
						return getAiPromptValueFor(column.EditorElement, new[] { value });
					}
				}

				if (FormModel.VisualElements.FirstOrDefault(e => e.Value is VisualField f && f.Caption == caption).Value is VisualField field &&
				    FormModel.Data[new Target(field.Id)] is {} fieldValue)
				{
					return getAiPromptValueFor(field.EditorElement, new[] { fieldValue });
				}

				// With only one of tableId or rowId set, the whole-column search is skipped.
				if (tableId == null && rowId == null)
				{
					foreach (var table in FormModel.VisualElements.GetAllOf<VisualTable>())
					{
						if (table.Columns.Select(c => c.Value).FirstOrDefault(c => c.Caption == caption) is {} column &&
						    FormModel.Data.Tables.TryGetValue(table.Id, out var t))
						{
							var values = t.GetColumnValues(column.Id).ToArray();
							if (values.Length > 0)
							{
								return getAiPromptValueFor(column.EditorElement, values);
							}
						}
					}
				}

				processedAiResponse.CaptionsOfTargetsWithoutData.Add(caption);
				return match.Value;

				string getAiPromptValueFor(IEditorElement editor, IReadOnlyCollection<string> values)
				{
					if (values == null || values.Count == 0)
					{
						throw new ArgumentException("Must not be null or empty", nameof(values));
					}

					// Image values are split into file names, de-duplicated and loaded as
					// attachments. The placeholder is then removed from the prompt text, and the
					// streams travel in ExtractedImages instead.
					if (editor is Image)
					{
						foreach (var fileName in values.SelectMany(AttachmentValueHelper.SplitValues).Distinct().Where(s => !s.IsNullOrEmpty()))
						{
							string exception = null;
							var imageContentStream = AttachmentManager.Get(fileName, out exception);
							if (imageContentStream != null)
							{
								processedAiResponse.ExtractedImages.Add(imageContentStream);
							}
							else
							{
								// The attachment manager's error message is kept, and the
								// placeholder stays as written.
								processedAiResponse.Error = exception;
								return match.Value;
							}
						}
						return string.Empty;
					}
					else
					{
						// Several values are shown as a list. For example, values 3 and 5 become
						// "[ 3, 5 ]", while one value is inserted on its own.
						if (values.Count > 1)
						{
							var builder = new StringBuilder("[ ");
							builder.Append(string.Join(", ", values.Select(v => RendererDisplay.GetDisplayValueAsString(editor, v))));
							builder.Append(" ]");
							return builder.ToString();
						}
						return RendererDisplay.GetDisplayValueAsString(editor, values.First());
					}
				}
			});
			return processedAiResponse;
		}

		/// <summary>
		/// Applies the settings shared by all editor kinds. An editor is read-only when either its
		/// element or the whole renderer is read-only.
		/// </summary>
		void SetupIEditor(IEditor editor, IEditorElement settings)
		{
			editor.CanAddLink = CanAddLink;
			editor.CanSeeLinkedDocument = CanSeeLinkedDocument;
			editor.ReadOnly = settings.ReadOnly || ReadOnly;
			editor.ClosingFormCancellationToken = ClosingFormCancellationTokenSource.Token;
			if (editor.ReadOnly)
			{
				// The read-only callback runs only when it is set and the editor ended up
				// read-only.
				editor.HandleIsReadOnly?.Execute();
			}
		}

		void SetupEditor(ComboEditor editor, Combo settings)
		{
			SetupIEditor(editor, settings);

			editor.ShowNA = settings.ShowNA;
			editor.AllowCustomInput = settings.CustomInput;

			foreach (var choice in settings.Choices.Values)
			{
				// A choice with no translation entry passes null as its translation.
				settings.ChoicesTranslations.TryGetValue(choice.Key, out var choiceTranslation);
				editor.AddChoice(choice.Key, choice.Value, choiceTranslation);
			}

			// Shows a list warning when the combo fills a table from a list.
			SetupListErrorWarning(editor, settings);
		}
		
		void SetupEditor(ComboEditorMultiSelect editor, Combo settings)
		{
			SetupIEditor(editor, settings);

			editor.ShowNA = settings.ShowNA;
			editor.AllowCustomInput = settings.CustomInput;

			foreach (var choice in settings.Choices.Values)
			{
				settings.ChoicesTranslations.TryGetValue(choice.Key, out var choiceTranslation);
				editor.AddChoice(choice.Key, choice.Value, choiceTranslation);
			}
		}
		
		void SetupEditor(ChartEditor editor, Chart settings)
		{
			SetupIEditor(editor, settings);

			editor.ChartType = settings.ChartType;
			// Charts are forced read-only after the shared setup, whatever the element or renderer
			// flags say.
			editor.ReadOnly = true;
			editor.ChartEditorOpened += () =>
			{
				try
				{
					// Opening the chart resolves its linker's dependencies at that moment. A
					// RendererException is sent to the host, and false is returned.
					LinkerMap.SelfResolve((ILinker)editor.ModelLinker);
					return true;
				}
				catch (RendererException e)
				{
					HandleRendererErrors?.Execute(e.Message);
				}

				return false;
			};
		}

		void SetupEditor(ImageEditor editor, Image settings, string tableId = null)
		{
			SetupIEditor(editor, settings);

			editor.ImageManager = AttachmentManager;
			editor.MediaType = settings.MediaType;
			editor.PhotoOnly = settings.PhotoOnly;
			// AI support is wired only when the element defines prompt questions.
			if (settings.PromptAndDisplayQuestions != null)
			{
				editor.PromptAndDisplayQuestions = settings.PromptAndDisplayQuestions;
				editor.CanUseAi = CanUseAi;
				editor.AskAi = AskAi;
				editor.ProcessAiPrompt = (prompt, rowId) => ProcessAiPrompt(prompt, tableId, rowId);
			}
		}
		
		void SetupEditor(string id, ListComboEditor editor, ListCombo settings)
		{
			// Requires the entry that Render created for this id. Each built editor is appended,
			// so a table column collects one entry per row.
			AllListComboEditors[id].Add(new EditorAndSettings(editor, settings));
			
			SetupIEditor(editor, settings);

			// List combos always allow custom input, whatever the element settings say.
			editor.AllowCustomInput = true;
			SetList(editor, settings);
			
			// The table-filler warning is set up only if the editor's own list loaded without
			// error.
			if (!editor.ListHasError)
			{
				SetupListErrorWarning(editor, settings);
			}
		}
		
		void SetupEditor(AutoincrementEditor editor, Autoincrement settings)
		{
			SetupIEditor(editor, settings);

			editor.AutoincrementManager = AutoincrementManager;
			editor.AutoincrementKeyName = settings.AutoincrementKeyName;
		}

		void SetupEditor(JulianDateEditor editor, JulianDate settings)
		{
			SetupIEditor(editor, settings);

			editor.ShowNA = settings.ShowNA;
			editor.WithYear = settings.WithYear;
		}

		void SetupEditor(DateEditor editor, Date settings)
		{
			SetupIEditor(editor, settings);

			editor.ShowNA = settings.ShowNA;
		}

		void SetupEditor(DateTimeEditor editor, DateAndTime settings)
		{
			SetupIEditor(editor, settings);

			editor.ShowNA = settings.ShowNA;
		}

		void SetupEditor(TimeSpanEditor editor, TimeDifference settings)
		{
			SetupIEditor(editor, settings);

			editor.ShowNA = settings.ShowNA;
			editor.WithTime = settings.WithTime;
		}

		void SetupEditor(FloatEditor editor, Numeric settings)
		{
			SetupIEditor(editor, settings);

			editor.ShowNA = settings.ShowNA;
			editor.Format = settings.Format;
			// A null caption dictionary becomes an empty one.
			editor.TranslatedCaptions = settings.TranslatedCaptions ?? new Dictionary<string, string>();
			editor.Decimals = settings.GetNumberOfForceDecimals();
		}

		void SetupEditor(StateEditor editor, State settings)
		{
			SetupIEditor(editor, settings);
			
			editor.ShouldValidateMissingTranslation = settings.ShouldValidateMissingTranslation;
			
			// Choices are added one by one only when the editor cannot set its default states from
			// them.
			if (!editor.TrySetDefaultStates(settings.Choices.Values, settings.ChoicesTranslations))
			{
				foreach (var choice in settings.Choices.Values)
				{
					settings.ChoicesTranslations.TryGetValue(choice.Key, out var choiceTranslation);
					editor.AddState(choice.Key, choice.Value, choiceTranslation);
				}
			}
		}

		void SetupEditor(TextEditor editor, Result settings)
		{
			SetupIEditor(editor, settings);
		}

		void SetupEditor(TextEditor editor, Text settings, string tableId = null)
		{
			SetupIEditor(editor, settings);
			SetupListErrorWarning(editor, settings);

			editor.ShowNA = settings.ShowNA;
			// Any other default value type leaves the editor's default untouched.
			switch (settings.DefaultValue)
			{
				case Text.DefaultValueType.NameOfUser: 
					editor.DefaultValue = User.FullName;
					break;
				case Text.DefaultValueType.InitialsOfUser:
					editor.DefaultValue = User.GetInitials();
					break;
			}

			if(settings.PromptAndDisplayQuestions != null)
			{
				editor.PromptAndDisplayQuestions = settings.PromptAndDisplayQuestions;
				editor.AskAi = AskAi;
				editor.CanUseAi = CanUseAi;
				// The table id is captured here. The row id comes from the editor at prompt time,
				// so prompts from table cells resolve against their own row.
				editor.ProcessAiPrompt = (prompt, rowId) => ProcessAiPrompt(prompt, tableId, rowId);
			}
		}

		void SetupEditor(TimeEditor editor, Time settings)
		{
			SetupIEditor(editor, settings);

			editor.ShowNA = settings.ShowNA;
		}

		void SetupEditor(SignatureEditor editor, Signature settings)
		{
			SetupIEditor(editor, settings);

			editor.RequestPermissionToUnlockSignature += (isUserSignatureOwnerAndCanEdit, isFilledAndSavedUserSignature, positiveCallback, negativeCallback) =>
				RequestPermissionToUnlockSignature(isUserSignatureOwnerAndCanEdit, isFilledAndSavedUserSignature, positiveCallback, negativeCallback, editor.Caption);

			// Handwritten signatures are drawn on the spot. Other types use the current user's
			// stored signature and can change it.
			if (settings.Type == SignatureType.Handwritten)
			{
				editor.Handwritten = true;
			}
			else
			{
				// The prefilled signature carries the user's link id, plus the stored lines and
				// size when the user has a signature.
				editor.CurrentUserSignature = new SignatureModel();
				editor.CurrentUserSignature.UserLinkId = User.LinkId;
				editor.UserSignatureChanged += HandleUserSignatureChanged;
				// Any change to a non-handwritten signature raises the form model version to at
				// least 26. It is never lowered.
				editor.ValueChanged += HandleUpdateFormModelVersion;
				editor.Handwritten = false;
				if (User.Signature != null)
				{
					editor.CurrentUserSignature.Lines = User.Signature.Lines;
					editor.CurrentUserSignature.Size = User.Signature.Size;
				}
			}

			// Every signature editor is tracked, so a change to the user's signature reaches all
			// of them.
			AllSignatureEditors.Add(editor);
		}

		/// <summary>
		/// The id and outdated label are set even when the list cannot be found. In that case the
		/// editor keeps whatever choices it already had.
		/// </summary>
		void SetList(ListComboEditor editor, ListCombo settings)
		{
			editor.ListId = settings.ListId;
			editor.OutdatedListLabel = settings.ListId;
			// The local list is preferred, and the remote one is fetched only when the local list
			// is null.
			var list = EqualizedListProvider.GetList(settings.ListId) ?? EqualizedListProvider.GetListRemote(settings.ListId);
			if (list == null)
			{
				return;
			}
			
			editor.ListHasError = list.HasError;
			// Only list rows that have non-empty values in both the key column and the display
			// column become choices.
			foreach (var row in list.Content.Values.Where(i => i.ContainsKey(settings.ListKeyId) && i.ContainsKey(settings.ListDisplayId) && !string.IsNullOrEmpty(i[settings.ListKeyId]) && !string.IsNullOrEmpty(i[settings.ListDisplayId])))
			{
				list.Translations.TryGetValue(row[settings.ListKeyId], out var rowTranslation);
				editor.AddChoice(row[settings.ListKeyId], row[settings.ListDisplayId], rowTranslation);
			}
		}

		/// <summary>
		/// Flags the editor when the list its value selects for filling a table has errors. Only
		/// the first TableFiller in OnEditingEnded is considered, and editors without an ILinker
		/// get no warning.
		/// </summary>
		void SetupListErrorWarning(EditorBase editor, IEditorElement settings)
		{
			var filler = settings.OnEditingEnded.Values.OfType<TableFiller>().FirstOrDefault();
			if (filler == null)
			{
				return;
			}

			if (editor.ModelLinker is not ILinker linker)
			{
				return;
			}

			// The list is checked once now and again each time editing ends. The handler is
			// removed when the editor is disposed, so the linker does not keep the editor alive.
			checkFillerList();

			void handler(ILinker _, Stack<string> __, bool ___, bool ____)
			{
				checkFillerList();
			}

			linker.EditingEnded += handler;
			editor.Disposing += () => linker.EditingEnded -= handler;

			void checkFillerList()
			{
				var filledToTable = ResolveFillerList(linker, filler);
				if (filledToTable != null)
				{
					// When a list is found, the label shows the filler's prefix and the error flag
					// follows that list. When no list is found, the flag is cleared.
					editor.OutdatedListLabel = filler.ListIdPrefix;
					editor.ListHasError = filledToTable.HasError;
				}
				else
				{
					editor.ListHasError = false;
				}
			}
		}

		/// <summary>
		/// Returns the first list that exists for the prefix joined to one of the source's
		/// non-empty values. For example, prefix "P" with values "", "7" and "8" tries "P7" and
		/// then "P8". It returns null when the source has no serialized value or nothing matches.
		/// </summary>
		EqualizedList ResolveFillerList(ILinker source, TableFiller filler)
		{
			var sourceValues = source?.SerializedValue == null
				? null
				: TableFillerAction.GetListSourceValue(source);
			if (sourceValues == null)
			{
				return null;
			}

			foreach (var linkerValue in sourceValues)
			{
				if (!linkerValue.IsNullOrEmpty())
				{
					var listId = filler.ListIdPrefix + linkerValue;
					var filledToTable = EqualizedListProvider.GetList(listId) ?? EqualizedListProvider.GetListRemote(listId);
					if (filledToTable != null)
					{
						return filledToTable;
					}
				}
			}
			
			return null;
		}
		
		void HandleUpdateFormModelVersion()
		{
			FormModel.FormModelVersion = Math.Max(FormModel.FormModelVersion, 26);
		}

		/// <summary>
		/// Gives every signature editor its own copy of the new signature, or null when the
		/// signature was removed. It then stores the change on the user, stamps the modification
		/// time and source, and raises UserSignatureChanged.
		/// </summary>
		void HandleUserSignatureChanged(SignatureModel newSignature)
		{
			foreach (var signatureEditor in AllSignatureEditors)
			{
				if (newSignature == null)
				{
					signatureEditor.CurrentUserSignature = null;
				}
				else
				{
					signatureEditor.CurrentUserSignature = new SignatureModel();
					signatureEditor.CurrentUserSignature.Lines = newSignature.Lines;
					signatureEditor.CurrentUserSignature.Size = newSignature.Size;
					signatureEditor.CurrentUserSignature.UserLinkId = newSignature.UserLinkId;
				}
			}
			
			if (newSignature == null)
			{
				User.Signature = null;
			}
			else
			{
				if (User.Signature == null)
				{
					User.Signature = new User.SignatureModel();
				}

				User.Signature.Lines = newSignature.Lines;
				User.Signature.Size = newSignature.Size;
			}

			User.SignatureLastModified = DateTimeOffset.Now;
			// The user model version is raised to at least 18 and never lowered.
			User.UserModelVersion = Math.Max(User.UserModelVersion, 18);
			User.SignatureChangedByAdditionalData = "FormModelId: " + FormModel.Id;
			UserSignatureChanged?.Execute(User);
		}

		/// <summary>
		/// Builds one linker per column for the row and registers the whole row with the map only
		/// after every column has succeeded.
		/// </summary>
		void AddModelLinkerOfRow(ModelLinkerContainer modelLinkerContainer, VisualTable visualTable, Guid rowId)
		{
			var row = modelLinkerContainer.AddModelLinkerRow();
			try
			{
				foreach (var columnPair in visualTable.Columns.Values)
				{
					var linker = LinkerFactory.CreateLinker(FormModel, columnPair.EditorElement, visualTable.Id, rowId, columnPair.Id);

					linker.ValueChanged += HandleLinkerValueChanged;
					linker.InvalidImageName += HandleLinkerInvalidImageName;
					linker.ValueChangedCancelled += HandleLinkerValueChangedCancelled;
					linker.ValueChangedCrashed += HandleLinkerValueChangedCrashed;
					linker.DynamicActionsCallback += HandleDynamicActionsCallback;
					linker.AiDiscussionsChanged += HandleAiDiscussionsChanged;
					linker.LimitItemTapped += (target, callback, action, shownValue) => LimitItemTapped?.Invoke(target, callback, action, shownValue);

					row.AddModelLinker(columnPair.Id, linker);
				}
			}
			catch (Converters.ConverterException e)
			{
				// If a value cannot be converted, the half-built row is removed so the container
				// stays aligned with the rendered rows, and the exception is rethrown.
				modelLinkerContainer.RemoveLastModelLinkerRow();
				throw;
			}
			

			LinkerMap.AddCells(row);
		}

		/// <summary>
		/// The table id must belong to a rendered table. Otherwise the dictionary indexer throws
		/// KeyNotFoundException.
		/// </summary>
		public void AddNewRow(string tableId, Guid rowId)
		{
			FormTable formTable = AllFormTables[tableId].FormTable;
			CreateRow(formTable.ModelLinkerContainer, AllFormTables[tableId].VisualTable, rowId);
			formTable.AddRow();
		}

		void HandleAddingNewRow(ModelLinkerContainer modelLinkerContainer, VisualTable visualTable)
		{
			CreateRow(modelLinkerContainer, visualTable, Guid.NewGuid());
		}

		/// <summary>
		/// Creates the data table on first use. In a grouped table the row goes into the deepest
		/// last group. RowAdded is raised with empty cells and false, which marks the row as added
		/// by the user.
		/// </summary>
		void CreateRow(ModelLinkerContainer modelLinkerContainer, VisualTable visualTable, Guid rowId)
		{
			if (!FormModel.Data.Tables.TryGetValue(visualTable.Id, out var table))
			{
				table = new Table();
				FormModel.Data.Tables.Add(visualTable.Id, table);
			}
			
			var row = new Row
			{
				Id = rowId,
			};
			if (table.Count != 0 && table.First().Value is RowGroup)
			{
				var lastGroup = FindLastGroupRecursive((RowGroup)table.Last().Value);
				lastGroup.Childs.Add(row);
			}
			else
			{
				table.Add(row);
			}
			AddModelLinkerOfRow(modelLinkerContainer, visualTable, row.Id);
			var cells = new Dictionary<string, string>();
			RowAdded?.Execute(row.Id, visualTable.Id, cells, false);
		}


		/// <summary>
		/// Follows the last child down while the first child is a group, and returns the innermost
		/// group reached.
		/// </summary>
		RowGroup FindLastGroupRecursive(RowGroup rowGroup)
		{
			if (rowGroup.Childs.Count != 0)
			{
				if (rowGroup.Childs.First().Value is RowGroup child)
				{
					return FindLastGroupRecursive((RowGroup)rowGroup.Childs.Last().Value);
				}
			}
			return rowGroup;
		}

		public void DeleteRow(string tableId, Guid rowId)
		{
			FormTable formTable = AllFormTables[tableId].FormTable;
			if (FormModel.Data.Tables.TryGetValue(tableId, out var table))
			{
				// The index is taken from the flattened Rows order, which HandleRowDeleting also
				// uses with ElementAt. A row id that is not found deletes nothing.
				var rowIndex = table.Rows.IndexOf(r => r.Id == rowId);
				if(rowIndex >= 0)
					formTable.DeleteRow(rowIndex);
			}
		}

		private void HandleRowDeleting(ModelLinkerContainer modelLinkerContainer, VisualTable visualTable, int rowIndex,
			string reason, bool fromTableFiller, bool hadChanges)
		{
			Table table = FormModel.Data.Tables[visualTable.Id];
			Row deletedRow = table.Rows.ElementAt(rowIndex);
			// The parent group is copied before the row is removed, so RowRemoved receives the
			// group as it was.
			RowGroup parent = table.GetRowGroupOf(deletedRow.Id).DeepCopy();

			FormModel.Data.Tables[visualTable.Id].Remove(deletedRow);

			// A table left with no rows is removed from the data, and the form model version is
			// raised to at least 17.
			if (!FormModel.Data.Tables[visualTable.Id].Rows.Any())
			{
				FormModel.Data.Tables.Remove(visualTable.Id);
				FormModel.FormModelVersion = Math.Max(FormModel.FormModelVersion, 17);
			}

			// Cells are removed from the map before the container row at the same index is
			// dropped. The index must still match at this point.
			LinkerMap.RemoveCells(modelLinkerContainer[rowIndex]);
			modelLinkerContainer.RemoveModelLinkerRow(rowIndex);
			RowRemoved?.Execute(deletedRow, visualTable.Id, parent, reason, fromTableFiller, hadChanges);
		}

		/// <summary>
		/// A group is removed from the data only when the whole table has no rows left and the
		/// group itself has none. RowGroupRemoved is raised in every case.
		/// </summary>
		private void HandleRowGroupDeleted(VisualTable visualTable, string caption)
		{
			//Remove row group if there is no more rows
			if (FormModel.Data.Tables.TryGetValue(visualTable.Id, out var table) && !table.Rows.Any())
			{
				var rowGroup = table.GetFirstMatchingRowGroupByCaption(caption);
				if (rowGroup != null && !rowGroup.Rows.Any())
				{
					table.Remove(rowGroup);
				}
			}
			RowGroupRemoved?.Execute(visualTable.Id, caption);
		}

		void HandleLinkerValueChanged(ILinker linker)
		{
			LinkerValueChanged?.Execute(linker);
		}

		void HandleLinkerValueChangedCancelled(ILinker linker)
		{
			LinkerValueChangedCancelled?.Execute(linker);
		}

		void HandleLinkerValueChangedCrashed(ILinker linker, string value, string sourceCaption = null)
		{
			LinkerValueChangedCrashed?.Execute(linker, value, sourceCaption);
		}

		void HandleLinkerInvalidImageName(ILinker linker, string imageName, string columnName)
		{
			LinkerInvalidImageName?.Execute(linker, imageName, columnName);
		}

		void HandleDynamicActionsCallback()
		{

		}
		
		void HandleAiDiscussionsChanged(ILinker linker)
		{
			LinkerAiDiscussionsChanged?.Execute(linker);
		}

		#region Dispose
		/// <summary>
		/// Removing the static FirstResponder subscription releases the renderer. Listed host
		/// events are cleared, and the root view is disposed.
		/// </summary>
		public void Dispose()
		{
			FirstResponder.FirstResponderChanged -= HandleFirstResponderChanged;
			LinkerValueChanged = null;
			LinkerValueChangedCancelled = null;
			LimitItemTapped = null;
			RowGroupAdded = null;
			RowAdded = null;
			RowRemoved = null;
			HandleRendererErrors = null;
			RequestPermissionToUnlockSignature = null;
			UserSignatureChanged = null;
			DynamicShowConfirm = null;
			RootView.SafeDispose();
			RootView = null;
			CurrentContainerView = null;
			CurrentFormFields = null;
		}
		#endregion

		#region IDynamicOperator
		bool IDynamicOperator.HasTableChanges(string tableId)
		{
			// Returns false when no draft-change delegate is set.
			return HasDraftChangesInTable?.Execute(tableId) ?? false;
		}
		
		/// <summary>
		/// Does nothing for tables that were not rendered. The draft-change answer is passed on so
		/// that clearing can take unsaved rows into account.
		/// </summary>
		void IDynamicOperator.ClearTable(string tableId, string reason)
		{
			if (AllFormTables.ContainsKey(tableId))
			{
				var hadChanges = HasDraftChangesInTable?.Execute(tableId) ?? false;
				AllFormTables[tableId].FormTable.ClearRows(hadChanges, reason);
			}
		}

		/// <summary>
		/// Rows added by a filler are translated with the language and flag of the last Translate
		/// call before the host is told. The table id must belong to a rendered table.
		/// </summary>
		void IDynamicOperator.SetTableFilled(string tableId)
		{
			AllFormTables[tableId].FormTable.Translate(Language, ShouldValidateMissingTranslation);
			TableFilled?.Execute(tableId);
		}

		/// <summary>
		/// Returns false for tables that were not rendered. For each image column it throws
		/// InvalidCharacterException with the cell value and column caption when that cell contains
		/// characters invalid in file names. Otherwise it returns true.
		/// </summary>
		bool ValidateImageNames(string tableId, Dictionary<string, string> cells)
		{
			if (!AllFormTables.ContainsKey(tableId))
			{
				return false;
			}

			foreach (var imageColumn in AllFormTables[tableId].VisualTable.Columns.Values.Where(c => c.EditorElement is Image))
			{
				var cellValue = cells.FirstOrDefault(c =>
					c.Key == imageColumn.Id && !CharacterHelper.GetInvalidCharacterInDocumentIdAndFileNames(c.Value)
						.IsNullOrEmpty()).Value;
				if (!cellValue.IsNullOrEmpty())
				{
					throw new InvalidCharacterException(cellValue, imageColumn.Caption);
				}
			}

			return true;
		}

		void IDynamicOperator.AddRow(string tableId, Dictionary<string, string> cells, Dictionary<string, Dictionary<string, string>> cellsTranslations)
		{
			if (!ValidateImageNames(tableId, cells))
			{
				return;
			}

			if (!FormModel.Data.Tables.TryGetValue(tableId, out var table))
			{
				table = new Table();
				FormModel.Data.Tables.Add(tableId, table);
			}

			var rowAndVisualTable = AllFormTables[tableId];
			
			DynamicHelper.TranslateVisualTableToDefault(rowAndVisualTable.VisualTable, cells);

			// A table that receives rows from a dynamic action stops letting the user add or
			// delete rows.
			rowAndVisualTable.VisualTable.CanAddDeleteRow = false;
			rowAndVisualTable.FormTable.SwitchToStaticTable();

			var row = new Row();
			row.Id = Guid.NewGuid();
			row.Cells.AddRange(cells);
			if (cellsTranslations != null && cellsTranslations.Any())
			{
				// Each cell's translations are looked up by the cell's value. A value with no
				// entry gets a null translation.
				row.CellsTranslations.AddRange(cells.ToDictionary(cell => cell.Key, cell => cellsTranslations.FirstOrDefault(t => t.Key == cell.Value).Value));
			}

			// The row enters the data before its linkers are built. If conversion fails it is
			// removed again and the exception is rethrown.
			table.Add(row);
			try
			{
				AddModelLinkerOfRow(rowAndVisualTable.FormTable.ModelLinkerContainer, rowAndVisualTable.VisualTable, row.Id);
				// The cells are copied from the row after its linkers are built, and that copy is
				// what RowAdded receives.
				cells = new Dictionary<string, string>(row.Cells);
			}
			catch (Converters.ConverterException e)
			{
				table.Remove(row);
				throw;
			}

			rowAndVisualTable.FormTable.AddRow();

			RowAdded?.Execute(row.Id, tableId, cells, true);
		}

		void IDynamicOperator.AddRowGroup(string tableId, string rowGroupCaption, IList<Dictionary<string, string>> rows, int depth, Dictionary<string, Dictionary<string, string>> translationsFromList, Dictionary<string, string> translatedCaptions = null)
		{
			if (!AllFormTables.ContainsKey(tableId))
			{
				return;
			}

			if (!FormModel.Data.Tables.TryGetValue(tableId, out var table))
			{
				table = new Table();
				FormModel.Data.Tables.Add(tableId, table);
			}

			var rowGroup = new RowGroup();
			rowGroup.Id = Guid.NewGuid();
			rowGroup.Caption = rowGroupCaption;
			// Explicit translated captions win. Otherwise they are looked up in the list
			// translations by the group caption.
			rowGroup.TranslatedCaptions = translatedCaptions ?? translationsFromList?.FirstOrDefault(t => t.Key == rowGroupCaption).Value;

			var formAndVisualTable = AllFormTables[tableId];

			foreach (var row in rows)
			{
				DynamicHelper.TranslateVisualTableToDefault(formAndVisualTable.VisualTable, row);
				// The boolean result is ignored here. Invalid image names still stop the group
				// through the exception.
				ValidateImageNames(tableId, row);
				var rowFromList = new Row();
				rowFromList.Id = Guid.NewGuid();
				rowFromList.Cells.AddRange(row);
				if (translationsFromList != null && translationsFromList.Any())
				{
					rowFromList.CellsTranslations.AddRange(row.ToDictionary(cell => cell.Key,
						cell => translationsFromList.FirstOrDefault(t => t.Key == cell.Value).Value));
				}

				rowGroup.Childs.Add(rowFromList);
			}

			// The group enters the data and the view before any row linkers exist. If a row fails
			// to convert, the group is removed from the data and the exception is rethrown.
			table.Add(rowGroup);
			formAndVisualTable.FormTable.AddRowGroup(rowGroup.Caption, rowGroup.TranslatedCaptions, depth);
			RowGroupAdded?.Execute(tableId, rowGroup.Caption);
			try
			{
				for (int i = 0; i < rows.Count(); i++)
				{
					AddModelLinkerOfRow(formAndVisualTable.FormTable.ModelLinkerContainer,
						formAndVisualTable.VisualTable, rowGroup.Childs[i].Id);
					formAndVisualTable.FormTable.AddRow();

					// RowAdded receives the original cell dictionary for each row, flagged as
					// dynamic.
					RowAdded?.Execute(rowGroup.Childs[i].Id, tableId, rows[i], true);
				}
			}
			catch (Converters.ConverterException e)
			{
				table.Remove(rowGroup);
				throw;
			}

		}

		void IDynamicOperator.Validate(string targetId)
		{
			// Validates every linker whose id equals the target id.
			AllLinkers.ForEach(l =>
			{
				if (l.Id == targetId)
				{
					l.Validate();
				}
			});
		}

		void IDynamicOperator.Hide(Target target)
		{
			// Only the first table containing a column with this id is collapsed. Fields in every
			// container with that id are collapsed, along with any label or header.
			foreach(var visualTable in AllFormTables)
			{
				var formAndVisualTable = visualTable.Value;

				var column = formAndVisualTable.VisualTable.Columns.FirstOrDefault(c => c.Value.Id == target.Id).Value;
				if (column != null)
				{
					formAndVisualTable.FormTable.CollapseColumn(target.Id, false);
					column.IsHidden = true;
					break;
				}
			}

			foreach (var visualField in AllFormFields.Where(kvp => kvp.Value.Contains(f => f.Id == target.Id)))
			{
				visualField.Key.CollapseField(target.Id);
				visualField.Value.First(f => f.Id == target.Id).IsHidden = true;
			}

			if (AllFormLabels.TryGetValue(target.Id, out var formAndVisualLabel))
			{
				formAndVisualLabel.FormLabel.IsHidden = true;
				formAndVisualLabel.VisualLabel.IsHidden = true;
			}

			if (AllFormHeaders.TryGetValue(target.Id, out var formAndVisualHeader))
			{
				formAndVisualHeader.FormHeader.IsHidden = true;
				formAndVisualHeader.VisualHeader.IsHidden = true;
			}

			HandleVisualElementWasShownOrHidden?.Execute(target, true);
		}

		/// <summary>
		/// Mirrors Hide. For table columns, the hidden flag is cleared before the column is
		/// expanded.
		/// </summary>
		void IDynamicOperator.Unhide(Target target)
		{
			foreach (var visualTable in AllFormTables)
			{
				var formAndVisualTable = visualTable.Value;

				var column = formAndVisualTable.VisualTable.Columns.FirstOrDefault(c => c.Value.Id == target.Id).Value;
				if (column != null)
				{
					column.IsHidden = false;
					formAndVisualTable.FormTable.ExpandColumn(target.Id, false);
					break;
				}
			}

			foreach (var visualField in AllFormFields.Where(kvp => kvp.Value.Contains(f => f.Id == target.Id)))
			{
				visualField.Key.ExpandField(target.Id);
				visualField.Value.First(f => f.Id == target.Id).IsHidden = false;
			}

			if (AllFormLabels.TryGetValue(target.Id, out var formAndVisualLabel))
			{
				formAndVisualLabel.FormLabel.IsHidden = false;
				formAndVisualLabel.VisualLabel.IsHidden = false;
			}

			if (AllFormHeaders.TryGetValue(target.Id, out var formAndVisualHeader))
			{
				formAndVisualHeader.FormHeader.IsHidden = false;
				formAndVisualHeader.VisualHeader.IsHidden = false;
			}


			HandleVisualElementWasShownOrHidden?.Execute(target, false);
		}

		void IDynamicOperator.SetListIdTo(string targetId, string listId)
		{
            // The target id may carry a row id. It is split here into the column id and an
            // optional row id.
            string rowId = null;
            (targetId, rowId) = ValueChangerFromComboAction.GetColumnAndRowId(targetId);
            
			if (AllListComboEditors.ContainsKey(targetId))
			{
				foreach (var editorAndSettings in AllListComboEditors[targetId])
				{
                    // Without a row id every editor of the column gets the new list. With a row id
                    // only the editor for that row does. Its choices are cleared before SetList
                    // refills them.
                    if (rowId == null || rowId == editorAndSettings.Editor.RowId)
                    {
                        editorAndSettings.Editor.ClearChoices();
                        editorAndSettings.Settings.ListId = listId;
                        SetList(editorAndSettings.Editor, editorAndSettings.Settings);
                    }
				}
			}
		}

		/// <summary>
		/// Returns the list key column for the target's column, or null when no list combo is
		/// registered under it. First throws InvalidOperationException when no editor matches the
		/// row, or when none has been built yet.
		/// </summary>
		string IDynamicOperator.GetListKeyIdOf(string targetId)
		{
			string rowId = null;
			(targetId, rowId) = ValueChangerFromComboAction.GetColumnAndRowId(targetId);

			if (AllListComboEditors.ContainsKey(targetId))
			{
				var visualField = AllListComboEditors[targetId];
				if (rowId != null)
				{
					return visualField.First(e => e.Editor.RowId == rowId).Settings.ListKeyId;
				}

				return AllListComboEditors[targetId].First().Settings.ListKeyId;
			}

			return null;
		}

		void IDynamicOperator.ShowConfirm(string message, Action confirmAction)
		{
			DynamicShowConfirm?.Execute(message, confirmAction);
		}

		void IDynamicOperator.UpgradeFormModelVersion(string formModelVersionToSave)
		{
			FormModelVersionUpgraded?.Execute(formModelVersionToSave);
		}
		#endregion

		/// <summary>
		/// Pairs a list-combo editor with its settings, so the list can be reloaded when a dynamic
		/// action changes its id.
		/// </summary>
		class EditorAndSettings
		{
			public EditorAndSettings(ListComboEditor editor, ListCombo settings)
			{
				Editor = editor;
				Settings = settings;
			}

			public ListComboEditor Editor { get; }
			public ListCombo Settings { get; }
		}
		
		/// <summary>
		/// Pairs a table's view with its model element, so row, clear and hide operations can
		/// update both.
		/// </summary>
		class FormAndVisualTable
		{
			public FormTable FormTable { get; set; }
			public VisualTable VisualTable { get; set; }
		}

		/// <summary>
		/// Pairs a label's view with its model element, so Hide and Unhide set the hidden flag on
		/// both.
		/// </summary>
		class FormAndVisualLabel
		{
			public FormLabel FormLabel { get; set; }
			public VisualLabel VisualLabel { get; set; }
		}

		/// <summary>
		/// Pairs a header's view with its model element, so Hide and Unhide set the hidden flag on
		/// both.
		/// </summary>
		class FormAndVisualHeader
		{
			public FormHeader FormHeader { get; set; }
			public VisualHeader VisualHeader { get; set; }
		}
	}
}
