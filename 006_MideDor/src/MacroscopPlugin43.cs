/*
 * Plugin that registers two device types, a camera and a recorder, with the host. The static
 * constructor fills ModelNames from the two type GUIDs and registers each model name. Initialize
 * then builds one registration record per device type. Each record holds a brand, model name,
 * capability flags, network port descriptors and a factory that maps stream types to stream
 * classes. Media stream format entries follow each record. The registration methods read model
 * names from ModelNames, which the static constructor guarantees is filled first.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

public class MacroscopPlugin43 : IPlugin
{
    //Cams
    public const string CamDeviceTypeId = "2B57C28F-D4BE-4126-AC18-4A6BB027C0CD";
    public const string NvrDeviceTypeId = "2C09C428-FB01-4319-926E-2C8D3D09F4CD";
    public const string OinOne = "OinOne";

    /// <summary>
    /// Indexed by the device type GUID in both registration methods. A GUID missing from it would
    /// make the indexer throw.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// Runs once before the type is first used, so the model names exist before Initialize reads
    /// them.
    /// </summary>
    static MacroscopPlugin43()
    {
        ModelNames = new Dictionary<Guid, string>
        {
            { new Guid(CamDeviceTypeId), "OinOne Cam"},
            { new Guid(NvrDeviceTypeId), "OinOne Nvr"}
        };

        foreach (var guid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }

    #region IPlugin implementation

    public Guid PluginId
    {
        // A new Guid is built from the same literal on every call, so the value stays the same.
        get { return new Guid("04FBED7C-5232-4432-8360-9A6AB42C2D97"); }
    }

    Guid IPlugin.Id
    {
        // The explicit interface member forwards to the public PluginId.
        get { return PluginId; }
    }

    public string Name
    {
        get { return OinOne; }
    }

    public string VendorName
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// Registers the camera type first, then the recorder type.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        RegisterTSiC211F(host);
        RegisterDF783F(host);
    }

    #endregion

    private void RegisterDF783F(IPluginHost host)
    {
        DevType_RegInfo devRegInfoM765 = new DevType_RegInfo() { DeviceTypeGuid = new Guid(NvrDeviceTypeId) };
        devRegInfoM765.DevTypeModelName = ModelNames[devRegInfoM765.DeviceTypeGuid];
        devRegInfoM765.DevTypeBrandName = OinOne;
        devRegInfoM765.Capabilities = DevType_Capabilities.Archive |
            DevType_Capabilities.DevType_DoHaveMultipleChannels |
            DevType_Capabilities.MultiStream;

        devRegInfoM765.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };

        // Invoked per connection. It maps the primary stream types to the live substream class.
        // The extra and extra-archive types are mapped only when exactly two substream parameter
        // sets are supplied. With one set, only Primary and PrimarySecondary are mapped.
        devRegInfoM765.GetCameraService = (conParams, subParams) =>
                        {
                            CameraService cam = new CameraService(conParams, subParams);
                            cam.StreamClasses[ChannelStreamTypes.Primary] = typeof(NvrLiveSubStream);
                            cam.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(NvrLiveSubStream);

                            if (subParams.Length == 2)
                            {
                                cam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(NvrLiveSubStream);
                                cam.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(NvrLiveSubStream);
                            }

                            return cam;
                        };

        host.RegisterDevType(devRegInfoM765);

        // The recorder gets a single unicast H.264 entry covering the four stream types that its
        // factory can map.
        MediaStream_RegInfo msreg3 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(NvrDeviceTypeId),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Unicast

        };

        msreg3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;

        host.RegisterMediaStreamInfo(msreg3);
    }

    private void RegisterTSiC211F(IPluginHost host)
    {
        DevType_RegInfo devRegInfo = new DevType_RegInfo() { DeviceTypeGuid = new Guid(CamDeviceTypeId) };
        devRegInfo.DevTypeModelName = ModelNames[devRegInfo.DeviceTypeGuid];
        devRegInfo.DevTypeBrandName = OinOne;
        devRegInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(320);

        devRegInfo.Capabilities = DevType_Capabilities.Archive |
            DevType_Capabilities.Video |
            DevType_Capabilities.DevType_DoHaveMultipleChannels |
            DevType_Capabilities.Ptz |
            DevType_Capabilities.MultiStream;

        // The camera exposes three port descriptors: the ONVIF port, the default port and a data
        // port.
        devRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            OnvifPlugin.OnvifPortDescriptor, NetworkPortCatalog.DefaultPortDescriptor, LtvCameraPlugin.DataPortDescriptor
        };

        // Builds an ONVIF provider with a PTZ controller and a digital outputs adapter. Every
        // mapped stream type uses the same connection class, and the extra types again require
        // exactly two substream parameter sets.
        devRegInfo.GetCameraService = (conParams, subParams) =>
        {
            OnvifFrameProvider cam = new OnvifFrameProvider(conParams, subParams);
            cam.PtzController = new OnvifPtzController(conParams, false);
            cam.DigitalOutputs = new DigitalOutputsAdapter2(conParams, null);
            cam.StreamClasses[ChannelStreamTypes.Mjpeg] = typeof(OnvifStreamConnection);
            cam.StreamClasses[ChannelStreamTypes.MjpegSecondary] = typeof(OnvifStreamConnection);
            cam.StreamClasses[ChannelStreamTypes.Primary] = typeof(OnvifStreamConnection);
            cam.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(OnvifStreamConnection);

            if (subParams.Length == 2)
            {
                cam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(OnvifStreamConnection);
                cam.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(OnvifStreamConnection);
            }

            return cam;
        };

        // The host obtains extra capabilities for this type from an ONVIF probe.
        devRegInfo.GetAdditionalCapabilities = OnvifCapabilityProbe.Get;

        host.RegisterDevType(devRegInfo);

        MediaStream_RegInfo msreg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(CamDeviceTypeId),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Unicast
        };

        msreg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Mjpeg | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
        // Two identical masks, each allowing brightness, contrast and saturation adjustment.
        msreg.Capabilities.SupportedExtraParameters = new[]
        {
           DeviceParameters.Brightness | DeviceParameters.Contrast | DeviceParameters.Saturation,
           DeviceParameters.Brightness | DeviceParameters.Contrast | DeviceParameters.Saturation
        };

        host.RegisterMediaStreamInfo(msreg);

        MediaStream_RegInfo msreg2 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(CamDeviceTypeId),
            StreamFormat = VideoStreamFormats.MJpeg,
            ConnectionType = NetworkConnectionTypes.Unicast
        };

        // The MJPEG entry declares the same stream types and parameter masks as the H.264 entry.
        // Only the format differs.
        msreg2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Mjpeg | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;

        msreg2.Capabilities.SupportedExtraParameters = new[]
        {
           DeviceParameters.Brightness | DeviceParameters.Contrast | DeviceParameters.Saturation,
           DeviceParameters.Brightness | DeviceParameters.Contrast | DeviceParameters.Saturation
        };

        host.RegisterMediaStreamInfo(msreg2);

        MediaStream_RegInfo msreg3 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(CamDeviceTypeId),
            StreamFormat = VideoStreamFormats.H265,
            ConnectionType = NetworkConnectionTypes.Unicast
        };

        msreg3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Mjpeg | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
        msreg3.Capabilities.SupportedExtraParameters = new[]
        {
           DeviceParameters.Brightness | DeviceParameters.Contrast | DeviceParameters.Saturation,
           DeviceParameters.Brightness | DeviceParameters.Contrast | DeviceParameters.Saturation
        };

        // Unlike the H.264 and MJPEG entries, which go straight to the host, the H.265 entry goes
        // through a helper that registers it only for a known format.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, msreg3);
    }
}
