/*
 * Registers two camera models of one brand with the host. The static constructor fills
 * ModelNamesByGuid and registers each model name, so the map is ready before Initialize reads it.
 * Initialize runs one setup per model, and each setup builds a DevType_RegInfo with three parts.
 * Its discovery kit pairs UPnP search with a brand and model regex check. Its camera-service
 * factory binds each channel stream type to a stream class for every connection. After it is
 * registered, the model's video formats are registered too. The models differ in output sound
 * codec, extra network port and the classes bound to each stream slot.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;

using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.Vivotek.Models.VivotekCam.IO;
using MideDor.DevCon.Beward.Models.BD_Series.Beward_BD4070.Detection;
using MideDor.DevCon.Beward.Models.BD_Series.IO;
// Joined (per-file aliases): the S5 type's outputs and stream are those the other version of this plug-in
// (VerintDevicePlugin.cs) gives the same slots; the V3320 type's talk-back is the S5 type's SIP one (no Beward talk-back
// stands anywhere), its other drivers as LogipixPlugin's (the same Beward BD drivers).
using VivotekCamDevice = Gardalor.IpDevices.IO.VivotekDigitalIoController;
using MideDor_Main = Gardalor.IpDevices.Cameras.VivotekRtpFramePlayer;
using BewardSipStream = SipStream;
using CameraConfigReader2 = CameraConfig;
using Beward_BD_IO_SubStream = DigitalInputMonitor2;
// The inputs stream (getdi.cgi) is DigitalInputPoller.
using VivotekCamIOSubStream = DigitalInputPoller;

/// <summary>
/// Верин
/// </summary>
public class MacroscopPlugin7 : IPlugin
{
    #region GUIDs 

    /// <summary>
    /// These strings are parsed into Guid values in several places; each model's registrations must
    /// use the same constant to be linked together.
    /// </summary>
    public const string 
        S5SeriesGuid = "96F5D17B-A349-4FC9-A152-59E31B17773B", 
        V3320SeriesGuid = "28DB1E44-4075-415C-B1E9-E4609007497A";

    /// <summary>
    /// Also serves as the brand name and as the case-insensitive brand pattern in discovery, so
    /// changing it changes which replies verify.
    /// </summary>
    public const string CAMERA_NAME = "Verint";

    #endregion 

    #region Коллекция моделей 
    /// <summary>
    /// Filled once in the static constructor; Dictionary.Add throws on a duplicate key, so two
    /// equal GUID constants would make type initialization fail.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid = new Dictionary<Guid, string>();
    #endregion

    #region Порты

    /// <summary>
    /// Only the V3320 model lists this descriptor, next to the default one.
    /// </summary>
    public static ExternalNetworkPortDescriptor DetectionPortDescriptor =
        new ExternalNetworkPortDescriptor(5656, 5656, "DetectionPortName", "DetectionPortComment", NetworkPortType.Detection, ProtocolType.Tcp);

    #endregion

    #region заполнение списка моделей 
    /// <summary>
    /// Runs once before the type is first used, so both setups can index ModelNamesByGuid by their
    /// GUID without a missing key.
    /// </summary>
    static MacroscopPlugin7()
    {
        ModelNamesByGuid.Add(new Guid(S5SeriesGuid), "S5xxx Series");
        ModelNamesByGuid.Add(new Guid(V3320SeriesGuid), "V3320FD-DN");

        // Each key is looked up again in the same map to pass its name to the registry.
        foreach (Guid guid in ModelNamesByGuid.Keys)
            DeviceTypeRegistry.RegisterModel(guid, ModelNamesByGuid[guid]);
    }

    #endregion 

    #region UUID датчика
    public Guid Id
    {
        get
        {
            return new Guid("EFD3008D-AB36-4117-929A-BEB276114F3C");
        }
    }
    #endregion

    #region Имя датчика
    public string Name
    {
        get
        {
            return CAMERA_NAME;
        }
    }
    #endregion

    #region Библиотека драйверов
    public string ProductName
    {
        get { return "Macroscop"; }
    }
    #endregion

    #region Инициализация датчика
    /// <summary>
    /// The S5 setup runs first, then V3320; each registers one device type followed by its stream
    /// formats.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        InitializeS5Series(host);
        InitializeV3320Series(host);
    }
    #endregion 

    #region Инициализация f5ksp
    private void InitializeS5Series(IPluginHost host)
    {
        // GetDiscoveryKit is a factory, so every call builds a fresh kit with new tools.
        DevType_RegInfo dtr = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(S5SeriesGuid),
            GetDiscoveryKit = () =>
            {
                DiscoveryKit kit = new DiscoveryKit();

                // Both patterns are unanchored and ignore case: the model check accepts "S5" and
                // any three digits anywhere in the name, e.g. "S5110" or "xs5120a".
                kit.AddTools(
                    new UpnpFinder(),
                    new RegexVerificator(
                        new System.Text.RegularExpressions.Regex(CAMERA_NAME, System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                        new System.Text.RegularExpressions.Regex(@"S5\d{3}", System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                        RegexVerificationFlags.ModelName));

                // Discovery carries a fixed credential for reaching found devices.
                kit.AuthInformation = new NetworkCredential("admin", "admin");

                return kit;
            }

        };

        // The indexer throws KeyNotFoundException if the GUID was not added in the static
        // constructor.
        dtr.DevTypeModelName = ModelNamesByGuid[dtr.DeviceTypeGuid];
        dtr.DevTypeBrandName = CAMERA_NAME;
        // OutputSound goes with the fixed codec below and with the class bound to the AudioDirect
        // slot.
        dtr.Capabilities = DevType_Capabilities.OutputSound | DevType_Capabilities.SupportsSubStream | DevType_Capabilities.Archive;

        // A fixed codec object, where the V3320 setup asks each camera for its codec instead.
        dtr.SupportedOutputSoundCodec = new G711UOutputSoundCodec(8000, 640);

        dtr.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };

        // Called per connection: builds the service with its alarm source, then binds stream
        // classes by slot.
        dtr.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
        {
            CameraService camera = new CameraService(conParam, subParams)
            {
                AlarmSource = new VivotekCamDevice(conParam)
            };

            // The I/O and sound output stream types have their own classes; detection is served by the
            // video and audio stream class, which reads the camera's metadata track.
            camera.StreamClasses[ChannelStreamTypes.IO] = typeof(VivotekCamIOSubStream);

            camera.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(SipStream);
            // One player class serves the detection, main video and main sound slots.
            camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(MideDor_Main);
            camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(MideDor_Main);
            camera.StreamClasses[ChannelStreamTypes.SoundMainStream] = typeof(MideDor_Main);

            // The extra video and alternate sound slots are bound only when exactly two sub-stream
            // parameter sets arrive; with any other count they stay unset.
            if (subParams.Length == 2)
            {
                camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MideDor_Main);
                camera.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(MideDor_Main);
            }

            return camera;
        };

        host.RegisterDevType(dtr);

        // The three format registrations differ only in StreamFormat (MJPEG, MPEG4, H264); each
        // declares the same set of stream types.
        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(S5SeriesGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.RtspMulticast,
            Capabilities = {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2] },
        });

        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(S5SeriesGuid),
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.RtspMulticast,
            Capabilities = {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2] },
        });

        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(S5SeriesGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.RtspMulticast,
            Capabilities = {SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO,
                            SupportedExtraParameters = new DeviceParameters[2] },
        });
    }
    #endregion

    #region Инициализация v3320fd 
    /// <summary>
    /// Same shape as the S5 setup, with a runtime codec, a detection port and Beward stream
    /// classes.
    /// </summary>
    private void InitializeV3320Series(IPluginHost host)
    {
        DevType_RegInfo dtr = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(V3320SeriesGuid),

            GetDiscoveryKit = () =>
            {
                DiscoveryKit kit = new DiscoveryKit();

                kit.AddTools(
                    new UpnpFinder(),
                    new RegexVerificator(
                        new System.Text.RegularExpressions.Regex(CAMERA_NAME, System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                        new System.Text.RegularExpressions.Regex("V3320", System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                        RegexVerificationFlags.ModelName));

                kit.AuthInformation = new NetworkCredential("admin", "admin");

                return kit;
            }

        };

        dtr.DevTypeModelName = ModelNamesByGuid[dtr.DeviceTypeGuid];
        dtr.DevTypeBrandName = CAMERA_NAME;

        dtr.Capabilities = DevType_Capabilities.OutputSound | DevType_Capabilities.SupportsSubStream | DevType_Capabilities.Archive;

        // Reads the output sound codec from the camera's configuration each time the host calls
        // this, rather than using a fixed one.
        dtr.GetOutputSoundCodec = (conParam) =>
            new CameraConfigReader2(conParam).GetAudioCodec();

        // Paired with GetOutputSoundCodec above, since the actual codec is only known from the
        // camera.
        dtr.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();

        // Adds the detection port to the default one, so both are listed as external ports for
        // this model.
        dtr.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor,
            DetectionPortDescriptor
        };

        // Unlike the S5 factory, detection, talk-back, I/O and video each get a separate class
        // here.
        dtr.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
        {
            CameraService camera = new CameraService(conParam, subParams)
            {
                AlarmSource = new BewardDigitalIo(conParam)
            };

            camera.StreamClasses[ChannelStreamTypes.IO] = typeof(Beward_BD_IO_SubStream);

            camera.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(BewardSipStream);
            camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(Beward_BD_MotionDetection_SubStream);

            camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspSubStream2);
            camera.StreamClasses[ChannelStreamTypes.SoundMainStream] = typeof(RtspSubStream2);

            // As for S5, extra and alternate sound slots are bound only for exactly two
            // sub-streams.
            if (subParams.Length == 2)
            {
                camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RtspSubStream2);
                camera.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(RtspSubStream2);
            }

            return camera;
        };

        host.RegisterDevType(dtr);

        // Only MJPEG and H264 are registered for this model; there is no MPEG4 entry.
        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(V3320SeriesGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.RtspMulticast,
            Capabilities = {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2] },
        });

        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(V3320SeriesGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.RtspMulticast,
            Capabilities = {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2] },
        });
    }
    #endregion
}
