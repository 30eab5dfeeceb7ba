/// <summary>
/// The rest of DecoderChannel: the video card's limits as the DXVA balancer reads them. The decode delays are the
/// first two values it is made with, the card's overload thresholds the other two; the channel and megapixel limits
/// are set by BalanceScheduler from the card's capacity less what other decoders use.
/// </summary>
internal partial class DecoderChannel : IDxvaControllerParamsProvider
{
	private double InterlacingThreshold => _frameRate;

	private double ScalingThreshold => _scale;

	public double MaxDecodingChannels { get; set; }

	public double MaxDecodingMps { get; set; }

	public double MaxDecodingMpsWhenGpuEnable { get; set; }

	public double MaxDecodeDelayMs => _pixelRate;

	public double MaxDecodeDelayMsWhenGpuEnable => _bitRate;

	public double MaximumCapacityFor536870912Resolution => MaxDecodingChannels;

	public double MaximumCapacityFor536870912ResolutionH265 => MaxDecodingMpsWhenGpuEnable;

	public double MaximumCapacityFor320x240Resolution => MaxDecodingMps;
}
