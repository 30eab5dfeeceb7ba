/*
 * Describes the receiver endpoint: its path and namespace feed the base class's address and
 * service entry, and its capabilities report that address, RTP over TCP and over RTSP/TCP, and a
 * fixed receiver count.
 */
namespace Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos
{
    using Gardalor.ClientServer.Onvif.ServiceImplementations;
    using Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement;

    internal class ReceiverServiceImplementationInfo : OnvifServiceImplementationInfo<ReceiverCapabilities>
    {
        #region Public Methods and Operators

        public override ReceiverCapabilities GetCapabilities(string serverAddressWithPort)
        {
            // Every value here is constant; only XAddr depends on the address passed in.
            return new ReceiverCapabilities
            {
                XAddr = GetXAddr(serverAddressWithPort),
                RTP_RTSP_TCP = true,
                RTP_TCP = true,
                SupportedReceivers = 500
            };
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// Appended directly to the server address, so an address A yields A/onvif/receiver.
        /// </summary>
        protected override string ServiceQuery => "/onvif/receiver";

        protected override string Namespace => "http://www.onvif.org/ver10/receiver/wsdl";
        #endregion
    }
}
