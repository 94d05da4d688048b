/*
 * Pairs a WPF bitmap frame with an error message that stays null until assigned.
 */
using System.Windows.Media.Imaging;

namespace UIUtilities.Editors
{
    public class ImageData : IMediaData
    {
        public ImageData(BitmapFrame image)
        {
            Image = image;
        }

        public BitmapFrame Image { get; set; }

        public string ErrorMessage { get; set; }
    }
}
