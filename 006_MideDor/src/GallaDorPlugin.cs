/*
 * Registers two IP camera device types with the plugin host under one brand name. Each type gets
 * an ONVIF discovery filter, a camera-service factory that picks a stream source type per
 * requested video format, a settings callback, and one media-stream record per format (MJPEG and
 * MPEG4). The static constructor fills ModelNames and registers each model with DeviceTypeRegistry
 * before any instance exists, so the registration methods can look model names up by GUID.
 * Initialize is the entry point: it first hands the host's camera log manager to LogFacade, then
 * registers the IR-IP2 type, then the second type.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Basic;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Exposes its identity through PluginId (returned again by the explicit IPlugin.Id), Name and
/// VendorName, and does all of its registration work inside Initialize.
/// </summary>
public class GallaDorPlugin : IPlugin
{
    /// <summary>
    /// Both GUID strings are parsed with new Guid wherever a device type or stream record is built.
    /// Each must also be a key in ModelNames, because registration reads that dictionary by indexer
    /// and a missing key throws KeyNotFoundException.
    /// </summary>
    public const String IrIp2DeviceGuid = "6BA8F16C-F863-453D-A83D-9D72D63D941F";
    public const String SimpleIpDeviceGuid = "D426DF8B-FD76-4CD5-8A16-E02EC608C3EB";
    public const String BrandName = "GallaDor";

    /// <summary>
    /// A public, mutable static map from device-type GUID to model name. The static constructor
    /// fills it, and both registration methods read it to set DevTypeModelName.
    /// </summary>
    public static Dictionary<Guid, String> ModelNames;

    /// <summary>
    /// Registers the device type keyed by SimpleIpDeviceGuid. Discovery matches "SimpleIP"
    /// case-insensitively, the type advertises sound and an ONVIF service, and MJPEG and MPEG4
    /// streams are declared over a custom TCP connection with all four channel stream types.
    /// </summary>
    private void RegisterSimpleIpDevice(IPluginHost host)
    {
        DevType_RegInfo devTypeInfo = new DevType_RegInfo();
        // Each call of this delegate builds a new discovery kit and a new Regex; nothing is cached
        // at registration time.
        devTypeInfo.GetDiscoveryKit = delegate
            {
                return new OnvifDiscoveryKit(new Regex("SimpleIP", RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);
            };
        devTypeInfo.DeviceTypeGuid = new Guid(SimpleIpDeviceGuid);
        devTypeInfo.DevTypeBrandName = BrandName;
        devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
        devTypeInfo.Capabilities = DevType_Capabilities.Sound | DevType_Capabilities.HasOnvifService;
        // Assigns a source type to each stream slot from the requested formats. For example,
        // subParams [MJPEG, MPEG4] gives Primary and Mjpeg to SecondaryRtspStreamSource, and
        // Secondary and MjpegSecondary to PrimaryRtspStreamSource. Any other format leaves those
        // slots as CameraService set them. subParams needs at least one element, since index 0 is
        // read without a length check.
        devTypeInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
        {
            CameraService cameraService = new CameraService(conParam, subParams);

            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(SecondaryRtspStreamSource);
                cameraService.StreamProviderTypes[ChannelStreamTypes.Mjpeg] = typeof(SecondaryRtspStreamSource);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(PrimaryRtspStreamSource);
                cameraService.StreamProviderTypes[ChannelStreamTypes.Mjpeg] = typeof(PrimaryRtspStreamSource);
            }

            // The second sub-stream is optional; with a single element only the Primary and Mjpeg
            // slots are assigned.
            if (subParams.Length > 1)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    cameraService.StreamProviderTypes[ChannelStreamTypes.Secondary] = typeof(SecondaryRtspStreamSource);
                    cameraService.StreamProviderTypes[ChannelStreamTypes.MjpegSecondary] = typeof(SecondaryRtspStreamSource);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
                {
                    cameraService.StreamProviderTypes[ChannelStreamTypes.Secondary] = typeof(PrimaryRtspStreamSource);
                    cameraService.StreamProviderTypes[ChannelStreamTypes.MjpegSecondary] = typeof(PrimaryRtspStreamSource);
                }
            }

            return cameraService;
        };
        // Sends settings through the static SetCameraSettings of the source type that matches the
        // format. It returns true even when the format matches neither branch and nothing is sent.
        devTypeInfo.SetDeviceParameters = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        {
            if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
            {
                SecondaryRtspStreamSource.SetCameraSettings(conParam, subParams);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
            {
                PrimaryRtspStreamSource.SetCameraSettings(conParam, subParams);
            }
            return true;
        };
        host.RegisterDevType(devTypeInfo);

        // One MediaStream_RegInfo per format links that format to the device GUID. The two records
        // differ only in StreamFormat.
        MediaStream_RegInfo mjpegStreamInfo = new MediaStream_RegInfo();
        mjpegStreamInfo.DeviceTypeGuid = new Guid(SimpleIpDeviceGuid);
        mjpegStreamInfo.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStreamInfo.ConnectionType = NetworkConnectionTypes.CustomTCP;
        mjpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Mjpeg | ChannelStreamTypes.MjpegSecondary;
        // Both parameter arrays hold two elements, each left at its default value.
        mjpegStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        MediaStream_RegInfo mpeg4StreamInfo = new MediaStream_RegInfo();
        mpeg4StreamInfo.DeviceTypeGuid = new Guid(SimpleIpDeviceGuid);
        mpeg4StreamInfo.StreamFormat = VideoStreamFormats.MPEG4;
        mpeg4StreamInfo.ConnectionType = NetworkConnectionTypes.CustomTCP;
        mpeg4StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Mjpeg | ChannelStreamTypes.MjpegSecondary;
        mpeg4StreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mpeg4StreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mpeg4StreamInfo);
    }

    /// <summary>
    /// Follows the same registration shape as RegisterSimpleIpDevice, but for IrIp2DeviceGuid.
    /// Discovery uses a case-insensitive pattern that allows whitespace and an optional hyphen
    /// between two words, the only capability is sound, and both formats are declared over UDP with
    /// the Primary stream type alone.
    /// </summary>
    private void RegisterIrIp2Device(IPluginHost host)
    {
        DevType_RegInfo devTypeInfo = new DevType_RegInfo();
        devTypeInfo.GetDiscoveryKit = delegate
        {
            return new OnvifDiscoveryKit(new Regex(@"Launch\s*-?\s*Digital", RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);
        };
        devTypeInfo.DeviceTypeGuid = new Guid(IrIp2DeviceGuid);
        devTypeInfo.DevTypeBrandName = BrandName;
        devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
        devTypeInfo.Capabilities = DevType_Capabilities.Sound;
        // Only the Primary slot is set: GallaDorFormatOneHandler for MJPEG,
        // GallaDorFormatThreeHandler for MPEG4. Any second element of subParams is ignored.
        devTypeInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
        {
            CameraService cameraService = new CameraService(conParam, subParams);

            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(GallaDorFormatOneHandler);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(GallaDorFormatThreeHandler);
            }

            return cameraService;
        };
        // Mirrors the camera-service choice, so settings reach the same handler type that carries
        // the stream. Always returns true.
        devTypeInfo.SetDeviceParameters = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        {
            if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
            {
                GallaDorFormatOneHandler.SetCameraSettings(conParam, subParams);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
            {
                GallaDorFormatThreeHandler.SetCameraSettings(conParam, subParams);
            }
            return true;
        };
        host.RegisterDevType(devTypeInfo);

        MediaStream_RegInfo mjpegStreamInfo = new MediaStream_RegInfo();
        mjpegStreamInfo.DeviceTypeGuid = new Guid(IrIp2DeviceGuid);
        mjpegStreamInfo.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStreamInfo.ConnectionType = NetworkConnectionTypes.UDP;
        mjpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        mjpegStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegStreamInfo);


        MediaStream_RegInfo mpeg4StreamInfo = new MediaStream_RegInfo();
        mpeg4StreamInfo.DeviceTypeGuid = new Guid(IrIp2DeviceGuid);
        mpeg4StreamInfo.StreamFormat = VideoStreamFormats.MPEG4;
        mpeg4StreamInfo.ConnectionType = NetworkConnectionTypes.UDP;
        mpeg4StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        mpeg4StreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mpeg4StreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mpeg4StreamInfo);
    }

    /// <summary>
    /// Runs before the type is first used, so ModelNames is filled before Initialize calls the
    /// registration methods. Dictionary.Add throws on a duplicate key, so the two GUID constants
    /// must differ. Every entry is also passed to DeviceTypeRegistry.RegisterModel.
    /// </summary>
    static GallaDorPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(IrIp2DeviceGuid), "IR-IP2");
        ModelNames.Add(new Guid(SimpleIpDeviceGuid), "V06.00.18.02");

        foreach (Guid deviceTypeGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceTypeGuid, ModelNames[deviceTypeGuid]);
        }
    }

    /// <summary>
    /// A fixed GUID, parsed again on each read; IPlugin.Id returns this same value.
    /// </summary>
    public Guid PluginId
    {
        get { return new Guid("C120B6CC-2D3D-4610-9B5E-2835F07BF1F4"); }
    }

    Guid IPlugin.Id
    {
        get { return PluginId; }
    }

    /// <summary>
    /// Reuses BrandName, so the plugin name and the registered brand name are always the same
    /// string.
    /// </summary>
    public string Name
    {
        get { return BrandName; }
    }

    public String VendorName
    {
        get
        {
            return "Macroscop";
        }
    }

    /// <summary>
    /// Assigns the host's camera log manager to the static LogFacade.LogManager, then registers the
    /// IR-IP2 device type followed by the SimpleIpDeviceGuid type on the same host.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterIrIp2Device(host);
        RegisterSimpleIpDevice(host);
    }
}
