using System.Drawing;
using System.Runtime.InteropServices;
using Gardalor;

/// <summary>The people counter's picture scaler: 107's ImageResizer over whole pictures.</summary>
public static class ImageResizerProvider
{
    private static readonly IImageResizer Resizer = new ImageDataResizer();

    public static IImageResizer GetResizer()
    {
        return Resizer;
    }

    private sealed class ImageDataResizer : IImageResizer
    {
        public ImageData Resize(ImageData image, Size size, IppScaleQuality quality)
        {
            byte[] scaled = null;
            int stride = 0;
            int channels = image.BitsPerPixel / 8;
            ImageResizer.Resize(image.Data, ref scaled, image.Width, image.Height, channels, image.Stride, size.Width, size.Height, ref stride, quality);
            return new ImageData(size.Width, size.Height, scaled, image.Timestamp, image.BitsPerPixel, stride);
        }

        public void ScaleBgrV(IReferencedImage source, IReferencedImage target, IppScaleQuality quality)
        {
            var sourceBytes = new byte[source.Stride * source.Size.Height];
            using (var bytes = source.TryGetUnsafeBytes())
                Marshal.Copy(bytes.Ptr, sourceBytes, 0, sourceBytes.Length);
            byte[] scaled = null;
            int stride = 0;
            ImageResizer.Resize(sourceBytes, ref scaled, source.Size.Width, source.Size.Height, 3, source.Stride, target.Size.Width, target.Size.Height, ref stride, quality);
            using (var bytes = target.TryGetUnsafeBytes())
                for (int row = 0; row < target.Size.Height; row++)
                    Marshal.Copy(scaled, row * stride, bytes.Ptr + row * target.Stride, target.Size.Width * 3);
        }
    }
}
