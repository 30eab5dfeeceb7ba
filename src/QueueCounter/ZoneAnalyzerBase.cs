using System.Collections.Generic;

using Gardalor;
using Gardalor.Analysis;
using System.Windows;
using System.Drawing;

namespace QueueCounter
{
	public abstract class ZoneAnalyzerBase
	{
		protected bool isEnabled;
		public abstract int[] CountPerZone(
			ImageData frame, MotionMap motionMap, 
			List<DetectZoneDef> zones, QueueCounterSettings settings);

		public abstract bool IsStandingZone(DetectZoneDef zone);
		

		public abstract int RequiredFrameCount { get; }

		public bool IsEnabled
		{
			get { return isEnabled; }
		}


		/// <summary>
		/// math rectangle: [0;1] float to [0;pixel] and a correct rounding
		/// </summary>
		/// <param name="rect">rectangle in the configuration file (float, [0;1] values)</param>
		/// <param name="size">size of the image</param>
		/// <returns></returns>
		protected Rectangle ToPixelRectangle(Rect rect, System.Drawing.Size size)
		{
			// Truncates each value; 0.5 of 101 pixels gives 50.
			return new Rectangle((int)(rect.X*size.Width),
				(int)(rect.Y*size.Height),
				(int)(rect.Width*size.Width),
				(int)(rect.Height*size.Height));
		}
	}
}
