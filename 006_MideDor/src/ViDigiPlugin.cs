/*
 * Registers three camera models with the plugin host. The static constructor fills ModelNames and
 * registers each model with DeviceTypeRegistry, so the names exist before any registration method
 * looks them up. Initialize sets the log manager and then calls the three Register methods. Each
 * one builds a DevType_RegInfo with a discovery-kit factory, names, capabilities and a
 * GetCameraService factory that maps stream types to provider classes. It then registers one
 * MediaStream_RegInfo per supported video format.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

using MideDor.DevCon.Vidigi.Models.Vidigi_S.IO;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Basic.Device.Discovery.Verificators.RegularExpression;
using DeviceFinder = UpnpFinder;

public class ViDigiPlugin : IPlugin
{
    /// <summary>
    /// IPC-(xxx, Pxx, Mxx) model
    /// </summary>
    public const string IpcModelGuid = "CB2995CD-B15F-407a-8240-9F5F3E6214AA";
    /// <summary>
    /// IP-4830-Fxx model
    /// </summary>
    public const string Ip4830Guid = "A51B651D-D965-4558-9826-142CED06DBEB";
    /// <summary>
    /// S-Series model
    /// </summary>
    public const string SSeriesGuid = "E3DC9B9F-C225-4176-B3C1-76B2F31EDB44";
    /// <summary>
    /// Serves as the brand name for every model and, in RegisterPowerViewS, as the case-insensitive
    /// discovery pattern, so changing it also changes which devices that discovery matches.
    /// </summary>
    public const string vendorName = "ViDigi";
    /// <summary>
    /// A new Guid is built on each read, but it always has the same value.
    /// </summary>
    public Guid Id { get { return new Guid("D47B2C10-1270-454b-915A-AF8B738DD1E8"); } }

    public string Name { get { return vendorName; } }
    public string ProductFamily { get { return "Macroscop";} }

    /// <summary>
    /// Maps each model GUID to its display name. The Register methods read it through the indexer,
    /// which throws KeyNotFoundException for a GUID that was never added.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;
    /// <summary>
    /// Runs once before the type is first used. Dictionary.Add throws on a duplicate key, so the
    /// three GUID constants must stay distinct.
    /// </summary>
    static ViDigiPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(IpcModelGuid), "IPC-(xxx, Pxx, Mxx)");
        ModelNames.Add(new Guid(Ip4830Guid), "IP-4830, S-series");
        ModelNames.Add(new Guid(SSeriesGuid), "S-3001, S-2101, S-2103f");

        // Registers every entry, so a model added to ModelNames is registered here without further
        // changes.
        foreach (Guid modelId in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(modelId, ModelNames[modelId]);
        }
    }
    /// <summary>
    /// The log manager is assigned before any device type is registered, and the three models are
    /// registered in a fixed order.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterPowerView(host);
        RegisterGS(host);
        RegisterPowerViewS(host);
    }

    /// <summary>
    /// Registers the first model with UPnP discovery through the DeviceFinder alias, a
    /// camera-service factory, and three media-stream entries on a plain IP connection.
    /// </summary>
    private void RegisterPowerView(IPluginHost host)
    {
        Gardalor.IpDevices.Registration.DevType_RegInfo devReg = new Gardalor.IpDevices.Registration.DevType_RegInfo();
        devReg.DeviceTypeGuid = new Guid(IpcModelGuid);
        // The factory builds a new finder and kit on each call instead of sharing one.
        devReg.GetDiscoveryKit = () => new SingleFinderDiscoveryKit(new DeviceFinder(), new NetworkCredential("admin", "admin"));
        devReg.DevTypeModelName = ModelNames[devReg.DeviceTypeGuid];
        devReg.DevTypeBrandName = vendorName;
        // Only this model declares Ptz, which matches the PtzController set in its camera service.
        devReg.Capabilities = DevType_Capabilities.DevType_DoHaveMultipleChannels
             | DevType_Capabilities.DigitalInputs
             | DevType_Capabilities.Ptz
             | DevType_Capabilities.None
             ;
        // The two arguments to this output codec are passed as given. RegisterPowerViewS uses the
        // parameterless constructor instead.
        devReg.SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(8000, 1280);
        // The host calls this with the connection and sub-stream parameters. The PTZ controller
        // takes the address, login and password directly from conParam.
        devReg.GetCameraService = (conParam, subParams) =>
        {
            CameraService camSvc = new CameraService(conParam, subParams)
            {
                DigitalOutputsController = new GpioOutputController(conParam),
                PtzController = new PtzCameraControl2(conParam.Address, conParam.Login, conParam.Password)
            };
            camSvc.StreamClasses[ChannelStreamTypes.IO] = typeof(GpioInputMonitor);
            camSvc.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(VdgFrameProvider);
            camSvc.StreamClasses[ChannelStreamTypes.Primary] = typeof(VideoFormatStreamProvider);
            // The PrimarySecondary stream is served by the audio-only AudioStreamProvider5, while
            // Primary and MdStream use the video provider.
            camSvc.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(AudioStreamProvider5);
            camSvc.StreamClasses[ChannelStreamTypes.MdStream] = typeof(VideoFormatStreamProvider);
            
            // The extra stream types get providers only when exactly two sub-stream parameter sets
            // are given. With a single set, ExtraStream and ExtraArchiveStream have no entry.
            if (subParams.Length == 2)
            {
                camSvc.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(VideoFormatStreamProvider);
                camSvc.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(AudioStreamProvider5);
                camSvc.StreamClasses[ChannelStreamTypes.MdStream] = typeof(VideoFormatStreamProvider);
            }
            
            return camSvc;
        };
        host.RegisterDevType(devReg);

        // All three entries are the same except for StreamFormat (MJPEG, MPEG4, H264), so a change
        // to the supported stream types must be made in each one.
        MediaStream_RegInfo mediaStreamInfo;

        mediaStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(IpcModelGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary
                    | ChannelStreamTypes.ExtraStream
                    | ChannelStreamTypes.PrimarySecondary
                    | ChannelStreamTypes.ExtraArchiveStream
                    | ChannelStreamTypes.AudioDirect
                    | ChannelStreamTypes.MdStream
                    | ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2],
            },
        };
        // Each registration call gets its own MediaStream_RegInfo, because the variable is
        // reassigned with a new object before each call.
        host.RegisterMediaStreamInfo(mediaStreamInfo);

        mediaStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(IpcModelGuid),
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary
                    | ChannelStreamTypes.ExtraStream
                    | ChannelStreamTypes.PrimarySecondary
                    | ChannelStreamTypes.ExtraArchiveStream
                    | ChannelStreamTypes.AudioDirect
                    | ChannelStreamTypes.MdStream
                    | ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2],
            },
        };
        host.RegisterMediaStreamInfo(mediaStreamInfo);

        mediaStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(IpcModelGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary
                    | ChannelStreamTypes.ExtraStream
                    | ChannelStreamTypes.PrimarySecondary
                    | ChannelStreamTypes.ExtraArchiveStream
                    | ChannelStreamTypes.AudioDirect
                    | ChannelStreamTypes.MdStream
                    | ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2],
            },
        };
        host.RegisterMediaStreamInfo(mediaStreamInfo);
    }

    /// <summary>
    /// Registers the 4830 model with ONVIF discovery. The stream providers depend on each
    /// sub-stream's format, and the model is reached over an external port.
    /// </summary>
    private void RegisterGS(IPluginHost host)
    {
        Gardalor.IpDevices.Registration.DevType_RegInfo reg = new Gardalor.IpDevices.Registration.DevType_RegInfo();
        // The first pattern matches "IP_Cam device" in any case. The second only has to contain
        // 4830, and its missing IgnoreCase option makes no difference for digits.
        reg.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex("IP_Cam device", RegexOptions.IgnoreCase), new Regex("4830"), new NetworkCredential("admin", "admin"), RegexVerificationFlags.None);
        reg.DeviceTypeGuid = new Guid(Ip4830Guid);
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = vendorName;
        // This model declares DualMediaStream but not Ptz, and no PTZ or output controller is
        // attached to its camera service.
        reg.Capabilities = DevType_Capabilities.DevType_DoHaveMultipleChannels
             | DevType_Capabilities.DigitalInputs
             | DevType_Capabilities.DualMediaStream
             ;
        // Uses the default port descriptor, which fits the ExternalPort connection type of this
        // model's media entries.
        reg.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };
        reg.GetCameraService = (conParam, subParams) =>
        {
            CameraService camSvc = new CameraService(conParam, subParams);
            camSvc.StreamClasses[ChannelStreamTypes.MdStream] = typeof(MotionDetectionMonitor);
            camSvc.StreamClasses[ChannelStreamTypes.IO] = typeof(AlarmInputMonitor);
            // Primary and PrimarySecondary get a provider only when the first sub-stream is H264.
            // This matches the MJPEG media entry below, which lists only the extra, motion and IO
            // stream types.
            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                camSvc.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspH264Provider);
                camSvc.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(RtspH264Provider);
            }
            // The second sub-stream chooses its RTSP provider by format. A format other than MJPEG
            // or H264 leaves the extra stream types without a provider.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    camSvc.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RtspMjpegProvider);
                    camSvc.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspMjpegProvider);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    camSvc.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RtspH264Provider);
                    camSvc.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspH264Provider);
                }
            }
            return camSvc;
        };
        // No device-parameter setter is registered for this model.
        reg.SetDeviceParameters = null;
        host.RegisterDevType(reg);
        
        MediaStream_RegInfo mediaStreamInfo;

        // The MJPEG entry omits Primary and PrimarySecondary, while the H264 entry below includes
        // them.
        mediaStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Ip4830Guid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.ExternalPort,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.ExtraStream
                    | ChannelStreamTypes.ExtraArchiveStream
                    | ChannelStreamTypes.MdStream
                    | ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2],
            },
        };
        host.RegisterMediaStreamInfo(mediaStreamInfo);

        mediaStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Ip4830Guid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.ExternalPort,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary
                    | ChannelStreamTypes.ExtraStream
                    | ChannelStreamTypes.PrimarySecondary
                    | ChannelStreamTypes.ExtraArchiveStream
                    | ChannelStreamTypes.MdStream
                    | ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2],
            },
        };
        host.RegisterMediaStreamInfo(mediaStreamInfo);
    }

    /// <summary>
    /// Registers the S-series model with ONVIF discovery, an output-sound codec, a digital-output
    /// controller and RTSP video providers.
    /// </summary>
    private void RegisterPowerViewS(IPluginHost host)
    {
        Gardalor.IpDevices.Registration.DevType_RegInfo reg = new Gardalor.IpDevices.Registration.DevType_RegInfo();
        // The model pattern ignores case and allows spaces and an optional hyphen before f, so
        // S-3001, s-2103 -F and S-2103f all match.
        reg.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(vendorName, RegexOptions.IgnoreCase), new Regex("S-(3001|2101|2103\\s*-?f)", RegexOptions.IgnoreCase), new NetworkCredential("admin", "admin"), RegexVerificationFlags.None);
        reg.DeviceTypeGuid = new Guid(SSeriesGuid);
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = vendorName;
        reg.SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec();
        reg.Capabilities = DevType_Capabilities.DevType_DoHaveMultipleChannels
             | DevType_Capabilities.DigitalInputs
             | DevType_Capabilities.DualMediaStream
             | DevType_Capabilities.None
             ;
        reg.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };
        reg.GetCameraService = (conParam, subParams) =>
        {
            // Only a digital-output controller is attached here and there is no PTZ controller, in
            // line with the capabilities above.
            CameraService camSvc = new CameraService(conParam, subParams)
            {
                DigitalOutputsController = new VidigiControlStreamProvider(conParam)
            };

            camSvc.StreamClasses[ChannelStreamTypes.IO] = typeof(Vidigi_S_AlarmInputSubStream);
            // Direct audio comes from a CGI-based provider, while all video stream types use
            // VidigiRtspStreamProvider.
            camSvc.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(VidigiCgiSubStreamProvider);
            camSvc.StreamClasses[ChannelStreamTypes.Primary] = typeof(VidigiRtspStreamProvider);
            camSvc.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(VidigiRtspStreamProvider);

            // As in the other models, the extra stream types are mapped only when two sub-stream
            // parameter sets are supplied.
            if (subParams.Length == 2)
            {
                camSvc.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(VidigiRtspStreamProvider);
                camSvc.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(VidigiRtspStreamProvider);
            }
            return camSvc;
        };
        reg.SetDeviceParameters = null;
        host.RegisterDevType(reg);

        MediaStream_RegInfo mediaStreamInfo;

        // Unlike the other models, these two entries set no SupportedExtraParameters or
        // SupportedDeviceParameters. Apart from the format, their stream-type lists are identical.
        mediaStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(SSeriesGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.ExternalPort,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary
                    | ChannelStreamTypes.ExtraStream
                    | ChannelStreamTypes.AudioDirect
                    | ChannelStreamTypes.IO
                    | ChannelStreamTypes.PrimarySecondary
                    | ChannelStreamTypes.ExtraArchiveStream,
            },
        };
        host.RegisterMediaStreamInfo(mediaStreamInfo);

        mediaStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(SSeriesGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.ExternalPort,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary
                    | ChannelStreamTypes.ExtraStream
                    | ChannelStreamTypes.AudioDirect
                    | ChannelStreamTypes.IO
                    | ChannelStreamTypes.PrimarySecondary
                    | ChannelStreamTypes.ExtraArchiveStream,
            },
        };
        host.RegisterMediaStreamInfo(mediaStreamInfo);
    }
}
