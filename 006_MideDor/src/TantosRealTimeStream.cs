using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ip.Cameras.Common.Rtp;

public class TantosRealTimeStream : RtspFrameProvider
{
	#region Overrides of RtspRtpFrameProvider

	public TantosRealTimeStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
	}

	protected override string GetMediaPath()
	{
		// Low selects ids=1; every other stream type selects ids=2.
		string streamTypeValue = subParams.StreamType == Gardalor.StreamTypes.Low ? "1" : "2";
		string result = String.Format("/mode=real&idc=1&ids={0}", streamTypeValue);
		return result;
	}

	// The RTSP port written in the address, else 554 (the default of the stream's first base, RtspRtpFrameProvider).
	protected override int GetTcpPort() => ConnectionParametersExtensions.GetNetworkPortFromAddress(conParams, 554);

	#endregion
}
