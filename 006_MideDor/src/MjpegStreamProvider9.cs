public abstract class MjpegStreamProvider9 : FrameProviderBase3 {
	protected MjpegFrameAssembler Dispatcher;

	public MjpegStreamProvider9(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
		Dispatcher = new MjpegFrameAssembler(MemoryManager);
		Dispatcher.FrameReceived = new MjpegFrameAssembler.FrameReceivedHandler(OnFrameReceived);
	}

	protected override bool StartSession(System.Threading.CancellationToken cancellationToken) {
		StreamId = System.Guid.NewGuid();
		FrameTimestamp = 0L;
		MetadataStreamId = System.Guid.NewGuid();
		MetadataTimestamp = 0L;
		return true;
	}

	protected void OnFrameReceived(Gardalor.Frames.Video.RawMJPEGFrame frame) {
		FrameProviderBase3.PublishRawFrame((Gardalor.Frames.RawFrame)frame);
		base.DeliverFrame((Gardalor.Frames.RawFrame)frame);
	}
}
