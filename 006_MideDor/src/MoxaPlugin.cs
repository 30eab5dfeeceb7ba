/*
 * Registers one video device type with the host. The static constructor adds its model label to
 * DeviceTypeRegistry. RegisterDevices then registers the device type with PTZ, video and IO
 * capabilities and a camera service factory that attaches a MoxaPtzController and UDP stream
 * sources. Three TCP media stream formats (MJPEG, MPEG-4 and MPEG-2) follow, each usable for the
 * Primary and ExtraStream types.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using UdpSubStream = CameraStreaming.UdpStreamSource;

public class MoxaPlugin : IPlugin
{
    private const string moxaBrandName = "Moxa";
    private const string vport264 = "0CAC384A-FB81-428A-B9D6-8C6AC35C664E";
    /// <summary>
    /// Holds the GUID-to-model-label pair used by both the static constructor and RegisterDevices;
    /// the indexer in RegisterDevices requires the entry added here.
    /// </summary>
    private static readonly Dictionary<Guid, string> devTypeModelMap = new Dictionary<Guid, string>();

    static MoxaPlugin()
    {
        devTypeModelMap.Add(new Guid(vport264), "V-Port");
        foreach (Guid devTypeGuid in devTypeModelMap.Keys)
        {
            DeviceTypeRegistry.RegisterModel(devTypeGuid, devTypeModelMap[devTypeGuid]);
        }
    }

    public Guid Id { get { return new Guid("5645BB0F-E6EF-4A91-A645-E76300163F5E"); } }

    public string Name { get { return moxaBrandName;} }

    public string Description { get { return string.Empty; } }

    public void Initialize(IPluginHost host)
    {
        RegisterDevices(host);
    }

    /// <summary>
    /// The device type is registered first; every MediaStream_RegInfo after it carries the same
    /// GUID to attach to that type.
    /// </summary>
    private static void RegisterDevices(IPluginHost host)
    {
        var vportDevTypeGuid = new Guid(vport264);
        var vport264DescriptionDev = new DevType_RegInfo
        {
            DeviceTypeGuid = vportDevTypeGuid,
            DevTypeBrandName = moxaBrandName,
            DevTypeModelName = devTypeModelMap[vportDevTypeGuid],
            Capabilities = DevType_Capabilities.PTZ | DevType_Capabilities.MJPEG | DevType_Capabilities.Zoom | DevType_Capabilities.ControlableViaDevCon | DevType_Capabilities.MultiStream | DevType_Capabilities.Video | DevType_Capabilities.IODevice,
            GetCameraService = (conParams, subStreamParams) =>
                                   {
                                       // Each service gets its own PTZ controller bound to that
                                       // service's connection parameters.
                                       var service = new CameraService(conParams, subStreamParams)
                                                         {
                                                             PtzController = new MoxaPtzController(conParams)
                                                         };

                                       service.StreamClasses[ChannelStreamTypes.Primary] =
                                           typeof(UdpSubStream);

                                       // ExtraStream is mapped only when exactly two sub-stream
                                       // parameter sets are passed. With one set, or with three,
                                       // only Primary has a stream class.
                                       if (subStreamParams.Length == 2)
                                       {
                                           service.StreamClasses[ChannelStreamTypes.ExtraStream] =
                                               typeof(UdpSubStream);
                                       }

                                       return service;
                                   },
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
                                                 {NetworkPortCatalog.DefaultPortDescriptor}
        };

        host.RegisterDevType(vport264DescriptionDev);

        // MJPEG is registered right away, while MPEG-4 and MPEG-2 are built first and registered
        // together at the end, so the host receives them in the order MJPEG, MPEG-4, MPEG-2.
        var liveOnlyMjpeg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = vport264DescriptionDev.DeviceTypeGuid,
            ConnectionType = NetworkConnectionTypes.TCP,
            StreamFormat = VideoStreamFormats.Mjpeg,
        };

        liveOnlyMjpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;

        host.RegisterMediaStreamInfo(liveOnlyMjpeg);

        var liveOnlyMpeg4Info = new MediaStream_RegInfo
        {
            DeviceTypeGuid = vport264DescriptionDev.DeviceTypeGuid,
            ConnectionType = NetworkConnectionTypes.TCP,
            StreamFormat = VideoStreamFormats.Mpeg4,
        };

        liveOnlyMpeg4Info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                              ChannelStreamTypes.ExtraStream;

        var liveOnlyMpeg2Info = new MediaStream_RegInfo
        {
            DeviceTypeGuid = vport264DescriptionDev.DeviceTypeGuid,
            ConnectionType = NetworkConnectionTypes.TCP,
            StreamFormat = VideoStreamFormats.Mpeg2,
        };

        liveOnlyMpeg2Info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;

        host.RegisterMediaStreamInfo(liveOnlyMpeg4Info);
        host.RegisterMediaStreamInfo(liveOnlyMpeg2Info);
    }
}
