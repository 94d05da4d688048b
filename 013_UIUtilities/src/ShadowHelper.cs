/*
 * Turns a scroll position into shadow opacities in the range 0 to 1. The first overload handles
 * both edge shadows of a scroll view, and either shadow may be null. The second ramps a single
 * shadow over a distance.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Peak.Tools;

namespace UIUtilities
{
    public static class ShadowHelper
    {
        // General shadow update for a ScrollViewer
        public static void UpdateShadowsAlpha(UIElement startShadow, UIElement endShadow, double scrollViewContentOffset, double scrollViewContentSize, double startShadowThreshold, double endShadowThreshold)
        {
            if (startShadow != null)
            {
                // Start side: hidden at offset 0 or below, linear up to the threshold, then fully
                // shown. With threshold 40, an offset of 10 gives 0.25.
                if (scrollViewContentOffset <= 0)
                {
                    startShadow.Opacity = 0;
                }
                else if (scrollViewContentOffset < startShadowThreshold)
                {
                    startShadow.Opacity = scrollViewContentOffset / startShadowThreshold;
                }
                else
                {
                    startShadow.Opacity = 1;
                }
            }
            if (endShadow != null)
            {
                var contentEnd = scrollViewContentSize;
                // End side: hidden once the offset reaches the end, and fading over the last half
                // threshold. With end 200 and threshold 40, fading starts past 180 and an offset
                // of 190 gives 0.5.
                if (scrollViewContentOffset >= contentEnd)
                {
                    endShadow.Opacity = 0;
                }
                else if (scrollViewContentOffset > (contentEnd - endShadowThreshold / 2))
                {
                    endShadow.Opacity = (contentEnd - scrollViewContentOffset) / (endShadowThreshold / 2);
                }
                else
                {
                    endShadow.Opacity = 1;
                }
            }
        }

        /// <summary>
        /// Opacity ramps from 0 at shadowBeginAt to 1 at shadowBeginAt + shadowProgressDistance.
        /// With begin 50 and distance 100, a movement of 75 gives 0.25.
        /// </summary>
        public static void UpdateShadowsAlpha(UIElement shadow, double movement, double shadowBeginAt, double shadowProgressDistance)
        {
            if (movement < shadowBeginAt)
            {
                shadow.Opacity = 0;
                return;
            }
            if (movement > shadowBeginAt + shadowProgressDistance)
            {
                shadow.Opacity = 1;
                return;
            }

            shadow.Opacity = ((movement - shadowBeginAt) / shadowProgressDistance);
        }
    }
}
