/*
 * Computes a container size that fits an image inside the window minus fixed margins while keeping
 * the image's aspect ratio. When buttons are shown, their fixed height is taken from the space for
 * the image and then added back onto the returned height. The four-argument overload always
 * assumes buttons.
 */
namespace UIUtilities;

public static class ImageViewerHelper
{
    public static class Constants
    {
        public const float PortraitImageWidth = 396;
        public const float PortraitImageHeight = 528;

        public const float LandscapeImageWidth = 672;
        public const float LandscapeImageHeight = 504;

        public const float DesiredRatio = 0.75f;
        public const float RatioThreshold = 0.005f;

        public const float ButtonHeight = 50f;
        public const float ContainerWidthOffset = 115;
        public const float ContainerHeightOffset = 115;
    }

    public static (double width, double height) ResizeContainerToFitImageDimensions(
        double imageWidth, double imageHeight, double windowWidth, double windowHeight)
    {
        return ResizeContainerToFitImageDimensions(imageWidth, imageHeight, windowWidth, windowHeight, true);
    }

    public static (double width, double height) ResizeContainerToFitImageDimensions(
        double imageWidth, double imageHeight, double windowWidth, double windowHeight, bool hasButtons)
    {
        var buttonOffset = hasButtons ? Constants.ButtonHeight : 0;

        var maxWidth = windowWidth - Constants.ContainerWidthOffset;
        var maxHeight = windowHeight - Constants.ContainerHeightOffset - buttonOffset;
        var imageRatio = imageWidth / imageHeight;
        var containerRatio = maxWidth / maxHeight;

        double width, height;

        // Images wider than the space fill its width, taller ones fill its height. For a 1000x800
        // window with buttons the space is 885x635; a 1600x900 image gives width 885 and height
        // 497.8125, returned as 547.8125 with the buttons.
        if (imageRatio >= containerRatio)
        {
            width = maxWidth;
            var ratio = width / imageWidth;
            height = imageHeight * ratio;
        }
        else
        {
            height = maxHeight;
            var ratio = height / imageHeight;
            width = imageWidth * ratio;
        }

        return (width, height + buttonOffset);
    }
}
