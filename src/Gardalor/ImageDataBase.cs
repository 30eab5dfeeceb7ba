using System.Drawing;

namespace Gardalor
{
	/// <summary>
	/// A frame's size and its pixel elements, as the analysis reads any frame.
	/// </summary>
	public abstract class ImageDataBase<T>
	{
		public Size Size { get; set; }

		public T[] Data { get; set; }
	}
}
