/*
 * Describes the Media2 endpoint: its path and namespace feed the base class's address and service
 * entry, and its capabilities report RTSP streaming and RTP over RTSP/TCP as supported and
 * multicast as unsupported. Unlike the media descriptor, the returned capabilities carry no
 * service address.
 */
namespace Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos
{
    using Gardalor.ClientServer.Onvif.ServiceImplementations;
    using Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement;
    using Gardalor.ClientServer.Onvif.ServiceReferences.Media2;
    using Gardalor.ClientServer.Onvif.ServiceReferences.Schema;

    internal class Media2ServiceImplementationInfo : OnvifServiceImplementationInfo<Capabilities2>
    {
        #region Public Methods and Operators

        public override Capabilities2 GetCapabilities(string serverAddressWithPort)
        {
            // Each Specified flag set to true makes the serializer emit its paired value, so
            // RTPMulticast is sent as an explicit false rather than omitted.
            return new Capabilities2
            {
                StreamingCapabilities = new StreamingCapabilities1
                {
                    RTP_RTSP_TCPSpecified = true,
                    RTP_RTSP_TCP = true,
                    RTSPStreamingSpecified = true,
                    RTSPStreaming = true,
                    RTPMulticastSpecified = true,
                    RTPMulticast = false
                }
            };
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// Appended directly to the server address, so an address A yields A/onvif/media2.
        /// </summary>
        protected override string ServiceQuery => "/onvif/media2";

        protected override string Namespace => "http://www.onvif.org/ver20/media/wsdl";
        #endregion
    }
}
