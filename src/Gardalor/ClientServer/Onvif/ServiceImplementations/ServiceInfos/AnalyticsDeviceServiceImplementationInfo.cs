/*
 * Describes the analytics device service. Its capabilities object carries only the XAddr, which
 * the base GetXAddr builds from the server address together with this class's ServiceQuery path.
 * The namespace identifies which service the entry describes.
 */
using Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement;

namespace Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos
{
	internal class AnalyticsDeviceServiceImplementationInfo : OnvifServiceImplementationInfo<AnalyticsDeviceCapabilities>
	{
		public override AnalyticsDeviceCapabilities GetCapabilities(string serverAddressWithPort)
		{
			return
				new AnalyticsDeviceCapabilities
				{
					XAddr = GetXAddr(serverAddressWithPort)
				};
		}

		protected override string ServiceQuery
		{
			// Path appended to the server address to form this service's XAddr.
			get { return "/onvif/analytics_device"; }
		}

		protected override string Namespace
		{
			get
			{
				return "http://www.onvif.org/ver10/analyticsdevice/wsdl";
			}
		}
	}
}
