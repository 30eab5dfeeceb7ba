/*
 * Opens a camera source through TcpKeepAliveStreamBase after learning its ports from the camera's
 * ServerInfo.cgi. OpenStream sets host to the IP part of the address and Path2 to "/". It then
 * splits the reply on ';', taking the third field as port and the fourth as DataPort. The base
 * OpenStream connects its shared data channel to host:DataPort, so the query has to run first.
 * IsKeepAliveEnabled is turned off in the constructor.
 */
using System;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using Basic.Deprecated.Trace;
using Basic.Net;
using Basic.Utils.Network;

namespace MideDor {
	public class HttpPortDiscoveryStream : TcpKeepAliveStreamBase {
		public HttpPortDiscoveryStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) {
			IsKeepAliveEnabled = false;
		}

		protected override bool OpenStream(System.Threading.CancellationToken cancellationToken) {
			host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);;
			Path2 = "/";
			// When the reply has fewer than four fields, false is returned and the base never
			// opens the data channel.
			return QueryServerInfo() && base.OpenStream(cancellationToken);
		}

		private bool QueryServerInfo() {
			string serverInfo = CameraHttpClient3.SendRequest(Credentials2, string.Format("http://{0}/cgi-bin/ServerInfo.cgi", conParams.Address));
			Logger.Log("Определение порта данных." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/cgi-bin/ServerInfo.cgi", conParams.Address) + Environment.NewLine + "Ответ: " + serverInfo);
			string[] parts = serverInfo.Split(';');
			if(parts != null && parts.Length > 3) {
				// For a reply a;b;8080;6000, port becomes 8080 and DataPort becomes 6000; an
				// unparseable field becomes 0.
				int.TryParse(parts[2], out port);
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
