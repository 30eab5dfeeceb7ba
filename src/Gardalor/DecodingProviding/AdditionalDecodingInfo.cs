using QuabeTec.PlatformInvoke;

namespace Gardalor.DecodingProviding
{
	/// <summary>
	/// A channel's own decoder settings: whether FFmpeg decodes its MPEG-4 and IPP 6.1 its H.264, and how the picture
	/// is deinterlaced.
	/// </summary>
	public class AdditionalDecodingInfo
	{
		/// <summary>
		/// The settings of a channel that has none of its own: FFmpeg's H.264 and IPP's MPEG-4 decoders, deinterlacing
		/// as the decoder factory does it by default.
		/// </summary>
		public static readonly AdditionalDecodingInfo Empty = new AdditionalDecodingInfo(false, false, IppDeinterlacingMethod.Auto);

		public AdditionalDecodingInfo(bool isUseFFmpegMpeg4, bool isUseIpp61H264, IppDeinterlacingMethod ippDeinterlacingMethod)
		{
			IsUseFFmpegMpeg4 = isUseFFmpegMpeg4;
			IsUseIpp61H264 = isUseIpp61H264;
			IppDeinterlacingMethod = ippDeinterlacingMethod;
		}

		public bool IsUseFFmpegMpeg4 { get; }

		public bool IsUseIpp61H264 { get; }

		public IppDeinterlacingMethod IppDeinterlacingMethod { get; }
	}
}
