/*
 * Overlays left and right edge shadows on a horizontally scrolling ScrollViewer and fades each one
 * with the scroll position. The private constructor loads one image per side, docks a rectangle at
 * each edge and subscribes to ScrollChanged. After that, every scroll recomputes both opacities
 * through ShadowHelper from HorizontalOffset and ScrollableWidth. The two public constructors
 * differ only in how they choose the fade distances.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Peak.Tools;
using Obberio.Models;

namespace UIUtilities
{
    public class HorizontalShadowForScrollView : DockPanel
    {
        /// <summary>
        /// Uses one width and one image name for both sides, and shadowThreshold as the fade
        /// distance on both sides.
        /// </summary>
        public HorizontalShadowForScrollView(ScrollViewer scrollView, double shadowThreshold, double shadowWidth, string shadowName)
            : this(scrollView, shadowWidth, shadowWidth, shadowName, shadowName, shadowThreshold, shadowThreshold)
        {
        }

        /// <summary>
        /// Uses each shadow's width as its fade distance, so a 30-wide left shadow reaches full
        /// opacity after 30 units of scroll.
        /// </summary>
        public HorizontalShadowForScrollView(ScrollViewer scrollView, double leftShadowWidth, double rightShadowWidth, string leftShadowName, string rightShadowName)
            : this(scrollView, leftShadowWidth, rightShadowWidth, leftShadowName, rightShadowName, leftShadowWidth, rightShadowWidth)
        {
        }

        private HorizontalShadowForScrollView(ScrollViewer scrollView, double leftShadowWidth, double rightShadowWidth, string leftShadowName, string rightShadowName, double leftShadowThreshold, double rightShadowThreshold)
        {
            ScrollView = scrollView;

            // Add left shadow
            ImageBrush leftImageBrush = new ImageBrush();
            // The image is looked up by name under Images with a direction suffix: the left side
            // uses the _LeftToRight variant and the right side the _RightToLeft one.
            leftImageBrush.ImageSource = new BitmapImage(new Uri(("Images/" + leftShadowName + "_LeftToRight.png").ToResourceUri()));
            // Hit testing is off so the shadow never takes mouse input.
            LeftShadow = new Rectangle
            {
                Width = leftShadowWidth,
                HorizontalAlignment = HorizontalAlignment.Left,
                Fill = leftImageBrush,
                IsHitTestVisible = false
            };
            LeftShadowThreshold = leftShadowThreshold;
            this.AddChild(LeftShadow, Dock.Left);

            // Add right shadow
            ImageBrush rightImageBrush = new ImageBrush();
            rightImageBrush.ImageSource = new BitmapImage(new Uri(("Images/" + rightShadowName + "_RightToLeft.png").ToResourceUri()));
            RightShadow = new Rectangle
            {
                Width = rightShadowWidth,
                HorizontalAlignment = HorizontalAlignment.Right,
                Fill = rightImageBrush,
                IsHitTestVisible = false
            };
            RightShadowThreshold = rightShadowThreshold;
            this.AddChild(RightShadow, Dock.Right);

            // Observe scrollview ScrollChanged event
            ScrollView.ScrollChanged += (s, e) => UpdateShadowVisibility();
        }

        private Rectangle LeftShadow { get; }
        private Rectangle RightShadow { get; }
        private ScrollViewer ScrollView { get; }
        private double LeftShadowThreshold { get; }
        private double RightShadowThreshold { get; }

        /// <summary>
        /// Opacity keeps its default until the first ScrollChanged or an explicit call to this
        /// method.
        /// </summary>
        public void UpdateShadowVisibility()
        {
            if (ScrollView != null)
            {
                // The right side fades against ScrollableWidth, the largest possible offset, over
                // half its threshold. With ScrollableWidth 200 and threshold 40, an offset of 190
                // gives opacity 10 / 20 = 0.5.
                ShadowHelper.UpdateShadowsAlpha(LeftShadow, RightShadow, ScrollView.HorizontalOffset, ScrollView.ScrollableWidth, LeftShadowThreshold, RightShadowThreshold);
            }
        }
    }
}
