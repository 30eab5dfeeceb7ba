/*
 * Registers one device type with the host: a discovery kit, an output audio codec, capability
 * flags and a factory for per-camera services, followed by three RTSP media stream records for
 * MJPEG, MPEG-4 and H.264. The static constructor fills ModelNames and registers the model before
 * any instance exists, and RegisterDeviceType looks the model name up by the device GUID, so it
 * depends on that entry. Initialize, called by the host, starts all of this registration. The
 * camera service factory and the media stream records follow one rule: motion detection and I/O
 * streams are offered only for MPEG-4 and H.264.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Basic.Device.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
// Names standing nowhere joined to the built classes doing their work (README): the vendor's finder = the
// UPnP search that keeps the devices of a model pattern, the verificators = the built regex and allow-all ones.
using AvtechDeviceFinder = RegexDeviceFinder;
using DefaultDeviceVerificator = MatchingVerificator;
using AvtechRegexVerificator = RegexVerificator;



public class AvtechDevicePlugin : IPlugin
{
    /// <summary>
    /// Sample rate in Hz for the G.711 u-law output codec; 8000 Hz is the rate G.711 is defined
    /// for.
    /// </summary>
    private const Int32 SoundCodecFrequency = 8000;
    /// <summary>
    /// Passed with the frequency to the codec constructor, which sets its unit.
    /// </summary>
    private const Int32 SoundCodecBufferLength = 1000;
    /// <summary>
    /// Every registration record below parses this same string with new Guid, so they all share one
    /// key, and that key must also be present in ModelNames.
    /// </summary>
    public const String DeviceTypeGuidString = "140D24D4-BE1F-4344-B29A-235D6F2E1E6B";
    public const String BrandName = "AVTech";
    /// <summary>
    /// Maps a device type GUID to its model name. It is filled in the static constructor and read
    /// when the device type is registered; entries added later are never passed to
    /// DeviceTypeRegistry, because that call happens only in the static constructor.
    /// </summary>
    public static Dictionary<Guid, String> ModelNames;

    /// <summary>
    /// Registers the device type first and then the media stream records that refer to it through
    /// the same GUID.
    /// </summary>
    private void RegisterDeviceType(IPluginHost host)
    {
        //DevType
        DevType_RegInfo regInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidString),
            GetDiscoveryKit = delegate
            {
                // Each call of this delegate builds a new kit; each AddTools call below pairs a
                // finder with the verificator that judges what it finds.
                DiscoveryKit kit = new DiscoveryKit();

                // "AV(N|M)" is case-sensitive and unanchored, so any text containing AVN or AVM
                // passes: "AVM357" matches, while "avm357" does not.
                kit.AddTools(new AvtechDeviceFinder(new Regex("AV(N|M)")), 
                             new DefaultDeviceVerificator());

                // The verificator receives "avtech", matched ignoring case, as its clear-string
                // pattern, null as its at-least-one-match pattern, and the AnyAttributeMatched
                // flag.
                kit.AddTools(new UpnpFinder(), 
                             new AvtechRegexVerificator(new Regex("avtech", RegexOptions.IgnoreCase), 
                                                        null, 
                                                        RegexVerificationFlags.AnyAttributeMatched));
                
                // ONVIF results are checked against two patterns: "networkcamera", ignoring case,
                // and the same case-sensitive "AV(N|M)" model pattern the first finder uses, under
                // StrongCheckingOnly.
                kit.AddTools(new OnvifDeviceFinder(), 
                             new OnvifDeviceVerificator(new Regex("networkcamera", RegexOptions.IgnoreCase), 
                                                         new Regex("AV(N|M)"), 
                                                         RegexVerificationFlags.StrongCheckingOnly));


                // A single credential set is attached to the whole kit rather than to each finder.
                kit.AuthInformation = new NetworkCredential("admin", "admin");

                return kit;
            }
        };

        // The Dictionary indexer throws KeyNotFoundException if ModelNames no longer holds this
        // GUID; the static constructor adds it.
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        // The output audio the device accepts: a G.711 u-law codec built from the two constants
        // above.
        regInfo.SupportedOutputSoundCodec = new G711UOutputSoundCodec(SoundCodecFrequency, SoundCodecBufferLength);
        // Flags are OR-ed onto None, which is zero, so each line can be added or removed without
        // affecting the others.
        regInfo.Capabilities = DevType_Capabilities.None
                               | DevType_Capabilities.ForceEnablingOfRebootPowerOffDeviceFunctions
                               | DevType_Capabilities.MotionDetection
                               | DevType_Capabilities.MotionDetection
                               | DevType_Capabilities.DigitalOutputs
                               | DevType_Capabilities.DigitalInputs;

        // The host calls this factory once per camera. conParams is shared by the PTZ,
        // capabilities and digital output controllers, and subParams must hold at least one entry
        // because subParams[0] is read unconditionally.
        regInfo.GetCameraService = delegate(ConnectionParameters conParams, SubStreamParameters[] subParams)
        {
            CameraService cameraService = new CameraService(conParams, subParams);

            cameraService.PtzController = new AvtechPtzController(conParams);
            cameraService.CapabilitiesSource = new CameraCapabilitiesProvider(conParams);
            cameraService.DigitalOutputsController = new AvtechDigitalOutputs(conParams);

            // Stream types map to provider types rather than instances; audio output has its own
            // provider, and every video stream type goes to AvtechRtspStream.
            cameraService.StreamProviderTypes[ChannelStreamTypes.AudioDirect] = typeof(AvtechAudioOutput);
            cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(AvtechRtspStream);
            cameraService.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(AvtechRtspStream);

            // Motion detection and I/O streams are mapped only when a substream is MPEG-4 or
            // H.264, matching the MJPEG media record below, which leaves MdStream and IO out. For
            // example, [Mjpeg, H264] gains them through the second check, while [Mjpeg] alone
            // never does.
            if (subParams[0].StreamFormat == VideoStreamFormats.Mpeg4 || subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                cameraService.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(AvtechRtspStream);
                cameraService.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(AvtechRtspStream);
            }

            // Extra and extra-archive streams are added only when exactly two substreams are
            // given.
            if (subParams.Length == 2)
            {
                cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(AvtechRtspStream);
                cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(AvtechRtspStream);
                if (subParams[1].StreamFormat == VideoStreamFormats.Mpeg4 || subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    cameraService.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(AvtechRtspStream);
                    cameraService.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(AvtechRtspStream);
                }
            }

            return cameraService;
        };

        // The device type is registered before the media stream records that refer to it by the
        // same GUID.
        host.RegisterDevType(regInfo);

        //MediaStreams
        MediaStream_RegInfo regInfoMediaStreamMJPEG = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidString),
            StreamFormat = VideoStreamFormats.Mjpeg,
            ConnectionType = NetworkConnectionTypes.Rtsp,
        };
        // MJPEG over RTSP supports every stream type listed for the other two formats except
        // MdStream and IO.
        regInfoMediaStreamMJPEG.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream
                                                                    | ChannelStreamTypes.Primary
                                                                    | ChannelStreamTypes.ExtraArchiveStream
                                                                    | ChannelStreamTypes.AudioDirect
                                                                    | ChannelStreamTypes.PrimarySecondary;
        // The extra-parameter and device-parameter arrays are built the same way for all three
        // formats.
        regInfoMediaStreamMJPEG.Capabilities.SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.AVTECH_MotionDetectDI, DeviceParameters.AVTECH_MotionDetectDI };
        regInfoMediaStreamMJPEG.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(regInfoMediaStreamMJPEG);

        MediaStream_RegInfo regInfoMediaStreamMPEG4 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidString),
            StreamFormat = VideoStreamFormats.Mpeg4,
            ConnectionType = NetworkConnectionTypes.Rtsp,
        };
        // The MPEG-4 and H.264 records add MdStream and IO to the MJPEG set, which is why the
        // camera service maps those types only for these formats.
        regInfoMediaStreamMPEG4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MdStream
                                                                    | ChannelStreamTypes.IO
                                                                    | ChannelStreamTypes.ExtraStream
                                                                    | ChannelStreamTypes.Primary
                                                                    | ChannelStreamTypes.ExtraArchiveStream
                                                                    | ChannelStreamTypes.AudioDirect
                                                                    | ChannelStreamTypes.PrimarySecondary;
        regInfoMediaStreamMPEG4.Capabilities.SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.AVTECH_MotionDetectDI, DeviceParameters.AVTECH_MotionDetectDI };
        regInfoMediaStreamMPEG4.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(regInfoMediaStreamMPEG4);

        MediaStream_RegInfo regInfoMediaStreamH264 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidString),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Rtsp,
        };
        regInfoMediaStreamH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MdStream
                                                                    | ChannelStreamTypes.IO
                                                                    | ChannelStreamTypes.ExtraStream
                                                                    | ChannelStreamTypes.Primary
                                                                    | ChannelStreamTypes.ExtraArchiveStream
                                                                    | ChannelStreamTypes.AudioDirect
                                                                    | ChannelStreamTypes.PrimarySecondary;
        regInfoMediaStreamH264.Capabilities.SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.AVTECH_MotionDetectDI, DeviceParameters.AVTECH_MotionDetectDI };
        regInfoMediaStreamH264.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(regInfoMediaStreamH264);
    }

    /// <summary>
    /// Runs once, before the first instance is created or any static member is accessed. This
    /// guarantees ModelNames is filled for RegisterDeviceType and the model is in
    /// DeviceTypeRegistry before Initialize can be called.
    /// </summary>
    static AvtechDevicePlugin()
    {
        ModelNames = new Dictionary<Guid, String>();
        ModelNames.Add(new Guid(DeviceTypeGuidString), "AVxxxx");
        
        // With the one entry added above, this registers exactly one model.
        foreach (Guid deviceTypeGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceTypeGuid, ModelNames[deviceTypeGuid]);
        }
    }

    #region IPlugin Members
    public Guid Id
    {
        // A new Guid object is created on each call but always with the same value, so compare by
        // value.
        get { return new Guid("3D5DE3DC-DF4C-4D75-8A0E-8405BADC3B1D"); }
    }

    public String Name
    {
        // The plugin name reuses the brand name given to the device type.
        get { return BrandName; }
    }

    public String ProductFamily
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// Host entry point; all registration happens inside this one call.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        RegisterDeviceType(host);
    }
    #endregion
}
