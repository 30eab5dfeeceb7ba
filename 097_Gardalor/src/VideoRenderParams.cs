/// <summary>
/// How the video renderer is set up, as the decoders read it: whether rendering must use the video card (only then
/// does the DXVA balancer place streams on the GPU), whether the balancer may move streams between CPU and GPU, and
/// whether the client limits the rate its MJPEG streams are decoded at (DecodingSubscriberFactory).
/// </summary>
public class VideoRenderParams
{
	public bool UseGpuRendering { get; set; }

	public bool GlobalBalancing { get; set; }

	public bool VideoRendererMustUseGpu()
	{
		return UseGpuRendering;
	}

	public bool IsEnabledGlobalBalancing()
	{
		return UseGpuRendering && GlobalBalancing;
	}

	public bool MjpegFrameRateLimited { get; set; }

	/// <summary>Frames a second MJPEG streams are decoded at when limited; 0 or less keeps the decoding rate.</summary>
	public int MjpegFrameRateLimit { get; set; }

	public bool IsMjpegFrameRateLimited()
	{
		return MjpegFrameRateLimited;
	}

	public int GetMjpegFrameRateLimit()
	{
		return MjpegFrameRateLimit;
	}
}
