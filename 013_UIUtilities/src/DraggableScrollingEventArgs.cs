/*
 * Carries the IsHandled flag a listener sets when it claims a perpendicular drag.
 */
using System;

namespace UIUtilities {

    
    public class DraggableScrollingEventArgs : EventArgs {
        
        
        public bool IsHandled { get; set; }
    }
}
