/// <summary>
/// Feeds MPEG-4 frames into the provider base. The constructor points the reader's FrameReceived at
/// OnFrameReceived, which publishes each frame through the base's static helper and then pushes it.
/// OpenStream resets the reader first, then assigns new stream and metadata GUIDs and zeroes both
/// timestamps, and it always returns true.
/// </summary>
public abstract class Mpeg4StreamProvider2 : FrameProviderBase3 {
	protected Mpeg4StreamReader Reader = new Mpeg4StreamReader();

	public Mpeg4StreamProvider2(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
		Reader.FrameReceived = new Mpeg4StreamReader.FrameReceivedHandler(OnFrameReceived);
	}

	protected override bool OpenStream(System.Threading.CancellationToken cancellationToken) {
		Reader.Reset();
		StreamId = System.Guid.NewGuid();
		FrameTimestamp = 0L;
		MetadataStreamId = System.Guid.NewGuid();
		MetadataTimestamp = 0L;
		return true;
	}

	protected void OnFrameReceived(Gardalor.Frames.Video.RawMPEG4Frame frame) {
		FrameProviderBase3.PublishRawFrame((Gardalor.Frames.RawFrame)frame);
		base.PushFrame((Gardalor.Frames.RawFrame)frame);
	}
}
