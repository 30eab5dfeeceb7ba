namespace Gardalor.Analysis
{
	/// <summary>
	/// The background a motion detector has learned for a channel: the background picture and, one
	/// flag a pixel in row order, whether that pixel is background now.
	/// </summary>
	public class BackgroundImage
	{
		public ImageData Background;

		public bool[] IsBackground;
	}
}
