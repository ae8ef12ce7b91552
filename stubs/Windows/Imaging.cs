// Stand-in for the Windows Runtime API on machines without it: Windows.Graphics.Imaging
// over System.Drawing.
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
    public enum BitmapPixelFormat
    {
        Bgra8
    }

    public enum BitmapAlphaMode
    {
        Premultiplied
    }

    public enum ExifOrientationMode
    {
        IgnoreExifOrientation
    }

    public enum ColorManagementMode
    {
        DoNotColorManage
    }

    public struct BitmapBounds
    {
        public uint X;
        public uint Y;
        public uint Width;
        public uint Height;
    }

    public sealed class BitmapTransform
    {
        public uint ScaledWidth { get; set; }

        public uint ScaledHeight { get; set; }

        /// <summary>
        /// The part of the scaled image to take; all of it when empty.
        /// </summary>
        public BitmapBounds Bounds { get; set; }
    }

    public sealed class SoftwareBitmap : IDisposable
    {
        internal SoftwareBitmap(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        internal Bitmap Bitmap { get; }

        public void Dispose()
        {
            Bitmap.Dispose();
        }
    }

    public sealed class BitmapDecoder
    {
        private readonly byte[] _Data;

        private BitmapDecoder(byte[] data, Size size)
        {
            _Data = data;
            PixelWidth = (uint)size.Width;
            PixelHeight = (uint)size.Height;
        }

        public uint PixelWidth { get; }

        public uint PixelHeight { get; }

        /// <summary>
        /// Reads the image in the stream; fails when it holds none.
        /// </summary>
        public static Task<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
        {
            return Task.Run(() =>
            {
                MemoryStream data = new MemoryStream();
                ((RandomAccessStream)stream).Stream.CopyTo(data);
                data.Position = 0;
                using (Image image = Image.FromStream(data))
                {
                    return new BitmapDecoder(data.ToArray(), image.Size);
                }
            });
        }

        /// <summary>
        /// Gets the whole image.
        /// </summary>
        public Task<SoftwareBitmap> GetSoftwareBitmapAsync()
        {
            return GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, new BitmapTransform(),
                ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage);
        }

        /// <summary>
        /// Gets the image scaled, then cut to the transform's bounds.
        /// </summary>
        public Task<SoftwareBitmap> GetSoftwareBitmapAsync(BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode, BitmapTransform transform,
            ExifOrientationMode exifOrientationMode, ColorManagementMode colorManagementMode)
        {
            // This stub ignores the pixel format, alpha mode, EXIF orientation and colour
            // management arguments and always draws into a new 32-bit ARGB System.Drawing bitmap.
            // The Windows Runtime decoder converts to the requested format and alpha mode.
            return Task.Run(() =>
            {
                using (Image image = Image.FromStream(new MemoryStream(_Data)))
                {
                    int width = transform.ScaledWidth > 0 ? (int)transform.ScaledWidth : image.Width;
                    int height = transform.ScaledHeight > 0 ? (int)transform.ScaledHeight : image.Height;
                    Rectangle bounds = transform.Bounds.Width > 0 && transform.Bounds.Height > 0
                        ? new Rectangle((int)transform.Bounds.X, (int)transform.Bounds.Y, (int)transform.Bounds.Width, (int)transform.Bounds.Height)
                        : new Rectangle(0, 0, width, height);
                    Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height);
                    using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        graphics.DrawImage(image, new Rectangle(-bounds.X, -bounds.Y, width, height));
                    }
                    return new SoftwareBitmap(bitmap);
                }
            });
        }
    }
}
