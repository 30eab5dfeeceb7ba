/*
 * Registers two Dallmeier camera models with the plugin host. The static constructor fills
 * ModelNames and records each model with DeviceTypeRegistry, then Initialize gives LogFacade the
 * host's camera log manager and calls one registration method per model. Each method builds a
 * DevType_RegInfo with an ONVIF discovery kit, capabilities, a port list and a camera-service
 * factory, and registers it. It then registers an MPEG4 and an MJPEG stream description under the
 * same type GUID. Every stream class is IdisStreamProvider, reached through the
 * DallmeierFrameReader alias.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using DallmeierFrameReader = IdisStreamProvider;

public class DallmeierPlugin : IPlugin
{
    /// <summary>
    /// The constant is parsed on each read, so every call yields a new but equal Guid. That Guid
    /// names the plugin, not either model type.
    /// </summary>
    public Guid Id
    {
        get { return new System.Guid(SINGLE_MODEL_TYPE_GUID); }
    }

    public string Name
    {
        get { return DallmeierPlugin.MODEL_BRAND_NAME; }
    }

    public string ProductFamily
    {
        get { return "Macroscop"; }
    }

    private const string SINGLE_MODEL_TYPE_GUID = "C40DEB26-16AF-41E7-A860-261AD6F8F932";

    public const string MODEL_BRAND_NAME = "Dallmeier";

    /// <summary>
    /// Maps each model type GUID to its display name. Both registration methods read their model
    /// name from it by key, so a type GUID used there but not added in the static constructor
    /// throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// A single TCP control port with 30000 as both bounds and with name and comment keys rather
    /// than display text. It is static, so every registration that lists it shares the one
    /// instance.
    /// </summary>
    private static readonly ExternalNetworkPortDescriptor PtzPort = new ExternalNetworkPortDescriptor(30000, 30000, "PtzPortName", "PtzPortComment", NetworkPortType.Control, ProtocolType.Tcp);

    /// <summary>
    /// Runs once before the class is first used, so ModelNames is filled before Initialize reads
    /// it. Dictionary.Add throws on a repeated GUID, so the two constants must differ.
    /// </summary>
    static DallmeierPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(DDF_3000_TYPE_GUID), "DDZ-4010-SM-HD");
        ModelNames.Add(new Guid(DdfDeviceTypeId), "DDF-4220-HDV");
        foreach (Guid typeId in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(typeId, ModelNames[typeId]);
        }
    }

    public void Initialize(IPluginHost host)
    {
        // Set before either registration, so LogFacade already holds the host's log manager while
        // the models register.
        LogFacade.LogManager = host.GetCamerasLogManager();
        InitModelType_ddz4010smhd(host);
        InitModelType_ddf4220hdv(host);
    }

    public const string DdfDeviceTypeId = "286BCB7F-6A7F-4D60-A91E-54E766BB14F5";

    private void InitModelType_ddf4220hdv(IPluginHost host)
    {
        var dev_info = new DevType_RegInfo();

        dev_info.DeviceTypeGuid = new Guid(DdfDeviceTypeId);
        // The factory builds a new kit on each call. Both patterns are unanchored and
        // case-insensitive. The brand matches "Dallmeier" anywhere in the reported text. The model
        // pattern takes DDF, then any run of spaces or dashes, then four digits, so
        // "DDF-4220-HDV", "ddf 4220" and "DDF4220" all match but "DDF-42" does not.
        dev_info.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(MODEL_BRAND_NAME, RegexOptions.IgnoreCase), new Regex(@"DDF[\s-]*\d{4}", RegexOptions.IgnoreCase), null, default(RegexVerificationFlags));

        dev_info.DevTypeModelName = ModelNames[dev_info.DeviceTypeGuid];
        dev_info.DevTypeBrandName = DallmeierPlugin.MODEL_BRAND_NAME;
        dev_info.Capabilities = DevType_Capabilities.DevType_DoHaveMultipleChannels | DevType_Capabilities.DevType_DoHaveConfigurableParameters |
                                DevType_Capabilities.DevType_DoHaveConfigurableStreamApplyingParameters;

        dev_info.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        // Called for each camera connection. Primary always uses the frame reader, while
        // ExtraStream is mapped only when exactly two sub-parameters arrive. With one or three,
        // the service has no extra stream. subParams must not be null, since Length is read
        // directly.
        dev_info.GetCameraService = (conParam, subParams) =>
        {
            var mideDor = new CameraService(conParam, subParams);

            mideDor.StreamClasses[ChannelStreamTypes.Primary] = typeof(DallmeierFrameReader);
            if (subParams.Length == 2) mideDor.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(DallmeierFrameReader);

            return mideDor;
        };

        host.RegisterDevType(dev_info);

        // Two stream descriptions follow, MPEG4 then MJPEG, both tied to this type GUID and both
        // offering Primary and ExtraStream. Each parameter array holds two elements left at their
        // default values.
        var info_mp4 = new MediaStream_RegInfo();
        info_mp4.DeviceTypeGuid = new Guid(DdfDeviceTypeId);
        info_mp4.StreamFormat = VideoStreamFormats.MPEG4;
        info_mp4.ConnectionType = NetworkConnectionTypes.MASK;
        info_mp4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        info_mp4.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        info_mp4.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(info_mp4);

        var info_mjpeg = new MediaStream_RegInfo();
        info_mjpeg.DeviceTypeGuid = new Guid(DdfDeviceTypeId);
        info_mjpeg.StreamFormat = VideoStreamFormats.MJPEG;
        info_mjpeg.ConnectionType = NetworkConnectionTypes.MASK;

        info_mjpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        info_mjpeg.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        info_mjpeg.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(info_mjpeg);
    }

    public const string DDF_3000_TYPE_GUID = "5B395343-3DA0-409B-94BA-3321A8AB8338";
    private void InitModelType_ddz4010smhd(IPluginHost host)
    {
        var dev_info = new DevType_RegInfo();
        dev_info.DeviceTypeGuid = new Guid(DDF_3000_TYPE_GUID);
        // This kit matches the DDF kit except that the model pattern wants DDZ, so
        // "DDZ-4010-SM-HD" matches here and a DDF model name does not.
        dev_info.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(MODEL_BRAND_NAME, RegexOptions.IgnoreCase), new Regex(@"DDZ[\s-]*\d{4}", RegexOptions.IgnoreCase), null, default(RegexVerificationFlags));

        dev_info.DevTypeModelName = ModelNames[dev_info.DeviceTypeGuid];
        dev_info.DevTypeBrandName = DallmeierPlugin.MODEL_BRAND_NAME;
        // This capability set differs from the DDF model's only by ExtendedParameters.
        dev_info.Capabilities = DevType_Capabilities.DevType_DoHaveMultipleChannels | DevType_Capabilities.DevType_DoHaveConfigurableParameters | DevType_Capabilities.DevType_DoHaveConfigurableStreamApplyingParameters | DevType_Capabilities.ExtendedParameters;
        dev_info.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor, PtzPort };
        dev_info.GetCameraService = (conParam, subParams) =>
        {
            var midedor = new CameraService(conParam, subParams);
            // Only this model lists PtzPort (30000); no file gives the commands of that port, so its PTZ
            // goes over ONVIF, as its streams (DallmeierFrameReader) do.
            midedor.PtzController = new OnvifPtzController(conParam);
            midedor.StreamClasses[ChannelStreamTypes.Primary] = typeof(DallmeierFrameReader);
            if (subParams.Length == 2) midedor.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(DallmeierFrameReader);
            return midedor;
        };
        host.RegisterDevType(dev_info);

        // These stream descriptions match the DDF model's field for field, apart from the type
        // GUID.
        var info_mp4 = new MediaStream_RegInfo();
        info_mp4.DeviceTypeGuid = new Guid(DDF_3000_TYPE_GUID);
        info_mp4.StreamFormat = VideoStreamFormats.MPEG4;
        info_mp4.ConnectionType = NetworkConnectionTypes.MASK;
        info_mp4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        info_mp4.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        info_mp4.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(info_mp4);

        var info_mjpeg = new MediaStream_RegInfo();
        info_mjpeg.DeviceTypeGuid = new Guid(DDF_3000_TYPE_GUID);
        info_mjpeg.StreamFormat = VideoStreamFormats.MJPEG;
        info_mjpeg.ConnectionType = NetworkConnectionTypes.MASK;

        info_mjpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        info_mjpeg.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        info_mjpeg.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(info_mjpeg);
    }
}
