/*
 * Plugin entry point that registers two camera models of one brand with the host. A static
 * constructor builds the Guid-to-model-name map and registers each pair with DeviceTypeRegistry
 * once, before any instance exists. Initialize then points logging at the host's camera log
 * manager and registers each device type followed by its media stream descriptions. Each device
 * type gets a discovery kit factory that pairs a UPnP finder with a regex check on a brand pattern
 * and a model pattern, plus a fixed credential.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.AudioCodecs;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.AudioCodecs.MuLaw;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.ProtocolCommandFormats;
using Gardalor.IpDevices.ProtocolCommands;
using Gardalor.IpDevices.Responsing;
using Gardalor.RealTimeFrameProviding.H264;
using Gardalor.RealTimeFrameProviding.H265;
using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery;
using Basic.Device.Discovery.Finders.UpnpSSDP;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Net;

public class FlirCameraPlugin : IPlugin
{
    private const string Ds_2XxxxxxGuid = "5E494B8A-CB2B-4156-BCC9-E2B4B282AC27";
    private const string AxGuid = "95E427F1-7326-4759-AA71-9031DB15F360";
    private const string _BrandName = "FLIR";
    /// <summary>
    /// Filled once by the static constructor and only read afterwards; both registration helpers
    /// index it directly, so a Guid missing here throws KeyNotFoundException.
    /// </summary>
    private static Dictionary<Guid, string> _GuidToModelName;

    static FlirCameraPlugin()
    {
        _GuidToModelName = new Dictionary<Guid, string>();
        _GuidToModelName.Add(new Guid(Ds_2XxxxxxGuid), "D-Series");
        _GuidToModelName.Add(new Guid(AxGuid), "AX");
        foreach (var guid in _GuidToModelName.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, _GuidToModelName[guid]);
        }
    }

    public Guid Id
    {
        // A new Guid is parsed on each get, but the values are all equal, so the plugin identity
        // stays constant.
        get { return new Guid("540C004E-768E-4850-A553-718AF453B49C"); }
    }

    public string Name
    {
        get { return _BrandName; }
    }

    public string Description
    {
        get { return string.Empty; }
    }

    public void Initialize(IPluginHost host)
    {
        // Set before either registration helper runs, so the log manager is in place for
        // everything they register.
        LogFacade.LogManager = host.GetCamerasLogManager();
        InitializeDs_2Xxxxxx(host);
        InitializeAx(host);
    }

    private void InitializeAx(IPluginHost host)
    {
        // The same description instance is listed in CameraBuiltInAnalystDescriptions and used as
        // the AnalystTypes key inside the lambda, so both refer to one Id.
        var axAnalyst = new ObjectAnalystDescription();
        var devGuid = new Guid(AxGuid);
        var devRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = devGuid,
            DevTypeModelName = _GuidToModelName[devGuid],
            DevTypeBrandName = _BrandName,
            GetDiscoveryKit = _GetAxDiscoveryKit,
            Capabilities = DevType_Capabilities.RequireAuthentification |
                           DevType_Capabilities.CameraAnalystNumericMode,
            CameraBuiltInAnalystDescriptions = new CameraBuiltInAnalystDescription[] { axAnalyst },
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor
            },
            GetCameraService = (connectionParams, subStreams) =>
            {
                var service = new CameraService(connectionParams, subStreams);
                // Only the combined H264 live-and-archive stream type is mapped, matching the
                // single stream type registered for this model below.
                service.StreamClasses[ChannelStreamTypes.LiveAndArchiveVideoH264] = typeof(AxChannel);
                service.AnalystTypes[axAnalyst.Id] = typeof(ThermalAlarmAnalyst);
                return service;
            }
        };
        host.RegisterDevType(devRegInfo);


        var streamInfoH264 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.HTTP_RTSP
        };
        streamInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.LiveAndArchiveVideoH264;
        host.RegisterMediaStreamInfo(streamInfoH264);
    }

    private void InitializeDs_2Xxxxxx(IPluginHost host)
    {
        var devRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(Ds_2XxxxxxGuid),
            GetDiscoveryKit = _GetDs_2XxxxxxDiscoveryKit
        };
        devRegInfo.DevTypeBrandName = _BrandName;
        // Reads the Guid assigned in the object initializer above, which has completed before this
        // statement runs.
        devRegInfo.DevTypeModelName = _GuidToModelName[devRegInfo.DeviceTypeGuid];
        devRegInfo.Capabilities = DevType_Capabilities.RequireAuthentification | DevType_Capabilities.CanSetFrameRate |
                                  DevType_Capabilities.RemoteconfigurationWebPage | DevType_Capabilities.CameraAnalystNumericMode;
        devRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };
        devRegInfo.GetCameraService = (connectionParams, subStreams) =>
        {
            var service = new CameraService(connectionParams, subStreams)
            {
                PtzService = new NexusPtzController(connectionParams)
            };
            service.StreamClasses[ChannelStreamTypes.LiveAndArchiveVideoH264] = typeof(RtspSubStream4);
            // Audio is mapped only when exactly two substreams are passed; with one or with three,
            // the service carries the video stream alone, and both entries use the same provider
            // class.
            if (subStreams.Length == 2)
            {
                service.StreamClasses[ChannelStreamTypes.LiveAndArchiveAudio] = typeof(RtspSubStream4);
            }
            return service;
        };
        host.RegisterDevType(devRegInfo);

        var streamInfoH264 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(Ds_2XxxxxxGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.HTTP_RTSP
        };
        // All three formats for this model register the same two stream types.
        streamInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.LiveAndArchiveVideoH264 | ChannelStreamTypes.LiveAndArchiveAudio;
        host.RegisterMediaStreamInfo(streamInfoH264);

        var streamInfoMpeg4 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(Ds_2XxxxxxGuid),
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.HTTP_RTSP
        };
        streamInfoMpeg4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.LiveAndArchiveVideoH264 | ChannelStreamTypes.LiveAndArchiveAudio;
        host.RegisterMediaStreamInfo(streamInfoMpeg4);

        var streamInfoMjpeg = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(Ds_2XxxxxxGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.HTTP_RTSP
        };
        streamInfoMjpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.LiveAndArchiveVideoH264 | ChannelStreamTypes.LiveAndArchiveAudio;
        host.RegisterMediaStreamInfo(streamInfoMjpeg);
    }

    /// <summary>
    /// The patterns are unanchored and case-insensitive, so each matches anywhere inside a string;
    /// "ax" matches any text with those two letters adjacent, in either case.
    /// </summary>
    private readonly Regex _AxRX = new Regex("ax", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private readonly Regex _FlirRX = new Regex("flir", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private readonly Regex _Ds_XxxxRX = new Regex("d-series", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Each call builds a new kit; the verificator gets the brand pattern and the model pattern,
    /// and the kit carries a fixed network credential.
    /// </summary>
    private DiscoveryKit _GetAxDiscoveryKit()
    {
        var kit = new DiscoveryKit();
        kit.AddTools(new UpnpFinder(), new RegexVerificator(_FlirRX, _AxRX, RegexVerificationFlags.MatchPropertyValue));
        kit.AuthInformation = new NetworkCredential("admin", "admin");
        return kit;
    }

    /// <summary>
    /// Differs from the AX kit only in its model pattern.
    /// </summary>
    private DiscoveryKit _GetDs_2XxxxxxDiscoveryKit()
    {
        var kit = new DiscoveryKit();
        kit.AddTools(new UpnpFinder(), new RegexVerificator(_FlirRX, _Ds_XxxxRX, RegexVerificationFlags.MatchPropertyValue));
        kit.AuthInformation = new NetworkCredential("admin", "admin");
        return kit;
    }
}
