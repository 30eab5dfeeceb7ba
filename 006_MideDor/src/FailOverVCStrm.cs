/*
 * Stream provider that takes the camera host and HTTP port from the connection address, passing
 * "80" as the fallback for the port lookup, and returns null for its URL part and snapshot URI.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class FailOverVCStrm : VivotekStreamProviderBase
{
	public FailOverVCStrm(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		cameraHost = NetworkAddressHelper.UTSGetStrPart(conParams.Address, AddressPart.Hostname, conParams.Address);
		cameraHttpPort = int.Parse(NetworkAddressHelper.UTSGetStrPart(conParams.Address, AddressPart.Port, "80"));
	}

	protected override string getUrlPart1()
	{
		return null;
	}

	protected override string GetSnapshotUri()
	{
		return null;
	}
}
