// Stand-in for FFMpegCore.Extensions.System.Drawing.Common (not served): feeds System.Drawing bitmaps
// to an FFMpegCore raw video pipe as frames.
using System;
using System.Drawing;
using DrawingPixelFormat = System.Drawing.Imaging.PixelFormat;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using FFMpegCore.Pipes;

namespace FFMpegCore.Extensions.System.Drawing.Common
{
    public class BitmapVideoFrameWrapper : IVideoFrame, IDisposable
    {
        public BitmapVideoFrameWrapper(Bitmap bitmap)
        {
            Source = bitmap ?? throw new ArgumentNullException(nameof(bitmap));
            PixelFormat = ConvertStreamFormat(bitmap.PixelFormat);
        }

        public Bitmap Source { get; }
        public int Width => Source.Width;
        public int Height => Source.Height;
        public string PixelFormat { get; }

        public void Serialize(Stream stream)
        {
            var bytes = ReadPixels();
            stream.Write(bytes, 0, bytes.Length);
        }

        public async Task SerializeAsync(Stream stream, CancellationToken token)
        {
            var bytes = ReadPixels();
            await stream.WriteAsync(bytes, 0, bytes.Length, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Copies the pixel rows without the stride padding, as ffmpeg's rawvideo input expects.
        /// </summary>
        private byte[] ReadPixels()
        {
            var data = Source.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, Source.PixelFormat);
            try
            {
                var rowLength = Image.GetPixelFormatSize(Source.PixelFormat) / 8 * Width;
                var bytes = new byte[rowLength * Height];
                for (var row = 0; row < Height; row++)
                {
                    Marshal.Copy(data.Scan0 + row * data.Stride, bytes, row * rowLength, rowLength);
                }
                return bytes;
            }
            finally
            {
                Source.UnlockBits(data);
            }
        }

        private static string ConvertStreamFormat(DrawingPixelFormat format)
        {
            return format switch
            {
                DrawingPixelFormat.Format16bppGrayScale => "gray16le",
                DrawingPixelFormat.Format16bppRgb565 => "bgr565le",
                DrawingPixelFormat.Format24bppRgb => "bgr24",
                DrawingPixelFormat.Format32bppArgb => "bgra",
                DrawingPixelFormat.Format32bppPArgb => "bgra",
                DrawingPixelFormat.Format32bppRgb => "bgr0",
                DrawingPixelFormat.Format48bppRgb => "bgr48le",
                _ => throw new NotSupportedException($"Not supported pixel format {format}")
            };
        }

        public void Dispose()
        {
            Source.Dispose();
        }
    }
}
