/// <summary>
/// Feeds MJPEG frames into the legacy provider base. The constructor builds a frame assembler from
/// the inherited memory manager and routes its finished frames to OnFrameReceived, which stamps
/// each frame and then pushes it through the base. OpenStream assigns new session and stream GUIDs,
/// zeroes both tick counters and always reports success.
/// </summary>
public abstract class MjpegStreamProvider9 : LegacyFrameProvider {
	protected MjpegFrameAssembler Dispatcher;

	public MjpegStreamProvider9(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
		Dispatcher = new MjpegFrameAssembler(memoryManager);
		Dispatcher.FrameReceived = new MjpegFrameAssembler.FrameHandler(OnFrameReceived);
	}

	protected override bool OpenStream(System.Threading.CancellationToken cancellationToken) {
		sessionId = System.Guid.NewGuid();
		startTicks = 0L;
		streamId = System.Guid.NewGuid();
		endTicks = 0L;
		return true;
	}

	protected void OnFrameReceived(Gardalor.Frames.Video.RawMJPEGFrame frame) {
		LegacyFrameProvider.StampFrame((Gardalor.Frames.RawFrame)frame);
		base.PushFrame((Gardalor.Frames.RawFrame)frame);
	}
}
