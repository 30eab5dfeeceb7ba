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
}
