/*
 * Specialises the form view for the live feed: it gives the base form view a live-feed linker
 * factory and adds a caution banner strip to the top bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Peak.Tools;
using UIUtilities;
using UIUtilities.Editors;
using Obberio.Models;
using Obberio.Rendering;
using Obberio.Rendering.ModelLinkers;

namespace Obberio.Nest
{
    public class LiveFeedView : FormView
    {
        #region Properties
        private Grid TopBarOverlayView { get; set; }
        #endregion

        #region Methods
        #region Initialization
        /// <summary>
        /// Builds an overlay docked at the top of a 23-unit top bar, filled with the banner image
        /// tiled every 35 by 38 units, with alternate tiles flipped vertically.
        /// </summary>
        void InitLiveFeedView()
        {
            TopBarOverlayView = new Grid();

            var image = new BitmapImage(new Uri("Images/CautionBanner.jpg".ToResourceUri()));

            TopBarOverlayView.Background = new ImageBrush(image)
            {
                TileMode = TileMode.FlipY,
                Viewport = new Rect
                {
                    X = 0,
                    Y = 0,
                    Width = 35,
                    Height = 38
                },
                ViewportUnits = BrushMappingMode.Absolute,
                Stretch = Stretch.Fill
            };

            TopBar.LastChildFill = true;
            TopBar.AddChild(TopBarOverlayView, Dock.Top);
            TopBar.Height = 23;
        }
        #endregion
        #endregion

        #region Constructors
        public LiveFeedView(FormModel formModel, User user, IEqualizedListProvider equalizedListProvider, IAttachmentManager attachmentManager, IAutoincrementManager autoincrementManager, bool canAddLink, bool canSeeLinkedDocument)
            : base(formModel, user, equalizedListProvider, attachmentManager, autoincrementManager, new LiveFeedLinkerFactory(), canAddLink, canSeeLinkedDocument)
        {
            // Adds the banner after the base constructor has run, since the top bar comes from the
            // base view.
            InitLiveFeedView();
        }
        #endregion
    }
}
