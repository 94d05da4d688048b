/*
 * Offers a boolean Hidden switch over WPF Visibility, either by wrapping any FrameworkElement or
 * as Label and Grid subclasses. Setting false always yields Visible, so a Collapsed element
 * becomes Visible, and Collapsed reads as not hidden.
 */
namespace UIUtilities
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Wraps a framework element and exposes its hidden state.
    /// </summary>
    public class PeakFrameworkElement
    {
        public PeakFrameworkElement(FrameworkElement frameworkElement)
        {
            // A null element is stored as given; Hidden then throws a NullReferenceException on
            // first access.
            this.FrameworkElement = frameworkElement;
        }

        public FrameworkElement FrameworkElement { get; }

        public bool Hidden
        {
            // Hidden still reserves layout space, unlike Collapsed, which this setter never
            // assigns.
            get { return this.FrameworkElement.Visibility == Visibility.Hidden; }
            set { this.FrameworkElement.Visibility = value ? Visibility.Hidden : Visibility.Visible; }
        }
    }

    #region PeakLabel class

    public class PeakLabel : Label
    {
        public bool Hidden
        {
            get { return this.Visibility == Visibility.Hidden; }
            set { this.Visibility = value ? Visibility.Hidden : Visibility.Visible; }
        }
    }

    #endregion

    #region PeakGrid class

    public class PeakGrid : Grid
    {
        public bool Hidden
        {
            get { return this.Visibility == Visibility.Hidden; }
            set { this.Visibility = value ? Visibility.Hidden : Visibility.Visible; }
        }
    }

    #endregion
}
