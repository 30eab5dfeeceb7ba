/*
 * Checks discovered devices through the regular-expression matching of
 * RegularExpressionVerificator, sorts verificators with one OnvifComparer per instance, and
 * reports the manufacturer as the text of DeviceInstance.
 */
#pragma warning disable 1591

using global::System;
using global::System.Text;
using global::System.Text.RegularExpressions;
using global::Basic.Device.Discovery;
using global::Basic.Device.Discovery.Verificators.RegularExpression;
using global::Gardalor.IpDevices.Discovery;
using global::System.Collections.Generic;
using global::System.Linq;
using global::MideDor.DevCon.Onvif.Discovery;


public class OnvifDeviceVerificator2 : RegularExpressionVerificator, IDeviceVerificator, INamedItem2
{
	public string Manufacturer
	{
		get
		{
			return DeviceInstance.ToString();
		}
	}
	
	protected override IComparer<IDeviceVerificator> DefaultComparer
	{
		get
		{
			return _comparer;
		}
	}
	
	private readonly OnvifComparer _comparer = new OnvifComparer();
	
	/// <summary>
	/// Both regexes and the flags go unchanged to the base constructor.
	/// </summary>
	public OnvifDeviceVerificator2(Regex b = null, Regex c = null, RegexVerificationFlags e = RegexVerificationFlags.None)
		: base(b, c, e)
	{
	}
}
