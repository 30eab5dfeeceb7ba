/*
 * Registers two device types, a camera and a multi-channel recorder, with the plugin host.
 * Initialize sets the host's log manager, then registers the camera and then the NVR. Both read
 * their model names from DevTypeNames, which the static constructor fills before any member of the
 * plugin runs. Each registration fills a DevType_RegInfo with capability flags, storage type, port
 * descriptors and a GetCameraService factory. The host calls that factory to build a CameraService
 * and map each channel stream type to a provider type, and the code then registers the video
 * formats the device type accepts.
 */
using System.Collections.Generic;

using Uniview = MideDor.DevCon.Uniview;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Util;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor;
using OutputSoundCodecResolver = RtspUrlResolver;
using NvrChannelModule = ArchiveSearchProvider;
using NvrPtzController = MideDor.HttpPtzController2;
using NvrPlaybackFrameSource = OnvifLiveStream;
using NvrMainStreamFrameSource = UnicastStream;


/// <summary>
/// Builds and registers the camera device type and its media streams, with discovery attached only
/// when a kit is passed in.
/// </summary>
public static class UniviewDeviceRegistrar
  {
    public static void RegisterUniviewCamera(IPluginHost host, System.Guid deviceTypeGuid, string brandName, string modelName, DiscoveryKit discoveryKit = null)
    {
      var regInfo = new DevType_RegInfo
      {
        DeviceTypeGuid = deviceTypeGuid,
        DevTypeBrandName = brandName,
        DevTypeModelName = modelName,
      };

      // With a null kit GetDiscoveryKit stays unset; otherwise the lambda captures this one kit
      // instance and returns it on every call.
      if (discoveryKit != null)
      {
        regInfo.GetDiscoveryKit = () => discoveryKit;
      }

      regInfo.Capabilities = DevType_Capabilities.Ptz | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.HasZoom
        | DevType_Capabilities.DigitalOutputs | DevType_Capabilities.ManualFocus | DevType_Capabilities.Ptz
        | DevType_Capabilities.Ptz | DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.OutputSound;
      regInfo.StorageType = DeviceStorageType.OnDevice;
      // Two port descriptors are exposed: the ONVIF one and the catalog default.
      regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { OnvifPlugin.OnvifPortDescriptor, NetworkPortCatalog.DefaultPortDescriptor };

      /// Pass audio-codec-conversion function here.
      regInfo.SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.DynamicOutputSoundCodec();
      // Method group conversion; through the alias at the top, codec lookup is done by
      // RtspUrlResolver.GetOutputSoundCodec.
      regInfo.GetOutputSoundCodec = OutputSoundCodecResolver.GetOutputSoundCodec;

      // Runs once per CameraService request, so each camera gets its own providers bound to its
      // own connection parameters.
      regInfo.GetCameraService = (ConnectionParameters conParams, SubStreamParameters[] subParams) =>
      {
        var cam = new CameraService(conParams, subParams);

        cam.CapabilitiesProvider = new DeviceCapabilitiesProvider2(conParams);
        cam.ArchiveProvider = new ArchiveProvider2(conParams);
        cam.DigitalOutputs = new DigitalOutputsAdapter2(conParams, null);
        cam.PtzController = new MideDor.HttpPtzController2(conParams);

        // These fixed mappings are written before the sub-stream loop below, so for any key the
        // loop also produces, the loop's value is written last.
        cam.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(OnvifLiveStream);
        cam.StreamProviderTypes[ChannelStreamTypes.AudioDirect] = typeof(RtspSoundStream);
        cam.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(OnvifLiveStream);
        cam.StreamProviderTypes[ChannelStreamTypes.PrimaryArchive] = typeof(LazyArchiveStream);
        cam.StreamProviderTypes[ChannelStreamTypes.SecondaryArchive] = typeof(LazyArchiveStream);

        // Each sub-stream maps both its primary and secondary channel type to SubStreamSource. An
        // empty array leaves only the fixed mappings, and a null array throws
        // NullReferenceException when the foreach starts.
        foreach (var subParam in subParams)
        {
          var primaryType = StreamTypeExtensions.ToPrimaryChannelType(subParam.StreamType);
          var secondaryType = StreamTypeExtensions.ToSecondaryChannelType(subParam.StreamType);
          cam.StreamProviderTypes[primaryType] = typeof(SubStreamSource);
          cam.StreamProviderTypes[secondaryType] = typeof(SubStreamSource);
        }

        return cam;
      };
      // The resolution list is built once here at registration, not per camera.
      regInfo.AvailableResolutions = GetAvailableResolutions();
      // Returns true whenever ApplyVideoSettings completes; an exception from the configurator
      // propagates to the caller instead of producing false.
      regInfo.SetDeviceParameters = (ConnectionParameters conParams, SubStreamParameters subParams) =>
      {
        var trans = new CameraVideoConfigurator(conParams, subParams);
        trans.ApplyVideoSettings();
        return true;
      };
      // The device type is registered before its media streams, which refer to it by the same
      // DeviceTypeGuid.
      host.RegisterDevType(regInfo);

      MediaStream_Capabilities mediaCaps = new MediaStream_Capabilities();
      mediaCaps.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary
        | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO
        | ChannelStreamTypes.MdStream | ChannelStreamTypes.MotionDetection | ChannelStreamTypes.MainVideoOverlay;
      // Holds four entries, all ChannelNumber.
      mediaCaps.SupportedExtraParameters = new DeviceParameters[]
        {
          DeviceParameters.ChannelNumber,
          DeviceParameters.ChannelNumber,
          DeviceParameters.ChannelNumber,
          DeviceParameters.ChannelNumber,
        };
      // Holds four entries, each combining Resolution and Bitrate.
      mediaCaps.SupportedDeviceParameters = new DeviceParameters[]
        {
            DeviceParameters.Resolution | DeviceParameters.Bitrate,
            DeviceParameters.Resolution | DeviceParameters.Bitrate,
            DeviceParameters.Resolution | DeviceParameters.Bitrate,
            DeviceParameters.Resolution | DeviceParameters.Bitrate,
        };

      // One call covers H.264, H.265 and JPEG over TCP, all sharing the same mediaCaps.
      MediaStreamRegistrationExtensions.RegisterMediaStreams(host, regInfo.DeviceTypeGuid, new[] { VideoStreamFormats.H264, VideoStreamFormats.H265, VideoStreamFormats.Jpeg }, NetworkConnectionTypes.Tcp, mediaCaps);
    }


    /// <summary>
    /// Returns a new list on each call, ordered by descending width (2592 down to 352); at equal
    /// width the taller entry comes first, for example 1280x960 before 1280x720.
    /// </summary>
    private static List<Resolution> GetAvailableResolutions()
    {
      List<Resolution> resolutions = new List<Resolution>();

      resolutions.Add(new Resolution(2592, 1520));
      resolutions.Add(new Resolution(2560, 1440));
      resolutions.Add(new Resolution(2048, 1520));

      //  1080p:
      resolutions.Add(new Resolution(1920, 1080));

      //  720p:
      resolutions.Add(new Resolution(1280, 960));
      resolutions.Add(new Resolution(1280, 720));

      //  SD:
      resolutions.Add(new Resolution(720, 576));
      resolutions.Add(new Resolution(704, 288));

      //  CIF:
      resolutions.Add(new Resolution(352, 288));

      return resolutions;
    }
  }

