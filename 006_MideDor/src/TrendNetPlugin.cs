/*
 * Registers a family of IP camera device types with a plugin host. A static constructor fills
 * ModelNames, which maps each type GUID constant to a display name, and hands each pair to
 * DeviceTypeRegistry. The per-model registration methods later read their model name back from
 * that dictionary, so every GUID they use must be in it. Initialize sets the shared log manager
 * and then calls each registration method once. Each method builds a DevType_RegInfo whose
 * delegates pick stream, PTZ and relay classes from the formats of the sub-parameters, registers
 * it, and then registers one MediaStream_RegInfo per advertised video format under the same GUID.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.Trendnet.Basic.PhysicalDevices;
using HttpAudioFrameProvider = AudioReceiver;
using AudioCameraStream = AudioSubStream;
using MjpegCameraStream4 = MideDor.DevCon.Trendnet.Basic.PhysicalDevices.MjpegCameraStream;
using Mpeg4CameraStream4 = MideDor.DevCon.Trendnet.Basic.PhysicalDevices.AcvsCameraStream;

/// <summary>
/// The host loads this class through IPlugin. Its only state is the static ModelNames table, so
/// every instance shares the same names, and the registry calls in the static constructor happen
/// once however many instances exist.
/// </summary>
public class TrendNetPlugin : IPlugin
{
    /// <summary>
    /// Each type GUID is kept as a string and parsed with new Guid(string), which throws
    /// FormatException if the text is malformed. The same constant keys ModelNames, the
    /// DevType_RegInfo and every MediaStream_RegInfo of that model, and that shared key is what
    /// links them.
    /// </summary>
    public const string TvIpXxxTypeId = "0A5330DA-7BB3-407e-980A-F6DA8C1465E2";
    public const string Tvip512pTypeId = "558E1B39-0ED2-481b-AFBF-9A8415A98A63";
    public const string Tvip572pTypeId = "22A85A9C-6411-497C-B3A5-1E15D7ECCDE2";
    public const string Tvip600TypeId = "C8AF6CFB-1AD9-4638-8462-46199BF414BA";
    public const string Tvip301wTypeId = "F434FB90-FCBE-4FDC-8821-2225CC68225F";
    public const string Tvip672wiTypeId = "A32F89AE-2616-4C26-A436-A9E0A5839151";
    public const string TV_IP501P = "429CFE48-7B65-4B49-809A-3C02514E9069";
    /// <summary>
    /// Serves both as the plugin Name and as the brand name of every registered device type.
    /// </summary>
    public const string Prefix = "TrendNet";

    #region IPlugin Members

    /// <summary>
    /// Public mutable static field that this class writes only in the static constructor. The
    /// registration methods index it with their type GUID, so a GUID missing here makes that method
    /// throw KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// Runs once per application domain before the class is first used. Dictionary.Add throws
    /// ArgumentException on a repeated key, so two constants with the same GUID value would stop
    /// type initialization, and every later use of the class would then fail with
    /// TypeInitializationException.
    /// </summary>
    static TrendNetPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(TvIpXxxTypeId), "TV-IPxxx");
        ModelNames.Add(new Guid(Tvip512pTypeId), "TTV-IP512P");
        ModelNames.Add(new Guid(Tvip572pTypeId), "TTV-IP572P");
        ModelNames.Add(new Guid(Tvip600TypeId), "TV-IP600W, TV-IP600");
        ModelNames.Add(new Guid(Tvip301wTypeId), "TV-IP301W");
        ModelNames.Add(new Guid(Tvip672wiTypeId), "TV-IP672WI");
        ModelNames.Add(new Guid(TV_IP501P), "TV-IP501P");

        // Enumerates the keys and looks each name up again. The dictionary must not change during
        // this loop, or the enumerator throws InvalidOperationException.
        foreach (var guid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }

    /// <summary>
    /// Parses the literal anew on each call. The value is equal every time, so callers can compare
    /// it by value.
    /// </summary>
    public Guid Id
    {
        get { return new Guid("34E51204-B5AB-4daf-9E8A-0AA2DDC712C9"); }
    }

    public string Name
    {
        get { return Prefix; }
    }

    public string SystemName
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// Assigns the host's camera log manager to the static LogFacade before the seven registrations
    /// run. Those calls only store descriptors and delegates, and the camera services and streams
    /// they describe are built later, when the host invokes the delegates.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterDevType_TV_IP501P(host);
        RegisterDevType_TVIPxxx(host);
        RegisterDevType_TTVIP512P(host);
        RegisterDevType_TV_IP600W(host);
        RegisterDevType_TV_IP301W(host);
        RegisterDevType_TTVIP572P(host);
        RegisterDevType_TV_IP672WI(host);
    }

    #endregion

    /// <summary>
    /// Registers a model without a discovery kit or a SetDeviceParameters delegate. Its camera
    /// service ignores the sub-parameter stream format and always uses HTTP MJPEG providers for
    /// video.
    /// </summary>
    private void RegisterDevType_TV_IP501P(IPluginHost host)
    {
        // The GUID is set in the initializer first because the next line uses it as the ModelNames
        // key.
        var primDevType = new DevType_RegInfo() { DeviceTypeGuid = new Guid(TV_IP501P) };
        primDevType.DevTypeModelName = ModelNames[primDevType.DeviceTypeGuid];
        primDevType.DevTypeBrandName = Prefix;
        primDevType.Capabilities = DevType_Capabilities.ForceEnablingOfRebootPowerOffDeviceFunctions |
                                    DevType_Capabilities.ControlableViaDevCon;
        // Receives the connection parameters and an array of per-stream sub-parameters. Main video
        // and main sound are always mapped. Only when the array has exactly two entries are an
        // extra video stream and an alternate sound stream added, so a length of one, or of three
        // or more, leaves just the main pair.
        primDevType.GetCameraService = (conParam, subParams) =>
        {
            var cam = new CameraService(conParam, subParams);
            cam.StreamClasses[ChannelStreamTypes.SoundMainStream] = typeof(HttpAudioFrameProvider);
            cam.StreamClasses[ChannelStreamTypes.MainStream] = typeof(HttpMjpegFrameProvider);

            if (subParams.Length == 2)
            {
                cam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(HttpMjpegFrameProvider);
                cam.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(HttpAudioFrameProvider);
            }
            return cam;
        };
        host.RegisterDevType(primDevType);

        // Only an MJPEG descriptor is registered, which matches a camera service that never picks
        // another video class. Capabilities = { ... } is a nested object initializer: it sets
        // properties on the Capabilities object that the constructor already created instead of
        // assigning a new one, so that object must be non-null.
        var mjpegStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(TV_IP501P),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
                                  {
                                      SupportedStreamTypes = ChannelStreamTypes.MainStream |
                                                             ChannelStreamTypes.ExtraStream |
                                                             ChannelStreamTypes.SoundMainStream |
                                                             ChannelStreamTypes.SoundAltStream
                                  }
        };
        host.RegisterMediaStreamInfo(mjpegStreamInfo);
    }

    /// <summary>
    /// Registers a generic model with an ONVIF discovery kit, a PTZ controller, and MJPEG or MPEG-4
    /// video on up to two streams.
    /// </summary>
    private void RegisterDevType_TVIPxxx(IPluginHost host)
    {
        // Wrapped in a Func so that each call creates a new kit and a new Regex. The pattern
        // matches the two brand words with optional whitespace and at most one hyphen between
        // them, ignoring case. For example, the joined form, the spaced form and the form with a
        // spaced hyphen all match.
        var primDiscoveryKit = new Func<OnvifDiscoveryKit>(
                          () => new OnvifDiscoveryKit(
                              new Regex("Trend\\s*-?\\s*Net", RegexOptions.IgnoreCase),
                              null,
                              null,
                              RegexVerificationFlags.None));

        var primDevType = new DevType_RegInfo();
        // An anonymous method written without a parameter list converts to a delegate type with
        // any parameters, provided none are out parameters. It therefore fits whatever arguments
        // GetDiscoveryKit declares, and each call returns a fresh kit.
        primDevType.GetDiscoveryKit = delegate { return primDiscoveryKit(); };
        primDevType.DeviceTypeGuid = new Guid(TvIpXxxTypeId);
        primDevType.DevTypeModelName = ModelNames[primDevType.DeviceTypeGuid];
        primDevType.DevTypeBrandName = Prefix;
        primDevType.Capabilities = DevType_Capabilities.ForceEnablingOfRebootPowerOffDeviceFunctions |
                                    DevType_Capabilities.ControlableViaDevCon |
                                    DevType_Capabilities.Ptz;
        // Builds one CameraService per connection, and the PTZ device takes address, login and
        // password from the connection parameters. subParams[0] must exist or the index throws,
        // and a first format other than MJPEG or MPEG4 leaves MainStream unmapped. Example:
        // formats [MPEG4, MJPEG] give MainStream = Mpeg4CameraStream4 and ExtraStream =
        // MjpegCameraStream4.
        primDevType.GetCameraService = (conParam, subParams) =>
        {
            var cam = new CameraService(conParam, subParams);
            cam.PtzController = new PanTiltDevice(conParam.Address, conParam.Login, conParam.Password);
            cam.StreamClasses[ChannelStreamTypes.SoundMainStream] = typeof(AudioCameraStream);
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cam.StreamClasses[ChannelStreamTypes.MainStream] = typeof(MjpegCameraStream4);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                cam.StreamClasses[ChannelStreamTypes.MainStream] = typeof(Mpeg4CameraStream4);
            }

            // The second entry is read only when the array has exactly two elements, and in that
            // case it decides the extra video class in the same way.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    cam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegCameraStream4);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
                {
                    cam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(Mpeg4CameraStream4);
                }
            }
            return cam;
        };
        // Applies the settings of one sub-parameter set through the static SetCameraSettings of
        // the class that matches its format. It returns true for every format, including formats
        // with no branch, where no settings call is made.
        primDevType.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
            {
                MjpegCameraStream4.SetCameraSettings(conParams, subParams);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
            {
                Mpeg4CameraStream4.SetCameraSettings(conParams, subParams);
            }
            return true;
        };
        host.RegisterDevType(primDevType);

        // One descriptor per video format, both under the type GUID used above. Each advertises
        // main, extra and main-sound streams, but not alternate sound, which matches the classes
        // the camera service maps.
        var mjpegStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(TvIpXxxTypeId),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
                {
                    SupportedStreamTypes = ChannelStreamTypes.MainStream |
                                           ChannelStreamTypes.ExtraStream |
                                           ChannelStreamTypes.SoundMainStream,
                    SupportedExtraParameters = new[] { DeviceParameters.Mode, DeviceParameters.Mode },
                    SupportedDeviceParameters = new[] { DeviceParameters.Mode, DeviceParameters.Mode }
                }
        };
        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        var mpegStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(TvIpXxxTypeId),
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
                {
                    SupportedStreamTypes = ChannelStreamTypes.MainStream |
                                           ChannelStreamTypes.ExtraStream |
                                           ChannelStreamTypes.SoundMainStream,
                    SupportedExtraParameters = new[] { DeviceParameters.Mode, DeviceParameters.Mode },
                    SupportedDeviceParameters = new[] { DeviceParameters.Mode, DeviceParameters.Mode }
                }
        };
        host.RegisterMediaStreamInfo(mpegStreamInfo);
    }

    /// <summary>
    /// Registers a model that has relay outputs, input monitoring and motion events as well as
    /// audio and MJPEG or MPEG-4 video. Its discovery kit works like the generic model's, and no
    /// PTZ controller is created.
    /// </summary>
    private void RegisterDevType_TTVIP512P(IPluginHost host)
    {
        var primDiscoveryKit = new Func<OnvifDiscoveryKit>(
                          () => new OnvifDiscoveryKit(
                              new Regex("Trend\\s*-?\\s*Net", RegexOptions.IgnoreCase),
                              null,
                              null,
                              RegexVerificationFlags.None));

        var primDevType = new DevType_RegInfo();
        primDevType.GetDiscoveryKit = delegate { return primDiscoveryKit(); };
        primDevType.DeviceTypeGuid = new Guid(Tvip512pTypeId);
        primDevType.DevTypeModelName = ModelNames[primDevType.DeviceTypeGuid];
        primDevType.DevTypeBrandName = Prefix;
        primDevType.Capabilities = DevType_Capabilities.ForceEnablingOfRebootPowerOffDeviceFunctions |
                                    DevType_Capabilities.ControlableViaDevCon |
                                    DevType_Capabilities.ControlableViaDevCon |
                                    DevType_Capabilities.DeviceParamsSupport;
        // Audio, IO and motion-detection classes are mapped for every connection before any video
        // format is checked. The video classes here are the unqualified MjpegCameraStream and
        // AcvsCameraStream, the same pair that SetDeviceParameters below calls for each format.
        primDevType.GetCameraService = (conParam, subParams) =>
        {
            var cam = new CameraService(conParam, subParams);
            // RelayOutputDevice receives the whole connection parameter object, while the generic
            // model's PTZ device takes individual fields.
            cam.DigitalOutputsController = new RelayOutputDevice(conParam);
            cam.StreamClasses[ChannelStreamTypes.SoundMainStream] = typeof(AudioSubStream);
            cam.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(AudioSubStream);
            cam.StreamClasses[ChannelStreamTypes.IO] = typeof(InputStateMonitor);
            cam.StreamClasses[ChannelStreamTypes.MdStream] = typeof(MotionEventStream);
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cam.StreamClasses[ChannelStreamTypes.MainStream] = typeof(MjpegCameraStream);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                cam.StreamClasses[ChannelStreamTypes.MainStream] = typeof(AcvsCameraStream);
            }
            // An extra video stream needs exactly two sub-parameters, but both sound streams are
            // mapped whatever the array length.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    cam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegCameraStream);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
                {
                    cam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(AcvsCameraStream);
                }
            }
            return cam;
        };
        // Same dispatch as the generic model: one static SetCameraSettings per format, with true
        // returned in all cases.
        primDevType.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
            {
                MjpegCameraStream.SetCameraSettings(conParams, subParams);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
            {
                AcvsCameraStream.SetCameraSettings(conParams, subParams);
            }
            return true;
        };
        host.RegisterDevType(primDevType);

        // Advertises six stream types, including MdStream and IO to match the motion and input
        // classes mapped above, and lists Bitrate as the supported device parameter.
        var mjpegStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Tvip512pTypeId),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
                                  {
                                      SupportedStreamTypes = ChannelStreamTypes.MainStream |
                                                             ChannelStreamTypes.ExtraStream |
                                                             ChannelStreamTypes.SoundMainStream |
                                                             ChannelStreamTypes.SoundAltStream |
                                                             ChannelStreamTypes.MdStream |
                                                             ChannelStreamTypes.IO,
                                      SupportedExtraParameters = new[] { DeviceParameters.Mode, DeviceParameters.Mode },
                                      SupportedDeviceParameters = new[] { DeviceParameters.Bitrate, DeviceParameters.Bitrate }
                                  }
        };
        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        // The MPEG-4 descriptor carries the same capability set as the MJPEG one, so either format
        // can serve the same six stream types.
        var mpegStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Tvip512pTypeId),
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
                                  {
                                      SupportedStreamTypes = ChannelStreamTypes.MainStream |
                                                             ChannelStreamTypes.ExtraStream |
                                                             ChannelStreamTypes.SoundMainStream |
                                                             ChannelStreamTypes.SoundAltStream |
                                                             ChannelStreamTypes.MdStream |
                                                             ChannelStreamTypes.IO,
                                      SupportedExtraParameters = new[] { DeviceParameters.Mode, DeviceParameters.Mode },
                                      SupportedDeviceParameters = new[] { DeviceParameters.Bitrate, DeviceParameters.Bitrate }
                                  }
        };
        host.RegisterMediaStreamInfo(mpegStreamInfo);
    }

    /// <summary>
    /// Registers a model with a discovery kit and MJPEG main video only. Its capabilities carry
    /// just the reboot and power-off flag, with no DevCon, PTZ or parameter flags.
    /// </summary>
    private void RegisterDevType_TV_IP600W(IPluginHost host)
    {
        var primDiscoveryKit = new Func<OnvifDiscoveryKit>(
                            () => new OnvifDiscoveryKit(
                                new Regex("Trend\\s*-?\\s*Net", RegexOptions.IgnoreCase),
                                null,
                                null,
                                RegexVerificationFlags.None));

        var primDevType = new DevType_RegInfo();
        primDevType.GetDiscoveryKit = delegate { return primDiscoveryKit(); };
        primDevType.DeviceTypeGuid = new Guid(Tvip600TypeId);
        primDevType.DevTypeModelName = ModelNames[primDevType.DeviceTypeGuid];
        primDevType.DevTypeBrandName = Prefix;
        primDevType.Capabilities = DevType_Capabilities.ForceEnablingOfRebootPowerOffDeviceFunctions;
        // Only an MJPEG first sub-parameter gets a MainStream class. Any other format leaves the
        // service with no video stream mapped, and a second sub-parameter is never read.
        primDevType.GetCameraService = (conParam, subParams) =>
        {
            var cam = new CameraService(conParam, subParams);
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cam.StreamClasses[ChannelStreamTypes.MainStream] = typeof(MjpegCameraSource2);
            }
            return cam;
        };
        // A non-MJPEG sub-parameter skips the settings call and still returns true.
        primDevType.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
            {
                MjpegCameraSource2.SetCameraSettings(conParams, subParams);
            }
            return true;
        };
        host.RegisterDevType(primDevType);

        // Only MainStream in MJPEG is advertised, which matches the single mapping in the camera
        // service.
        var mjpegStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Tvip600TypeId),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
                {
                    SupportedStreamTypes = ChannelStreamTypes.MainStream,
                    SupportedExtraParameters = new[] { DeviceParameters.Mode, DeviceParameters.Mode },
                    SupportedDeviceParameters = new[] { DeviceParameters.Mode, DeviceParameters.Mode }
                }
        };
        host.RegisterMediaStreamInfo(mjpegStreamInfo);
    }

    /// <summary>
    /// Registers a model without a discovery kit. Main video is mapped for MJPEG and MPEG4 first
    /// sub-parameters, no second sub-parameter is read, and no audio is mapped.
    /// </summary>
    private void RegisterDevType_TV_IP301W(IPluginHost host)
    {
        var primDevType = new DevType_RegInfo() { DeviceTypeGuid = new Guid(Tvip301wTypeId) };

        primDevType.DevTypeModelName = ModelNames[primDevType.DeviceTypeGuid];
        primDevType.DevTypeBrandName = Prefix;
        primDevType.Capabilities = DevType_Capabilities.ForceEnablingOfRebootPowerOffDeviceFunctions;
        // The format is read only from subParams[0]. For each format, the class chosen here is the
        // same class that SetDeviceParameters below calls, so the two delegates stay paired.
        primDevType.GetCameraService = (conParam, subParams) =>
        {
            var cam = new CameraService(conParam, subParams);
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cam.StreamClasses[ChannelStreamTypes.MainStream] = typeof(Mpeg4CameraSource);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                cam.StreamClasses[ChannelStreamTypes.MainStream] = typeof(HexMpeg4Source);
            }
            return cam;
        };
        primDevType.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
            {
                Mpeg4CameraSource.SetCameraSettings(conParams, subParams);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
            {
                HexMpeg4Source.SetCameraSettings(conParams, subParams);
            }
            return true;
        };
        host.RegisterDevType(primDevType);

        // Both descriptors advertise only MainStream. Their SupportedDeviceParameters list
        // VideoEncoderProfile together with Mode.
        var mjpegStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Tvip301wTypeId),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.MainStream,
                SupportedExtraParameters = new[] { DeviceParameters.Mode, DeviceParameters.Mode },
                SupportedDeviceParameters = new[] { DeviceParameters.VideoEncoderProfile, DeviceParameters.Mode }
            }
        };
        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        var mpegStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Tvip301wTypeId),
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.MainStream,
                SupportedExtraParameters = new[] { DeviceParameters.Mode, DeviceParameters.Mode },
                SupportedDeviceParameters = new[] { DeviceParameters.VideoEncoderProfile, DeviceParameters.Mode }
            }
        };
        host.RegisterMediaStreamInfo(mpegStreamInfo);
    }

    /// <summary>
    /// Registers a model with discovery, relay outputs, motion events, audio, and MJPEG, MPEG-4 or
    /// H.264 video on up to two streams. No SetDeviceParameters delegate is assigned.
    /// </summary>
    private void RegisterDevType_TTVIP572P(IPluginHost host)
    {
        var primDiscoveryKit = new Func<OnvifDiscoveryKit>(
                          () => new OnvifDiscoveryKit(
                              new Regex("Trend\\s*-?\\s*Net", RegexOptions.IgnoreCase),
                              null,
                              null,
                              RegexVerificationFlags.None));

        var primDevType = new DevType_RegInfo();
        primDevType.GetDiscoveryKit = delegate { return primDiscoveryKit(); };
        primDevType.DeviceTypeGuid = new Guid(Tvip572pTypeId);
        primDevType.DevTypeModelName = ModelNames[primDevType.DeviceTypeGuid];
        primDevType.DevTypeBrandName = Prefix;
        primDevType.Capabilities = DevType_Capabilities.ForceEnablingOfRebootPowerOffDeviceFunctions |
                                    DevType_Capabilities.ControlableViaDevCon |
                                    DevType_Capabilities.DeviceParamsSupport;
        // For each stream the three formats are checked in order, with MPEG4 mapping to
        // AcvsSetupStream and H264 to H264CameraStream2. Example: formats [H264, MJPEG] give
        // MainStream = H264CameraStream2 and ExtraStream = MjpegCameraStream. No IO class is
        // mapped here, unlike the registration that uses InputStateMonitor.
        primDevType.GetCameraService = (conParam, subParams) =>
        {
            var cam = new CameraService(conParam, subParams);
            cam.DigitalOutputsController = new RelayOutputDevice(conParam);
            cam.StreamClasses[ChannelStreamTypes.MdStream] = typeof(MotionEventStream);
            cam.StreamClasses[ChannelStreamTypes.SoundMainStream] = typeof(AudioSubStream);
            cam.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(AudioSubStream);
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cam.StreamClasses[ChannelStreamTypes.MainStream] = typeof(MjpegCameraStream);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                cam.StreamClasses[ChannelStreamTypes.MainStream] = typeof(AcvsSetupStream);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                cam.StreamClasses[ChannelStreamTypes.MainStream] = typeof(H264CameraStream2);
            }
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    cam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegCameraStream);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
                {
                    cam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(AcvsSetupStream);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    cam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(H264CameraStream2);
                }
            }
            return cam;
        };
        host.RegisterDevType(primDevType);

        // Three descriptors follow, one per video format, with identical capabilities.
        // SupportedDeviceParameters is set to null rather than to an array.
        var mjpegStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Tvip572pTypeId),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
                                  {
                                      SupportedStreamTypes = ChannelStreamTypes.MainStream |
                                                             ChannelStreamTypes.ExtraStream |
                                                             ChannelStreamTypes.SoundMainStream |
                                                             ChannelStreamTypes.SoundAltStream |
                                                             ChannelStreamTypes.MdStream,
                                      SupportedExtraParameters = new[] { DeviceParameters.Mode, DeviceParameters.Mode },
                                      SupportedDeviceParameters = null
                                  }
        };
        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        var mpegStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Tvip572pTypeId),
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
                                  {
                                      SupportedStreamTypes = ChannelStreamTypes.MainStream |
                                                             ChannelStreamTypes.ExtraStream |
                                                             ChannelStreamTypes.SoundMainStream |
                                                             ChannelStreamTypes.SoundAltStream |
                                                             ChannelStreamTypes.MdStream,
                                      SupportedExtraParameters = new[] { DeviceParameters.Mode, DeviceParameters.Mode },
                                      SupportedDeviceParameters = null
                                  }
        };
        host.RegisterMediaStreamInfo(mpegStreamInfo);

        // The H.264 descriptor uses the same GUID, so H.264 joins MJPEG and MPEG-4 as a selectable
        // format for this type.
        var h264StreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Tvip572pTypeId),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
                                  {
                                      SupportedStreamTypes = ChannelStreamTypes.MainStream |
                                                             ChannelStreamTypes.ExtraStream |
                                                             ChannelStreamTypes.SoundMainStream |
                                                             ChannelStreamTypes.SoundAltStream |
                                                             ChannelStreamTypes.MdStream,
                                      SupportedExtraParameters = new[] { DeviceParameters.Mode, DeviceParameters.Mode },
                                      SupportedDeviceParameters = null
                                  }
        };
        host.RegisterMediaStreamInfo(h264StreamInfo);
    }

    /// <summary>
    /// Registers a model with the same stream layout and discovery kit as the previous one, adds a
    /// PTZ controller, and sets the Ptz capability flag.
    /// </summary>
    private void RegisterDevType_TV_IP672WI(IPluginHost host)
    {
        var primDiscoveryKit = new Func<OnvifDiscoveryKit>(
                          () => new OnvifDiscoveryKit(
                              new Regex("Trend\\s*-?\\s*Net", RegexOptions.IgnoreCase),
                              null,
                              null,
                              RegexVerificationFlags.None));

        var primDevType = new DevType_RegInfo();
        primDevType.GetDiscoveryKit = delegate { return primDiscoveryKit(); };
        primDevType.DeviceTypeGuid = new Guid(Tvip672wiTypeId);
        primDevType.DevTypeModelName = ModelNames[primDevType.DeviceTypeGuid];
        primDevType.DevTypeBrandName = Prefix;
        primDevType.Capabilities = DevType_Capabilities.ForceEnablingOfRebootPowerOffDeviceFunctions |
                                    DevType_Capabilities.ControlableViaDevCon |
                                    DevType_Capabilities.Ptz |
                                    DevType_Capabilities.DeviceParamsSupport;
        // Relay outputs and PTZ are both created per camera service from the connection
        // parameters. The video branches match the previous model, so MPEG4 maps to
        // AcvsSetupStream and H264 to H264CameraStream2.
        primDevType.GetCameraService = (conParam, subParams) =>
        {
            var cam = new CameraService(conParam, subParams);
            cam.DigitalOutputsController = new RelayOutputDevice(conParam);
            cam.PtzController = new HttpPtzController5(conParam);
            cam.StreamClasses[ChannelStreamTypes.MdStream] = typeof(MotionEventStream);
            cam.StreamClasses[ChannelStreamTypes.SoundMainStream] = typeof(AudioSubStream);
            cam.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(AudioSubStream);
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cam.StreamClasses[ChannelStreamTypes.MainStream] = typeof(MjpegCameraStream);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                cam.StreamClasses[ChannelStreamTypes.MainStream] = typeof(AcvsSetupStream);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                cam.StreamClasses[ChannelStreamTypes.MainStream] = typeof(H264CameraStream2);
            }
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    cam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegCameraStream);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
                {
                    cam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(AcvsSetupStream);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    cam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(H264CameraStream2);
                }
            }
            return cam;
        };
        host.RegisterDevType(primDevType);

        // Two descriptors are registered for this type, one for MJPEG and one for H.264, each with
        // the same capabilities as the previous model's.
        var mjpegStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Tvip672wiTypeId),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
                                  {
                                      SupportedStreamTypes = ChannelStreamTypes.MainStream |
                                                             ChannelStreamTypes.ExtraStream |
                                                             ChannelStreamTypes.SoundMainStream |
                                                             ChannelStreamTypes.SoundAltStream |
                                                             ChannelStreamTypes.MdStream,
                                      SupportedExtraParameters = new[] { DeviceParameters.Mode, DeviceParameters.Mode },
                                      SupportedDeviceParameters = null
                                  }
        };
        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        // The H.264 descriptor shares the GUID and the capability set of the MJPEG descriptor
        // above.
        var h264StreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Tvip672wiTypeId),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.IP,
            Capabilities =
                                  {
                                      SupportedStreamTypes = ChannelStreamTypes.MainStream |
                                                             ChannelStreamTypes.ExtraStream |
                                                             ChannelStreamTypes.SoundMainStream |
                                                             ChannelStreamTypes.SoundAltStream |
                                                             ChannelStreamTypes.MdStream,
                                      SupportedExtraParameters = new[] { DeviceParameters.Mode, DeviceParameters.Mode },
                                      SupportedDeviceParameters = null
                                  }
        };
        host.RegisterMediaStreamInfo(h264StreamInfo);
    }
}
