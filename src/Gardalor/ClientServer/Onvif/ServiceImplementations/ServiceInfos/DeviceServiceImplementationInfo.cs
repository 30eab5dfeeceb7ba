/*
 * Describes the device management service. Besides the XAddr built from the server address and
 * ServiceQuery path, its capabilities include system capabilities that list the protocol versions
 * it reports as supported.
 */
using Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement;

namespace Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos
{
	internal class DeviceServiceImplementationInfo : OnvifServiceImplementationInfo<DeviceCapabilities>
	{
		public override DeviceCapabilities GetCapabilities(string serverAddressWithPort)
		{
			var capabilities = new DeviceCapabilities();
			capabilities.XAddr = GetXAddr(serverAddressWithPort);
			var systemCapabilities = new SystemCapabilities1();
			// Each entry is a Major/Minor pair, so this array reports versions 2.0, 2.10, 2.20 and
			// 2.21. Adding a version here changes what clients see as supported.
			systemCapabilities.SupportedVersions = new OnvifVersion[]
			{
				new OnvifVersion { Major = 2, Minor = 0 },
				new OnvifVersion { Major = 2, Minor = 10 },
				new OnvifVersion { Major = 2, Minor = 20 },
				new OnvifVersion { Major = 2, Minor = 21 }
			};
			capabilities.System = systemCapabilities;
			return capabilities;
		}

		protected override string ServiceQuery
		{
			get
			{
				// Path appended to the server address to form this service's XAddr.
				return "/onvif/device_service";
			}
		}

		protected override string Namespace
		{
			get
			{
				return "http://www.onvif.org/ver10/device/wsdl";
			}
		}
	}
}
