using Gardalor.IpDevices.NetworkPorts;

/// <summary>
/// Written (006 CaldabexPlugin.cs lists it beside the HTTP port for the Altair type, declared nowhere):
/// the type's second port, the RTSP port its main stream (the Beward B-series' RTSP video) plays on.
/// </summary>
public static class SecondaryPortsCatalog
{
    public static readonly ExternalNetworkPortDescriptor PortDescriptor = RtspPortDefaults.RtspPortDescriptor;
}
