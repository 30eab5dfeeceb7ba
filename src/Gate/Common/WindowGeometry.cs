/*
 * Immutable screen placement of a window as top, left, width and height doubles, sent with each
 * window request to the window service.
 */
using System;

namespace Gate.Common
{
	[Serializable]
	[GardalorSerializable]
	public class WindowGeometry
	{
		private readonly double _top;
		private readonly double _left;
		private readonly double _width;
		private readonly double _height;

		/// <summary>
		/// Top comes before left in the argument order, and sizes are stored unchecked, so negative
		/// values pass through.
		/// </summary>
		public WindowGeometry (double top, double left, double width, double height)
		{
			_top = top;
			_left = left;
			_width = width;
			_height = height;
		}

		public double Top {
			get {
				return _top;
			}
		}

		public double Left {
			get {
				return _left;
			}
		}

		public double Width {
			get {
				return _width;
			}
		}

		public double Height {
			get {
				return _height;
			}
		}
	}
}
