using System;
using Gardalor;

/// <summary>
/// Scales raw pixel rows (channels bytes a pixel) to another size: the analysis' frame and mask
/// resizes (ClusterKernel, ImageDiffusionKernel, MotionClassifier, TreeClassifierDetector).
/// </summary>
public static partial class ImageResizer
{
	/// <summary>
	/// Scales source (width x height, sourceStride bytes a row) into destination (newWidth x
	/// newHeight, destinationStride bytes a row). A destination too small for that is replaced by a
	/// new one of packed rows, and destinationStride then says its row length. The nearest-neighbour
	/// and fast qualities take the nearest source pixel (so a mask keeps its values); the others
	/// interpolate between the four nearest.
	/// </summary>
	public static void Resize(byte[] source, ref byte[] destination, int width, int height, int channels, int sourceStride, int newWidth, int newHeight, ref int destinationStride, IppScaleQuality quality)
	{
		if (destinationStride < newWidth * channels || destination == null || destination.Length < destinationStride * newHeight)
		{
			destinationStride = newWidth * channels;
			destination = new byte[destinationStride * newHeight];
		}
		bool nearest = quality == IppScaleQuality.Fast || quality == IppScaleQuality.Fastest
			|| quality == IppScaleQuality.NearestNeighbor || quality == IppScaleQuality.ippNearestNeighbor;
		double xRatio = (double)width / newWidth;
		double yRatio = (double)height / newHeight;
		for (int y = 0; y < newHeight; y++)
		{
			double sy = Math.Max(0.0, (y + 0.5) * yRatio - 0.5);
			int y0 = Math.Min((int)sy, height - 1);
			int y1 = Math.Min(y0 + 1, height - 1);
			double fy = sy - y0;
			int rowOut = y * destinationStride;
			for (int x = 0; x < newWidth; x++)
			{
				double sx = Math.Max(0.0, (x + 0.5) * xRatio - 0.5);
				int x0 = Math.Min((int)sx, width - 1);
				int x1 = Math.Min(x0 + 1, width - 1);
				double fx = sx - x0;
				for (int c = 0; c < channels; c++)
				{
					if (nearest)
					{
						int nx = Math.Min((int)(x * xRatio), width - 1);
						int ny = Math.Min((int)(y * yRatio), height - 1);
						destination[rowOut + x * channels + c] = source[ny * sourceStride + nx * channels + c];
						continue;
					}
					double top = source[y0 * sourceStride + x0 * channels + c] * (1 - fx) + source[y0 * sourceStride + x1 * channels + c] * fx;
					double bottom = source[y1 * sourceStride + x0 * channels + c] * (1 - fx) + source[y1 * sourceStride + x1 * channels + c] * fx;
					destination[rowOut + x * channels + c] = (byte)Math.Round(top * (1 - fy) + bottom * fy);
				}
			}
		}
	}
}
