namespace Gardalor.PlatformInvoke.FFmpeg
{
	/// <summary>
	/// The codec a native libav decoder is opened for, numbered as the libav codec ids of the wrapper library.
	/// Names that stand for the same codec have the same number.
	/// </summary>
	public enum FFmpegCodecId
	{
		MJPEG = 8,
		FF_CODEC_ID_MJPEG = MJPEG,
		MPEG4 = 13,
		Mpeg4 = MPEG4,
		MPEG4_SIMPLE = MPEG4,
		MS_MPEG4 = 17,
		H264 = 28,
		FF_CODEC_ID_H264 = H264,
		HEVC = 0x48323635
	}

	/// <summary>
	/// The pixel layout of a picture the native libav decoder puts out, numbered as libav's pixel formats.
	/// </summary>
	public enum FFmpegPixelFormat
	{
		None = -1,
		YUV420P = 0,
		YUYV422 = 1,
		RGB24 = 2,
		BGR24 = 3,
		GRAY8 = 8,
		NV12 = 23,
		BGRA = 28
	}

	/// <summary>
	/// The scaling algorithm of libav's swscale, as its flag bits.
	/// </summary>
	public enum SwsFlags
	{
		FastBilinear = 1,
		Bilinear = 2,
		Bicubic = 4,
		Point = 0x10,
		Area = 0x20
	}
}
