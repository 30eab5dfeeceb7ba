/*
 * Registers one H264-over-RTSP camera type with the plugin host. The static constructor fills the
 * model-name table and registers each model with DeviceTypeRegistry. RegisterDeviceType then reads
 * the name back by GUID. The camera-service factory routes every supported channel stream type to
 * the same stream provider class, so all channels resolve port and path from the camera's video
 * profiles.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Microsoft.Win32;

public class UbiquitiPlugin : IPlugin
{
  public const string UbiquitiDeviceTypeGuid = "5D05A5F6-32BA-4DA5-B0C0-0451C4A3843C";
  public const string BrandName = "Ubiquiti";
  /// <summary>
  /// Populated only in the static constructor; the GUID literals used there and in
  /// RegisterDeviceType must match the constant.
  /// </summary>
  public static Dictionary<Guid, string> UbiquitiModelNames;

  public Guid Id
  {
    get
    {
      return new Guid("C9296CA0-4B9C-4091-867F-FE0FC1C1AB90");
    }
  }

  public string Name
  {
    get
    {
      return "Ubiquiti";
    }
  }

  public string UbiquitiSystemName
  {
    get
    {
      return "Macroscop";
    }
  }

  private void RegisterDeviceType(IPluginHost host)
  {
    DevType_RegInfo devType_RegInfo = new DevType_RegInfo();
    devType_RegInfo.DeviceTypeGuid = new Guid("5D05A5F6-32BA-4DA5-B0C0-0451C4A3843C");
    devType_RegInfo.DevTypeModelName = UbiquitiModelNames[devType_RegInfo.DeviceTypeGuid];
    devType_RegInfo.DevTypeBrandName = "Ubiquiti";
    devType_RegInfo.Capabilities = DevType_Capabilities.CheckMediaConnection | DevType_Capabilities.HasMediaStreams | DevType_Capabilities.PTZ;
    devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
    {
      NetworkPortCatalog.DefaultPortDescriptor
    };
    // Primary and PrimarySecondary are always mapped. The two extra stream types are mapped only
    // when exactly two sub-stream parameter sets are passed, so a camera configured with one set
    // exposes no extra stream.
    devType_RegInfo.GetCameraService = (conParam, subParams) =>
    {
      CameraService cameraService = new CameraService(conParam, subParams);
      cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof (UbiquitiStreamProvider);
      cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof (UbiquitiStreamProvider);
      if (subParams.Length == 2)
      {
        cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof (UbiquitiStreamProvider);
        cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof (UbiquitiStreamProvider);
      }
      return cameraService;
    };
    host.RegisterDevType(devType_RegInfo);
    // A single record declares H264 over RTSP for all four channel stream types the factory can
    // map. Both parameter arrays have two elements.
    MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo();
    mediaStream_RegInfo.DeviceTypeGuid = new Guid("5D05A5F6-32BA-4DA5-B0C0-0451C4A3843C");
    mediaStream_RegInfo.StreamFormat = VideoStreamFormats.H264;
    mediaStream_RegInfo.ConnectionType = NetworkConnectionTypes.Rtsp;
    mediaStream_RegInfo.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream | Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary | Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream;
    mediaStream_RegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2]
    {
      DeviceParameters.None,
      DeviceParameters.None
    };
    mediaStream_RegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
    host.RegisterMediaStreamInfo(mediaStream_RegInfo);
  }

  public void Initialize(IPluginHost host)
  {
    this.RegisterDeviceType(host);
  }

  static UbiquitiPlugin()
  {
    UbiquitiPlugin.UbiquitiModelNames = new Dictionary<Guid, string>();
    UbiquitiPlugin.UbiquitiModelNames.Add(new Guid("5D05A5F6-32BA-4DA5-B0C0-0451C4A3843C"), "airCam (Bullet, Dome, Mini)");
    foreach (Guid key in UbiquitiPlugin.UbiquitiModelNames.Keys)
      DeviceTypeRegistry.RegisterModel(key, UbiquitiPlugin.UbiquitiModelNames[key]);
  }
}