/// <summary>
/// Plugin entry point that the host initializes; it owns the GUIDs and brand string that both
/// registrars use.
/// </summary>
public class UniviewPlugin
  : IPlugin
  {
    public const string CameraDevTypeGuid = "201CF032-843B-45FE-A4B4-CF2A3772A93F";
    public const string NvrDevTypeGuid = "28FAB698-8D64-4C58-8B70-D7B21EA2C334";
    public const string BrandName = "Uniview";

    /// <summary>
    /// Maps each device type GUID to its model name; the static constructor fills it, and
    /// registration reads it by indexer.
    /// </summary>
    public static Dictionary<System.Guid, string> DevTypeNames = new Dictionary<System.Guid, string>();

    /// <summary>
    /// Because IsMatch is unanchored, the pattern matches "uniview" anywhere in the brand text, in
    /// any letter case and without culture-specific casing.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex BrandRegex = new System.Text.RegularExpressions.Regex("uniview", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);


    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException if the NVR GUID's entry is missing.
    /// </summary>
    private void RegisterNvr(IPluginHost host)
    {
      var deviceTypeGuid = new System.Guid(NvrDevTypeGuid);
      var modelName = DevTypeNames[deviceTypeGuid];

      NvrDeviceRegistrar.RegisterNvrDevType(host, deviceTypeGuid, BrandName, modelName);
    }

    /// <summary>
    /// Runs once before the type is first used. Dictionary.Add throws ArgumentException on a
    /// repeated key, so the two GUID constants must differ. Each entry is also registered with
    /// DeviceTypeRegistry under the same model name.
    /// </summary>
    static UniviewPlugin()
    {
      DevTypeNames.Add(new System.Guid(CameraDevTypeGuid), "UniviewCam");
      DevTypeNames.Add(new System.Guid(NvrDevTypeGuid), "UniviewNvr");

      foreach (var deviceTypeGuid in DevTypeNames.Keys)
      {
        DeviceTypeRegistry.RegisterModel(deviceTypeGuid, DevTypeNames[deviceTypeGuid]);
      }
    }

    public System.Guid Id
    {
      // Builds a new Guid on each get, but always from the same string, so the value never
      // changes.
      get { return new System.Guid("1BF6D3DF-AF14-49B7-BC3A-311F65CC7561"); }
    }

    public string Name
    {
      get { return BrandName; }
    }

    public string ProductName
    {
      get { return "Macroscop"; }
    }


    public void Initialize(IPluginHost host)
    {
      // The log manager is set first so that logging done during both registrations goes through
      // the host's manager.
      LogFacade.LogManager = host.GetCamerasLogManager();

      RegisterCamera(host);
      RegisterNvr(host);
    }


    /// <summary>
    /// Builds ONVIF discovery, in which found devices are checked only against BrandRegex, and
    /// gives it a fixed default credential before handing the kit to the camera registrar.
    /// </summary>
    private static void RegisterCamera(IPluginHost host)
    {
      var deviceTypeGuid = new System.Guid(CameraDevTypeGuid);

      var finder = new OnvifDeviceFinder();
      var verificator = new OnvifDeviceVerificator(BrandRegex, null,
        RegexVerificationFlags.BrandVerificationOnly);

      var kit = new DiscoveryKit { AuthInformation = new System.Net.NetworkCredential("admin", "admin") };
      kit.AddTools(finder, verificator);

      UniviewDeviceRegistrar.RegisterUniviewCamera(host, deviceTypeGuid, BrandName, DevTypeNames[deviceTypeGuid], kit);
    }
  }

