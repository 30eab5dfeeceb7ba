using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Config;
using Gardalor.PlatformInvoke.FFmpeg;

/// <summary>
/// Pixel operations on pictures in unmanaged memory that FrameConverter2 chains: turning a picture by a rotation
/// mode, and widening whole-byte pixels to 32 bits.
/// </summary>
internal static class ImageScaler
{
    /// <summary>
    /// Turns the source picture (sourceWidth x sourceHeight) clockwise by the rotation into the destination, whose
    /// size is the turned one (width and height swapped for 90 and 270 degrees).
    /// </summary>
    public static unsafe void RotateImage(IntPtr source, int sourceWidth, int sourceHeight, int bytesPerPixel, int sourceStride,
        IntPtr destination, int destinationWidth, int destinationHeight, int destinationStride, RotationModes rotationMode)
    {
        var src = (byte*)source;
        var dst = (byte*)destination;
        for (var y = 0; y < destinationHeight; y++)
        {
            for (var x = 0; x < destinationWidth; x++)
            {
                int sx, sy;
                switch (rotationMode)
                {
                    case RotationModes.Deg90:
                        sx = y;
                        sy = sourceHeight - 1 - x;
                        break;
                    case RotationModes.Deg270:
                        sx = sourceWidth - 1 - y;
                        sy = x;
                        break;
                    case RotationModes.Angle180:
                        sx = sourceWidth - 1 - x;
                        sy = sourceHeight - 1 - y;
                        break;
                    default:
                        sx = x;
                        sy = y;
                        break;
                }
                if (sx < 0 || sy < 0 || sx >= sourceWidth || sy >= sourceHeight)
                    continue;
                var from = src + sy * sourceStride + sx * bytesPerPixel;
                var to = dst + y * destinationStride + x * bytesPerPixel;
                for (var c = 0; c < bytesPerPixel; c++)
                    to[c] = from[c];
            }
        }
    }

    /// <summary>
    /// Turns a picture in managed memory clockwise by the angle (90, -90 or 180 degrees) into the destination (as
    /// RotateImage); false for another angle.
    /// </summary>
    public static unsafe bool Rotate(byte[] source, int sourceWidth, int sourceHeight, int bytesPerPixel, int sourceStride,
        byte[] destination, int destinationWidth, int destinationHeight, int destinationStride, int angle)
    {
        RotationModes mode;
        switch (angle)
        {
            case 90: mode = RotationModes.Deg90; break;
            case -90: mode = RotationModes.Deg270; break;
            case 180: mode = RotationModes.Angle180; break;
            default: return false;
        }
        fixed (byte* src = source)
        fixed (byte* dst = destination)
            RotateImage((IntPtr)src, sourceWidth, sourceHeight, bytesPerPixel, sourceStride, (IntPtr)dst, destinationWidth,
                destinationHeight, destinationStride, mode);
        return true;
    }

    /// <summary>
    /// Scales the source picture (sourceWidth x sourceHeight pixels of 1, 3 or 4 bytes, starting sourceOffset bytes
    /// into the source, rows sourceStride bytes apart) into the destination (destinationWidth x destinationHeight,
    /// rows destinationStride apart) through libswscale; false when the pixel size has no format or the scaling fails.
    /// </summary>
    public static bool ScaleImage(byte[] source, byte[] destination, int sourceOffset, int sourceWidth, int sourceHeight,
        int bytesPerPixel, int sourceStride, int destinationWidth, int destinationHeight, int destinationStride,
        IppScaleQuality quality)
    {
        FFmpegPixelFormat format;
        switch (bytesPerPixel)
        {
            case 1: format = FFmpegPixelFormat.GRAY8; break;
            case 3: format = FFmpegPixelFormat.BGR24; break;
            case 4: format = FFmpegPixelFormat.BGRA; break;
            default: return false;
        }
        var sourceHandle = GCHandle.Alloc(source, GCHandleType.Pinned);
        var destinationHandle = GCHandle.Alloc(destination, GCHandleType.Pinned);
        try
        {
            var planes = new IntPtr[8];
            var strides = new int[8];
            var outputPlanes = new IntPtr[8];
            var outputStrides = new int[8];
            planes[0] = IntPtr.Add(sourceHandle.AddrOfPinnedObject(), sourceOffset);
            strides[0] = sourceStride;
            outputPlanes[0] = destinationHandle.AddrOfPinnedObject();
            outputStrides[0] = destinationStride;
            return JpegNativeDecoder.ConvertFrame(planes, strides, (int)format, sourceWidth, sourceHeight,
                outputPlanes, outputStrides, (int)format, destinationWidth, destinationHeight) == 0;
        }
        finally
        {
            sourceHandle.Free();
            destinationHandle.Free();
        }
    }

