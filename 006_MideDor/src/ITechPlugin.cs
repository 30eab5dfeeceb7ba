/*
 * Three IPlugin classes each register camera device types with the plugin host. Each static
 * constructor fills ModelNames and passes every entry to DeviceTypeRegistry.RegisterModel.
 * Initialize then reads those names to build DevType_RegInfo records holding brand, model,
 * capabilities, ports and a GetCameraService factory, and follows each with one
 * MediaStream_RegInfo per video format. Each factory maps ChannelStreamTypes to provider types
 * when a camera is created. In ITechPlugin and DivitecPlugin the extra stream mappings depend on
 * the count of sub-parameter sets, while UmbrellaPlugin derives its mappings from every
 * sub-parameter set.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.Brinevan.IO;
using MideDor.DevCon.iTech.Models.iTech_IPe_PTZ.Detection;
using MideDor.DevCon.PSIA.IO;
// The IPe-x and Divitec types are Caldabex 6xxx (their registrations list the 34567 detection port): their drivers are
// the built Caldabex Alert type's (CaldabexAlertPlugin), as in ElexPlugin.
using DvrStreamProvider = DefaultSubStream;
using iTech_IPe_PTZ_DetectionSubStream = MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream;

/// <summary>
/// Registers two device types, IP-x and IPe-x, under one brand name, each with its own camera
/// factory and stream formats.
/// </summary>
public class ITechPlugin : IPlugin {
  /// <summary>
  /// A new Guid is parsed from the same literal on each read, so every read yields an equal value.
  /// </summary>
  public Guid Id => new ("9E95D48F-44DF-47AF-9722-0161E5E39137");

  public string Name => BrandName;

  /// <summary>
  /// Both port numbers are 34567 over TCP; the field is static and writable, so a reassignment
  /// affects every IPe-x registration made afterwards.
  /// </summary>
  public static ExternalNetworkPortDescriptor ExtraPortDescriptor = new (34567, 34567, "Caldabex6xxxDetectionPortName", "Caldabex6xxxDetection", NetworkPortType.Tcp, ProtocolType.Tcp);

  /// <summary>
  /// These ids are stored as strings and turned into Guid values wherever they are needed. Equal
  /// parses make the ModelNames lookups match.
  /// </summary>
  public const string IpDeviceTypeId = "4D630AFB-25D5-4C25-A19B-FD3ECA4C7A28";
  public const string IpeDeviceTypeId = "5040F24E-52DA-4105-8661-F634570BE7F1";

  public const string BrandName = "iTech PRO";

  /// <summary>
  /// The dictionary is keyed by device type Guid and is read by the registration methods to fill
  /// DevTypeModelName. Add throws on a repeated key, so each id can appear once.
  /// </summary>
  static public Dictionary<Guid, string> ModelNames = new ();

  /// <summary>
  /// The runtime runs this once, before the class is first used, so ModelNames is filled before
  /// Initialize reads it. An exception here makes the whole type unusable.
  /// </summary>
  static ITechPlugin () {
    ModelNames.Add(new Guid(IpDeviceTypeId), "IP-x");
    ModelNames.Add(new Guid(IpeDeviceTypeId), "IPe-x");
    // The loop only reads the dictionary while enumerating its keys, so the enumeration is not
    // invalidated.
    foreach (var guid in ModelNames.Keys) {
      DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
    }
  }

  public string PlatformName => "Macroscop";

  /// <summary>
  /// Each call registers both device types again; the host receives the IP-x records before the
  /// IPe-x records.
  /// </summary>
  public void Initialize (IPluginHost host) {
    RegisterIpDevice(host);
    RegisterIpeDevice(host);
  }

  private void RegisterIpDevice (IPluginHost host) {

    // GetDiscoveryKit is a delegate, so a new regex and discovery kit are built each time the host
    // asks for one.
    var deviceType = new DevType_RegInfo {
      GetDiscoveryKit = () => {
        // Optional whitespace and one optional hyphen may separate the letters, and case is
        // ignored: "iTech", "i-Tech", "I - TECH" and "i tech" all match.
        var patterns = new Regex("i\\s*-?\\s*Tech", RegexOptions.IgnoreCase);
        var verificator = new OnvifDiscoveryKit(patterns);
        return verificator;
      },
      DeviceTypeGuid = new Guid(IpDeviceTypeId)
    };

    // The lookup throws KeyNotFoundException if the static constructor did not add this Guid.
    deviceType.DevTypeModelName = ModelNames[deviceType.DeviceTypeGuid];
    deviceType.DevTypeBrandName = BrandName;

    // OR-ing a flag more than once changes nothing, so the value is DigitalInputs, DigitalOutputs,
    // Ptz and whatever None holds.
    deviceType.Capabilities = DevType_Capabilities.DigitalInputs |
                              DevType_Capabilities.DigitalOutputs |
                              DevType_Capabilities.None |
                              DevType_Capabilities.Ptz |
                              DevType_Capabilities.Ptz |
                              DevType_Capabilities.Ptz;

    // The host calls this for each camera with its connection parameters and sub-parameter array.
    // The alarm source is built from the same connection parameters.
    deviceType.GetCameraService = (conParam, subParams) => {
      var cam = new CameraService(conParam, subParams) {
        AlarmSource = new DigitalOutputController5(conParam)
      };

      // The same audio provider type serves both PrimarySecondary and ExtraArchiveStream.
      cam.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(Brinevan_AlarmSubStream);
      cam.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(AudioStreamProvider5);
      cam.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(AudioStreamProvider5);

      cam.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(VideoFormatStreamProvider);
      cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(VideoFormatStreamProvider);

      // ExtraStream is mapped only when exactly two sub-parameter sets are given; with one, three
      // or none the camera has no ExtraStream provider.
      if (subParams.Length == 2) {
        cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(VideoFormatStreamProvider);
      }

      return cam;
    };

    host.RegisterDevType(deviceType);

    // The three stream records differ only in StreamFormat, and each declares all six channel
    // stream types.
    var jpegMediaStreamInfo = new MediaStream_RegInfo {
      DeviceTypeGuid = new Guid(IpDeviceTypeId),
      StreamFormat = VideoStreamFormats.Jpeg,
      ConnectionType = NetworkConnectionTypes.None
    };

    jpegMediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream |
                                                            ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;

    // Both arrays hold two default-valued elements rather than filled-in parameter objects.
    jpegMediaStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
    jpegMediaStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

    host.RegisterMediaStreamInfo(jpegMediaStreamInfo);

    var mpeg4MediaStreamInfo = new MediaStream_RegInfo {
      DeviceTypeGuid = new Guid(IpDeviceTypeId),
      StreamFormat = VideoStreamFormats.Mpeg4,
      ConnectionType = NetworkConnectionTypes.None
    };

    mpeg4MediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream |
                                                             ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;

    mpeg4MediaStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
    mpeg4MediaStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

    host.RegisterMediaStreamInfo(mpeg4MediaStreamInfo);

    var h264MediaStreamInfo = new MediaStream_RegInfo {
      DeviceTypeGuid = new Guid(IpDeviceTypeId),
      StreamFormat = VideoStreamFormats.H264,
      ConnectionType = NetworkConnectionTypes.None
    };

    h264MediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream |
                                                            ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;

    h264MediaStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
    h264MediaStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

    host.RegisterMediaStreamInfo(h264MediaStreamInfo);

  }

  /// <summary>
  /// No discovery kit is set here, unlike the IP-x registration.
  /// </summary>
  private void RegisterIpeDevice (IPluginHost host) {

    var deviceType = new DevType_RegInfo {
      DeviceTypeGuid = new Guid(IpeDeviceTypeId)
    };

    deviceType.DevTypeModelName = ModelNames[deviceType.DeviceTypeGuid];
    deviceType.DevTypeBrandName = BrandName;

    // Repeated flags collapse under OR to DigitalInputs, DigitalOutputs, Ptz and whatever None
    // holds.
    deviceType.Capabilities = DevType_Capabilities.DigitalInputs |
                              DevType_Capabilities.DigitalOutputs |
                              DevType_Capabilities.DigitalInputs |
                              DevType_Capabilities.DigitalOutputs |
                              DevType_Capabilities.None |
                              DevType_Capabilities.Ptz |
                              DevType_Capabilities.Ptz |
                              DevType_Capabilities.Ptz;

    // The list holds the catalog default port plus the static 34567 TCP descriptor, so a change to
    // ExtraPortDescriptor shows up here.
    deviceType.ExternalNetworkPortDescriptors = new () {
      NetworkPortCatalog.DefaultPortDescriptor,
      ExtraPortDescriptor
    };

    deviceType.GetCameraService = (conParam, subParams) => {
      var cam = new CameraService(conParam, subParams);

      // One provider type serves both motion detection and I/O events.
      cam.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(iTech_IPe_PTZ_DetectionSubStream);
      cam.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(iTech_IPe_PTZ_DetectionSubStream);

      cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(DvrStreamProvider);
      cam.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(DvrStreamProvider);

      // With exactly two sub-parameter sets both extra channels are added; otherwise only Primary,
      // PrimarySecondary, MdStream and IO are mapped.
      if (subParams.Length == 2) {
        cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(DvrStreamProvider);
        cam.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(DvrStreamProvider);
      }

      return cam;
    };

    host.RegisterDevType(deviceType);

    // This device type registers H264 over UDP only, and its parameter arrays are left at whatever
    // MediaStream_RegInfo provides by default.
    var h264MediaStreamInfo = new MediaStream_RegInfo {
      DeviceTypeGuid = new Guid(IpeDeviceTypeId),
      StreamFormat = VideoStreamFormats.H264,
      ConnectionType = NetworkConnectionTypes.Udp
    };

    h264MediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream |
                                                            ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;

    host.RegisterMediaStreamInfo(h264MediaStreamInfo);

  }

}

/// <summary>
/// Registers a single DVR device type whose camera factory uses the same detection and stream
/// providers as ITechPlugin's IPe-x type.
/// </summary>
public class DivitecPlugin : IPlugin {
  public Guid Id => new ("A9E1A665-47ED-4D76-A93B-75AF84127833");

  public string Name => BrandName;

  static public Dictionary<Guid, string> ModelNames = new ();
  /// <summary>
  /// This descriptor is this class's own field with the same values as ITechPlugin's, so changing
  /// one does not change the other.
  /// </summary>
  public static ExternalNetworkPortDescriptor ExtraPortDescriptor = new (34567, 34567, "Caldabex6xxxDetectionPortName", "Caldabex6xxxDetection", NetworkPortType.Tcp, ProtocolType.Tcp);

  public const string DvrDeviceTypeId = "8CBE089D-348E-4A89-8522-A798FB3C48E4";

  public const string BrandName = "Divitec";

  /// <summary>
  /// Only one model is added, so the loop registers exactly one Guid.
  /// </summary>
  static DivitecPlugin () {

    ModelNames.Add(new Guid(DvrDeviceTypeId), "DT-iDVR04100");
    foreach (var guid in ModelNames.Keys) {
      DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
    }

  }

  public string PlatformName => "Macroscop";

  public void Initialize (IPluginHost host) {
    RegisterDvrDevice(host);
  }

  private void RegisterDvrDevice (IPluginHost host) {

    var deviceType = new DevType_RegInfo {
      DeviceTypeGuid = new Guid(DvrDeviceTypeId)
    };

    deviceType.DevTypeModelName = ModelNames[deviceType.DeviceTypeGuid];
    deviceType.DevTypeBrandName = BrandName;

    // The flags reduce to DigitalInputs, DigitalOutputs, Ptz and whatever None holds.
    deviceType.Capabilities = DevType_Capabilities.DigitalInputs |
                              DevType_Capabilities.DigitalOutputs |
                              DevType_Capabilities.None |
                              DevType_Capabilities.Ptz |
                              DevType_Capabilities.Ptz;

    deviceType.ExternalNetworkPortDescriptors = new () {
      NetworkPortCatalog.DefaultPortDescriptor,
      ExtraPortDescriptor
    };

    // Only MdStream and Primary are always mapped; no IO or PrimarySecondary provider is set.
    deviceType.GetCameraService = (conParam, subParams) => {
      var cam = new CameraService(conParam, subParams);

      cam.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(iTech_IPe_PTZ_DetectionSubStream);
      cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(DvrStreamProvider);

      // With exactly two sub-parameter sets ExtraStream is added, matching the ExtraStream bit in
      // the H264 record below.
      if (subParams.Length == 2) {
        cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(DvrStreamProvider);
      }

      return cam;
    };

    host.RegisterDevType(deviceType);

    var h264MediaStreamInfo = new MediaStream_RegInfo {
      DeviceTypeGuid = new Guid(DvrDeviceTypeId),
      StreamFormat = VideoStreamFormats.H264,
      ConnectionType = NetworkConnectionTypes.Udp
    };

    // Only Primary and ExtraStream are declared, which mirrors the mappings made by the factory
    // above.
    h264MediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;

    host.RegisterMediaStreamInfo(h264MediaStreamInfo);

  }

}

/// <summary>
/// Registers one device type with ONVIF discovery, two-way audio and a camera factory that maps
/// streams from each sub-parameter set.
/// </summary>
public class UmbrellaPlugin : IPlugin {
  public Guid Id => new ("A8D5C638-2803-47EF-AA57-7A7F4809C9EE");

  public string Name => BrandName;

  public const string UmbrellaDeviceTypeId = "774804FD-F63C-4E90-AB48-FD6705A18959";

  public const string BrandName = "Umbrella";

  static public Dictionary<Guid, string> ModelNames = new ();

  /// <summary>
  /// The dictionary holds one entry, so one model name is registered.
  /// </summary>
  static UmbrellaPlugin () {
    ModelNames.Add(new Guid(UmbrellaDeviceTypeId), "X, N, P - Series");
    foreach (var guid in ModelNames.Keys) {
      DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
    }
  }

  public string PlatformName => "Macroscop";

  public void Initialize (IPluginHost host) {
    // The log manager is assigned before registration, so objects created from here on log through
    // the host's manager. The assignment is to a static member, so it is not limited to this
    // plugin.
    LogFacade.LogManager = host.GetCamerasLogManager();
    RegisterUmbrellaDevice(host);
  }

  private void RegisterUmbrellaDevice (IPluginHost host) {

    var deviceType = new DevType_RegInfo {
      GetDiscoveryKit = () => {
        // Each call builds a new discovery kit carrying a fixed credential, and, unlike
        // ITechPlugin, no name pattern.
        return new OnvifDiscoveryKit(authInformation: new System.Net.NetworkCredential("admin", "12345"));
      },
      DeviceTypeGuid = new Guid(UmbrellaDeviceTypeId)
    };

    deviceType.DevTypeModelName = ModelNames[deviceType.DeviceTypeGuid];
    deviceType.DevTypeBrandName = BrandName;

    deviceType.Capabilities = DevType_Capabilities.DigitalInputs |
                              DevType_Capabilities.DigitalOutputs |
                              DevType_Capabilities.None |
                              DevType_Capabilities.Ptz |
                              DevType_Capabilities.Ptz |
                              DevType_Capabilities.Ptz;

    // The declared codec is dynamic. The actual codec comes from the delegate below, which builds
    // a new audio channel from the connection parameters on every call and asks it for its codec.
    deviceType.SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.DynamicOutputSoundCodec();
    deviceType.GetOutputSoundCodec = conParam => {
      return new IsapiTwoWayAudioChannel(conParam).GetOutputSoundCodec();
    };

    // Only the catalog default port is declared for this device type.
    deviceType.ExternalNetworkPortDescriptors = new () {NetworkPortCatalog.DefaultPortDescriptor};

    deviceType.GetCameraService = (conParam, subParams) => {

      // Both controls are built from the same connection parameters.
      var cam = new CameraService(conParam, subParams) {
        ArchiveSourceProvider = new PsiaPtzControl(conParam),
        AlarmSource = new PsiaIoPortControl(conParam)
      };

      cam.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(Psia_AlarmSubStream);
      cam.StreamProviderTypes[ChannelStreamTypes.AudioDirect] = typeof(VeldedorAudioSubStream);
      cam.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(AlertStreamFrameProvider);

      // An empty sub-parameter array leaves just the IO, AudioDirect and MdStream mappings. If two
      // sets convert to the same channel type, the later set's assignment overwrites the earlier
      // one, though both assign the same provider type.
      foreach (var streamSubParams in subParams) {
        // Each set yields a video channel and its paired secondary channel, and both are given the
        // same provider type.
        var videoStreamType = StreamTypeExtensions.ToPrimaryChannelType(streamSubParams.StreamType);
        var jpegStreamType = StreamTypeExtensions.ToSecondaryChannelType(streamSubParams.StreamType);

        cam.StreamProviderTypes[videoStreamType] = typeof(SoundSubStreamProvider);
        cam.StreamProviderTypes[jpegStreamType] = typeof(SoundSubStreamProvider);
      }

      return cam;

    };

    host.RegisterDevType(deviceType);

    var jpegMediaStreamInfo = new MediaStream_RegInfo {
      DeviceTypeGuid = new Guid(UmbrellaDeviceTypeId),
      StreamFormat = VideoStreamFormats.Jpeg,
      ConnectionType = NetworkConnectionTypes.Udp
    };

    // JPEG omits Primary and PrimarySecondary, which the MPEG-4 and H264 records include.
    jpegMediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream
                                                                                       | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream
                                                                                       | ChannelStreamTypes.IO
                                                                                       | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra2ArchiveStream
                                                                                       | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra3ArchiveStream;

    // These records reserve four default-valued parameter slots, against two in the IP-x records.
    jpegMediaStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[4];
    jpegMediaStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[4];

    host.RegisterMediaStreamInfo(jpegMediaStreamInfo);

    var mpeg4MediaStreamInfo = new MediaStream_RegInfo {
      DeviceTypeGuid = new Guid(UmbrellaDeviceTypeId),
      StreamFormat = VideoStreamFormats.Mpeg4,
      ConnectionType = NetworkConnectionTypes.Udp
    };

    // MPEG-4 and H264 declare the same eleven channel stream types.
    mpeg4MediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream
                                                                                          | ChannelStreamTypes.ExtraArchiveStream
                                                                                          | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream
                                                                                          | ChannelStreamTypes.IO
                                                                                          | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra2ArchiveStream
                                                                                          | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra3ArchiveStream;

    mpeg4MediaStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[4];
    mpeg4MediaStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[4];

    host.RegisterMediaStreamInfo(mpeg4MediaStreamInfo);

    var h264MediaStreamInfo = new MediaStream_RegInfo {
      DeviceTypeGuid = new Guid(UmbrellaDeviceTypeId),
      StreamFormat = VideoStreamFormats.H264,
      ConnectionType = NetworkConnectionTypes.Udp
    };

    h264MediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream
                                                                                         | ChannelStreamTypes.ExtraArchiveStream
                                                                                         | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream
                                                                                         | ChannelStreamTypes.IO
                                                                                         | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra2ArchiveStream
                                                                                         | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra3ArchiveStream;

    h264MediaStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[4];
    h264MediaStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[4];

    host.RegisterMediaStreamInfo(h264MediaStreamInfo);

  }

}
