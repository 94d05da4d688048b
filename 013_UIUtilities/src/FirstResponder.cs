using System;
using Peak.Tools;

namespace UIUtilities {

    /// <summary>
    /// Represents the user interface control that is currently responding to interaction and updates
    /// from the user and is ready to accept some form of messages like updating the UI or manipulating values.
    /// </summary>
    public static class FirstResponder {
        public static event Action<IResponder> FirstResponderChanged;
        private static IResponder _editorFirstResponder;
        
        public static IResponder Current {
            get => _editorFirstResponder;
            set {
                // The previous responder resigns before it is replaced. This happens, and the
                // event is raised, even when the same responder is assigned again.
                _editorFirstResponder?.OnResign(true);
                _editorFirstResponder = value;
                FirstResponderChanged.Execute(value);
            }
        }
    
    }
}
