using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

class StreamTypePathProvider : RtspStreamBase
{
	public StreamTypePathProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override string GetStreamPath()
	{
		// Each stream type maps to a fixed path; any other type fails the connection with
		// ConnectionException.
		switch (subParams.StreamType)
		{
			case StreamTypes.Main:
				return "/main";
			case StreamTypes.Preview:
				return "/sub";
			case StreamTypes.Third:
				return "/third";
			default:
				throw new ConnectionException("Unknown video stream is selected. Camera supports only three video streams.");
		}
	}

	protected override int GetPort()
	{
		return 554;
	}
}
