/*
 * Maps a configured video stream format to the ONVIF schema encoding: MJpeg, H264 and Mpeg4 map
 * directly, and any other value falls back to JPEG.
 */
using Gardalor.Config;
using MideDor.OnvifMedia;
using VideoEncoding = Gardalor.ClientServer.Onvif.ServiceReferences.Schema.VideoEncoding;

public static class FormatConverter
{
	public static VideoEncoding ConvertFormat(VideoStreamFormats videoFormat)
	{
		switch (videoFormat)
		{
			case VideoStreamFormats.MJpeg:
				return VideoEncoding.JPEG;
			case VideoStreamFormats.H264:
				return VideoEncoding.H264;
			case VideoStreamFormats.Mpeg4:
				return VideoEncoding.MPEG4;
		}

		return VideoEncoding.JPEG;
	}
}
