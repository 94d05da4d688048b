// Stand-in for the non-generic ZXing BarcodeReader of the System.Drawing bindings (not served):
// ZXing.Net 0.16.11's BarcodeReader<Bitmap> fed with the bitmap's luminance.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ZXing
{
    public class BarcodeReader : BarcodeReader<Bitmap>
    {
        public BarcodeReader() : base(null, CreateLuminanceSource, null)
        {
        }

        /// <summary>
        /// Reads the bitmap as 32-bit BGRA rows and hands them to ZXing's RGB luminance source.
        /// </summary>
        private static LuminanceSource CreateLuminanceSource(Bitmap bitmap)
        {
            var width = bitmap.Width;
            var height = bitmap.Height;
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var rowLength = width * 4;
                var bytes = new byte[rowLength * height];
                for (var row = 0; row < height; row++)
                {
                    Marshal.Copy(data.Scan0 + row * data.Stride, bytes, row * rowLength, rowLength);
                }
                return new RGBLuminanceSource(bytes, width, height, RGBLuminanceSource.BitmapFormat.BGRA32);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}
