using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Net;
using System.Web;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Video;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using System.ServiceModel;
using MacroscopSDK;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;

using Gardalor;
using Gardalor.IpDevices.Events;

public class NeovizusDevicePlugin : IPlugin
{
    #region Константы

    public const String NeovizusGuid = "DB3673C2-76B9-4260-A950-E211A03A02AB";

    public const String BrandName = "Neovizus";

    #endregion

    public static Dictionary<Guid, String> ModelNames;

    static NeovizusDevicePlugin()
    {
        ModelNames = new Dictionary<Guid, String>();
        ModelNames.Add(new Guid(NeovizusGuid), " NVC-i120x, NVC-i130x");

        foreach (var guid in ModelNames.Keys)
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
    }

    #region IPlugin Members

    public Guid Id
    {
        // This plugin's Id is the same GUID as its one device type.
        get { return new Guid(NeovizusGuid); }
    }

    public String Name
    {
        get { return BrandName; }
    }

    public String PlatformName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        InitNvc(host);
    }

    private void InitNvc(IPluginHost host)
    {
        // Discovery matches on the brand name alone, with no model pattern and no credentials, so
        // any ONVIF device reporting this brand is picked up.
        var Dev = new DevType_RegInfo();
        Dev.GetDiscoveryKit = () =>
        {
            return new OnvifDiscoveryKit(
                new Regex(BrandName, RegexOptions.IgnoreCase),
                null,
                null,
                default(RegexVerificationFlags));
        };
        Dev.DeviceTypeGuid = new Guid(NeovizusGuid);
        Dev.DevTypeModelName = ModelNames[Dev.DeviceTypeGuid];
        Dev.DevTypeBrandName = BrandName;
        Dev.Capabilities = DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.Video;

        Dev.GetCameraService = (conParam, subParams) =>
        {
            var ret = new OnvifFrameProvider(conParam, subParams);
            ret.StreamClasses[ChannelStreamTypes.Primary] = typeof(OnvifStreamConnection);
            ret.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(OnvifStreamConnection);

            // As with the other ONVIF families, the sub stream and the monitor/sub combination are
            // mapped only when two sub-stream parameter sets exist.
            if (subParams.Length == 2)
            {
                ret.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(OnvifStreamConnection);
                ret.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(OnvifStreamConnection);
            }
            return ret;
        };
        host.RegisterDevType(Dev);

        // All three formats declare the same four stream types, matching the handlers mapped in
        // the camera service.
        var Mjpeg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(NeovizusGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.RtspRtpUdp
        };
        Mjpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
        host.RegisterMediaStreamInfo(Mjpeg);

        var Jpeg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(NeovizusGuid),
            StreamFormat = VideoStreamFormats.JPEG,
            ConnectionType = NetworkConnectionTypes.RtspRtpUdp
        };
        Jpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
        host.RegisterMediaStreamInfo(Jpeg);

        var H264 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(NeovizusGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.RtspRtpUdp
        };
        H264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
        host.RegisterMediaStreamInfo(H264);
    }
    #endregion
}
