/*
 * Gives the UDP discovery base a display name, a brand string, an error text and a
 * case-insensitive reply pattern.
 */
using System.Text.RegularExpressions;

/// <summary>
/// Tantos TSiDVm211F
/// </summary>
class TantosDeviceFinder : UdpDeviceDiscovery
{
	#region overrides of UdpDeviceDiscovery

	public override string GetName()
	{
		return "Tantos TSiDVm211F DeviceFinder";
	}

	protected override string DeviceBrand
	{
		get { return "Tantos"; }
	}

	protected override Regex ResponsePattern
	{
		// A new Regex is built on each read, and it is unanchored, so the brand text may appear
		// anywhere in a reply.
		get { return new Regex("Tantos", RegexOptions.IgnoreCase); }
	}

	protected override string ServiceName { get
	{
		return "Ошибка при поиске Tantos TSiDVm211F-серии";
	} }
	#endregion
}
