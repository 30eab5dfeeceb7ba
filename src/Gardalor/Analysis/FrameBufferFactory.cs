namespace Gardalor.Analysis
{
	/// <summary>Picture buffers in the forms the analysis reads.</summary>
	public static class FrameBufferFactory
	{
		/// <summary>
		/// Planar YCbCr (BT.601, full range) of a BGR24 picture whose rows are padded to 4 bytes: the Y plane
		/// (width*height bytes) first, then Cb, then Cr.
		/// </summary>
		public static byte[] CreateYCbCr(byte[] bgr, int width, int height)
		{
			int pixelCount = width * height;
			int stride = ImageMath.GetStride(width, 24);
			var result = new byte[3 * pixelCount];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int source = y * stride + 3 * x;
					int b = bgr[source], g = bgr[source + 1], r = bgr[source + 2];
					int target = y * width + x;
					result[target] = Clamp((299 * r + 587 * g + 114 * b + 500) / 1000);
					result[pixelCount + target] = Clamp(128 + (-168736 * r - 331264 * g + 500000 * b) / 1000000);
					result[2 * pixelCount + target] = Clamp(128 + (500000 * r - 418688 * g - 81312 * b) / 1000000);
				}
			}
			return result;
		}

		private static byte Clamp(int value)
		{
			return (byte)(value < 0 ? 0 : value > 255 ? 255 : value);
		}
	}

	public static class ImageMath
	{
		/// <summary>Bytes a picture row takes: rows are padded to whole 4-byte words.</summary>
		public static int GetStride(int width, int bitsPerPixel)
		{
			return BufferMath.GetStride(width, bitsPerPixel / 8);
		}
	}
}
