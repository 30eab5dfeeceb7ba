using System;
using System.Drawing;

namespace Gardalor
{
	/// <summary>
	/// A frame's pixels: rows of Stride bytes (the row may end in padding), BitsPerPixel bits a
	/// pixel, and the time the frame was taken. Callers build it either whole or field by field.
	/// </summary>
	public class ImageData : ImageDataBase<byte>
	{
		public ImageData()
		{
		}

		public ImageData(int width, int height, byte[] data, DateTime timestamp, int bitsPerPixel, int stride)
		{
			Size = new Size(width, height);
			Data = data;
			Timestamp = timestamp;
			BitsPerPixel = bitsPerPixel;
			Stride = stride;
		}

		/// <summary>A copy of the frame, its pixels copied.</summary>
		public ImageData(ImageData other)
			: this(other.Width, other.Height, other.Data == null ? null : (byte[])other.Data.Clone(), other.Timestamp, other.BitsPerPixel, other.Stride)
		{
		}

		public int Width => Size.Width;

		public int Height => Size.Height;

		public DateTime Timestamp { get; set; }

		public int BitsPerPixel { get; set; }

		/// <summary>The same value as BitsPerPixel, under the name some callers use.</summary>
		public int BitPerPixel { get => BitsPerPixel; set => BitsPerPixel = value; }

		public int Stride { get; set; }
	}
}
