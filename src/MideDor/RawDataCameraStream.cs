/*
 * Opens a raw-data camera source whose ports come from the camera's ServerInfo.cgi reply.
 * OpenStream sets host to the IP part of the address and Path2 to an empty string. It splits the
 * reply on ';' and stores the third and fourth fields in port and DataPort.
 * RawDataCameraStreamBase.OpenStream then connects its data channel to host:DataPort, so it is
 * called only after a successful query.
 */
using System;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using Basic.Deprecated.Trace;
using Basic.Net;
using Basic.Utils.Network;

namespace MideDor {
	public class RawDataCameraStream : RawDataCameraStreamBase {
		public RawDataCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) {
			IsKeepAliveEnabled = false;
		}

		protected override bool OpenStream(System.Threading.CancellationToken cancellationToken) {
			host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);;
			Path2 = "";
			// A reply with fewer than four fields makes OpenStream return false without opening
			// any socket.
			return QueryServerInfo() && base.OpenStream(cancellationToken);
		}

		private bool QueryServerInfo() {
			string serverInfo = CameraHttpClient3.SendRequest(Credentials2, string.Format("http://{0}/cgi-bin/ServerInfo.cgi", conParams.Address));
			Logger.Log("Определение порта данных." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/cgi-bin/ServerInfo.cgi", conParams.Address) + Environment.NewLine + "Ответ: " + serverInfo);
			string[] parts = serverInfo.Split(';');
			if(parts != null && parts.Length > 3) {
				// For example, x;y;80;7000 sets port to 80 and DataPort to 7000; a non-numeric
				// field yields 0 while the method still returns true.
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
