using System.Drawing;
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
    }
}
