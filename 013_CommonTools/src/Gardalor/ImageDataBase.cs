using System.Drawing;

namespace Gardalor
{
	/// <summary>
	/// A frame's size and its pixel elements, as the analysis reads any frame.
	/// </summary>
	public abstract class ImageDataBase<T>
	{
		public abstract Size Size { get; }

		public abstract T[] Data { get; }
	}
}
