/*
 * Describes the original media endpoint: its path and namespace feed the base class's address and
 * service entry, and its capabilities include that address and report RTP over TCP and over
 * RTSP/TCP as supported and multicast as unsupported.
 */
namespace Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos
{
    using Gardalor.ClientServer.Onvif.ServiceImplementations;
    using Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement;

    internal class MediaServiceImplementationInfo : OnvifServiceImplementationInfo<MediaCapabilities>
    {
        #region Public Methods and Operators

        public override MediaCapabilities GetCapabilities(string serverAddressWithPort)
        {
            // XAddr is built the same way as in GetOnvifService, so the capabilities and the
            // service list point to the same address.
            return new MediaCapabilities
            {
                XAddr = GetXAddr(serverAddressWithPort),
                StreamingCapabilities = new RealTimeStreamingCapabilities
                {
                    RTP_RTSP_TCPSpecified = true,
                    RTP_RTSP_TCP = true,
                    RTP_TCPSpecified = true,
                    RTP_TCP = true,
                    RTPMulticastSpecified = true,
                    RTPMulticast = false
                }
            };
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// Appended directly to the server address, so an address A yields A/onvif/media.
        /// </summary>
        protected override string ServiceQuery => "/onvif/media";

        protected override string Namespace => "http://www.onvif.org/ver10/media/wsdl";
        #endregion
    }
}
