/*
 * Configures an RTSP source whose path depends on the stream type: /rtsph264sxga for the main
 * stream and /rtsph264480p otherwise. The constructor parses a port from the address, defaulting
 * to 80. Each OpenStream replaces that port with one queried from the camera.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Net;
using Basic.Utils.Network;
using Basic.Utils.Text;

namespace MideDor {
	public class RtspH264Stream : RtspFrameProvider {
		public RtspH264Stream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) {
			ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
			port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
			if(subParams.StreamType == Gardalor.StreamTypes.MainStream) {
				auxiliaryText = "/rtsph264sxga";
			} else {
				auxiliaryText = "/rtsph264480p";
			}
		}

		protected override bool OpenStream(System.Threading.CancellationToken cancellationToken) {
			// PortQueryHelper reads the port from the camera's http.asp page. On any failure, the
			// -1 it leaves is overwritten with 553 before the base opens the stream.
			if(!PortQueryHelper.TryGetOldSpookPort(credentials, conParams.Address, out port)) {
				port = 553;
			}
			return base.OpenStream(cancellationToken);
		}

		/// <summary>
		/// Returns null for both builders so auxiliaryText set in the constructor is used.
		/// </summary>
		protected virtual string BuildPrimaryPath() {
			return null;
		}

		protected virtual string BuildSecondaryPath() {
			return null;
		}
	}
}
