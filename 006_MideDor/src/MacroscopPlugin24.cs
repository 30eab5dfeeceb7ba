/*
 * Registers three device types under one brand with the plugin host, for two camera families and
 * one recorder. The static constructor fills ModelNames and records each model in
 * DeviceTypeRegistry before any instance exists. Initialize then sets the shared log manager and
 * calls the three Register methods. Each Register method builds a DevType_RegInfo whose
 * GetCameraService delegate maps channel stream types to provider types, and then adds one
 * MediaStream_RegInfo per supported video format. All of these records carry the same device type
 * GUID.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Net;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using IO = MideDor.DevCon.Brinevan.IO;
public class MacroscopPlugin24 : IPlugin
{
    /// <summary>
    /// These three GUID strings are the keys into ModelNames and the DeviceTypeGuid of every record
    /// that the matching Register method sends to the host.
    /// </summary>
    public const string Abc31xGuid = "EBE511C5-31FD-48D9-BD0D-00A0EF22A9E2";
    public const string Abc2xxGuid = "D5D62EBA-A314-4FD0-A9C4-B29AE7D0F356";
    public const string AbrGuid = "2D21B065-BB0C-4BFF-8096-25FEB89D5093";
    
    public const string BrandName = "BRINEVAN";
    /// <summary>
    /// Filled once by the static constructor. Every Register method reads it by indexer, so a GUID
    /// without an entry here throws KeyNotFoundException during Initialize.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// Registers the recorder type: its capabilities, one default external port descriptor, an
    /// MJPEG-only camera service factory, and a single MJPEG-over-HTTP media stream record.
    /// </summary>
    private void RegisterAbr(IPluginHost host)
    {
        DevType_RegInfo devType = new DevType_RegInfo { DeviceTypeGuid = new Guid(AbrGuid) };
        devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = BrandName;
        devType.Capabilities = DevType_Capabilities.EventStreamSupported | DevType_Capabilities.CheckMediaConnection | DevType_Capabilities.Audio | DevType_Capabilities.SupportsSubStream | DevType_Capabilities.HasNormalJpgStream | DevType_Capabilities.ExternalNetworkPorts;
        devType.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        // The host calls this factory with the connection and sub-stream parameters. Every stream
        // type it maps goes to the same MJPEG source type, so adding a stream type means adding a
        // matching map entry here and a flag in SupportedStreamTypes below.
        devType.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService cameraService = new CameraService(conParam, subParams);
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(MjpegCameraSource);
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(MjpegCameraSource);
            // The extra and extra-archive streams are mapped only when exactly two sub-stream
            // parameter sets are given. One set, or three or more, leaves just the primary pair. A
            // null array throws here.
            if (subParams.Length == 2)
            {
				cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(MjpegCameraSource);
                cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(MjpegCameraSource);
			}
            return cameraService;
        };
        host.RegisterDevType(devType);
        // Points back to the device type through devType.DeviceTypeGuid. Its SupportedStreamTypes
        // lists the four stream types that the factory above can map.
        MediaStream_RegInfo mjpegStream = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devType.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Http,
            Capabilities = {
                SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream | Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary | Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream)
            }
        };
        host.RegisterMediaStreamInfo(mjpegStream);
    }

    /// <summary>
    /// Registers the first camera family with an ONVIF discovery kit, motion detection, and three
    /// RTSP media stream records (MxPEG, MJPEG and Mpeg4) that share one set of stream types.
    /// </summary>
    private void RegisterAbc31x(IPluginHost host)
    {
        DevType_RegInfo devType = new DevType_RegInfo();
        devType.DeviceTypeGuid = new Guid(Abc31xGuid);
        devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = BrandName;
        // A new discovery kit is built on each call. It combines two case-insensitive patterns
        // with default credentials and no extra regex verification flags.
        devType.GetDiscoveryKit = delegate
        {
            return new OnvifDiscoveryKit(new Regex("НОЕМ", RegexOptions.IgnoreCase), new Regex("Device_61", RegexOptions.IgnoreCase), new System.Net.NetworkCredential("admin", "admin"), Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.None);
        };
        devType.Capabilities = DevType_Capabilities.MotionDetection | DevType_Capabilities.CheckMediaConnection;
        devType.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService cameraService = new CameraService(conParam, subParams);
            // The motion-detection stream and the primary stream both use the format-driven
            // provider. ExtraStream is added below only for two sub-stream sets. Unlike the
            // recorder, this type maps no secondary or archive types.
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(VideoFormatStreamProvider);
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(VideoFormatStreamProvider);
            if (subParams.Length == 2)
            {
                cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(VideoFormatStreamProvider);
            }
            return cameraService;
        };
        host.RegisterDevType(devType);
        // The three records below differ only in StreamFormat. Changing the stream type set for
        // this device means editing all three, plus the factory mapping.
        MediaStream_RegInfo mxpegStream = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Abc31xGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MxPEG,
            ConnectionType = NetworkConnectionTypes.RTSP,
            Capabilities = {
                SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.MdStream | Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream)
            }
        };
        host.RegisterMediaStreamInfo(mxpegStream);
        MediaStream_RegInfo mjpegStream = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Abc31xGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.RTSP,
            Capabilities = {
                SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.MdStream | Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream)
            }
        };
        host.RegisterMediaStreamInfo(mjpegStream);
        MediaStream_RegInfo mpeg4Stream = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Abc31xGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.Mpeg4,
            ConnectionType = NetworkConnectionTypes.RTSP,
            Capabilities = {
                SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.MdStream | Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream)
            }
        };
        host.RegisterMediaStreamInfo(mpeg4Stream);
    }

    /// <summary>
    /// Registers the second camera family with motion detection, sound output through a G.711 µ-law
    /// codec, an I/O alarm channel, and two HTTP media stream records (MJPEG and Mpeg4).
    /// </summary>
    private void RegisterAbc2xx(IPluginHost host)
    {
        DevType_RegInfo devType = new DevType_RegInfo();
        devType.DeviceTypeGuid = new Guid(Abc2xxGuid);
        devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = BrandName;
        devType.SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(0x1F40, 1280);
        devType.Capabilities = (DevType_Capabilities.MotionDetection | DevType_Capabilities.CheckMediaConnection | DevType_Capabilities.OutputSound);
        devType.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService cameraService = new CameraService(conParam, subParams);
            // Each camera service gets its own alarm controller, built from the same connection
            // parameters as the service.
            cameraService.AlarmSource = new DigitalOutputController5(conParam);
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(VideoFormatStreamProvider);
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.IO] = typeof(IO.Brinevan_AlarmSubStream);
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.AudioDirect] = typeof(VdgFrameProvider);
            // The primary-secondary and extra-archive slots both map to the same audio provider
            // type, while the live video slots map to the format-driven provider.
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(AudioStreamProvider5);
			cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(AudioStreamProvider5);
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(VideoFormatStreamProvider);
            if (subParams.Length == 2)
            {
                cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(VideoFormatStreamProvider);
            }
            return cameraService;
        };
        // The media stream records that follow list all seven stream types that the factory maps,
        // including IO and AudioDirect.
        host.RegisterDevType(devType);
        MediaStream_RegInfo mjpegStream = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Abc2xxGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Http,
            Capabilities = {
                SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.MdStream | Gardalor.IpDevices.ChannelStreamTypes.IO | Gardalor.IpDevices.ChannelStreamTypes.AudioDirect | Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary | Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream | Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream)
            }
        };
        host.RegisterMediaStreamInfo(mjpegStream);
        MediaStream_RegInfo mpeg4Stream = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Abc2xxGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.Mpeg4,
            ConnectionType = NetworkConnectionTypes.Http,
            Capabilities = {
                SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.MdStream | Gardalor.IpDevices.ChannelStreamTypes.IO | Gardalor.IpDevices.ChannelStreamTypes.AudioDirect | Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary | Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream | Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream)
            }
        };
        host.RegisterMediaStreamInfo(mpeg4Stream);
    }

    /// <summary>
    /// Runs once, before the first instance or static member use. It adds the three model names and
    /// then records each GUID/name pair in the shared DeviceTypeRegistry. Adding the same GUID
    /// twice would throw from Dictionary.Add.
    /// </summary>
    static MacroscopPlugin24()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(Abc31xGuid), "ABC-i(31x,41x,61x)(FR,FP,VP,VRP)");
        ModelNames.Add(new Guid(Abc2xxGuid), "ABC-i(2xx,4xx,6xx)(P,VP,VRP)");
        ModelNames.Add(new Guid(AbrGuid), "ABR");
		
		// The loop iterates ModelNames rather than repeating the three constants, so a model added
		// above is registered without touching this loop.
		foreach (Guid item in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(item, ModelNames[item]);
		}
    }

    /// <summary>
    /// Returns a fixed GUID that is separate from the three device type GUIDs, so the plugin's
    /// identity stays stable across loads.
    /// </summary>
    public Guid Id
    {
        get
        {
            return new Guid("82688C72-43DD-4228-9733-B22A16474F5F");
        }
    }

    public string Name
    {
        get
        {
            return BrandName;
        }
    }

    public string Developer
    {
        get
        {
            return "Macroscop";
        }
    }

    /// <summary>
    /// The log manager is assigned before any registration, so code run during registration already
    /// logs through the host's camera log manager. The three device types are then registered one
    /// after another on the same host.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterAbc31x(host);
        RegisterAbc2xx(host);
        RegisterAbr(host);
    }
}
