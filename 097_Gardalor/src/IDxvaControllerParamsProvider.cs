/// <summary>
/// The video card's decoding limits as the DXVA balancer weighs them (DxvaBalancer, DxvaBalanceEvaluator): its
/// capabilities and how many channels, megapixels per second and how much decode delay the CPU and the GPU take.
/// </summary>
public interface IDxvaControllerParamsProvider : IDecoderCapabilities
{
	double MaximumCapacityFor536870912Resolution { get; }

	double MaximumCapacityFor536870912ResolutionH265 { get; }

	double MaximumCapacityFor320x240Resolution { get; }

	double MaxDecodingChannels { get; }

	double MaxDecodingMps { get; }

	double MaxDecodingMpsWhenGpuEnable { get; }

	double MaxDecodeDelayMs { get; }

	double MaxDecodeDelayMsWhenGpuEnable { get; }
}