/// <summary>
/// Registers the NVR device type: its archive on the device, PTZ, digital outputs and H.264/H.265
/// streams.
/// </summary>
internal static class NvrDeviceRegistrar
  {
    public static void RegisterNvrDevType(IPluginHost host, System.Guid deviceTypeGuid, string brandName, string modelName)
    {
      var regInfo = new DevType_RegInfo();
      regInfo.DeviceTypeGuid = deviceTypeGuid;
      regInfo.DevTypeBrandName = brandName;
      regInfo.DevTypeModelName = modelName;
      regInfo.Capabilities = DevType_Capabilities.DevType_DoHaveMultipleChannels | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.DigitalOutputs
        | DevType_Capabilities.Archive | DevType_Capabilities.Archive | DevType_Capabilities.Archive
        | DevType_Capabilities.Ptz | DevType_Capabilities.Ptz | DevType_Capabilities.ExternalNetworkPorts;
      regInfo.StorageType = DeviceStorageType.DVR;
      // Seven playback speeds, each double the previous one: 0.25, 0.5, 1, 2, 4, 8, 16.
      regInfo.ArchivePlaybackSpeeds = new[] { 0.25, 0.5, 1, 2, 4, 8, 16, };
      regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { OnvifPlugin.OnvifPortDescriptor, NetworkPortCatalog.DefaultPortDescriptor };

      // Through the aliases at the top, these names resolve to ArchiveSearchProvider,
      // HttpPtzController2, UnicastStream and OnvifLiveStream.
      regInfo.GetCameraService = (ConnectionParameters conParams, SubStreamParameters[] subParams) =>
      {
        var cam = new CameraService(conParams, subParams);
        cam.ArchiveProvider = new NvrChannelModule(conParams);
        cam.PtzController = new NvrPtzController(conParams);
        cam.DigitalOutputs = new DigitalOutputsAdapter2(conParams, null);
        cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(NvrMainStreamFrameSource);
        cam.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(NvrMainStreamFrameSource);
        cam.StreamProviderTypes[ChannelStreamTypes.PrimaryArchive] = typeof(CgiArchiveStream);
        cam.StreamProviderTypes[ChannelStreamTypes.SecondaryArchive] = typeof(CgiArchiveStream);
        cam.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(NvrPlaybackFrameSource);
        cam.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(NvrPlaybackFrameSource);
        // Only exactly two sub-stream parameters add the extra live and extra archive mappings.
        // Counts of 0, 1 or 3 leave them unmapped, and a null array throws at Length.
        if (subParams.Length == 2)
        {
          cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(NvrMainStreamFrameSource);
          cam.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(NvrMainStreamFrameSource);
        }

        return cam;
      };

      // The two brace blocks scope two separate streamInfo variables with the same name.
      host.RegisterDevType(regInfo);
      {
        var streamInfo = new MediaStream_RegInfo()
        {
          DeviceTypeGuid = deviceTypeGuid,
          StreamFormat = VideoStreamFormats.H264,
          ConnectionType = NetworkConnectionTypes.Tcp,
        };

        // The H.264 registration includes both archive stream types.
        streamInfo.Capabilities.SupportedStreamTypes =
          ChannelStreamTypes.Primary |
          ChannelStreamTypes.ExtraStream |
          ChannelStreamTypes.PrimarySecondary |
          ChannelStreamTypes.ExtraArchiveStream |
          ChannelStreamTypes.MdStream |
          ChannelStreamTypes.IO |
          ChannelStreamTypes.PrimaryArchive |
          ChannelStreamTypes.SecondaryArchive;

        host.RegisterMediaStreamInfo(streamInfo);
      }
      {
        var streamInfo = new MediaStream_RegInfo()
        {
          DeviceTypeGuid = deviceTypeGuid,
          StreamFormat = VideoStreamFormats.H265,
          ConnectionType = NetworkConnectionTypes.Tcp,
        };

        // The H.265 registration lists the same live types as H.264 but leaves out PrimaryArchive
        // and SecondaryArchive.
        streamInfo.Capabilities.SupportedStreamTypes =
          ChannelStreamTypes.Primary |
          ChannelStreamTypes.ExtraStream |
          ChannelStreamTypes.PrimarySecondary |
          ChannelStreamTypes.ExtraArchiveStream |
          ChannelStreamTypes.MdStream |
          ChannelStreamTypes.IO;

        // Unlike the H.264 block, this registration goes through
        // MediaStreamRegistrar.RegisterIfKnownFormat instead of calling
        // host.RegisterMediaStreamInfo directly.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, streamInfo);
      }
    }
  }
