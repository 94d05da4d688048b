/*
 * A Name-type criteria view that drops the base tag's background and border after the base
 * constructor sets them.
 */
using System.Windows.Media;
using UIUtilities.TagComponents.Models;

namespace UIUtilities.TagComponents
{
    public class CriteriaTextBox : CriteriaView
    {
        public CriteriaTextBox() : base(CriteriaType.Name)
        {
            // CriteriaView's style
            Background = Brushes.Transparent;
            BorderThickness = new System.Windows.Thickness(0);
        }
    }
}
