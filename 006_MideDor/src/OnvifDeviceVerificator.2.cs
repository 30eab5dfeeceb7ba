/*
 * Regex verificator for ONVIF-found devices. Info exposes its flags as text, and SortComparer
 * supplies an OnvifComparer, so its order among verificators comes from that comparer rather than
 * from the base class.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.Onvif.Discovery;

/// <summary>
/// Вариант проверщика для OnvifDeviceFinder
/// </summary>
public class OnvifDeviceVerificator : RegexVerificator, IVerificatorInfo, IVerificatorPriority
{
    private readonly OnvifComparer comparer = new OnvifComparer();

	public string Info
	{
		get
		{
			return Flags.ToString();
		}
	}

	protected override IComparer<IDeviceVerificator> SortComparer
	{
		get
		{
			return this.comparer;
		}
	}

	public OnvifDeviceVerificator(Regex brandRegex = null, Regex modelRegex = null, RegexVerificationFlags flags = RegexVerificationFlags.None) : base(brandRegex, modelRegex, flags)
	{
	}
}
