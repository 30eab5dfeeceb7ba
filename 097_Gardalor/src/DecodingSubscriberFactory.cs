/*
 * Builds the frame subscriber a renderer registers for decoded video, carrying its id and
 * requested video types, an optional MJPEG-only frame-rate cap, and the RGB32 conversion to the
 * render size and rotation applied after decoding.
 */
using Gardalor;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.Sound;

internal static class DecodingSubscriberFactory
{
	#region Public Methods

	public static IFrameSubscriber GetDecodingSystemSubscriber(VideoRenderParams videoRenderParams, System.Guid subscriberId, Int32Size renderSize, Gardalor.Config.RotationModes rotationMode, IppScaleQuality scaleQuality, VideoRequiredTypes videoRequiredTypes = VideoRequiredTypes.Normal)
	{
		var decodingSubscriber = new IFrameSubscriber(subscriberId, videoRequiredTypes, 1);

		if (videoRenderParams.IsMjpegFrameRateLimited())
		{
			decodingSubscriber.SubscriberParams.DecodingFpsLimitOnlyForMjpeg = true;
			// A limit of zero or less still sets the MJPEG-only flag but leaves DecodingFps at its
			// default.
			if (videoRenderParams.GetMjpegFrameRateLimit() > 0)
			{
				decodingSubscriber.SubscriberParams.DecodingFps = videoRenderParams.GetMjpegFrameRateLimit();
			}
		}

		decodingSubscriber.SubscriberParams.PostDecodingParameters = new VideoConvertorParameters(
			renderSize.Width,
			renderSize.Height,
			scaleQuality,
			McPixelFormats.RGB32,
			rotationMode,
			10);

		return (decodingSubscriber);
	}

	#endregion Public Methods
}
