using Gardalor.IpDevices.Discovery;

/// <summary>
/// The finder of MacroscopPlugin29's discovery kit (named only there). No source describes a search of its own, so it
/// searches as the plug-ins' generic kits do, over UPnP (<see cref="UpnpFinder"/>), and reports under its own name.
/// </summary>
internal class MacroscopDeviceFinder : UpnpFinder
{
    public override string GetName() => "MacroscopDeviceFinder";
}
