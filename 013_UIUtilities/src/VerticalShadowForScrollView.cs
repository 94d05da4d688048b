/*
 * Overlays top and bottom shadows on a vertical ScrollViewer and fades them with the scroll
 * position. The constructor loads one image per edge, docks a rectangle at each end and subscribes
 * to ScrollChanged. After that, every scroll recomputes opacity through ShadowHelper from
 * VerticalOffset and ScrollableHeight. Each rectangle's own height serves as its fade distance.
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
    public class VerticalShadowForScrollView : DockPanel
    {
        /// <summary>
        /// Falls back to the BlackShadow image set.
        /// </summary>
        public VerticalShadowForScrollView(ScrollViewer scrollView, double topShadowHeight, double bottomShadowHeight)
            : this(scrollView, topShadowHeight, bottomShadowHeight, "BlackShadow")
        {
        }

        public VerticalShadowForScrollView(ScrollViewer scrollView, double topShadowHeight, double bottomShadowHeight, string shadowName)
        {
            ScrollView = scrollView;

            // Add top shadow
            ImageBrush topImageBrush = new ImageBrush();
            topImageBrush.ImageSource = new BitmapImage(new Uri(("Images/" + shadowName + "_TopToBottom.png").ToResourceUri()));
            // Hit testing is off so the shadow never takes mouse input.
            TopShadow = new Rectangle
            {
                Height = topShadowHeight,
                VerticalAlignment = VerticalAlignment.Top,
                Fill = topImageBrush,
                IsHitTestVisible = false
            };
            this.AddChild(TopShadow, Dock.Top);

            // Add bottom shadow
            ImageBrush bottomImageBrush = new ImageBrush();
            bottomImageBrush.ImageSource = new BitmapImage(new Uri(("Images/" + shadowName + "_BottomToTop.png").ToResourceUri()));
            BottomShadow = new Rectangle
            {
                Height = bottomShadowHeight,
                VerticalAlignment = VerticalAlignment.Bottom,
                Fill = bottomImageBrush,
                IsHitTestVisible = false
            };
            this.AddChild(BottomShadow, Dock.Bottom);

            // Observe scrollview ScrollChanged event
            ScrollView.ScrollChanged += (s, e) => UpdateShadowVisibility();
        }

        private Rectangle TopShadow { get; }
        private Rectangle BottomShadow { get; }
        private ScrollViewer ScrollView { get; }

        /// <summary>
        /// Opacity keeps its default until the first ScrollChanged or an explicit call to this
        /// method.
        /// </summary>
        public void UpdateShadowVisibility()
        {
            if (ScrollView != null)
            {
                // The bottom side fades over half its height before ScrollableHeight. With bottom
                // height 20 and ScrollableHeight 500, an offset of 495 gives (500 - 495) / 10 =
                // 0.5.
                ShadowHelper.UpdateShadowsAlpha(TopShadow, BottomShadow, ScrollView.VerticalOffset, ScrollView.ScrollableHeight, TopShadow.Height, BottomShadow.Height);
            }
        }
    }
}
