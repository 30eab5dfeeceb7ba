using System;

namespace Gardalor
{
	/// <summary>
	/// Whole-pixel size of a frame or a region.
	/// </summary>
	[Serializable]
	public struct Int32Size
	{
		public static readonly Int32Size Empty = new Int32Size(0, 0);

		public Int32Size(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }

		public int Height { get; }
	}
}
