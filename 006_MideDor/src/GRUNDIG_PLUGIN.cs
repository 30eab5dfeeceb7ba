/*
 * Registers the single Grundig model. The static constructor records its name in ModelNames and
 * DeviceTypeRegistry. Initialize gives the host's camera log manager to LogFacade before calling
 * RegisterGrundigDevTypes. That method builds the device type with an ONVIF discovery kit and a
 * factory that maps stream kinds to CameraStreamProvider3, then adds MJPEG and MPEG4 stream
 * descriptions over RTSP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Text.RegularExpressions;

public class GRUNDIG_PLUGIN : IPlugin
{
    /// <summary>
    /// A new Guid is parsed from the constant on each read. It names the plugin, not the model
    /// type.
    /// </summary>
    public Guid Id
    {
        get { return new System.Guid(CONST_GUID); }
    }

    public string Name
    {
        get { return GRUNDIG_PLUGIN.MODEL_BRAND_NAME; }
    }

    public string ProductFamily
    {
        get { return "Macroscop"; }
    }

    private const string CONST_GUID = "67136B1B-0D3A-4FF7-8CD2-CB7AB8BC1E04";

    public const string MODEL_BRAND_NAME = "Grundig";

    public static Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// Runs once before the class is first used, so ModelNames holds the model name before the
    /// registration looks it up by GrundigTypeId.
    /// </summary>
    static GRUNDIG_PLUGIN()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(GrundigTypeId), "GCI-K1526T");
        foreach (Guid typeId in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(typeId, ModelNames[typeId]);
        }
    }

    public void Initialize(IPluginHost host)
    {
        // Set before registration, so LogFacade already holds the host's log manager while the
        // device type registers.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterGrundigDevTypes(host);
    }

    public const string GrundigTypeId = "1E78B09D-AEEF-4443-A834-2DE3659A27F5";

    /// <summary>
    /// This method is public, unlike the other plugins' per-model methods. Any caller still finds
    /// ModelNames filled, because the static constructor runs first.
    /// </summary>
    public void RegisterGrundigDevTypes(IPluginHost host)
    {
        // The kit's brand pattern is plain "Grundig", unanchored and case-insensitive, so it also
        // matches inside longer manufacturer text such as "GRUNDIG Security".
        var dev_info = new DevType_RegInfo();
        // The model pattern needs GCI, an optional dash, and optional whitespace
        // before the rest, so both "GCI K1526T" and "GCI-K1526T" match.
        dev_info.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(MODEL_BRAND_NAME, RegexOptions.IgnoreCase), new Regex(@"GCI\s*-?\s*.+", RegexOptions.IgnoreCase), null, default(RegexVerificationFlags));
        dev_info.DeviceTypeGuid = new Guid(GrundigTypeId);
        dev_info.DevTypeModelName = ModelNames[dev_info.DeviceTypeGuid];
        dev_info.DevTypeBrandName = GRUNDIG_PLUGIN.MODEL_BRAND_NAME;
        dev_info.Capabilities = DevType_Capabilities.DevType_DoHaveMultipleChannels | DevType_Capabilities.DevType_DoHaveConfigurableParameters | DevType_Capabilities.DevType_DoHaveConfigurableStreamApplyingParameters;
        dev_info.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        // Primary and PrimarySecondary always use CameraStreamProvider3. With exactly two
        // sub-parameters, ExtraStream and ExtraArchiveStream are added as well. Count() over the
        // array gives the same number as Length, so the two tests always agree.
        dev_info.GetCameraService = (conParam, subParams) =>
        {
            var mideDor = new CameraService(conParam, subParams);

            mideDor.StreamClasses[ChannelStreamTypes.Primary] = typeof(CameraStreamProvider3);
            if (subParams.Count() == 2) mideDor.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(CameraStreamProvider3);

            mideDor.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(CameraStreamProvider3);
            if (subParams.Length == 2) mideDor.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(CameraStreamProvider3);

            return mideDor;
        };
        host.RegisterDevType(dev_info);

        // MJPEG comes first, then MPEG4, both over RTSP for Primary and ExtraStream. Each has
        // two-element parameter arrays left at their default values.
        var inf0_jpeg_wetcam = new MediaStream_RegInfo();
        inf0_jpeg_wetcam.DeviceTypeGuid = new Guid(GrundigTypeId);
        inf0_jpeg_wetcam.StreamFormat = VideoStreamFormats.MJPEG;
        inf0_jpeg_wetcam.ConnectionType = NetworkConnectionTypes.Rtsp;
        inf0_jpeg_wetcam.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;

        inf0_jpeg_wetcam.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        inf0_jpeg_wetcam.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(inf0_jpeg_wetcam);

        var inf0_mp4_wetcam = new MediaStream_RegInfo();
        inf0_mp4_wetcam.DeviceTypeGuid = new Guid(GrundigTypeId);
        inf0_mp4_wetcam.StreamFormat = VideoStreamFormats.MPEG4;
        inf0_mp4_wetcam.ConnectionType = NetworkConnectionTypes.Rtsp;
        inf0_mp4_wetcam.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        inf0_mp4_wetcam.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        inf0_mp4_wetcam.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(inf0_mp4_wetcam);
    }
}
