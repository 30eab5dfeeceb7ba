using System;
using System.Drawing;

namespace Gardalor
{
	/// <summary>
	/// A frame's pixels: rows of Stride bytes (the row may end in padding), BitsPerPixel bits a
	/// pixel, and the time the frame was taken.
	/// </summary>
	public class ImageData : ImageDataBase<byte>
	{
		public ImageData(int width, int height, byte[] data, DateTime timestamp, int bitsPerPixel, int stride)
		{
			Width = width;
			Height = height;
			Data = data;
			Timestamp = timestamp;
			BitsPerPixel = bitsPerPixel;
			Stride = stride;
		}

		public int Width { get; }

		public int Height { get; }

		public override byte[] Data { get; }

		public DateTime Timestamp { get; }

		public int BitsPerPixel { get; }

		public int Stride { get; }

		public override Size Size { get { return new Size(Width, Height); } }
	}
}
