/*
 * Registers three camera models with the plugin host. A static constructor maps each model GUID to
 * a short name and records it in the device type registry. Initialize then points the shared log
 * facade at the host's camera log manager and registers each model in turn. Each registration
 * fills a device type record with GUID, name, brand, capabilities and port descriptors, plus a
 * factory that builds a CameraService and maps each channel stream type to the class that serves
 * it. Media stream registrations then tie the same GUID to its stream formats and connection type.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;

public class IpDevicePlugin : IPlugin
{
    private const string IpcModelGuid = "02E2B104-BB63-4369-9C01-727478F19E7A";
    private const string IplModelGuid = "A506328E-C581-46C7-80CC-88B0CBFC8B36";
    private const string Ip2ModelGuid = "CF5C175F-31F0-4116-8D59-1C337AC10E47";
    private const string BrandName = "Iptronic";
    /// <summary>
    /// Shared by the static constructor and all three register methods, which each look up their
    /// model name here; a GUID missing from this map would throw KeyNotFoundException during
    /// Initialize.
    /// </summary>
    private static readonly Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// Runs once, before the class is first used, so the registry already knows all three models
    /// before Initialize registers their device types.
    /// </summary>
    static IpDevicePlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(IpcModelGuid), "IPC");
        ModelNames.Add(new Guid(IplModelGuid), "IPL");
        ModelNames.Add(new Guid(Ip2ModelGuid), "IP2");
        foreach (Guid guid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }

    private void RegisterIp2(IPluginHost b)
    {
        DevType_RegInfo c = new DevType_RegInfo();
        Guid e = new Guid(Ip2ModelGuid);
        c.DeviceTypeGuid = e;
        c.DevTypeModelName = ModelNames[e];
        c.DevTypeBrandName = "Iptronic";
        c.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.Video | DevType_Capabilities.GetCameraParamsMethodImplemented;
        c.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        // The factory maps the primary stream on every call. The extra stream is mapped only when
        // exactly two sub-stream parameter sets arrive, so with one set the service offers just
        // the primary stream.
        c.GetCameraService = (conParam, subParams) =>
        {
            CameraService x = new CameraService(conParam, subParams);
            x.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspLiveStream);
            x.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspLiveStream);
            if (subParams.Length == 2)
            {
                x.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspLiveStream);
                x.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspLiveStream);
            }
            return x;
        };
        b.RegisterDevType(c);
        // This model registers its two formats in separate calls, each with the same connection
        // type and stream-type capabilities.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(b, e, new VideoStreamFormats[] { (VideoStreamFormats)3 }, (NetworkConnectionTypes)5, new MediaStream_Capabilities
        {
            SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
        });
        MediaStreamRegistrationExtensions.RegisterMediaStreams(b, e, new VideoStreamFormats[] { (VideoStreamFormats)4 }, (NetworkConnectionTypes)5, new MediaStream_Capabilities
        {
            SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
        });
    }

    private void RegisterIpl(IPluginHost b)
    {
        DevType_RegInfo c = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(IplModelGuid)
        };
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid];
        c.DevTypeBrandName = "Iptronic";
        c.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.Video | DevType_Capabilities.GetCameraParamsMethodImplemented;
        c.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        c.GetCameraService = (conParam, subParams) =>
        {
            CameraService x = new CameraService(conParam, subParams);
            x.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(AkSubStream);
            x.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(AkSubStream);
            if (subParams.Length == 2)
            {
                x.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(AkSubStream);
                x.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(AkSubStream);
            }
            return x;
        };
        b.RegisterDevType(c);

        // Unlike the third model, this one passes all three formats in a single registration call.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(b, new Guid(IplModelGuid),
            new VideoStreamFormats[] { (VideoStreamFormats)1, (VideoStreamFormats)3, (VideoStreamFormats)4 },
            (NetworkConnectionTypes)5, new MediaStream_Capabilities
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
            });
    }

    public Guid Id => new Guid("0C8073D0-78D9-4081-8178-9EC1469A1A6D");

    public string Name => "Iptronic";

    public string Description => string.Empty;

    /// <summary>
    /// The log manager is set before any registration runs. Models are then registered in a fixed
    /// order: IPC, IPL, IP2.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterIpc(host);
        RegisterIpl(host);
        RegisterIp2(host);
    }

    private void RegisterIpc(IPluginHost b)
    {
        DevType_RegInfo c = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(IpcModelGuid)
        };
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid];
        c.DevTypeBrandName = "Iptronic";
        // Adds one extra raw capability value on top of the flags the other two models share.
        c.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.Video | DevType_Capabilities.GetCameraParamsMethodImplemented | (DevType_Capabilities)0x2008;
        // Unlike the other models, this one exposes the detection port from CaldabexPlugin instead of
        // the default port.
        c.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { CaldabexAlertPlugin.CaldabexPortDescriptor };
        c.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
        {
            CameraService x = new CameraService(conParam, subParams);
            // Only this model maps the MdStream type, to a detection sub-stream class, alongside
            // frame-provider classes for the primary and extra streams.
            x.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream);
            x.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(FrameStreamProvider);
            x.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(FrameStreamProvider);
            if (subParams.Length == 2)
            {
                x.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(FrameStreamProvider);
                x.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(FrameStreamProvider);
            }
            return x;
        };
        b.RegisterDevType(c);

        // Built directly as a MediaStream_RegInfo rather than through the extension helper, with
        // an explicit Rtsp connection type; its supported types list MdStream, matching the
        // factory's mapping above.
        MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo(){DeviceTypeGuid = new Guid(IpcModelGuid), StreamFormat = (VideoStreamFormats)3, ConnectionType = NetworkConnectionTypes.Rtsp, Capabilities = { SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Primary | ChannelStreamTypes.MdStream) }};
        b.RegisterMediaStreamInfo(mediaStream_RegInfo);
    }
}
