using Gardalor.RealTimeFrameProviding;

namespace MideDor {
	/// <summary>
	/// Written (part acumen33; the Ai-IC59's only driver in CameraDevicePlugin2, named there by typeof alone): the Ai-IC
	/// family's driver its Ai-ICxx registers for the same format (H.264), HttpPortDiscoveryStream: ports from
	/// /cgi-bin/ServerInfo.cgi, the logged-in data channel, the stream.
	/// </summary>
	public class SingleStreamHandler : HttpPortDiscoveryStream {
		public SingleStreamHandler(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) {
		}
	}
}
