/*
 * Turns a decoded frame into a System.Drawing Bitmap and exposes its size, stride and pixel
 * format, which read as zero (or a fixed undecoded format) until the frame is decoded. A derived
 * decoder calls InitializeFromFrames to record source size, format and scaled size, and the stride
 * is computed from width and bits per pixel. ToBitmap returns a stored Bitmap directly or builds
 * one from raw rows, expanding narrow rows to 24-bit RGB first.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using Gardalor;

public abstract class BitmapFrameBase : DecodableFrame
{
	/// <summary>
	/// Value reported by Format while the frame is not decoded.
	/// </summary>
	private const McPixelFormats UndecodedFormat = (McPixelFormats)1;

	private int _scaledWidth;
	private int _scaledHeight;
	private int _width;
	private int _height;
	private int _stride;
	private McPixelFormats _format;

	public int ScaledWidth
	{
		get { return IsDecoded ? _scaledWidth : 0; }
	}

	public int ScaledHeight
	{
		get { return IsDecoded ? _scaledHeight : 0; }
	}

	public int Width
	{
		get { return IsDecoded ? _width : 0; }
	}

	public int Height
	{
		get { return IsDecoded ? _height : 0; }
	}

	public int Stride
	{
		get { return IsDecoded ? _stride : 0; }
	}

	public McPixelFormats Format
	{
		get { return IsDecoded ? _format : UndecodedFormat; }
	}

	protected BitmapFrameBase(IReferencedBytes data)
		: base(data)
	{
	}

	/// <summary>
	/// Must run before ToBitmap is useful, since every size and stride used there comes from these
	/// fields.
	/// </summary>
	protected void InitializeFromFrames(FrameSize sourceSize, McPixelFormats format, FrameSize scaledSize)
	{
		_width = sourceSize.Width;
		_height = sourceSize.Height;
		_stride = StrideCalculator.GetStride(_width, PixelFormatInfo.GetBitsPerPixel(format));
		_format = format;
		_scaledWidth = scaledSize.Width;
		_scaledHeight = scaledSize.Height;
	}

	public Bitmap ToBitmap()
	{
		// Before decoding there is nothing to convert, so callers get null.
		if (!IsDecoded) return null;

		// A Bitmap already held as decoded data is returned as the same instance, not copied.
		var ready = decodedData as Bitmap;
		if (ready != null) return ready;

		var bytes = (byte[])decodedData;
		var pixelFormat = PixelFormat.Format24bppRgb;
		var sourceStride = Stride;

		// Одноканальное изображение разворачиваем в три одинаковых канала
		if (Stride <= Width * 2)
		{
			pixelFormat = PixelFormat.Format24bppRgb;
			var rgb = new byte[_width * _height * 3];
			// Formats under 8 bits per pixel still step one byte per pixel.
			var sourceBytesPerPixel = Math.Max(1, PixelFormatInfo.GetBitsPerPixel(_format) / 8);
			// Each source pixel becomes three equal bytes; for example 640×480 grey input becomes
			// 921600 bytes.
			for (int y = 0, dst = 0; y < _height; y++)
			{
				for (int x = 0; x < _width; x++, dst += 3)
				{
					// Reads the last byte of each source pixel; at 16 bits per pixel (2 bytes), x
					// = 3 reads offset y × Stride + 7.
					var src = y * Stride + x * sourceBytesPerPixel + sourceBytesPerPixel - 1;
					// Missing source bytes leave that output pixel black.
					if (src >= bytes.Length) continue;
					rgb[dst] = bytes[src];
					rgb[dst + 1] = bytes[src];
					rgb[dst + 2] = bytes[src];
				}
			}
			bytes = rgb;
			sourceStride = _width * 3;
		}

		// Tested against the original stride, so an expanded grey image (Stride ≤ 2 × Width) stays
		// 24-bit.
		if (Stride >= Width * 4)
			pixelFormat = PixelFormat.Format32bppArgb;

		var bitmap = new Bitmap(_width, _height, pixelFormat);
		var bitmapData = bitmap.LockBits(new Rectangle(0, 0, _width, _height), ImageLockMode.ReadWrite, pixelFormat);
		// The copy is capped at the bitmap's own buffer (|stride| × height), so longer source data
		// is cut off. Source rows are copied one by one into the bitmap's padded rows.
		var rowLength = Math.Min(sourceStride, Math.Abs(bitmapData.Stride));
		for (int y = 0; y < _height; y++)
		{
			var offset = y * sourceStride;
			var length = Math.Min(rowLength, bytes.Length - offset);
			// Once the source runs out, the remaining bitmap rows are left as allocated.
			if (length <= 0) break;
			Marshal.Copy(bytes, offset, IntPtr.Add(bitmapData.Scan0, y * bitmapData.Stride), length);
		}
		bitmap.UnlockBits(bitmapData);
		return bitmap;
	}
}
