/*
 * Connects to a camera whose data port has to be learned over HTTP before the base class opens the
 * data channel. TryConnect sets host to the IP part of the address and asks ServerInfo.cgi for a
 * reply split on ';'. It stores the reply's third and fourth fields in Port and DataPort. Only
 * then does FrameDecodingStreamBase.TryConnect connect to host:DataPort, so the query must come
 * first. Decoding is switched off in the constructor.
 */
using System;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using Basic.Deprecated.Trace;
using Basic.Net;
using Basic.Utils.Network;

namespace MideDor {
	public class FrameDecodingCameraStream : FrameDecodingStreamBase {
		public FrameDecodingCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) {
			EnableDecoding = false;
		}

		protected override bool TryConnect(System.Threading.CancellationToken cancellationToken) {
			host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);;
			Path2 = "";
			// The && short-circuits: when the reply has too few fields, false is returned and the
			// base connect never runs.
			return QueryServerInfo() && base.TryConnect(cancellationToken);
		}

		private bool QueryServerInfo() {
			string serverInfo = CameraHttpClient3.SendRequest(Credentials2, string.Format("http://{0}/cgi-bin/ServerInfo.cgi", conParams.Address));
			Logger.Log("Определение порта данных." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/cgi-bin/ServerInfo.cgi", conParams.Address) + Environment.NewLine + "Ответ: " + serverInfo);
			string[] parts = serverInfo.Split(';');
			if(parts != null && parts.Length > 3) {
				// A reply such as a;b;80;5000 gives Port 80 and DataPort 5000; a field that fails
				// to parse becomes 0, yet the method still returns true.
				int.TryParse(parts[2], out Port);
				int.TryParse(parts[3], out DataPort);
				return true;
			}
			return false;
		}

		public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) {
			NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);
			string ip = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
			int portQuery = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
		}
	}
}
