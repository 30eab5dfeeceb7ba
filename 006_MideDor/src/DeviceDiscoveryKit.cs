/*
 * Builds a discovery kit from three finder and verificator pairs: default, ONVIF and additional
 * finders. All three verificators use the same optional brand and model patterns and flags, and
 * the optional credential is stored as the kit's authentication information.
 */
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Net;

/// <summary>
/// Набор средств поиска устройств, включая поиск устройств по протоколу ONVIF
/// </summary>
public class DeviceDiscoveryKit : DiscoveryKit
{
	public DeviceDiscoveryKit(Regex brandRegex = null, Regex modelRegex = null, NetworkCredential credential = null, RegexVerificationFlags flags = RegexVerificationFlags.None)
	{
		this.AddTools(new DefaultDeviceFinder(), new RegexVerificator(brandRegex, modelRegex, flags));
		this.AddTools(new OnvifDeviceFinder(), new OnvifDeviceVerificator(brandRegex, modelRegex, flags));
		this.AddTools(new AdditionalDeviceFinder(), new RegexVerificator(brandRegex, modelRegex, flags));
		this.AuthInformation = credential;
	}
}
