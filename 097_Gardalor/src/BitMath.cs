using System;
using Gardalor;

/// <summary>
/// Row and size arithmetic of picture buffers.
/// </summary>
public static class BitMath
{
    /// <summary>
    /// Bytes of one row, padded to whole 32-bit words as bitmaps keep them.
    /// </summary>
    public static int CalculateStride(int width, int bitsPerPixel)
    {
        return ImageConversion.CalculateStride(width, bitsPerPixel);
    }

    /// <summary>
    /// The value rounded up to a multiple of alignment: 1366 to 8 gives 1368.
    /// </summary>
    public static int AlignUp(int value, int alignment)
    {
        return (value + alignment - 1) / alignment * alignment;
    }

    public static Int32Size AlignUp(Int32Size size, int alignment)
    {
        return new Int32Size(AlignUp(size.Width, alignment), AlignUp(size.Height, alignment));
    }

    /// <summary>
    /// A buffer for a picture of the size and pixel depth, its rows padded as CalculateStride says.
    /// </summary>
    internal static PixelBuffer CreatePixelBuffer(int width, int height, int bitsPerPixel)
    {
        return new PixelBuffer(new byte[height * CalculateStride(width, bitsPerPixel)], width, height, bitsPerPixel);
    }

    /// <summary>
    /// A buffer for the picture that reuses the given array where it is large enough.
    /// </summary>
    internal static PixelBuffer EnsureNew(byte[] buffer, int width, int height, int bitsPerPixel)
    {
        var length = height * CalculateStride(width, bitsPerPixel);
        return new PixelBuffer(buffer != null && buffer.Length >= length ? buffer : new byte[length], width, height, bitsPerPixel);
    }
}

/// <summary>
/// Pixel sizes of the program's pixel formats.
/// </summary>
public static class PixelFormatHelper
{
    /// <summary>
    /// Bits of one pixel in a row of the picture; a planar format (a decoder's YCbCr back buffer) counts the rows of
    /// its luma plane, one byte a pixel.
    /// </summary>
    public static int GetBitsPerPixel(McPixelFormats format)
    {
        switch (format)
        {
            case McPixelFormats.Nv12:
            case McPixelFormats.YCbCr420:
            case McPixelFormats.YUV420P:
            case McPixelFormats.Yuv420:
            case McPixelFormats.Yuv444:
                return 8;
            default:
                return PixelFormatInfo.GetBytesPerPixel(format) * 8;
        }
    }

    /// <summary>
    /// The GDI+ pixel format of the same layout: B, G, R (and A) bytes by the pixel size.
    /// </summary>
    public static System.Drawing.Imaging.PixelFormat ToPixelFormat(McPixelFormats format)
    {
        switch (format)
        {
            case McPixelFormats.Format32bppArgb:
            case McPixelFormats.Bgra32:
            case McPixelFormats.BGRA32:
            case McPixelFormats.RgbWithAlpha:
                return System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            case McPixelFormats.Format32bppPArgb:
                return System.Drawing.Imaging.PixelFormat.Format32bppPArgb;
            case McPixelFormats.Format16bppRgb555:
                return System.Drawing.Imaging.PixelFormat.Format16bppRgb555;
        }
        switch (PixelFormatInfo.GetBytesPerPixel(format))
        {
            case 3:
                return System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            case 4:
                return System.Drawing.Imaging.PixelFormat.Format32bppRgb;
            default:
                throw new NotSupportedException("No GDI+ pixel format for " + format);
        }
    }
}
