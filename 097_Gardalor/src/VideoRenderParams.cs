/// <summary>
/// How the video renderer is set up, as the decoders read it: whether rendering must use the video card (only then
/// does the DXVA balancer place streams on the GPU) and whether the balancer may move streams between CPU and GPU.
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
}
