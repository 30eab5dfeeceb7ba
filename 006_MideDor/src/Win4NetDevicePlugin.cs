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

public static class HttpTools
{
    /// <summary>
    /// Reads the camera's config page and pulls the number after "onvif_service_port:". Returns
    /// true only when that number parses as an int; onvifPort is meaningful only then.
    /// </summary>
    public static bool TryGetOnvifPort(NetworkCredential cred, string ip, out int onvifPort)
    {
        onvifPort = -1;

        // An empty or null response means the camera gave no config, so the lookup fails before
        // any parsing.
        var res = HttpDeviceHelper.GetTextWithOptions(cred, $"http://{ip}/cgi-bin/getconfig.cgi?action=onvif", false, true, null, "\r\n", false, 15000);

        if( string.IsNullOrEmpty(res) )
            return false;

        // onvif_service_port: 8565
        var match = Regex.Match(res, "onvif_service_port:\\s*(?<onvifPort>\\d+)");
        // On a failed parse int.TryParse overwrites onvifPort with 0, so the -1 set above does not
        // survive; callers must go by the return value only.
        if (int.TryParse(match.Groups["onvifPort"].Value, out onvifPort) == true)
            return true;

        return false;
    }
}

/// <summary>
/// ONVIF stream connection that replaces the endpoint port with the one the camera reports over
/// HTTP before each connect.
/// </summary>
internal class PortOverrideStream : OnvifStreamConnection
{
    public PortOverrideStream(ConnectionParameters conParams, SubStreamParameters[] subParams, bool isAlternative) : base(conParams, subParams, isAlternative)
    {
    }

    /// <summary>
    /// The port is looked up on every connection attempt, so a camera whose ONVIF port changes is
    /// followed on the next reconnect.
    /// </summary>
    protected override Boolean OpenStream(CancellationToken cancelationToken)
    {
        int newPort;
        // When the config page cannot be read or holds no port, the fixed fallback port is used
        // instead.
        if (!HttpTools.TryGetOnvifPort(Credentials, conParams.Address, out newPort))
            newPort = 8032;

        // The endpoint port must be set before the base connect runs, since that call connects to
        // Device.IpEndpoint.
        Device.Addresses.Port = newPort;
        return base.OpenStream(cancelationToken);
    }
}

public class Win4NetDevicePlugin : IPlugin
{
    #region Константы

    public const String Win4NetGuid = "39820FE9-5FB3-4339-8764-8FD810CBE29B";

    public const String BrandName = "Win4NET";

    #endregion

    public static Dictionary<Guid, String> ModelNames;

    static Win4NetDevicePlugin()
    {
        ModelNames = new Dictionary<Guid, String>();
        ModelNames.Add(new Guid(Win4NetGuid), "Clebo-MD20/MD20IR");

        foreach (var guid in ModelNames.Keys)
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
    }

    #region IPlugin Members

    public Guid Id
    {
        get { return new Guid("DAD22A9F-8775-41CF-B8AD-52F06B9BF3B7"); }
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

        InitWin4Net(host);
    }

    private void InitWin4Net(IPluginHost host)
    {
        // No discovery kit is set for this family.
        var Dev = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(Win4NetGuid)
        };
        
        Dev.DevTypeModelName = ModelNames[Dev.DeviceTypeGuid];
        Dev.DevTypeBrandName = BrandName;
        Dev.Capabilities = DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.Video;
        
        Dev.GetCameraService = (conParam, subParams) =>
        {
            var ret = new OnvifFrameProvider(conParam, subParams);
            // Streams go through PortOverrideStream so the camera's reported ONVIF port is used
            // instead of the configured one.
            ret.StreamClasses[ChannelStreamTypes.Primary] = typeof(PortOverrideStream);
            
            // The sub stream is mapped only when two sub-stream parameter sets are given.
            if (subParams.Length == 2)
            {
                ret.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(PortOverrideStream);
            }
            return ret;
        };
        host.RegisterDevType(Dev);

        var H264 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Win4NetGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.RtspRtpUdp
        };
        // Only main and sub are declared for each format, matching the two stream types the camera
        // service can map.
        H264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        host.RegisterMediaStreamInfo(H264);

        var Mjpeg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Win4NetGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.RtspRtpUdp
        };
        Mjpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        host.RegisterMediaStreamInfo(Mjpeg);

        var Jpeg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Win4NetGuid),
            StreamFormat = VideoStreamFormats.JPEG,
            ConnectionType = NetworkConnectionTypes.RtspRtpUdp
        };
        Jpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        host.RegisterMediaStreamInfo(Jpeg);
    }
    #endregion
}
