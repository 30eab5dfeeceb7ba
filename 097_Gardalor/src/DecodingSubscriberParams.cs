using Gardalor;
using Gardalor.DecodingProviding;
using Gardalor.DecodingSystem;

/// <summary>
/// How a subscriber's frames are decoded: at most MaxConcurrentUsedDecodedFrame decoded frames held by it at once, at
/// most DecodingFps frames a second (for MJPEG only, where DecodingFpsLimitOnlyForMjpeg), with the alternative video
/// decoder where forced, the decoder settings of the channel, and what is done to each decoded picture
/// (PostDecodingParameters).
/// </summary>
public class DecodingSubscriberParams
{
	public int MaxConcurrentUsedDecodedFrame { get; set; }

	public double DecodingFps { get; set; }

	public bool DecodingFpsLimitOnlyForMjpeg { get; set; }

	public bool ForceUseAltVideoDecoder { get; set; }

	public AdditionalDecodingInfo AdditionalDecodingInfo { get; set; }

	public VideoConvertorParameters PostDecodingParameters { get; set; }

	public bool IsUseVideoCardDecoding { get; set; }

	public VideoRequiredTypes VideoRequiredType { get; set; }

	public VideoRequiredFramesSkippingModes VideoRequiredFramesSkippingMode { get; set; }

	public bool UseAccurateDecodingFps { get; set; }

	public bool DisableReinitializeDecoder { get; set; }

	public bool DisablePartlyDecodeForH264AndMpeg4 { get; set; }

	public bool IsUseFFmpegAlternativeDecoding { get; set; }

	public object Clone()
	{
		return MemberwiseClone();
	}

	/// <summary>
	/// Takes every value of source into this object, so holders of this object see them.
	/// </summary>
	public void FillValuesFrom(DecodingSubscriberParams source)
	{
		MaxConcurrentUsedDecodedFrame = source.MaxConcurrentUsedDecodedFrame;
		DecodingFps = source.DecodingFps;
		DecodingFpsLimitOnlyForMjpeg = source.DecodingFpsLimitOnlyForMjpeg;
		ForceUseAltVideoDecoder = source.ForceUseAltVideoDecoder;
		AdditionalDecodingInfo = source.AdditionalDecodingInfo;
		PostDecodingParameters = source.PostDecodingParameters;
		IsUseVideoCardDecoding = source.IsUseVideoCardDecoding;
		VideoRequiredType = source.VideoRequiredType;
		VideoRequiredFramesSkippingMode = source.VideoRequiredFramesSkippingMode;
		UseAccurateDecodingFps = source.UseAccurateDecodingFps;
		DisableReinitializeDecoder = source.DisableReinitializeDecoder;
		DisablePartlyDecodeForH264AndMpeg4 = source.DisablePartlyDecodeForH264AndMpeg4;
		IsUseFFmpegAlternativeDecoding = source.IsUseFFmpegAlternativeDecoding;
	}
}
