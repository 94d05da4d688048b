/*
 * Declares the contract for a linker that binds a FormModel field or table cell to an editor
 * element. It exposes a serialized value, validation, reset and snapshot of values, and events for
 * changes, cancellations, crashes, bad image names, limit taps and AI discussions. Refreshes carry
 * a stack of strings, the same type resolvers receive.
 */
using System;
using System.Collections.Generic;
using UIUtilities.Limit;
using UIUtilities.ModelLinkers;
using Obberio.Models;
using Obberio.Models.EditorElements;

namespace Obberio.Rendering.ModelLinkers;

public interface ILinker : IModelLinker
{
	#region Events
	public event Action<ILinker> ValueChanged;
	public event Action<ILinker> ValueChangedCancelled;
	public event Action<ILinker, string, string> ValueChangedCrashed;
	public event Action<ILinker, string, string> InvalidImageName;
	public event Action<Target, Action<bool>, LimitAction, string> LimitItemTapped;
	/// <summary>
	/// Fires after the end of an editing session.
	/// </summary>
	public event Action<ILinker, Stack<string>, bool, bool> EditingEnded;
	public event Action<ILinker> AiDiscussionsChanged;
	#endregion

	public Action<string> SaveErasedRows { get; set; }
	public Action DynamicActionsCallback { get; set; }
	public Action<Action<string>, Action> RequestPermissionToClearTable { get; set; }
	public IEditorElement EditorElement { get; }
	public string Id { get; }
	public string Language { get; set; }
	/// <summary>
	/// Redeclared with new, hiding the IModelLinker member of the same name and requiring both a
	/// getter and a setter here.
	/// </summary>
	new public string SerializedValue { get; set; }
	public FormModel Model { get; }
	public Dictionary<string, string> TranslatedValues { get; set; }

	new public bool Validate();
	new public bool Validate(bool ignoreRequirementOnHimself);
	public bool Validate(bool ignoreRequirementOnHimself, bool forceRefreshValidation);
	public Target GetTarget();
	/// <summary>
	/// Both optional flags default to false, so a plain call refreshes without either restriction.
	/// </summary>
	public void RefreshValue(Stack<string> linkerStack, bool shouldOnlyTriggerRowDependentLinkers = false, bool shouldOnlyTriggerVisualDynamics = false);
	public void ResetInitialValue();
	public void SnapshotValue();
	public void RestoreToSnapshotValue();
	public void HandleValueChangedCrashed(string value, string sourceCaption = null);
	public void HandleInvalidImageName(string imageName, string columnName);

	public void StartApplyingLinker();
	public void StopApplyingLinker();
	public void IsLinkerTriggered();
	public void ResetValidity();
	public void TriggerAiDiscussionsChanged();
}
