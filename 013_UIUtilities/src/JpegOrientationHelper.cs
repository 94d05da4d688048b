/*
 * Reads the orientation tag from JPEG bitmap metadata and, when it calls for a turn, wraps the
 * frame in a rotated copy. GetRotatedBitmap feeds the frame's own metadata into GetJpegOrientation
 * and picks the matching RotateTransform from its result.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace UIUtilities;

public static class JpegOrientationHelper
{
    public static Rotation GetJpegOrientation(ImageMetadata imageMetadata)
    {
        var rotation = Rotation.Rotate0;
        // The result stays Rotate0 when the metadata is not BitmapMetadata, lacks the query, or
        // holds a value outside the three handled cases.
        if (imageMetadata is BitmapMetadata bitmap && bitmap.ContainsQuery(Constant.JPGOrientationPath))
            if (bitmap.GetQuery(Constant.JPGOrientationPath) is { } orientation)
                switch ((ushort)orientation)
                {
                    case 6:
                        rotation = Rotation.Rotate90;
                        break;
                    case 3:
                        rotation = Rotation.Rotate180;
                        break;
                    case 8:
                        rotation = Rotation.Rotate270;
                        break;
                }

        return rotation;
    }

    public static BitmapFrame GetRotatedBitmap(BitmapFrame bitmap)
    {
        switch (GetJpegOrientation(bitmap.Metadata))
        {
            case Rotation.Rotate180:
                bitmap = BitmapFrame.Create(new TransformedBitmap(bitmap, new RotateTransform(180f)));
                break;
            case Rotation.Rotate90:
                bitmap = BitmapFrame.Create(new TransformedBitmap(bitmap, new RotateTransform(90f)));
                break;
            case Rotation.Rotate270:
                bitmap = BitmapFrame.Create(new TransformedBitmap(bitmap, new RotateTransform(270f)));
                break;
            default:
                break;
        }

        return bitmap;
    }

    private static class Constant
    {
        public const string JPGOrientationPath = "System.Photo.Orientation";
    }
}
