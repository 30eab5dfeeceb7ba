using System.Collections.Generic;

namespace Gardalor.Analysis
{
	/// <summary>
	/// A motion detector working over zones: the channel sets its zones, then hands it each frame and gets back the
	/// motion found in them (null when there is none).
	/// </summary>
	public abstract class ZoneDetectorBase
	{
		protected bool isMcMotionDetector;

		protected bool isFullDecode;

		protected bool isPresentMV;

		protected bool isNeedFullDecode;

		protected bool isShadowDetecting;

		protected bool isH264PartlyOptimized;

		protected double fullAnalyzeFPS;

		protected MDZone[] Zones { get; private set; } = new MDZone[0];

		public int ZonesCount => Zones.Length;

		public void SetZones(IEnumerable<MDZone> zones)
		{
			Zones = new List<MDZone>(zones).ToArray();
			OnZonesChanged();
		}

		public abstract MotionMap Detect(IFrame frame);

		public abstract void ReadBackgroundBytes(byte[] background, int[] mask);

		public abstract BackgroundImage GetBackgroundImage();

		protected abstract void OnZonesChanged();

		/// <summary>
		/// A learned background of one grey byte a cell (width by height cells, row by row) and, a cell each, whether
		/// the cell is background now.
		/// </summary>
		protected static BackgroundImage CreateGreyBackgroundImage(int width, int height, byte[] background, bool[] isBackground)
		{
			return new BackgroundImage
			{
				Background = new ImageData(width, height, background, System.DateTime.Now, 8, width),
				IsBackground = isBackground
			};
		}
	}
}
