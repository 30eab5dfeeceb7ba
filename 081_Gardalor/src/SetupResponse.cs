// ReSharper disable once CheckNamespace

class SetupResponse : RtspResponseBase
{
	private readonly byte rtpChannel;
	private readonly byte rtcpChannel;
	private readonly int session;

	public SetupResponse(int cSeq, int session, byte rtpChannel, byte rtcpChannel) : base(cSeq)
	{
		this.session = session;
		this.rtpChannel = rtpChannel;
		this.rtcpChannel = rtcpChannel;
	}

	public override string Serialize()
	{
		// Confirms RTP-over-TCP interleaving on the channel pair chosen in SETUP, so channels 0
		// and 1 give "interleaved=0-1". It also hands out the session id that PLAY must repeat.
		return string.Format("RTSP/1.0 200 OK{0}CSeq: {1}{0}Transport: RTP/AVP/TCP;interleaved={2}-{3}{0}Session: {4}{0}{0}",
			NalUnitSplitter.LineBreak, CSeq, rtpChannel, rtcpChannel, session);
	}
}
