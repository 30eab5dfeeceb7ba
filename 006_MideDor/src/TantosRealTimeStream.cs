using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public class TantosRealTimeStream : RtspRtpFrameProvider
{
	#region Overrides of RtspRtpFrameProvider

	public TantosRealTimeStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
	}

	protected override string GetRequestPath()
	{
		// Low selects ids=1; every other stream type selects ids=2.
		string streamTypeValue = subParams.StreamType == StreamTypes.Low ? "1" : "2";
		string result = String.Format("/mode=real&idc=1&ids={0}", streamTypeValue);
		return result;
	}

	#endregion
}
