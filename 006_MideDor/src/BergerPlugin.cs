/*
 * Plugs two Berger camera models into the host. The static constructor fills DevTypes with each
 * model's GUID and name and registers them with DeviceTypeRegistry. Initialize then builds one
 * DevType_RegInfo per model from those entries and registers it with the host, along with its
 * media stream formats. Each RegInfo carries factories the host calls later: a camera service
 * factory for both models, and a discovery kit factory for BG-IP4X alone. BG-IPX20 also advertises
 * PTZ and serves its streams through UrlStreamProvider, while BG-IP4X uses RTSP live streams plus
 * an alarm substream.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using TrueIPMultiBelravioDeviceFinder = DHDiscovery3;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.Discovery;
using Basic;
using NetworkPortDescriptors = NetworkPortCatalog;
using PtzCameraControl = HttpPtzController5;
using RegexDiscoveryFilter = MideDor.RegexDiscoveryFilter;

internal class BergerPlugin : IPlugin
{
    private const string DevTypeSanyoMelnonexV1 = "BB4E3778-9E98-41BA-BFE7-0E8D788C3FCA";
    private const string DevTypeSanyoMelnonexV2 = "B3E27E95-53CF-48A0-8950-68250027FE0E";

    private const string BrandName = "Berger";
    private static readonly Dictionary<Guid, string> DevTypes = new Dictionary<Guid, string>();

    /// <summary>
    /// Matches a DeviceType field naming BG-IP4X, such as "DeviceType" : "BG-IP4X", with any
    /// whitespace around the colon; it filters TrueIP discovery results.
    /// </summary>
    private static readonly Regex DevTypeNameRegex = new Regex(@"DeviceType""\s*:\s*""(BG-IP4X)");
    private static readonly Regex DevTypeIpcRegex = new Regex("IPC");
    private static readonly Regex DevTypeIp4x = new Regex("BG-IP4X");

    /// <summary>
    /// Runs once before the class is first used. Dictionary.Add throws on a repeated key, so the
    /// two model GUIDs must differ, and every later DevTypes lookup depends on these entries.
    /// </summary>
    static BergerPlugin()
    {
        DevTypes.Add(new Guid(DevTypeSanyoMelnonexV1), "BG-IP4X");
        DevTypes.Add(new Guid(DevTypeSanyoMelnonexV2), "BG-IPX20");

        foreach (Guid id in DevTypes.Keys)
        {
            DeviceTypeRegistry.RegisterModel(id, DevTypes[id]);
        }
    }

    public Guid Id
    {
        get { return new Guid("3888A562-C95B-461C-A2DC-82981FB4BEAF"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string Description
    {
        get { return String.Empty; }
    }

    /// <summary>
    /// Both registrations read their model names from DevTypes, which the static constructor has
    /// already filled.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        RegisterBgIp4x(host);
        RegisterBgIpx20(host);
    }

    private void RegisterBgIpx20(IPluginHost b)
    {
        Guid devTypeGuid = new Guid(DevTypeSanyoMelnonexV2);

        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = devTypeGuid,
            DevTypeModelName = DevTypes[devTypeGuid],
            DevTypeBrandName = BrandName,

            Capabilities = DevType_Capabilities.Discovery |
                           DevType_Capabilities.Can_SetNetParam | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.SupportsPTZ,

            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                {
                    NetworkPortCatalog.DefaultPortDescriptor
                },

            GetCameraService = (conParam, subParams) =>
            {
                CameraService result = new CameraService(conParam, subParams);
                result.PtzController = new PtzCameraControl(conParam);

                // Each requested sub-stream maps both its primary and its secondary channel type
                // to UrlStreamProvider.
                foreach (SubStreamParameters pm in subParams)
                {
                    ChannelStreamTypes type1 = StreamTypeExtensions.ToPrimaryChannelType(pm.StreamType);
                    ChannelStreamTypes type2 = StreamTypeExtensions.ToSecondaryChannelType(pm.StreamType);
                    result.StreamClasses[type1] = typeof (UrlStreamProvider);
                    result.StreamClasses[type2] = typeof (UrlStreamProvider);
                }
                
                return result;
            }
        };

        b.RegisterDevType(devTypeRegInfo);

        // Advertises H.264 and JPEG over TCP; the flags cover main, extra, PrimarySecondary and
        // the numbered extra and archive channels.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(
            b,
            devTypeGuid,
            new[] {VideoStreamFormats.H264, VideoStreamFormats.Jpeg},
            NetworkConnectionTypes.Tcp,
            new MediaStream_Capabilities
            {
                SupportedStreamTypes = ChannelStreamTypes.MainStream | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | 
                                       ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra3ArchiveStream
            }
            );
    }

    private void RegisterBgIp4x(IPluginHost b)
    {
        Guid key1 = new Guid(DevTypeSanyoMelnonexV1);

        var devTypeRegInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = key1,
            DevTypeModelName = DevTypes[key1],
            DevTypeBrandName = BrandName,

            Capabilities = DevType_Capabilities.DeviceParamsSupport |
                           DevType_Capabilities.Discovery |
                           DevType_Capabilities.Can_SetNetParam,

            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                {
                    NetworkPortCatalog.DefaultPortDescriptor,
                    NetworkPortDescriptors.TcpPortDescriptor
                },

            GetDiscoveryKit = () =>
            {
                // Discovery carries default network credentials, and each AddTools call pairs a
                // device finder with a filter or verificator.
                DiscoveryKit result = new DiscoveryKit
                {
                    AuthInformation = new NetworkCredential("admin", "admin"),
                };

                // TrueIP results go through the DeviceType regex at TrueIp priority; ONVIF results
                // are checked against the IPC and BG-IP4X patterns with the Vendor flag.
                result.AddTools(new TrueIPMultiBelravioDeviceFinder(), new RegexDiscoveryFilter(DevTypeNameRegex, BelravioPriority.TrueIp));
                result.AddTools(new OnvifDeviceFinder(), new OnvifDeviceVerificator(DevTypeIpcRegex, DevTypeIp4x, Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.Vendor));

                return result;
            },
            GetCameraService = (conParam, subParams) =>
            {
                CameraService result = new CameraService(conParam, subParams);
                // PtzCommandControl posts XML commands for zoom, focus, home and stop.
                result.PtzController = new PtzCommandControl(conParam);

                result.StreamClasses[ChannelStreamTypes.MainStream] = typeof(RtspLiveStream2);
                result.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(RtspLiveStream2);
                // The IO channel is served by an alarm substream class from another model family.
                result.StreamClasses[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.AxyCam.Models.Alarm.AxyCamAdSeriesAlarmSubStream);

                // Extra streams are mapped only when exactly two sub-stream parameters arrive.
                // With one or three, only main, PrimarySecondary and IO are set, although the
                // registration below also advertises the extra types.
                if (subParams.Length == 2)
                {
                    result.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof (RtspLiveStream2);
                    result.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof (RtspLiveStream2);
                }

                return result;
            }
        };

        b.RegisterDevType(devTypeRegInfo);

        MediaStreamRegistrationExtensions.RegisterMediaStreams(
            b,
            key1,
            new[] {VideoStreamFormats.H264, VideoStreamFormats.Jpeg},
            NetworkConnectionTypes.Tcp,
            new MediaStream_Capabilities {SupportedStreamTypes = ChannelStreamTypes.MainStream | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.IO | ChannelStreamTypes.PrimarySecondary}
            );
    }
}
