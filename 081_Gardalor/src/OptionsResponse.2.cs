// ReSharper disable once CheckNamespace
class OptionsResponse : RtspResponseBase
{
	public OptionsResponse(int cSeq) : base(cSeq)
	{
	}

	public override string Serialize()
	{
		// Lists exactly the five methods that RtspSessionHandler has Handle methods for, and
		// echoes the request CSeq.
		return string.Format("RTSP/1.0 200 OK{0}CSeq: {1}{0}Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN{0}{0}",
			NalUnitSplitter.LineBreak, CSeq);
	}
}
