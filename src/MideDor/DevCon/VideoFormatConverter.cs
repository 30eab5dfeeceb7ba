/*
 * Maps configured video stream formats to ONVIF media encodings: MJPEG goes to JPEG, and H264 and
 * MPEG4 go to their namesakes.
 */
namespace MideDor.DevCon
{
	public static class VideoFormatConverter
	{
		public static MideDor.OnvifMedia.VideoEncoding ConvertFormat(Gardalor.Config.VideoStreamFormats videoFormat)
		{
			if (videoFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
				return MideDor.OnvifMedia.VideoEncoding.JPEG;
			if (videoFormat == Gardalor.Config.VideoStreamFormats.H264)
				return MideDor.OnvifMedia.VideoEncoding.H264;
			if (videoFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
				return MideDor.OnvifMedia.VideoEncoding.MPEG4;
			// Any other format, undefined enum values included, falls back to JPEG.
			return MideDor.OnvifMedia.VideoEncoding.JPEG;
		}
	}
}
