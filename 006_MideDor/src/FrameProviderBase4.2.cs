/// <summary>
/// Connects an H.264 frame assembler to the provider pipeline. The constructor routes the
/// assembler's FrameReady callback to OnH264FrameReceived, which prepares each finished frame and
/// passes it on as a video frame. Connect resets the assembler and starts new stream and channel
/// ids with their counters at zero.
/// </summary>
public abstract class FrameProviderBase4 : FrameProviderBase2
{
	protected FrameAssembler frameAssembler = new  FrameAssembler();

	public FrameProviderBase4(global::Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, global::Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
	        : base(conParams, subParams)
	{
		this.frameAssembler.FrameReady = new FrameAssembler.FrameCallback(this.OnH264FrameReceived);
	}

	protected void OnH264FrameReceived(global::Gardalor.Frames.Video.RawH264Frame frame)
	{
		FrameProviderBase2.PrepareFrame(frame);
		base.OnVideoFrameReceived(frame);
	}
    
	protected override bool Connect()
	{
		frameAssembler.Reset();        
		StreamId = global::System.Guid.NewGuid();
		FrameIndex = 0;

		ChannelId = global::System.Guid.NewGuid();
		ChannelSequence = 0;

		return true;
	}
}
