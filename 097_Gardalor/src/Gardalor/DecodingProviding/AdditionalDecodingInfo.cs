using QuabeTec.PlatformInvoke;

namespace Gardalor.DecodingProviding
{
	/// <summary>
	/// A channel's own decoder settings: whether the IPP decoders are used (and IPP 6.1's H.264 one), and how the
	/// picture is deinterlaced.
	/// </summary>
	public class AdditionalDecodingInfo
	{
		public static readonly AdditionalDecodingInfo Empty = new AdditionalDecodingInfo(false, false, IppDeinterlacingMethod.Disable);

		public AdditionalDecodingInfo(bool useIpp, bool isUseIpp61H264, IppDeinterlacingMethod ippDeinterlacingMethod)
		{
			UseIpp = useIpp;
			IsUseIpp61H264 = isUseIpp61H264;
			IppDeinterlacingMethod = ippDeinterlacingMethod;
		}

		public bool UseIpp { get; }

		public bool IsUseIpp61H264 { get; }

		public IppDeinterlacingMethod IppDeinterlacingMethod { get; }
	}
}
