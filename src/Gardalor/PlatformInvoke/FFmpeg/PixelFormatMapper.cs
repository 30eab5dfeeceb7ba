using System;

namespace Gardalor.PlatformInvoke.FFmpeg
{
	/// <summary>
	/// Translates between the program's pixel formats and the native libav decoder's.
	/// </summary>
	public static class PixelFormatMapper
	{
		public static FFmpegPixelFormat ToFFmpegPixelFormat(McPixelFormats format)
		{
			switch (format)
			{
				case McPixelFormats.RGB24:
				case McPixelFormats.RGB:
					return FFmpegPixelFormat.RGB24;
				// Rgb24 is the frames' 24-bit picture in B, G, R order (FrameDecoderBase keeps it as its BGR bytes).
				case McPixelFormats.Rgb24:
				case McPixelFormats.Bgr24:
					return FFmpegPixelFormat.BGR24;
				case McPixelFormats.Bgr32:
				case McPixelFormats.BGR32:
				case McPixelFormats.Bgra32:
				case McPixelFormats.BGRA32:
				case McPixelFormats.Rgb32:
				case McPixelFormats.Format32bpp:
				case McPixelFormats.Format32bppArgb:
				case McPixelFormats.RgbWithAlpha:
					return FFmpegPixelFormat.BGRA;
				case McPixelFormats.Yuv420:
				case McPixelFormats.YUV420P:
				case McPixelFormats.YCbCr420:
				case McPixelFormats.Yuv:
					return FFmpegPixelFormat.YUV420P;
				case McPixelFormats.YUY2:
					return FFmpegPixelFormat.YUYV422;
				case McPixelFormats.Nv12:
					return FFmpegPixelFormat.NV12;
				case McPixelFormats.Gray:
				case McPixelFormats.GRAY:
				case McPixelFormats.Grayscale:
					return FFmpegPixelFormat.GRAY8;
				default:
					throw new ArgumentOutOfRangeException(nameof(format), format, "The native decoder puts out no such pixel format.");
			}
		}

		public static McPixelFormats ToMcPixelFormat(FFmpegPixelFormat format)
		{
			switch (format)
			{
				case FFmpegPixelFormat.RGB24:
					return McPixelFormats.Rgb24;
				case FFmpegPixelFormat.BGR24:
					return McPixelFormats.Bgr24;
				case FFmpegPixelFormat.BGRA:
					return McPixelFormats.Bgra32;
				case FFmpegPixelFormat.YUV420P:
					return McPixelFormats.Yuv420;
				case FFmpegPixelFormat.YUYV422:
					return McPixelFormats.YUY2;
				case FFmpegPixelFormat.NV12:
					return McPixelFormats.Nv12;
				case FFmpegPixelFormat.GRAY8:
					return McPixelFormats.Gray;
				default:
					return McPixelFormats.Unknown;
			}
		}
	}

	/// <summary>
	/// Translates the program's scaling quality into the scaling algorithm of libav's swscale.
	/// </summary>
	public static class CodecMapper
	{
		public static SwsFlags ToSwsFlags(IppScaleQuality quality)
		{
			switch (quality)
			{
				case IppScaleQuality.NearestNeighbor:
				case IppScaleQuality.ippNearestNeighbor:
					return SwsFlags.Point;
				case IppScaleQuality.Fastest:
				case IppScaleQuality.Fast:
					return SwsFlags.FastBilinear;
				case IppScaleQuality.High:
				case IppScaleQuality.IPP_QUALITY:
					return SwsFlags.Bicubic;
				case IppScaleQuality.IPP_SMOOTH:
					return SwsFlags.Area;
				default:
					return SwsFlags.Bilinear;
			}
		}
	}
}
