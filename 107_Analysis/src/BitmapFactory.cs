using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

/// <summary>
/// The training images' byte forms: the pixel rows an IFrameProcessor scans (ProcessFrame) and the
/// one-byte-per-pixel mask it tests windows against (TryMatch).
/// </summary>
public static partial class BitmapFactory
{
	/// <summary>
	/// The bitmap's pixel rows, 24 bits a pixel when convert is set (else in its own format); stride
	/// receives the length of one row in bytes.
	/// </summary>
	public static byte[] Encode(Bitmap bitmap, ref int stride, bool convert)
	{
		PixelFormat format = convert ? PixelFormat.Format24bppRgb : bitmap.PixelFormat;
		BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, format);
		try
		{
			stride = Math.Abs(data.Stride);
			byte[] bytes = new byte[stride * bitmap.Height];
			Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
			return bytes;
		}
		finally
		{
			bitmap.UnlockBits(data);
		}
	}

	/// <summary>
	/// One byte a pixel, rows without padding: the brightest channel of the pixel, so any pixel that
	/// is not black counts as set.
	/// </summary>
	public static byte[] Pack(Bitmap bitmap)
	{
		int stride = 0;
		byte[] pixels = Encode(bitmap, ref stride, true);
		byte[] packed = new byte[bitmap.Width * bitmap.Height];
		for (int y = 0; y < bitmap.Height; y++)
		{
			for (int x = 0; x < bitmap.Width; x++)
			{
				int i = y * stride + x * 3;
				packed[y * bitmap.Width + x] = Math.Max(pixels[i], Math.Max(pixels[i + 1], pixels[i + 2]));
			}
		}
		return packed;
	}

	/// <summary>
	/// A 24-bit image (rows of width pixels, B, G, R) drawn in grey, each pixel a zoom by zoom square.
	/// </summary>
	public static Bitmap GrayScaleBitmap(int width, int height, byte[] data, int zoom)
	{
		var bitmap = new Bitmap(width * zoom, height * zoom, PixelFormat.Format24bppRgb);
		using (var graphics = Graphics.FromImage(bitmap))
		{
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int offset = (y * width + x) * 3;
					int gray = (data[offset] + data[offset + 1] + data[offset + 2]) / 3;
					using (var brush = new SolidBrush(Color.FromArgb(gray, gray, gray)))
						graphics.FillRectangle(brush, x * zoom, y * zoom, zoom, zoom);
				}
			}
		}
		return bitmap;
	}
}
