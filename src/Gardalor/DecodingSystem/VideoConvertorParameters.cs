using Gardalor.Config;

namespace Gardalor.DecodingSystem
{
	/// <summary>
	/// What is done to a decoded picture before it goes to its subscriber: scaled to ScaledWidth x ScaledHeight with
	/// ScalingQuality, turned by RotationMode and converted to PixelFormat; DecodingBuffersCount pictures can wait in
	/// the subscriber's buffer.
	/// </summary>
	public class VideoConvertorParameters
	{
		public VideoConvertorParameters(int scaledWidth, int scaledHeight, IppScaleQuality scalingQuality, McPixelFormats pixelFormat, RotationModes rotationMode, int decodingBuffersCount)
		{
			ScaledWidth = scaledWidth;
			ScaledHeight = scaledHeight;
			ScalingQuality = scalingQuality;
			PixelFormat = pixelFormat;
			RotationMode = rotationMode;
			DecodingBuffersCount = decodingBuffersCount;
		}

		public int ScaledWidth { get; }

		public int ScaledHeight { get; }

		public IppScaleQuality ScalingQuality { get; }

		public McPixelFormats PixelFormat { get; }

		public RotationModes RotationMode { get; }

		public int DecodingBuffersCount { get; }
	}
}
