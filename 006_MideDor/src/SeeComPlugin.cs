/*
 * Defines the SeeCOM plugin, whose Initialize registers three device types with the plugin host:
 * SNC and SNP types built inline, and an SNP AF type built through DevTypeRegistrar2. A static
 * constructor fills the shared ModelNames map from the three GUID constants and registers each
 * model with DeviceTypeRegistry before any registration method runs. Every registration then looks
 * up its model name there by GUID. The SNC and SNP types supply discovery-kit factories, and each
 * type supplies a camera-service factory mapping stream types to frame-provider classes plus
 * media-stream descriptions keyed by the same GUID. SeeComSnpRtspStream is the RTSP provider that
 * the SNP AF type uses.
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
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;

public class SeeComPlugin : IPlugin
{
    /// <summary>
    /// Runs once, before the first use of the class, so ModelNames is filled before Initialize or
    /// any registration method indexes it. A GUID missing from the map would make those indexer
    /// lookups throw KeyNotFoundException.
    /// </summary>
    static SeeComPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(SncDeviceTypeGuid), "SNC series");
        ModelNames.Add(new Guid(SnpDeviceTypeGuid), "SNP series");
        ModelNames.Add(new Guid(SnpAfDeviceTypeGuid), "SNP AF Series");

        // DeviceTypeRegistry receives the same GUID-to-name pairs that the registration methods
        // read, so the names registered there match each DevTypeModelName.
        foreach (var key in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
        }
    }

    #region SeeCOM device GUIDs

    /// <summary>
    /// Each constant is parsed with new Guid(...) wherever it is used, and parsing the same string
    /// always yields an equal Guid, so dictionary lookups and host registrations line up.
    /// </summary>
    public const string SncDeviceTypeGuid = "CD74852D-FF7B-424A-822B-9DC7241E6287";
    public const string SnpDeviceTypeGuid = "5354D770-22BB-4999-B061-3327B7A0AC22";
    public const string SnpAfDeviceTypeGuid = "3B271F79-0E48-404A-AE8D-6C618A92015C";


    public const string SeeComBrandName = "SeeCOM";

    #endregion

    #region SeeCOM DevTypes

    /// <summary>
    /// Public and writable. In this code it is filled only by the static constructor and read by
    /// every registration method.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// The SNP AF type reuses DevTypeRegistrar2 with its own GUID, brand and model name, and passes
    /// the factory below as the per-service PTZ controller creator.
    /// </summary>
    private static void RegisterSeeComSnpAfDevice(IPluginHost host)
    {
        var camId1 = new Guid(SnpAfDeviceTypeGuid);

        DevTypeRegistrar2.InitializeClone(host, 
                                          camId1, 
                                          SeeComBrandName, 
                                          ModelNames[camId1],
                                          CreateSeeComSnpAfPtzController);
    }

    /// <summary>
    /// Called once for each camera service created for the SNP AF type, so each connection gets its
    /// own controller.
    /// </summary>
    private static IPtzController CreateSeeComSnpAfPtzController(ConnectionParameters connParams)
    {
        return new SeeComSnpAfPtzController(connParams);
    }

    private void RegisterSeeComSnpDevice(IPluginHost host)
    {
        // Both \s* parts may match nothing, so the host pattern matches any name containing
        // "camera" in any case. The model pattern requires a name that begins with "MS-".
        const string hostNameMatchStr = @"\s*Camera\s*";
        const string modelNameMatchStr = @"^MS-";

        var hostNameMatcher = new Regex(hostNameMatchStr, RegexOptions.IgnoreCase);
        var modelNameMatcher = new Regex(modelNameMatchStr, RegexOptions.IgnoreCase);

        var devTypeRegInfo = new DevType_RegInfo
                                 {
                                     DeviceTypeGuid = new Guid(SnpDeviceTypeGuid),
                                     DevTypeBrandName = SeeComBrandName,

                                     GetDiscoveryKit = () =>
                                                           {
                                                               // A new kit is built on each call. The UPnP finder
                                                               // locates candidates, the regex verificator checks
                                                               // host and model names under the logical-AND flag,
                                                               // and the kit carries fixed default credentials.
                                                               var discoveryKit = new DiscoveryKit();

                                                               discoveryKit.AddTools(
                                                                   new UpnpFinder(),
                                                                   new RegexVerificator(
                                                                       hostNameMatcher,
                                                                       modelNameMatcher,
                          RegexVerificationFlags.MatchModeLogicalAndWithoutNegation
                                                                       ));

                                                               discoveryKit.AuthInformation =
                                                                   new NetworkCredential("admin", "ms1234");

                                                               return discoveryKit;
                                                           }

                                 };

        // The model name comes from ModelNames by GUID, which the static constructor has already
        // filled by the time this runs.
        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = SeeComBrandName;

        devTypeRegInfo.Capabilities = DevType_Capabilities.CheckMediaConnection
                                      | DevType_Capabilities.Video
                                      | DevType_Capabilities.ExternalNetworkPorts;


        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };

        // HttpStreamProvider4 serves every mapped type. Extra video and alternate sound are mapped
        // only when exactly two sub-stream parameter sets are passed.
        devTypeRegInfo.GetCameraService = (conParam, subParams) =>
                           {
                               var cameraSrvrProvider =
                                   new CameraService(conParam, subParams);

                               cameraSrvrProvider.StreamClasses
                                   [ChannelStreamTypes.Primary] = typeof(HttpStreamProvider4);

                               cameraSrvrProvider.StreamClasses
                                   [ChannelStreamTypes.SoundMainStream] = typeof(HttpStreamProvider4);

                               if (subParams.Length == 2)
                               {
                                   cameraSrvrProvider.StreamClasses
                                       [ChannelStreamTypes.ExtraStream] = typeof(HttpStreamProvider4);

                                   cameraSrvrProvider.StreamClasses
                                       [ChannelStreamTypes.SoundAltStream] = typeof(HttpStreamProvider4);
                               }

                               return cameraSrvrProvider;
                           };

        host.RegisterDevType(devTypeRegInfo);

        // MPEG-4 is offered on all four stream types, while the MPEG-2 and JPEG records below
        // cover only extra video and alternate sound.
        var mediaStreamInfo = new MediaStream_RegInfo
                                  {
                                      DeviceTypeGuid
                                          = new Guid(SnpDeviceTypeGuid),

                                      StreamFormat
                                          = VideoStreamFormats.Mpeg4,

                                      ConnectionType
                                          = NetworkConnectionTypes.StandardRtspOverHttp
                                  };

        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary
                                                            | ChannelStreamTypes.ExtraStream
                                                            | ChannelStreamTypes.SoundMainStream
                                                            | ChannelStreamTypes.SoundAltStream;

        host.RegisterMediaStreamInfo(mediaStreamInfo);

        var mediaStreamInfo1 = new MediaStream_RegInfo
                                   {
                                       DeviceTypeGuid
                                           = new Guid(SnpDeviceTypeGuid),

                                       StreamFormat
                                           = VideoStreamFormats.Mpeg2,

                                       ConnectionType
                                           = NetworkConnectionTypes.StandardRtspOverHttp
                                   };

        mediaStreamInfo1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundAltStream;

        host.RegisterMediaStreamInfo(mediaStreamInfo1);

        var mediaStreamInfo2 = new MediaStream_RegInfo
                                   {
                                       DeviceTypeGuid
                                           = new Guid(SnpDeviceTypeGuid),

                                       StreamFormat
                                           = VideoStreamFormats.Jpeg,

                                       ConnectionType
                                           = NetworkConnectionTypes.StandardRtspOverHttp
                                   };

        mediaStreamInfo2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundAltStream;

        host.RegisterMediaStreamInfo(mediaStreamInfo2);
    }

    /// <summary>
    /// Registers the SNC type with ONVIF discovery. Both patterns are plain case-insensitive
    /// substrings, so, for example, host "seecom-cam1" with model "SNC-100" would satisfy both.
    /// </summary>
    private void RegisterSeeComSncDevice(IPluginHost host)
    {
        const string hostNameMatchStr = "SeeCom";
        const string modelNameMatchStr = @"SNC";

        var hostNameMatcher = new Regex(hostNameMatchStr, RegexOptions.IgnoreCase);
        var modelNameMatcher = new Regex(modelNameMatchStr, RegexOptions.IgnoreCase);

        var devTypeRegInfo = new DevType_RegInfo
                                 {
                                     GetDiscoveryKit = () =>
                                                           {
                                                               // The third argument is passed as null. A new kit,
                                                               // with fixed default credentials attached, is
                                                               // created on each call.
                                                               return new OnvifDiscoveryKit(
                                                                          hostNameMatcher,
                                                                          modelNameMatcher,
                                                                          null,
                          RegexVerificationFlags.MatchModeLogicalAndWithoutNegation
                                                                          )
                                                                          {
                                                                              AuthInformation = 
                                                                                  new NetworkCredential("admin", "123456")
                                                                          };
                                                           },

                                     DeviceTypeGuid = new Guid(SncDeviceTypeGuid)
                                 };

        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = SeeComBrandName;

        devTypeRegInfo.Capabilities = DevType_Capabilities.CheckMediaConnection
                                      | DevType_Capabilities.Video
                                      | DevType_Capabilities.ExternalNetworkPorts;
                                      

        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };

        // Has the same shape as the SNP factory, but uses PsiaMpeg4Stream2 as the provider for
        // every mapped type.
        devTypeRegInfo.GetCameraService = (conParam, subParams) =>
        {
            var cameraSrvrProvider =
                    new CameraService(conParam, subParams);

            cameraSrvrProvider.StreamClasses
                [ChannelStreamTypes.Primary] = typeof(PsiaMpeg4Stream2);

            cameraSrvrProvider.StreamClasses
                [ChannelStreamTypes.SoundMainStream] = typeof(PsiaMpeg4Stream2);

            if (subParams.Length == 2)
            {
                cameraSrvrProvider.StreamClasses
                    [ChannelStreamTypes.ExtraStream] = typeof(PsiaMpeg4Stream2);

                cameraSrvrProvider.StreamClasses
                    [ChannelStreamTypes.SoundAltStream] = typeof(PsiaMpeg4Stream2);
            }

            return cameraSrvrProvider;
        };

        host.RegisterDevType(devTypeRegInfo);


        // The only media-stream record for this type: MPEG-4 over RTSP over HTTP, covering all
        // four stream types the factory can map.
        var mediaStreamInfo = new MediaStream_RegInfo
                                  {
                                      DeviceTypeGuid
                                          = new Guid(SncDeviceTypeGuid),

                                      StreamFormat
                                          = VideoStreamFormats.Mpeg4,

                                      ConnectionType
                                          = NetworkConnectionTypes.StandardRtspOverHttp
                                  };

        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary
                                                            | ChannelStreamTypes.ExtraStream
                                                            | ChannelStreamTypes.SoundMainStream
                                                            | ChannelStreamTypes.SoundAltStream;

        host.RegisterMediaStreamInfo(mediaStreamInfo);
    }

    #endregion

    /// <summary>
    /// Plugin identifier.
    /// </summary>
    public Guid Id
    {
        // Builds a new Guid on each call, always with the same value, so comparisons by value stay
        // stable.
        get { return new Guid("28FBB493-0545-498F-A33D-CDE42BD2066D"); }
    }

    /// <summary>
    /// Plugin display name.
    /// </summary>
    public string Name
    {
        // The display name equals the brand constant.
        get { return SeeComBrandName; }
    }

    public string Vendor
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// Registers SNC, then SNP, then SNP AF. Each call is independent and uses its own GUID.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        RegisterSeeComSncDevice(host);
        RegisterSeeComSnpDevice(host);
        RegisterSeeComSnpAfDevice(host);
    }
}

/// <summary>
/// RTSP frame provider that the SNP AF type uses for its primary, main-sound, extra and
/// alternate-sound streams.
/// </summary>
internal class SeeComSnpRtspStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    public SeeComSnpRtspStream(ConnectionParameters conParams,
                               SubStreamParameters subParams) : base(conParams, subParams)
    {
    }
    /// <summary>
    /// Appends the sub-stream suffix to the base path. With a base path P, the main stream requests
    /// P and any other stream type requests P + "/1".
    /// </summary>
    protected override string GetMediaPath()
    {
        return base.GetMediaPath() + GetUrlSuffix();
    }

    protected string GetUrlSuffix()
    {
        // Only StreamTypes.Main counts as the main stream; every other value gets the suffix.
        var isMainStream = base.subParams.StreamType == Gardalor.StreamTypes.Main;

        var result = isMainStream ? String.Empty : "/1";

        return result;
    }

    /// <summary>
    /// Always returns 554, the standard RTSP port, in place of whatever port the base class would
    /// choose.
    /// </summary>
    protected override int GetTcpPort()
    {
        return 554;
    }
}
