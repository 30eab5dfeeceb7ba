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
}

/// <summary>
/// Pixel sizes of the program's pixel formats.
/// </summary>
public static class PixelFormatHelper
{
    public static int GetBitsPerPixel(McPixelFormats format)
    {
        return PixelFormatInfo.GetBytesPerPixel(format) * 8;
    }
}
