using Gardalor.IpDevices.NetworkPorts;

/// <summary>
/// 006 CaldabexPlugin.cs lists it beside the HTTP port for the Altair type. The type's second port, the
/// RTSP port its main stream (the Beward B-series' RTSP video) plays on.
/// </summary>
public static class SecondaryPortsCatalog
{
    public static readonly ExternalNetworkPortDescriptor PortDescriptor = RtspPortDefaults.RtspPortDescriptor;
}
