/*
 * Base for linkers that bind one target in a FormModel to an editor as a typed value T. Subclasses
 * supply storage through GetStringValue, SetStringValue, GetTarget and AiDiscussionList. This
 * class converts between the stored string and T with ConverterManager and caches the result. It
 * records the first value read as the initial value and the value at the last end of editing.
 * Setting Value writes the string, revalidates and raises ValueChanged or ValueChangedCancelled;
 * OnEditingEnded and RefreshValue raise EditingEnded with a stack of target ids, which lets
 * listeners propagate dependent updates without looping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peak.Tools;
using Obberio.Models;
using Obberio.Models.EditorElements;
using Obberio.Rendering.Converters;
using UIUtilities.Editors.Models;
using UIUtilities.Limit;
using UIUtilities.ModelLinkers;

namespace Obberio.Rendering.ModelLinkers
{
	public abstract partial class Linker<T> : ILinker, IModelLinker<T>
	{
		private string _language;

		public abstract string Id { get; }

		protected abstract List<AiDiscussion> AiDiscussionList { get; set; }

		protected abstract string GetStringValue();

		protected abstract void SetStringValue(string value);

		public abstract Target GetTarget();

		public Linker(FormModel model, IEditorElement editorElement) : this(model, editorElement, null)
		{
		}

		public Linker(FormModel model, IEditorElement editorElement, string rowId)
		{
			Type typeT = typeof(T);
			// Any Nullable<> passes because the check compares only the generic type name, which
			// every Nullable shares; other types must implement IEquatable<T>.
			if (!typeof(IEquatable<T>).IsAssignableFrom(typeT) && typeT.Name != typeof(double?).Name)
				throw new InvalidOperationException("The T should implement IEquatable<T> or be a Nullable object.");

			this.Model = model;
			this.EditorElement = editorElement;
			this.RowId = rowId;
			this.IsValid = true;
		}

		public event Action<ILinker> ValueChanged;

		public event Action<ILinker> ValueChangedCancelled;

		public event Action<ILinker, string, string> ValueChangedCrashed;

		public event Action<ILinker, string, string> InvalidImageName;

		public event Action<T> EditingCancelled;

		public event Action<Target, Action<bool>, LimitAction, string> LimitItemTapped;

		public event Action<ILinker, Stack<string>, bool, bool> EditingEnded;

		public event Action<ILinker> AiDiscussionsChanged;

		public event Action<bool> ValidateChanged;

		public event Action<bool> NeedToRefreshValueInUI;

		public Action<string> SaveErasedRows { get; set; }

		public Action DynamicActionsCallback { get; set; }

		public Action<Action<string>, Action> RequestPermissionToClearTable { get; set; }

		public FormModel Model { get; }

		public IEditorElement EditorElement { get; protected set; }

		private bool ValueIsCached { get; set; }

		private T CachedValue { get; set; }

		/// <summary>
		/// InitialValue is set once per load by SetInitialValue and decides whether an edit counts
		/// as reverted.
		/// </summary>
		private bool IsInitialValueSet { get; set; }

		private T InitialValue { get; set; }

		/// <summary>
		/// LastEndEditingValue is the value at the last EditingEnded; OnEditingEnded compares
		/// against it to skip unchanged edits, and SnapshotValue and RestoreToSnapshotValue save
		/// and restore it.
		/// </summary>
		private bool IsLastEndEditingValueSet { get; set; }

		private T LastEndEditingValue { get; set; }

		private T SnapshottedValue { get; set; }

		/// <summary>
		/// Set during OnEditingEnded, so a nested call from an EditingEnded listener returns at
		/// once.
		/// </summary>
		private bool IsValueChanging { get; set; }

		private bool IsBeingApplied { get; set; }

		private bool ShouldTriggerEditingEndedOnSameValue { get; set; }

		private bool IsInitialValueInvalid { get; set; }

		public bool IsValid { get; private set; }

		public bool ExternalValidation { get; private set; }

		public bool IsLinked => Validator.Instance.IsLinked(this.Model, this.GetTarget());

		public string RowId { get; private set; }

		public virtual bool IsTargetValid => true;

		public IReadOnlyCollection<AiDiscussion> AiDiscussions
		{
			get => this.AiDiscussionList;
			set
			{
				// ToList builds a new list, so this reference comparison returns early only when
				// both the stored list and the new value are null.
				if (this.AiDiscussionList == (value != null ? value.ToList() : null))
					return;

				this.AiDiscussionList = value != null ? value.ToList() : null;

				this.TriggerAiDiscussionsChanged();
			}
		}

		public bool IsAiValid
		{
			get
			{
				var ais = this.AiDiscussionList;
				if (ais == null)
					return false;

				// An empty list yields true, since All holds when there are no elements.
				return ais.All(ai => ai.IsResponseValid);
			}
		}

		public bool HasAiFlagged
		{
			get
			{
				var ais = this.AiDiscussionList;
				if (ais == null)
					return false;

				return ais.Any(ai => ai.IsPromptFlagged);
			}
		}

		public bool HasAiError
		{
			get
			{
				var ais = this.AiDiscussionList;
				if (ais == null)
					return false;

				return ais.Any(ai => ai.HasError);
			}
		}

		public bool HasAiDiscussion => this.AiDiscussionList != null;

		public string SerializedValue
		{
			get
			{
				return ConverterManager.Convert<T>(this.Value);
			}
			set
			{
				try
				{
					this.Value = ConverterManager.Convert<T>(this.GetSerializedValue(value));
				}
				// Better to log as a ConverterException with more info.
				catch (ConverterException ex)
				{
					ex.Context.Add("EditorNewValue", value);
					ex.Context.Add("EditorTarget", Target.Convert(this.GetTarget()));
					throw;
				}
			}
		}

		public virtual Dictionary<string, string> TranslatedValues
		{
			get;
			set;
		}

		public string Language
		{
			get
			{
				return this._language;
			}
			set
			{
				this._language = value;
				// Changing the language refreshes the UI, but the cached Value stays until
				// ResetInitialValue.
				this.NeedToRefreshValueInUI.Execute(false);
			}
		}

		public T Value
		{
			get
			{
				if (this.ValueIsCached)
					return this.CachedValue;

				var stringValue = this.GetStringValue();
				// Cell linkers need the full table, row and column target to find the caption;
				// other linkers use their id alone.
				Target target = this switch
				{
					CellLinker<T> cellLinker => new Target(cellLinker.TableId, new Guid(cellLinker.RowId), cellLinker.Id),
					_ => new Target(this.Id)
				};

				string caption = this.Model.VisualElements.CaptionOf(target);
				T value = this.GetValue(stringValue, caption);

				// True when stored text exists but GetValue produced null; the setter then treats
				// a return to that initial value as a real change.
				this.IsInitialValueInvalid = stringValue != null && value == null;
				this.SetInitialValue(value);

				this.ValueIsCached = true;
				return this.CachedValue = value;
			}

			set
			{
				// Force value caching
				if (!this.ValueIsCached)
					_ = this.Value;

				if (this.CachedValue.SafeEquals(value))
					return;

				this.CachedValue = value;
				var newSerializedValue = ConverterManager.Convert(value);
				this.SetStringValue(newSerializedValue);

				// Handle validity
				this.Validate();

				// Example: a field loaded as 5 and edited to 6 raises ValueChanged; editing it
				// back to 5 raises ValueChangedCancelled because 5 matches the initial value.
				if (this.InitialValue.SafeEquals(value) && !this.IsInitialValueInvalid)
				{
					this.ValueChangedCancelled.Execute(this);
					return;
				}

				this.ValueChanged.Execute(this);
			}
		}

		public void ResetValidity()
		{
			this.IsValid = true;
		}

		protected void RefreshAiValidation()
		{
			this.NeedToRefreshValueInUI.Execute(false);
		}

		public void TriggerAiDiscussionsChanged()
		{
			this.AiDiscussionsChanged.Execute(this);
			this.RefreshAiValidation();
		}

		public bool Validate()
		{
			return this.Validate(false);
		}

		public bool Validate(bool ignoreRequirementOnHimself)
		{
			return this.Validate(ignoreRequirementOnHimself, false);
		}

		public bool Validate(bool ignoreRequirementOnHimself, bool forceRefreshValidation)
		{
			var newValidity = Validator.Instance.IsValid(this.Model, this.GetTarget(), this.EditorElement, ignoreRequirementOnHimself);
			// A linked target is always recorded as invalid in IsValid, but the method still
			// returns the validator's own result.
			this.OnValidateChanged(!this.IsLinked && newValidity, forceRefreshValidation);

			return newValidity;
		}

		private void OnValidateChanged(bool isValid, bool forceRefreshValidation)
		{
			// Listeners hear only real changes unless forceRefreshValidation is set.
			if (!forceRefreshValidation && this.IsValid == isValid)
				return;

			this.ExternalValidation = this.EditorElement!=null ? this.EditorElement.ExternalValidation : false;

			this.IsValid = isValid;
			this.ValidateChanged.Execute(this.IsValid);
		}

		public void OnLimitItemTapped(Action<bool> callback, LimitAction action, string shownValue)
		{
			this.LimitItemTapped.Execute(this.GetTarget(), callback, action, shownValue);
		}

		public void OnEditingEnded(bool shouldOnlyTriggerRowDependentLinkers)
		{
			// Returns when no value has been recorded yet or when already inside this method. It
			// also returns when the value equals the last one and neither a same-value trigger nor
			// a row-dependent-only run is requested; while a linker is being applied, an unchanged
			// value always returns.
			if (!this.IsLastEndEditingValueSet || IsValueChanging || (this.LastEndEditingValue.SafeEquals(this.Value) && ((!this.ShouldTriggerEditingEndedOnSameValue && !shouldOnlyTriggerRowDependentLinkers) || this.IsBeingApplied)))
				return;

			this.IsValueChanging = true;

			var target = this is CellLinker<T> cellLinker ? Target.Convert(cellLinker.GetTarget()) : this.Id;

			var linkerStack = new Stack<string>();
			// The stack starts with this target's id, table-qualified for cells, so linkers
			// reached through the event can tell it was already visited.
			linkerStack.Push(target);
			var shouldOnlyTriggerVisualDynamics = false;

			this.EditingEnded.Execute(this, linkerStack, shouldOnlyTriggerRowDependentLinkers, shouldOnlyTriggerVisualDynamics);
			this.LastEndEditingValue = this.Value;
			this.IsValueChanging = false;
		}

		public void RefreshValue(Stack<string> linkerStack, bool shouldOnlyTriggerRowDependentLinkers = false, bool shouldOnlyTriggerVisualDynamics = false)
		{
			this.NeedToRefreshValueInUI.Execute(true);
			var target = this is CellLinker<T> cellLinker ? Target.Convert(cellLinker.GetTarget()) : this.Id;
			// Either the target is already on the stack, which means a cycle was reached, or only
			// visual dynamics were requested; in both cases only visual dynamics run and
			// propagation stops here.
			if (linkerStack.Contains(target) || shouldOnlyTriggerVisualDynamics)
			{
				shouldOnlyTriggerVisualDynamics = true;
				this.EditingEnded.Execute(this, linkerStack, shouldOnlyTriggerRowDependentLinkers, shouldOnlyTriggerVisualDynamics);
				return;
			}

			linkerStack.Push(target);

			// The values are compared as strings. A difference arms
			// ShouldTriggerEditingEndedOnSameValue, which lets the next OnEditingEnded fire even
			// though LastEndEditingValue is updated below; IsLinkerTriggered disarms it.
			if (this.LastEndEditingValue?.ToString() != this.Value?.ToString())
				this.ShouldTriggerEditingEndedOnSameValue = true;

			this.LastEndEditingValue = this.Value;
			this.EditingEnded.Execute(this, linkerStack, shouldOnlyTriggerRowDependentLinkers, shouldOnlyTriggerVisualDynamics);

			// Popping keeps pushes and pops balanced, so the caller's stack is unchanged on
			// return.
			linkerStack.Pop();
		}

		public void ResetInitialValue()
		{
			// Makes the next Value read reload from storage and record a new InitialValue;
			// LastEndEditingValue keeps its flag and is not replaced.
			this.ValueIsCached = false;
			this.IsInitialValueSet = false;
		}

		public void IsLinkerTriggered()
		{
			this.ShouldTriggerEditingEndedOnSameValue = false;
		}

		public void StartApplyingLinker()
		{
			this.IsBeingApplied = true;
		}

		public void StopApplyingLinker()
		{
			this.IsBeingApplied = false;
		}

		public void SnapshotValue()
		{
			this.SnapshottedValue = this.LastEndEditingValue;
		}

		public void RestoreToSnapshotValue()
		{
			this.LastEndEditingValue = this.SnapshottedValue;
			this.EditingCancelled.Execute(this.SnapshottedValue);
		}

		public void HandleValueChangedCrashed(string value, string sourceCaption = null)
		{
			this.ValueChangedCrashed.Execute(this, value, sourceCaption);
		}

		public void HandleInvalidImageName(string imageName, string columnName)
		{
			this.InvalidImageName.Execute(this, imageName, columnName);
		}

		public void RevertValue()
		{
			this.EditingCancelled.Execute(this.LastEndEditingValue);
		}

		private void SetInitialValue(T value)
		{
			if (!this.IsInitialValueSet)
			{
				this.InitialValue = value;
				this.IsInitialValueSet = true;
			}

			if (!this.IsLastEndEditingValueSet)
			{
				this.LastEndEditingValue = value;
				this.IsLastEndEditingValueSet = true;
			}
		}

		/// <summary>
		/// Prevent the serialized value from being invalid in some cases for Combo.
		/// </summary>
		private string GetSerializedValue(string value)
		{
			if (this.EditorElement is Combo comboEditor)
			{
				try
				{
					// Text that already converts to T is kept as it is; only text that fails to
					// convert is mapped through the combo choices.
					ConverterManager.Convert<T>(value);
					return value;
				}
				catch (ConverterException) 
				{
				}

				return ConverterManager.Convert(this.CreateComboModelIfValid(value, comboEditor));
			}

			return value;
		}

		private ComboModel CreateComboModelIfValid(string value, Combo comboEditor)
		{
			ComboModel comboModel = null;
			// Takes the Key of the first choice whose Value.Value equals the text.
			var valueName = comboEditor.Choices.FirstOrDefault(c => c.Value.Value == value).Value.Key;

			// Unmatched text becomes a custom-input ComboModel when the combo allows it, a matched
			// choice becomes a one-key selection, and otherwise null is converted.
			if (string.IsNullOrEmpty(valueName) && comboEditor.CustomInput)
				comboModel = new ComboModel(value);
			else if (!string.IsNullOrEmpty(valueName))
				comboModel = new ComboModel(new[] { valueName });

			return comboModel;
		}
	}
}
