/*
 * Audio-capable sub-stream for MxPEG whose constructor fixes the URL from the address host (or the
 * whole address) and port (default 80). The URL carries stream=MxPEG and fps=0 and no further
 * options, and the request has no authentication token or payload.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class MobotixMxpegSubStream : G711AudioSubStream
{
	public MobotixMxpegSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		_address = AddressResolver.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		controlPort = int.Parse(AddressResolver.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

		_pathTail = "/control/faststream.jpg?stream=MxPEG&needlength&fps=0";
		_queryUrl = string.Format("http://{0}:{1}{2}", _address, controlPort, _pathTail);

	}

	protected override string GetAuthenticationToken()
	{
		return null;
	}

	protected override string GetRequestPayload()
	{
		return null;
	}
}
