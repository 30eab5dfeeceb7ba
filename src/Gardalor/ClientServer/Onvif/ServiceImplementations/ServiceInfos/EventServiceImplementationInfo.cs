/*
 * Describes the event service. Its capabilities carry the XAddr built from the server address and
 * ServiceQuery path, and they report support for both WS subscription policy and pull points.
 */
using Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement;

namespace Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos
{
	internal class EventServiceImplementationInfo : OnvifServiceImplementationInfo<EventCapabilities>
	{
		public override EventCapabilities GetCapabilities(string serverAddressWithPort)
		{
			return new EventCapabilities
			{
				XAddr = GetXAddr(serverAddressWithPort),
				WSSubscriptionPolicySupport = true,
				WSPullPointSupport = true
			};
		}

		protected override string ServiceQuery
		{
			get
			{
				return "/onvif/events";
			}
		}

		protected override string Namespace
		{
			get
			{
				return "http://www.onvif.org/ver10/events/wsdl";
			}
		}
	}
}
