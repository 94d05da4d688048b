/*
 * Implements the typed side of an editor, where the value is read from and written to a bound
 * model linker rather than kept in this class. Replacing the linker moves the three event
 * subscriptions from the old linker to the new one. The linker then drives validation display, UI
 * refresh and reverting a cancelled edit. A tap builds an ActionQueue in a fixed order: focus,
 * then Tapped, then actions added by Tapping subscribers, then the popover. The queue is run at
 * the end.
 */
using Obberio.Models;
using Obberio.Models.Document;
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace UIUtilities.Editors
{
    using Alerts;
    using Ai;
    using ModelLinkers;

    public abstract class EditorBase<T> : EditorBase, IEditor<T>
    {
        /// <summary>
        /// Subscribers get the queue before it runs, so they can add their own steps to it.
        /// </summary>
        public override event Action<ActionQueue> Tapping;

        public override void OnTouchUp() { }

        /// <summary>
        /// Is called when the element (whole element not a specific subelement) is tapped
        /// </summary>
        public override void OnTapped(MouseButtonEventArgs e) => OnTapped(e, true);

        /// <summary>
        /// Passing checkReadOnly as false sends even a read-only editor down the editable path, so
        /// it gains focus and shows its popover.
        /// </summary>
        protected void OnTapped(MouseButtonEventArgs e, bool checkReadOnly)
        {
            var queue = new ActionQueue();
            // Check tap in readonly state
            if (checkReadOnly && ReadOnly)
            {
                // Read-only case: only the steps that subscribers add are queued, so the editor
                // takes no focus and shows no popover.
                Tapping.Execute(queue);
            }
            else
            {
                queue.Enqueue(() =>
                {
                    // Reading Value here throws InvalidOperationException when no linker is bound
                    // yet. InitialValue ends up holding the value as it was before this edit
                    // began.
                    InitialValue = Value;
                    BecomeFirstResponder();
                });
                queue.Enqueue(() =>
                {
                    Tapped(e);
                });
                Tapping.Execute(queue);
                // This is enqueued after Tapping is raised, so the popover step comes after every
                // subscriber step.
                queue.Enqueue(ShowPopover);
            }
            queue.Run();
        }
        protected T InitialValue { get; set; }

        #region LanguageTools-AI
        /// <summary>
        /// None of these properties has behaviour in this class. ProcessAiPrompt, AskAi and
        /// CanUseAi stay null until assigned.
        /// </summary>
        public virtual List<PromptAndDisplayQuestion> PromptAndDisplayQuestions { get; set; }
        public virtual ProcessAiPromptDelegate ProcessAiPrompt { get; set; } = null;
        public virtual AskAiDelegate AskAi { get; set; } = null;
        public virtual Func<bool> CanUseAi { get; set; }
        #endregion

        /// <summary>
        /// The link this element is bound to
        /// </summary>
        public override IModelLinker ModelLinker
        {
            get => BoundElementLinker;
            // The explicit cast throws InvalidCastException for a linker of another type. A null
            // passes the cast and is then rejected by BoundElementLinker.
            set => BoundElementLinker = (IModelLinker<T>)value;
        }

        private IModelLinker<T> _boundElementLinker;
        public IModelLinker<T> BoundElementLinker
        {
            get => _boundElementLinker;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                // Detaching from the previous linker first means that, after a swap, only the new
                // linker's events reach this editor.
                if (_boundElementLinker != null)
                {
                    _boundElementLinker.ValidateChanged -= HandleValidateChanged;
                    _boundElementLinker.NeedToRefreshValueInUI -= RefreshValueInUI;
                    _boundElementLinker.EditingCancelled -= RevertValue;
                }
                _boundElementLinker = value;
                _boundElementLinker.ValidateChanged += HandleValidateChanged;
                _boundElementLinker.NeedToRefreshValueInUI += RefreshValueInUI;
                _boundElementLinker.EditingCancelled += RevertValue;
            }
        }

        /// <summary>
        /// Gets or sets the value wrapped by this element
        /// </summary>
        public virtual T Value
        {
            get
            {
                if (BoundElementLinker == null)
                {
                    throw new InvalidOperationException("ModelLinker and BoundElementLinker cannot be null when getting the value");
                }
                return BoundElementLinker.Value;
            }
            set
            {
                if (BoundElementLinker == null)
                {
                    throw new InvalidOperationException("ModelLinker and BoundElementLinker cannot be null when setting the value");
                }
                // No field of this class holds the current value; InitialValue is only a snapshot.
                BoundElementLinker.Value = value;
                // After Dispose the UI is left untouched, but ValueChanged is still raised.
                if (!IsDispose)
                {
                    RefreshValueInUI();
                }
                OnValueChanged();
            }
        }

        public override string Id
        {
            get => base.Id;
            set => base.Id = value;
        }

        /// <summary>
        /// Handles the linker's EditingCancelled event. Writing through the Value setter means the
        /// refresh and the ValueChanged event happen as for any other write.
        /// </summary>
        private void RevertValue(T oldValue)
        {
            Value = oldValue;
        }

        /// <summary>
        /// Notifies this editor it needs to refresh itself
        /// </summary>
        public override void RefreshUI(bool animated)
        {
            base.RefreshUI(animated);
            // Re-applies the linker's current validity after the base refresh, so the indicator
            // matches the linker even if no ValidateChanged event came.
            HandleValidateChanged(BoundElementLinker.IsValid);
        }

        private void HandleValidateChanged(bool isValid)
        {
            if (LimitView == null)
            {
                return;
            }
            // ExternalValidation is copied on every call, before the indicator is shown or hidden.
            // The linked state decides how the indicator is shown.
            LimitView.ExternalValidation = BoundElementLinker.ExternalValidation;
            if (isValid)
            {
                LimitView.HideInvalidityIndicator();
            }
            else
            {
                LimitView.ShowInvalidityIndicator(ModelLinker.IsLinked);
            }
        }

        /// <summary>
        /// Gets if the this element has some value. True if value is not NULL and not empty
        /// </summary>
        public override bool HasValue() => Value != null && !string.IsNullOrEmpty(Value.ToString());

        public override void Dispose()
        {
            // Detaches the two handlers that would touch the UI, before the base class clears the
            // panel.
            if (_boundElementLinker != null)
            {
                _boundElementLinker.ValidateChanged -= HandleValidateChanged;
                _boundElementLinker.NeedToRefreshValueInUI -= RefreshValueInUI;
            }
            base.Dispose();
        }
    }
}
