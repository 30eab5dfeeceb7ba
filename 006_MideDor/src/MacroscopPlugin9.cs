/*
 * Registers two camera device types with the plugin host: one found through a discovery kit and
 * one added without discovery. The static constructor fills ModelNames from the two GUID constants
 * and registers each model globally before any instance exists, so both registration methods can
 * look up model names by GUID. Each registration method first registers the device type, whose
 * GetCameraService delegate maps stream slots to stream classes from the sub-stream parameters,
 * and then registers three media-stream descriptions under the same GUID. Initialize runs the
 * discoverable registration before the other one.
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

public class MacroscopPlugin9 : IPlugin
{
  /// <summary>
  /// Each use is parsed with new Guid, and the resulting Guid links a device type to its
  /// media-stream registrations and to its ModelNames entry.
  /// </summary>
  public const string DiscoveryDeviceTypeId = "356D3E70-5D84-4787-B133-E189EECAC931";
  public const string FbDeviceTypeId = "77EAA9B9-E978-42CE-B156-0B7C189752B7";
  public const string BrandName = "Aver";

  /// <summary>
  /// Filled once by the static constructor; the registration methods read it with the indexer,
  /// which throws KeyNotFoundException for a GUID that was never added.
  /// </summary>
  public static Dictionary<Guid, string> ModelNames;

  /// <summary>
  /// Registers the device type without the Discovery capability; its camera service uses
  /// LiveMediaStream for every filled slot, whatever the stream format.
  /// </summary>
  private void RegisterFbDeviceType(IPluginHost host)
  {
    DevType_RegInfo regInfo = new DevType_RegInfo
    {
      DeviceTypeGuid = new Guid(FbDeviceTypeId),
      DevTypeBrandName = BrandName
    };
    // The lookup works only after the initializer has set DeviceTypeGuid, because the key is read
    // back from regInfo.
    regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
    regInfo.Capabilities =
      DevType_Capabilities.HasMediaStreams |
      DevType_Capabilities.Video |
      DevType_Capabilities.Audio;
    regInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
    {
      NetworkPortCatalog.DefaultPortDescriptor
    };
    // Primary and PrimarySecondary are always filled; the extra slots are filled only when exactly
    // two sub-stream parameter sets arrive, so one set or three or more sets leave them empty.
    regInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
    {
      var service = new CameraService(conParam, subParams);
      service.StreamClasses[ChannelStreamTypes.Primary] = typeof(LiveMediaStream);
      service.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(LiveMediaStream);
      if (subParams.Length == 2)
      {
        service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(LiveMediaStream);
        service.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(LiveMediaStream);
      }

      return service;
    };

    // The device type is registered before the media streams that refer to it by the same
    // DeviceTypeGuid.
    host.RegisterDevType(regInfo);

    MediaStream_RegInfo mjpegInfo = new MediaStream_RegInfo();
    mjpegInfo.DeviceTypeGuid = new Guid(FbDeviceTypeId);
    mjpegInfo.StreamFormat = VideoStreamFormats.MJPEG;
    mjpegInfo.ConnectionType = NetworkConnectionTypes.Rtsp;
    mjpegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
    // Array elements start at the enum's default value, so these arrays fix only the number of
    // parameter slots: two extra and one device.
    mjpegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
    mjpegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[1];
    host.RegisterMediaStreamInfo(mjpegInfo);

    MediaStream_RegInfo h264InterleavedInfo = new MediaStream_RegInfo
    {
      DeviceTypeGuid = new Guid(FbDeviceTypeId),
      StreamFormat = VideoStreamFormats.H264,
      ConnectionType = NetworkConnectionTypes.Rtsp,
      Capabilities =
      {
        SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream,
        SupportedExtraParameters = new DeviceParameters[2],
        SupportedDeviceParameters = new DeviceParameters[1],
      }
    };
    host.RegisterMediaStreamInfo(h264InterleavedInfo);

    MediaStream_RegInfo h264UdpInfo = new MediaStream_RegInfo
    {
      DeviceTypeGuid = new Guid(FbDeviceTypeId),
      StreamFormat = VideoStreamFormats.H264,
      ConnectionType = NetworkConnectionTypes.Rtsp,
      Capabilities =
      {
        SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream,
        SupportedExtraParameters = new DeviceParameters[2],
        SupportedDeviceParameters = new DeviceParameters[1],
      }
    };
    host.RegisterMediaStreamInfo(h264UdpInfo);
  }

  /// <summary>
  /// Unlike RegisterFbDeviceType, this type adds the Discovery capability and a discovery-kit
  /// factory, and it picks stream classes by the format of each sub-stream.
  /// </summary>
  private void RegisterDiscoverableDeviceType(IPluginHost host)
  {
    DevType_RegInfo regInfo = new DevType_RegInfo
    {
      GetDiscoveryKit = delegate()
      {
        // A new kit is built on every call; its brand pattern ignores case and is not anchored, so
        // it matches the brand text anywhere in the examined value.
        return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);
      },
      DeviceTypeGuid = new Guid(DiscoveryDeviceTypeId),
      DevTypeBrandName = BrandName,
      DevTypeModelName = ModelNames[new Guid(DiscoveryDeviceTypeId)],
      Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.Video | DevType_Capabilities.Discovery
                     | DevType_Capabilities.Audio,
      ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
      {
        NetworkPortCatalog.DefaultPortDescriptor
      },
      GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
      {
        var service = new CameraService(conParam, subParams);

        // An empty subParams array throws IndexOutOfRangeException here. MJPEG maps the two
        // primary slots to AxisSoundStream and AxisAudioReceiveStream, H264 maps both to
        // AxisRtspMotionStream, and any other format leaves them unset.
        if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
        {
          service.StreamClasses[ChannelStreamTypes.Primary] = typeof(AxisSoundStream);
          service.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(AxisAudioReceiveStream);
        }
        else if (subParams[0].StreamFormat == VideoStreamFormats.H264 ||
                 subParams[0].StreamFormat == VideoStreamFormats.H264)
        {
          service.StreamClasses[ChannelStreamTypes.Primary] = typeof(AxisRtspMotionStream);
          service.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(AxisRtspMotionStream);
        }

        // The second sub-stream fills the extra slots with the same format-to-class mapping that
        // the first uses for the primary slots.
        if (subParams.Length == 2)
        {
          if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
          {
            service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(AxisSoundStream);
            service.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(AxisAudioReceiveStream);
          }
          else if (subParams[1].StreamFormat == VideoStreamFormats.H264 ||
                   subParams[1].StreamFormat == VideoStreamFormats.H264)
          {
            service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(AxisRtspMotionStream);
            service.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(AxisRtspMotionStream);
          }
        }

        return service;
      }
    };

    host.RegisterDevType(regInfo);

    // For this type MJPEG is described over HTTP, while the other type uses RTSP, and both
    // extra-parameter slots are set to Sound.
    MediaStream_RegInfo mjpegInfo = new MediaStream_RegInfo
    {
      DeviceTypeGuid = new Guid(DiscoveryDeviceTypeId),
      StreamFormat = VideoStreamFormats.MJPEG,
      ConnectionType = NetworkConnectionTypes.HTTP,
      Capabilities =
      {
        SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream,
        SupportedExtraParameters = new DeviceParameters[2]
        {DeviceParameters.Sound, DeviceParameters.Sound},
        SupportedDeviceParameters = new DeviceParameters[1],
      }
    };
    host.RegisterMediaStreamInfo(mjpegInfo);

    // H264 for this type is carried as RTSP over HTTP, with Sound in both extra-parameter slots.
    MediaStream_RegInfo h264InterleavedInfo = new MediaStream_RegInfo
    {
      DeviceTypeGuid = new Guid(DiscoveryDeviceTypeId),
      StreamFormat = VideoStreamFormats.H264,
      ConnectionType = NetworkConnectionTypes.StandardRtspOverHttp,
      Capabilities =
      {
        SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream,
        SupportedExtraParameters =
        new DeviceParameters[2] {DeviceParameters.Sound, DeviceParameters.Sound},
        SupportedDeviceParameters =
        new DeviceParameters[1]
      }
    };
    host.RegisterMediaStreamInfo(h264InterleavedInfo);

    MediaStream_RegInfo h264UdpInfo = new MediaStream_RegInfo
    {
      DeviceTypeGuid = new Guid(DiscoveryDeviceTypeId),
      StreamFormat = VideoStreamFormats.H264,
      ConnectionType = NetworkConnectionTypes.StandardRtspOverHttp,
      Capabilities =
      {
        SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream,
        SupportedExtraParameters =
        new DeviceParameters[2] {DeviceParameters.Sound, DeviceParameters.Sound},
        SupportedDeviceParameters =
        new DeviceParameters[1]
      }
    };
    host.RegisterMediaStreamInfo(h264UdpInfo);
  }

  /// <summary>
  /// Runs once, before the first static member access or instance creation. Dictionary.Add throws
  /// on a duplicate key, so the two GUID constants must differ.
  /// </summary>
  static MacroscopPlugin9()
  {
    ModelNames = new Dictionary<Guid, string>();
    ModelNames.Add(new Guid(DiscoveryDeviceTypeId), "SF1311H-C");
    ModelNames.Add(new Guid(FbDeviceTypeId), "FB2028-T1");

    // Each model name is registered globally as well as kept in ModelNames.
    foreach (Guid deviceTypeId in ModelNames.Keys)
    {
      DeviceTypeRegistry.RegisterModel(deviceTypeId, ModelNames[deviceTypeId]);
    }
  }

  /// <summary>
  /// A new Guid is built from the same fixed string on every read, so the value never changes
  /// between calls.
  /// </summary>
  public Guid Id { get { return new Guid("18E977BD-0B86-4B1F-916B-1D501B42B847"); } }

  public string Name { get { return BrandName; } }

  public string Vendor { get { return "Macroscop"; } }

  /// <summary>
  /// Both calls depend on ModelNames, which the static constructor has already filled before any
  /// instance method can run.
  /// </summary>
  public void Initialize(IPluginHost host)
  {
    RegisterDiscoverableDeviceType(host);
    RegisterFbDeviceType(host);
  }
}
