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

		/// <summary>
		/// True for Empty (no size given, e.g. "keep the native frame size").
		/// </summary>
		public bool IsEmpty => this == Empty;

		public static bool operator ==(Int32Size left, Int32Size right) => left.Width == right.Width && left.Height == right.Height;

		public static bool operator !=(Int32Size left, Int32Size right) => !(left == right);

		public override bool Equals(object obj) => obj is Int32Size other && this == other;

		public override int GetHashCode() => Width * 397 ^ Height;
	}
}
