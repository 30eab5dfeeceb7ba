using System.Drawing;
using Gardalor;

public static partial class ImageResizer
{
    /// <summary>The picture scaled to size (HogHumanDetector's small frames), its time and pixel depth kept.</summary>
    public static ImageData ResizeImage(ImageData image, Size size, IppScaleQuality quality)
    {
        int channels = image.BitsPerPixel / 8;
        byte[] scaled = null;
        int stride = 0;
        Resize(image.Data, ref scaled, image.Size.Width, image.Size.Height, channels, image.Stride, size.Width, size.Height, ref stride, quality);
        return new ImageData(size.Width, size.Height, scaled, image.Timestamp, image.BitsPerPixel, stride);
    }
}

/// <summary>The memory manager HogHumanDetector hands its frames' bytes from (003's BytesMemoryManager).</summary>
public static class BytesMemoryManagers
{
    public static IBytesMemoryManager Create(long maxSize, int blockSize)
    {
        return new BytesMemoryManager(maxSize, blockSize);
    }
}
