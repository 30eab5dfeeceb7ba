using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The archive list of the CamTech DDR416H recorder (006 CamTechPlugin.RegisterDvr makes it with the recorder's data
/// port descriptor). No file gives that port's own protocol: the list is asked as UniviewDeviceRegistrar's recorder,
/// whose drivers the type has, asks it (the built ArchiveSearchProvider: login and record search over HTTP); the data
/// port stays the one the type registers for the recorder.
/// </summary>
internal class PlaybackChannel : ArchiveSearchProvider
{
    public PlaybackChannel(ConnectionParameters conParams, ExternalNetworkPortDescriptor dataPort)
        : base(conParams)
    {
    }
}
