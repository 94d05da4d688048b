/*
 * Wraps a child element and attaches two adorners to it, one for modal content and one for popover
 * content, each fed by its own stack so that pushed elements overlay the child and popping brings
 * back the one pushed before. The private constructor leaves DefaultDecorator as the single shared
 * instance. Setting Child rebuilds both adorners and their contents objects, so anything pushed
 * before is dropped, and callers must read ModalAdornerContents and PopoverAdornerContents again
 * after Child changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Peak.Tools;

namespace UIUtilities {
    
    /// <summary>
    /// Contains properties and methods for tracking and utilizing the current adorner decorator and
    /// managing decorator adorner contents. Note this class exists because the .NET framework can 
    /// only use AdornerDecorators with AdornerLayers that are both attached to the visual tree.
    /// </summary>
    public class CustomAdornerDecorator : AdornerDecorator {
        
        
        private CustomAdornerDecorator() { }

        public static CustomAdornerDecorator DefaultDecorator { get; } = new CustomAdornerDecorator();
        /// <summary>
        /// Stays null until Child is first set, so Push and Pop are only reachable after that.
        /// </summary>
        public IAdornerContents ModalAdornerContents { get; private set; }
        public IAdornerContents PopoverAdornerContents { get; private set; }
        private CustomAdorner ModalAdorner { get; set; }
        private CustomAdorner PopoverAdorner { get; set; }
        
        public override UIElement Child {
            
            get => base.Child;
            
            set {
                if (base.Child != null) {
                    // Removes every adorner on the old child from the layer, not only the two this
                    // class added; GetAdorners returns null when there are none, hence the
                    // conditional call.
                    base.AdornerLayer.GetAdorners(base.Child)?.ForEach(adorner => base.AdornerLayer.Remove(adorner));
                }
                
                base.Child = value;
                
                // The value must not be null here, because the Adorner base constructor throws for
                // a null element, and by then base.Child has already been replaced.
                ModalAdorner = new CustomAdorner(value);
                ModalAdornerContents = new AdornerContents(ModalAdorner);
                base.AdornerLayer.Add(ModalAdorner);
                
                // The popover adorner is added to the layer after the modal one and wraps the same
                // child.
                PopoverAdorner = new CustomAdorner(value);
                PopoverAdornerContents = new AdornerContents(PopoverAdorner);
                base.AdornerLayer.Add(PopoverAdorner);
            }
        }
        
        /// <summary>
        /// Gives callers push and pop access only, so the adorner itself stays hidden inside the
        /// decorator.
        /// </summary>
        public interface IAdornerContents {
            void Push(UIElement value);
            void Pop();
        }

        private class AdornerContents : IAdornerContents {
            private CustomAdorner Adorner { get; }
            private Stack<UIElement> ContentStack { get; }
            
            
            internal AdornerContents(CustomAdorner adorner) {
                Adorner = adorner;
                ContentStack = new Stack<UIElement>();
            }

            /// <summary>
            /// The pushed element is shown at once and covers whatever was shown before it.
            /// </summary>
            public void Push(UIElement value) {
                ContentStack.Push(value);
                Adorner.Content = value;
            }

            /// <summary>
            /// Popping an empty stack only clears the content and does not throw. Example: push A,
            /// push B, then pop shows A, the next pop shows nothing, and a third pop does the same.
            /// </summary>
            public void Pop() {
                if (ContentStack.Count == 0) {
                    Adorner.Content = null;
                    return;
                }
                
                ContentStack.Pop();
                Adorner.Content = ContentStack.Count > 0 ? ContentStack.Peek() : null;
            }
        }
        
        /// <summary>
        /// Hosts one ContentPresenter as its only visual child, which is what lets pushed content
        /// render and take part in hit testing.
        /// </summary>
        private class CustomAdorner : Adorner {
            
            
            private VisualCollection VisualChildren { get; }
            private ContentPresenter ContentPresenter { get; }
            protected override int VisualChildrenCount => VisualChildren.Count;
            
            public object Content {
                get => ContentPresenter.Content;
                set => ContentPresenter.Content = value;
            }
            
            
            internal CustomAdorner(UIElement element) : base(element) {
                // Building the collection with this adorner as its parent makes the presenter a
                // visual child of the adorner.
                VisualChildren = new VisualCollection(this);
                ContentPresenter = new ContentPresenter();
                VisualChildren.Add(ContentPresenter);
            }
            
            /// <summary>
            /// Measures the content, then pins the presenter to the full constraint so that it
            /// covers the area of the adorned element.
            /// </summary>
            protected override Size MeasureOverride(Size constraint) {
                ContentPresenter.Measure(constraint);
                ContentPresenter.Height = constraint.Height;
                ContentPresenter.Width = constraint.Width;
                return ContentPresenter.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize) {
                // The content is placed at the adorner's origin and fills the final size.
                ContentPresenter.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
                return ContentPresenter.RenderSize;
            }

            protected override Visual GetVisualChild(int index) {
                // The only valid index is 0, matching the single presenter.
                return VisualChildren[index];
            }
        }

    }
}
