/*
 * Reads raw H.264 from /dgh264.raw. Chunks cut at any start delimiter are fed into an
 * H264VideoSource, whose parser excludes one slice type, and each assembled frame is raised
 * through OnNewFrame.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Parsing.TransportLevel.Pattern;

public class DLinkH264Stream : AudioStreamBase
{
	private FrameAssembler3 _iframeBuilder;
	private readonly IFrameContext _seqErrCounter = new H264VideoCodec(false);

	public DLinkH264Stream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override string GetStreamPath()
	{
		return "/dgh264.raw";
	}

	protected override void StartReading()
	{
		_iframeBuilder = new H264VideoSource(ReferencedBytes);
		_iframeBuilder.FrameReceived += base.OnNewFrame;

		var incomeStreamReader = ServiceLocator.CreateBorderReader
			<IChunkSource>(IncomingStream);
		// This loop has no exit condition, so reading ends only when ReadChunk or Submit throws.
		while (true)
		{
			var data = incomeStreamReader.ReadChunk();
			_iframeBuilder.Submit(data, true, _seqErrCounter);
		}
	}

	protected override ChunkParser CreateTransport()
	{
		return new BorderPatternMatcher(
			Connection.GetStream(), Delimiters.CheckAnyStart, Delimiters.CheckAnyStart, IncomingBorder.FromEnd);
	}
}
