using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

/// <summary>
/// Uses a fixed MxPEG stream URL with fps=0 and no per-stream parameters; only audio is extracted
/// from it.
/// </summary>
public class MobotixMxpegSubStream : G711AudioSubStream
{
	public MobotixMxpegSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		m_connectionAddress = AddressResolver.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		m_connectionPort = int.Parse(AddressResolver.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

		m_strUrlPath = "/control/faststream.jpg?stream=MxPEG&needlength&fps=0";
		m_strLiveStreamUrl = string.Format("http://{0}:{1}{2}", m_connectionAddress, m_connectionPort, m_strUrlPath);

	}

	protected override string GetAuthPath()
	{
		return null;
	}

	protected override string GetVSDKParameters()
	{
		return null;
	}
}
