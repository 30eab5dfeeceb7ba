/*
 * Supplies GNS brand data to UdpDeviceDiscovery: a case-insensitive pattern matching replies like
 * "GNS B12" or "gns - b3", and a Russian error-message text as service name.
 */
using System.Text.RegularExpressions;

internal class GnsBSeriesDeviceFinder : UdpDeviceDiscovery
{
    public override string GetName()
	{
		return "Gns B-Series DeviceFinder";
	}

	protected override string DeviceBrand
	{
		get
		{
			return "GNS";
		}
	}

	protected override Regex ResponsePattern
    {
        get
		{
			return new Regex("GNS\\s*\\W*\\s*B\\d+", RegexOptions.IgnoreCase);
		}
    }

	protected override string ServiceName { get
	{
		return "Ошибка при поиске GNS B-серии";
	} }
}
