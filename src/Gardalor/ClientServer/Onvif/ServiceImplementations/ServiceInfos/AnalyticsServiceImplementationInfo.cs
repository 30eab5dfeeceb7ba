/*
 * Describes the analytics service in the same way as the other service infos: capabilities carry
 * only the XAddr, built from the server address and the ServiceQuery path. The namespace names
 * version 2.0 of the analytics WSDL.
 */
using Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement;

namespace Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos
{
	internal class AnalyticsServiceImplementationInfo : OnvifServiceImplementationInfo<AnalyticsCapabilities>
	{
		public override AnalyticsCapabilities GetCapabilities(string serverAddressWithPort)
		{
			return new AnalyticsCapabilities
			{
				XAddr = GetXAddr(serverAddressWithPort)
			};
		}

		protected override string ServiceQuery
		{
			get
			{
				// Path appended to the server address to form this service's XAddr.
				return "/onvif/analytics";
			}
		}

		protected override string Namespace
		{
			get
			{
				// This namespace uses http, like the other services' namespaces.
				return "http://www.onvif.org/ver20/analytics/wsdl";
			}
		}
	}
}
