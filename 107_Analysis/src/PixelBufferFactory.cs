using System.Drawing;
using Gardalor;

/// <summary>
/// An empty picture buffer of the given size and depth, its rows padded to whole 32-bit words, for the analysis'
/// resizes (ClusterKernel, ImageDiffusionKernel, TreeClassifierDetector).
/// </summary>
public static class PixelBufferFactory
{
	public static ImageData Create(int width, int height, int bitsPerPixel)
	{
		int stride = (width * bitsPerPixel + 31) / 32 * 4;
		return new ImageData { Size = new Size(width, height), Data = new byte[stride * height], BitsPerPixel = bitsPerPixel, Stride = stride };
	}
}
