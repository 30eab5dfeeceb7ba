using System;
using Gardalor;

/// <summary>
/// How many bytes a pixel takes in the packed pixel formats.
/// </summary>
public static class PixelFormatInfo
{
	public static int GetBytesPerPixel(McPixelFormats format)
	{
		switch (format)
		{
			case McPixelFormats.Gray:
			case McPixelFormats.GRAY:
			case McPixelFormats.Grayscale:
				return 1;
			case McPixelFormats.YUY2:
			case McPixelFormats.Format16bppRgb555:
				return 2;
			case McPixelFormats.Bgr24:
			case McPixelFormats.Rgb24:
			case McPixelFormats.RGB24:
			case McPixelFormats.RGB:
			case McPixelFormats.BGR709:
				return 3;
			case McPixelFormats.Bgr32:
			case McPixelFormats.BGR32:
			case McPixelFormats.Bgra32:
			case McPixelFormats.BGRA32:
			case McPixelFormats.Rgb32:
			case McPixelFormats.Format32bpp:
			case McPixelFormats.Format32bppArgb:
			case McPixelFormats.Format32bppPArgb:
			case McPixelFormats.RgbWithAlpha:
				return 4;
			default:
				throw new ArgumentOutOfRangeException(nameof(format), format, "Not a packed pixel format.");
		}
	}
}

/// <summary>
/// A picture buffer and the length of its rows.
/// </summary>
public struct BufferRange
{
	public BufferRange(byte[] buffer, int stride)
	{
		Buffer = buffer;
		Stride = stride;
	}

	public byte[] Buffer { get; }

	public int Stride { get; }
}

/// <summary>
/// Sizes of picture buffers: rows are padded to a whole number of 4-byte words, as bitmaps keep them.
/// </summary>
public static class BufferMath
{
	public static int GetStride(int width, int bytesPerPixel)
	{
		return (width * bytesPerPixel + 3) & ~3;
	}

	/// <summary>
	/// The buffer itself when it holds a picture of this size, else a new one that does.
	/// </summary>
	public static BufferRange EnsureCapacity(byte[] buffer, int width, int height, int bytesPerPixel)
	{
		int stride = GetStride(width, bytesPerPixel);
		int size = stride * height;
		if (buffer == null || buffer.Length < size)
			buffer = new byte[size];
		return new BufferRange(buffer, stride);
	}
}

/// <summary>
/// Copies a picture row by row between buffers whose rows differ in length.
/// </summary>
public static class ImageCopier
{
	/// <summary>
	/// Copies the rows the source and the destination both have (the lower of sourceHeight and destinationHeight),
	/// each as far as both rows reach, into the destination from destinationOffset on.
	/// </summary>
	public static void CopyFrame(byte[] source, byte[] destination, int destinationOffset, int sourceWidth, int sourceHeight,
		int sourceStride, int destinationWidth, int destinationHeight, int destinationStride)
	{
		int rows = Math.Min(sourceHeight, destinationHeight);
		int rowLength = Math.Min(sourceStride, destinationStride);
		for (int row = 0; row < rows; row++)
		{
			int from = row * sourceStride;
			int to = destinationOffset + row * destinationStride;
			int length = Math.Min(rowLength, Math.Min(source.Length - from, destination.Length - to));
			if (length <= 0)
				break;
			Buffer.BlockCopy(source, from, destination, to, length);
		}
	}
}
