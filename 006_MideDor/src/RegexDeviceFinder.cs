using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;

/// <summary>
/// Finds the devices whose model name matches a pattern (the MicroDigital NetworkCameraPlugin's Ixxxx and N types, each
/// in a kit of its own with no verificator): the UPnP search, as 003's RegexDiscoveryKit pairs it with its regular expressions.
/// </summary>
public class RegexDeviceFinder : FinderBase
{
    private readonly Regex modelRegex;
    private UpnpFinder finder;

    public RegexDeviceFinder(Regex modelRegex)
    {
        this.modelRegex = modelRegex;
    }

    public override string GetName()
    {
        return "RegexDeviceFinder";
    }

    public override void StartSearch()
    {
        finder = new UpnpFinder();
        finder.DeviceFound += (sender, args) =>
        {
            if (args.DeviceInformation.ModelName != null && modelRegex.IsMatch(args.DeviceInformation.ModelName))
                OnDeviceFound(args.DeviceInformation);
        };
        finder.StartSearch();
    }

    public override void StopSearch()
    {
        if (finder != null)
        {
            finder.StopSearch();
            finder = null;
        }
    }
}