    /// <summary>
    /// A copy of the picture scaled to the given size (rows without padding), with the same pixel size and time; the
    /// picture itself when its pixel size cannot be scaled.
    /// </summary>
    public static Gardalor.ImageData Resize(Gardalor.ImageData image, System.Drawing.Size size, IppScaleQuality quality)
    {
        var bytesPerPixel = image.BitsPerPixel / 8;
        var stride = size.Width * bytesPerPixel;
        var scaled = new byte[stride * size.Height];
        if (!ScaleImage(image.Data, scaled, 0, image.Size.Width, image.Size.Height, bytesPerPixel, image.Stride,
                size.Width, size.Height, stride, quality))
            return image;
        return new Gardalor.ImageData(size.Width, size.Height, scaled, image.Timestamp, image.BitsPerPixel, stride);
    }

    /// <summary>
    /// Widens each pixel to 32 bits (B, G, R, then 255): 1-byte pixels are grey, 3- and 4-byte ones keep their
    /// B, G, R bytes.
    /// </summary>
    public static unsafe void Convert32bpp(IntPtr source, IntPtr destination, int width, int height, int sourceBytesPerPixel,
        int sourceStride, int destinationStride)
    {
        var src = (byte*)source;
        var dst = (byte*)destination;
        for (var y = 0; y < height; y++)
        {
            var from = src + y * sourceStride;
            var to = dst + y * destinationStride;
            for (var x = 0; x < width; x++, from += sourceBytesPerPixel, to += 4)
            {
                if (sourceBytesPerPixel >= 3)
                {
                    to[0] = from[0];
                    to[1] = from[1];
                    to[2] = from[2];
                }
                else
                {
                    to[0] = to[1] = to[2] = from[0];
                }
                to[3] = 255;
            }
        }
    }
}

/// <summary>
/// Exchanges two values.
/// </summary>
internal static class ValueSwapper
{
    public static void Swap<T>(ref T first, ref T second)
    {
        var kept = first;
        first = second;
        second = kept;
    }
}

/// <summary>
/// A picture's pixels in a managed buffer: Width x Height pixels of BitsPerPixel bits, rows padded to whole 32-bit
/// words.
/// </summary>
internal class PixelBuffer
{
    public PixelBuffer(byte[] rgbBuffer, int width, int height, int bitsPerPixel)
    {
        RgbBuffer = rgbBuffer;
        Width = width;
        Height = height;
        BitsPerPixel = bitsPerPixel;
    }

    public byte[] RgbBuffer { get; }

    public int Width { get; }

    public int Height { get; }

    public int BitsPerPixel { get; }

    /// <summary>
    /// Bytes of one row, as CalculateStride pads them.
    /// </summary>
    public int Stride { get { return BitMath.CalculateStride(Width, BitsPerPixel); } }
}

/// <summary>
/// Converts and scales pictures between pixel formats through libswscale (JpegNativeDecoder.ConvertFrame). A scaler
/// made scaleOnly keeps the pixel format and refuses a conversion.
/// </summary>
internal class PixelConverter : IDisposable
{
    private readonly bool _scaleOnly;

    public PixelConverter(bool scaleOnly)
    {
        _scaleOnly = scaleOnly;
    }

    public void ConvertImage(IntPtr source, Int32Size sourceSize, McPixelFormats sourceFormat, IntPtr destination, Int32Size destinationSize,
        McPixelFormats destinationFormat)
    {
        if (_scaleOnly && sourceFormat != destinationFormat)
            throw new ArgumentException("This scaler keeps the pixel format", "destinationFormat");
        var fromFormat = PixelFormatMapper.ToFFmpegPixelFormat(sourceFormat);
        var toFormat = PixelFormatMapper.ToFFmpegPixelFormat(destinationFormat);
        var planes = new IntPtr[8];
        var strides = new int[8];
        var outputPlanes = new IntPtr[8];
        var outputStrides = new int[8];
        if (LibavNative.CalculatePlaneOffsetsAndStrides(source, fromFormat, sourceSize.Width, sourceSize.Height, planes, strides) != 0
            || LibavNative.CalculatePlaneOffsetsAndStrides(destination, toFormat, destinationSize.Width, destinationSize.Height, outputPlanes, outputStrides) != 0)
            throw new NotSupportedException("Pixel format " + sourceFormat + " or " + destinationFormat);
        var result = JpegNativeDecoder.ConvertFrame(planes, strides, (int)fromFormat, sourceSize.Width, sourceSize.Height,
            outputPlanes, outputStrides, (int)toFormat, destinationSize.Width, destinationSize.Height);
        if (result != 0)
            throw new InvalidOperationException("Picture conversion failed: " + result);
    }

    public void Dispose()
    {
    }
}
