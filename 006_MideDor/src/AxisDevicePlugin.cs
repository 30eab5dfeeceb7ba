/*
 * Registers three camera device families with the plug-in host and supplies, for each family, a
 * discovery kit and a factory that builds its camera service. The static constructor fills a
 * shared model-name table and registers every model with the device type registry. Initialize then
 * runs one registration method per family. Each of these builds a device type description, looks
 * up its model name in that table, registers it, and then registers the stream formats the family
 * accepts under the same device type GUID. Discovery kits and camera services are built later,
 * through delegates that the host calls.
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
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.Axis.Detection;
using MideDor.DevCon.Axis.Discovery;
using MideDor.DevCon.Axis.Models.Axis_2xxCam.IO;
using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam;
using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.IO;
// The Axis drivers this plug-in names, as built (README): the fragment list (list.cgi), the regex
// verificator, the camera's sound (receive.cgi), the lens (opticssetup.cgi).
using ArchiveFragmentLister = AxisArchiveProvider;
using AxisRegexDeviceVerificator = RegexVerificator;
using AxisPSeriesCamera = Axis_2xx_Ptz_GardalorAdapter;

/// <summary>
/// One plug-in instance covers all three families; the only per-instance state is the set of regex
/// fields, which the discovery kit methods share.
/// </summary>
public class AxisDevicePlugin : IPlugin
{
    /// <summary>
    /// Maps each device type GUID to its model name text. It is filled once in the static
    /// constructor, and each registration method indexes it by its own type GUID, so a missing
    /// entry would throw KeyNotFoundException during Initialize.
    /// </summary>
    public static Dictionary<Guid, string> DeviceModelNames;
    /// <summary>
    /// Three of these GUIDs are primary device types. The 2100 GUID, the alternate MPQ GUID and the
    /// remote-audio GUID appear only as alternative GUIDs of another type.
    /// </summary>
    public const string Axis2xxDeviceGuid                 = "8D129ACD-0770-4867-871E-EF74CF9FE51A";
    public const string Axis2100DeviceGuid                = "045FDB2F-68C3-4067-BAF3-65944CBABF16";
    public const string AxisMxxxxDeviceGuid               = "B499B4C5-4109-475d-8F08-341A5A5E70BD";
    public const string AxisMpqAlternateGuid              = "43252310-87B2-424F-AE57-C4929B6AAF67";
    public const string AxisPSeriesDeviceGuid             = "E3F62966-ACC3-4BC0-88DD-D391FCF9516F";
    public const string AxisRemoteAudioDeviceGuid         = "BD9823B5-A137-49F6-B61F-D0BEEF7AA758";
    public const string BrandName = "Axis";

    public Guid Id
    {
        // A new Guid is parsed on every read, but the value is always the same, so callers can
        // compare Id by value.
        get { return new Guid("19C57374-1C6D-47ad-B966-91FA7B7D0A2C"); }
    }

    /// <summary>
    /// Наименование устройства.
    /// </summary>
    public string Name
    {
        get { return BrandName; }

    }

    public string PluginVendor
    {
        get { return @"Macroscop"; }
    }

    /// <summary>
    /// Registers the P/Q-series family. It shares its discovery, IP-change and port settings with
    /// the other families, keeps recordings on the device, and maps sub-streams by format in the
    /// camera service factory.
    /// </summary>
    private void RegisterPSeriesDeviceType(IPluginHost host)
    {
        var devType = new DevType_RegInfo
        {
            ChangeIpAddress = AxisIpChanger.ChangeIpAddress,
            ChangeIpAddressRequirements = ChangeIpAddressRequirements.CredentialsRequired,
            DeviceTypeGuid = new Guid(AxisPSeriesDeviceGuid),
            DevTypeBrandName = BrandName,
            GetDiscoveryKit = GetPSeriesDiscoveryKit
        };
        // The name comes from the static table, so this GUID must have been added there first.
        devType.DevTypeModelName = DeviceModelNames[devType.DeviceTypeGuid];
        devType.Capabilities = (DevType_Capabilities)4284574L;
        devType.StorageType = DeviceStorageType.OnDevice;
        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        devType.SupportedOutputSoundCodec = new G711UOutputSoundCodec();
        // The host calls this factory with the connection parameters and the configured
        // sub-streams, and gets back a service whose SubStreamTypes table maps each channel to the
        // type that serves it.
        devType.GetCameraService = (conParam, subParams) =>
        {
            var cameraService = new CameraService(conParam, subParams)
            {
                AlarmSource = new AxisDigitalOutputsController(conParam),
                ArchiveSourceProvider = new AxisPSeriesCamera(conParam),
                ArchiveFragmentProvider = new ArchiveFragmentLister(conParam),
            };

            // The IO, direct-audio and motion-detection channels are set whatever sub-streams are
            // configured.
            cameraService.SubStreamTypes[ChannelStreamTypes.IO] = typeof(Axis_MPQ_IOSubStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(AxisAudioTransmitter);
            cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(Axis_Detection_SubStream);

            // Each configured sub-stream fills two channel slots, a primary one and a secondary
            // one, both derived from its StreamType. Formats other than H264 and the two JPEG
            // forms hit the continue and leave both slots unset.
            foreach (SubStreamParameters sp in subParams)
            {
                var ch  = StreamTypeExtensions.ToPrimaryChannelType(sp.StreamType);
                var ch2 = StreamTypeExtensions.ToSecondaryChannelType(sp.StreamType);

                Type substrType, auxsubstrType;
                // For example, an H264 sub-stream puts AxisSoundStream on its primary slot and
                // AxisAudioReceiveStream on its secondary slot, while a JPEG sub-stream puts
                // AxisMotionStream on both.
                if (sp.StreamFormat == VideoStreamFormats.H264)
                {
                    substrType    = typeof(AxisSoundStream);
                    auxsubstrType = typeof(AxisAudioReceiveStream);
                }
                else if (sp.StreamFormat == VideoStreamFormats.JPEG || sp.StreamFormat == VideoStreamFormats.JPEG_field_interlaced)
                {
                    substrType    = typeof(AxisMotionStream);
                    auxsubstrType = typeof(AxisMotionStream);
                }
                else
                    continue;

                cameraService.SubStreamTypes[ch]  = substrType;
                cameraService.SubStreamTypes[ch2] = auxsubstrType;
            }

            // The archive channels are written after the loop, so they are the last values written
            // for these two channels, whatever the loop assigned.
            cameraService.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveStreamProvider);
            cameraService.SubStreamTypes[ChannelStreamTypes.SecondaryArchive] = typeof(ArchiveStreamProvider);

            return cameraService;
        };

        // The device type is registered before its stream formats, and every stream record below
        // repeats this same GUID.
        host.RegisterDevType(devType);

        // Three stream records are registered: H264 over UDP and JPEG over HTTP for the primary
        // channel, and field-interlaced JPEG over HTTP for the extra stream. Each record is a
        // fresh object, so later changes to streamInfo do not touch records already passed to the
        // host.
        var streamInfo = new MediaStream_RegInfo();
        streamInfo.DeviceTypeGuid               = new Guid(AxisPSeriesDeviceGuid);
        streamInfo.StreamFormat                 = VideoStreamFormats.H264;
        streamInfo.ConnectionType               = NetworkConnectionTypes.UDP;
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        // Each record lists four extra-parameter entries and a four-slot device parameter array
        // left at default values. The 2xx family uses two of each.
        streamInfo.Capabilities.SupportedExtraParameters = new[] { (DeviceParameters)7, (DeviceParameters)7, (DeviceParameters)7, (DeviceParameters)7 };
        streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[4];
        var h264 = streamInfo;
        host.RegisterMediaStreamInfo(h264);

        streamInfo = new MediaStream_RegInfo();
        streamInfo.DeviceTypeGuid               = new Guid(AxisPSeriesDeviceGuid);
        streamInfo.StreamFormat                 = VideoStreamFormats.JPEG;
        streamInfo.ConnectionType               = NetworkConnectionTypes.HTTP;
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        streamInfo.Capabilities.SupportedExtraParameters = new[] { (DeviceParameters)7, (DeviceParameters)7, (DeviceParameters)7, (DeviceParameters)7 };
        streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[4];
        var jnp = streamInfo;
        host.RegisterMediaStreamInfo(jnp);

        streamInfo = new MediaStream_RegInfo();
        streamInfo.DeviceTypeGuid               = new Guid(AxisPSeriesDeviceGuid);
        streamInfo.StreamFormat                 = VideoStreamFormats.JPEG_field_interlaced;
        streamInfo.ConnectionType               = NetworkConnectionTypes.HTTP;
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream;
        streamInfo.Capabilities.SupportedExtraParameters = new[] { (DeviceParameters)7, (DeviceParameters)7, (DeviceParameters)7, (DeviceParameters)7 };
        streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[4];
        var jfi = streamInfo;
        host.RegisterMediaStreamInfo(jfi);
    }
    /// <summary>
    /// Registers the 2xx family. Unlike the other two families, it has a firmware capabilities
    /// provider, no archive fragment provider, no on-device storage setting and no archive
    /// channels, and it maps sub-streams by position instead of looping over them.
    /// </summary>
    private void Register2xxDeviceType(IPluginHost host)
    {
        var devType = new DevType_RegInfo
        {
            GetDiscoveryKit = Get2xxDiscoveryKit,
            ChangeIpAddress = AxisIpChanger.ChangeIpAddress,
            ChangeIpAddressRequirements = ChangeIpAddressRequirements.CredentialsRequired,
            DeviceTypeGuid = new Guid(Axis2xxDeviceGuid)
        };
        devType.DevTypeModelName = DeviceModelNames[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = BrandName;
        // Devices identified by the 2100 GUID are treated as this type. That GUID still has its
        // own model name entry in the table.
        devType.DeviceAlternativeGuids = new[] { Guid.Parse(Axis2100DeviceGuid) };
        devType.Capabilities = (DevType_Capabilities)90510L;
        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        devType.SupportedOutputSoundCodec = new G711UOutputSoundCodec();
        
        // This factory needs at least one sub-stream, because it reads subParams[0] without
        // checking the length.
        devType.GetCameraService = (conParam, subParams) =>
        {
            var cameraService = new CameraService(conParam, subParams)
            {
                CapabilitiesProvider = new AxisFirmwareVersionProvider(conParam),
                AlarmSource = new AxisAlarmOutputsController(conParam),
                ArchiveSourceProvider = new AxisPtzCamera(conParam)
            };

            cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof (Axis_Detection_SubStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.IO] = typeof (Axis_2xx_AlarmSubStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(AxisAudioTransmitter);

            // The first sub-stream alone decides the primary pair. H264 here pairs AxisSoundStream
            // with AxisAudioReceiver, not AxisAudioReceiveStream as in the other families. Any
            // format other than H264 or JPEG leaves both primary channels unset.
            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof (AxisSoundStream);
                cameraService.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof (AxisAudioReceiver);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.JPEG)
            {
                cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof (AxisMotionStream);
                cameraService.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof (AxisMotionStream);
            }
            
            // The extra pair is filled only when exactly two sub-streams are given. With three or
            // more, no sub-stream after the first is mapped at all.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof (AxisSoundStream);
                    cameraService.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof (AxisAudioReceiver);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.JPEG)
                {
                    cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof (AxisMotionStream);
                    cameraService.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof (AxisMotionStream);
                }
            }

            return cameraService;
        };

        host.RegisterDevType(devType);

        // Both records list the same seven channel types, so the format decides the transport:
        // H264 goes over UDP, JPEG over HTTP.
        var h264Stream = new MediaStream_RegInfo();
        h264Stream.DeviceTypeGuid = new Guid(Axis2xxDeviceGuid);
        h264Stream.StreamFormat = VideoStreamFormats.H264;
        h264Stream.ConnectionType = NetworkConnectionTypes.UDP;
        h264Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.IO |
          ChannelStreamTypes.MdStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
        h264Stream.Capabilities.SupportedExtraParameters = new[] { (DeviceParameters)7, (DeviceParameters)7 };
        h264Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264Stream);

        var jpegStream = new MediaStream_RegInfo();
        jpegStream.DeviceTypeGuid = new Guid(Axis2xxDeviceGuid);
        jpegStream.StreamFormat = VideoStreamFormats.JPEG;
        jpegStream.ConnectionType = NetworkConnectionTypes.HTTP;
        jpegStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.IO |
          ChannelStreamTypes.MdStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
        jpegStream.Capabilities.SupportedExtraParameters = new[] { (DeviceParameters)7, (DeviceParameters)7 };
        jpegStream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(jpegStream);
    }
    private void RegisterMxxxxDeviceType(IPluginHost host)
    {
        // These two GUIDs are listed as alternatives of the Mxxxx type, so devices reported under
        // either of them are handled by this registration.
        var mpqAlternateGuid = Guid.Parse(AxisMpqAlternateGuid);
        var remoteAudioGuid = Guid.Parse(AxisRemoteAudioDeviceGuid);


        var devType = new DevType_RegInfo
        {
            DeviceAlternativeGuids = new[] {mpqAlternateGuid, remoteAudioGuid },
            GetDiscoveryKit = GetMxxxxDiscoveryKit,
            ChangeIpAddress = AxisIpChanger.ChangeIpAddress,
            ChangeIpAddressRequirements = ChangeIpAddressRequirements.CredentialsRequired,
            DeviceTypeGuid = new Guid(AxisMxxxxDeviceGuid),
            DevTypeBrandName = BrandName
        };
        devType.DevTypeModelName = DeviceModelNames[devType.DeviceTypeGuid];
        devType.Capabilities = (DevType_Capabilities)7434398L;
        devType.StorageType = DeviceStorageType.OnDevice;
        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        devType.SupportedOutputSoundCodec = new G711UOutputSoundCodec();

        // The first entry is an area-number mode built with the value 1. Each of the other four
        // has a dotted key and a plain display text.
        devType.PanoramicModes = new PanoramicMode[]
        {
            new PanoramicModeAreaNumber(1),
            new AxisPanoramicMode("Plugins.Cameras.Overview", "Overview"),
            new AxisPanoramicMode("Plugins.Cameras.Panorama", "Panorama"),
            new AxisPanoramicMode("Plugins.Cameras.DoublePanorama", "Double Panorama"),
            new AxisPanoramicMode("Plugins.Cameras.QuadView", "Quad View")
        };
        // This factory is the same as the P/Q-series one, except in its loop. Here every non-H264
        // format, including MJPEG, maps to AxisMotionStream instead of being skipped, and the
        // archive source is AxisPtzCamera.
        devType.GetCameraService = (conParam, subParams) =>
        {
            var cameraService = new CameraService(conParam, subParams)
            {
                AlarmSource = new AxisDigitalOutputsController(conParam),
                ArchiveSourceProvider = new AxisPtzCamera(conParam),
                ArchiveFragmentProvider = new ArchiveFragmentLister(conParam)
            };

            cameraService.SubStreamTypes[ChannelStreamTypes.IO] = typeof(Axis_MPQ_IOSubStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(AxisAudioTransmitter);
            cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(Axis_Detection_SubStream);
            foreach (SubStreamParameters sp in subParams)
            {
                var primaryChannel = StreamTypeExtensions.ToPrimaryChannelType(sp.StreamType);
                var secondaryChannel = StreamTypeExtensions.ToSecondaryChannelType(sp.StreamType);

                // The H264 test picks the pair. For example, an MJPEG sub-stream gets
                // AxisMotionStream on both its primary and its secondary slot.
                var substrType = sp.StreamFormat == VideoStreamFormats.H264 ? typeof(AxisSoundStream) : typeof(AxisMotionStream);
                var auxsubstrType = sp.StreamFormat == VideoStreamFormats.H264 ? typeof(AxisAudioReceiveStream) : typeof(AxisMotionStream);

                cameraService.SubStreamTypes[primaryChannel] = substrType;
                cameraService.SubStreamTypes[secondaryChannel] = auxsubstrType;
            }

            cameraService.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveStreamProvider);
            cameraService.SubStreamTypes[ChannelStreamTypes.SecondaryArchive] = typeof(ArchiveStreamProvider);

            return cameraService;
        };

        host.RegisterDevType(devType);

        // One call registers four formats for this type. All of them use HTTP and share one
        // capabilities object, which allows every channel type.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, Guid.Parse(AxisMxxxxDeviceGuid), new[] { VideoStreamFormats.H264, VideoStreamFormats.JPEG, VideoStreamFormats.JPEG_field_interlaced, VideoStreamFormats.MJPEG },
          NetworkConnectionTypes.HTTP,
          new MediaStream_Capabilities
          {
              SupportedStreamTypes = ChannelStreamTypes.All,
              SupportedExtraParameters = new[] { (DeviceParameters)7, (DeviceParameters)7, (DeviceParameters)7, (DeviceParameters)7 },
              SupportedDeviceParameters = new DeviceParameters[4]
          });
    }
    /// <summary>
    /// It runs before any instance exists, so the table is already complete when Initialize indexes
    /// it. Dictionary.Add throws if two constants ever hold the same GUID.
    /// </summary>
    static AxisDevicePlugin()
    {
        DeviceModelNames = new Dictionary<Guid, string>();
        DeviceModelNames.Add(new Guid( Axis2100DeviceGuid),  "2100, 2120, 2400");
        DeviceModelNames.Add(new Guid( Axis2xxDeviceGuid),  "2xx, 2xxx");
        DeviceModelNames.Add(new Guid( AxisMxxxxDeviceGuid),  "Mxxxx, Pxxxx, Qxxxx, Fxx");
        DeviceModelNames.Add(new Guid( AxisPSeriesDeviceGuid),  "P(13xx,14xx,32xx,33xx), Q16xx, M1145(-L)");
        DeviceModelNames.Add(new Guid( AxisRemoteAudioDeviceGuid),  "Mxxxx, Pxxxx, Qxxxx with remote audio");

        // Every table entry is also registered with the device type registry, including the 2100
        // and remote-audio GUIDs, which are never registered as device types of their own.
        foreach (Guid gd in DeviceModelNames.Keys)
            DeviceTypeRegistry.RegisterModel(gd, DeviceModelNames[gd]);
    }

    /// <summary>
    /// Calls the three family registrations in a fixed order: 2xx, then Mxxxx, then the P/Q series.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        Register2xxDeviceType(host);
        RegisterMxxxxDeviceType(host);
        RegisterPSeriesDeviceType(host);
    }

    /// <summary>
    /// The model has to be P or Q followed by exactly four digits. The pattern matches either at
    /// the end after a non-letter or at the start of the text. For example, "AXIS P1344" matches
    /// through the first alternative and "Q1604-E" through the second, but in "AXISP1344" the P
    /// follows a letter and is not at the start, so it fails.
    /// </summary>
    private readonly Regex _pqModelRegex = new Regex(@"(([^a-zA-Z][PQ]\d\d\d\d$)|(^[PQ]\d\d\d\d))", RegexOptions.IgnoreCase);
    private readonly Regex _axis2xxBrandRegex = new Regex(@"AXIS", RegexOptions.IgnoreCase);
    /// <summary>
    /// UpnpFinder is checked against the full "AXIS 2xx" form anchored at the end, such
    /// as "AXIS 211".
    /// </summary>
    private readonly Regex _axis2xxModelRegex = new Regex(@"AXIS\s*2\d\d$", RegexOptions.IgnoreCase);
    /// <summary>
    /// BonjourFinder and ONVIF are checked against the bare three-digit form, such as
    /// "211", anchored at both ends.
    /// </summary>
    private readonly Regex _short2xxModelRegex = new Regex(@"^2\d\d$", RegexOptions.IgnoreCase);
    private readonly Regex _axisBrandRegex = new Regex(@"AXIS", RegexOptions.IgnoreCase);
    /// <summary>
    /// Like the P/Q pattern, but it also accepts M, and it accepts the literal "AXIS A8004-VE"
    /// anywhere in the text, case-insensitively. A P or Q model such as "P1344" therefore matches
    /// both this pattern and the P/Q one.
    /// </summary>
    private readonly Regex _mpqModelRegex = new Regex(@"(([^a-zA-Z][MPQ]\d\d\d\d$)|(^[MPQ]\d\d\d\d)|(AXIS A8004-VE))", RegexOptions.IgnoreCase);
    /// <summary>
    /// Builds a new kit on each call, pairing each of the UPnP, Bonjour and ONVIF finders with its
    /// own verificator. All three verificators use the same brand pattern, model pattern and
    /// priority.
    /// </summary>
    private DiscoveryKit GetPSeriesDiscoveryKit()
    {
        var discoveryKit = new DiscoveryKit();
        // The P/Q priority differs from the MPQ one used by the Mxxxx kit. That priority is the
        // only setting that distinguishes the two verificators for a model that both model
        // patterns accept.
        discoveryKit.AddTools(new UpnpFinder(),
                   new PriorityDeviceVerificator(AxisPriority.PQ_Series_0, _axisBrandRegex, _pqModelRegex, RegexVerificationFlags.None));

        discoveryKit.AddTools(new BonjourFinder(),
                   new PriorityDeviceVerificator(AxisPriority.PQ_Series_0, _axisBrandRegex, _pqModelRegex, RegexVerificationFlags.None));

        discoveryKit.AddTools(new OnvifDeviceFinder(),
                   new PriorityDeviceVerificator(AxisPriority.PQ_Series_0, _axisBrandRegex, _pqModelRegex, RegexVerificationFlags.None));

        // Every kit gets a fixed default credential for discovery, freshly created per kit.
        discoveryKit.AuthInformation = new NetworkCredential("root", "1234");

        return discoveryKit;
    }
    /// <summary>
    /// Uses plain regex verificators with no priority. UPnP is checked against the "AXIS 2xx" form
    /// and the other two finders against the bare form. For example, "AXIS 2100" fails the UPnP
    /// pattern, because a fourth digit follows "210" where the pattern requires the end.
    /// </summary>
    private DiscoveryKit Get2xxDiscoveryKit()
    {
        var discoveryKit = new DiscoveryKit();
        // This brand pattern has the same text as the one the other two kits use, but it is a
        // separate Regex object.
        discoveryKit.AddTools(new UpnpFinder(),
                   new AxisRegexDeviceVerificator(_axis2xxBrandRegex, _axis2xxModelRegex, RegexVerificationFlags.None));

        discoveryKit.AddTools(new BonjourFinder(),
                   new AxisRegexDeviceVerificator(_axis2xxBrandRegex, _short2xxModelRegex, RegexVerificationFlags.None));

        discoveryKit.AddTools(new OnvifDeviceFinder(),
                   new AxisRegexDeviceVerificator(_axis2xxBrandRegex, _short2xxModelRegex, RegexVerificationFlags.None));

        discoveryKit.AuthInformation = new NetworkCredential("root", "1234");

        return discoveryKit;
    }
    /// <summary>
    /// Mirrors the P/Q-series kit, but pairs the wider MPQ model pattern with the MPQ_Series_1
    /// priority for all three finders.
    /// </summary>
    private DiscoveryKit GetMxxxxDiscoveryKit()
    {
        var discoveryKit = new DiscoveryKit();
        discoveryKit.AddTools(new UpnpFinder(),
                   new PriorityDeviceVerificator(AxisPriority.MPQ_Series_1, _axisBrandRegex, _mpqModelRegex, RegexVerificationFlags.None));

        discoveryKit.AddTools(new BonjourFinder(),
                   new PriorityDeviceVerificator(AxisPriority.MPQ_Series_1, _axisBrandRegex, _mpqModelRegex, RegexVerificationFlags.None));

        discoveryKit.AddTools(new OnvifDeviceFinder(),
                   new PriorityDeviceVerificator(AxisPriority.MPQ_Series_1, _axisBrandRegex, _mpqModelRegex, RegexVerificationFlags.None));

        discoveryKit.AuthInformation = new NetworkCredential("root", "1234");

        return discoveryKit;
    }
}
