using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Protocols.RtspRtp.Rtsp;

public class Channel3RtspStream : StreamProviderBase8
{
	public Channel3RtspStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
	}

	protected override NetworkStreamType GetNetworkStreamType()
	{
		return NetworkStreamType.Tcp;
	}

	protected override string _Wo9D6XDf3P2ISebiqIAvkINo2SkA()
	{
		return "/ch3.h264";
	}

	protected override int GetPort()
	{
		return NetworkAddressHelper._FIcEleyjvCvuGrTiF01jbV4bYCD(this.conParams.Address, 554);
	}
}
