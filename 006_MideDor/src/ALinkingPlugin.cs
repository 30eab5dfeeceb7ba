/*
 * Registers one camera device type with the plugin host. The registration covers ONVIF discovery
 * filtered by a brand-name regex, and a factory that builds a camera service with PTZ control and
 * a frame provider chosen by the first sub-stream's format. It also registers two primary-stream
 * formats, MJPEG and MPEG4. The static constructor fills the model-name table and registers each
 * model with DeviceTypeRegistry before any member is used. RegisterDeviceType later reads the
 * model name from that table by GUID.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml.Schema;
using System.Xml.Serialization;
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.Binary;
using Gardalor.Config.CameraConfig.Devices;
using Gardalor.Config.XmlCompiler;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Data.OnvifServices;
using Gardalor.IpDevices.Errors;
using Gardalor.IpDevices.Veldedor;
using Gardalor.IpDevices.Veldedor.OnvifServices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.NetworkPorts.AuxDevice;
using Gardalor.IpDevices.Onvif;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.RtspStreaming;
using Gardalor.IpDevices.StreamingCapabilities;
using Gardalor.IpDevices.Util;
using Gardalor.PacketLogging;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utilities;
using Basic;
using Basic.CommonUtil;
using Basic.Config.SettingsComparing;
using Basic.Config.SettingsComparing.Numeric;
using Basic.Config.Violations;
using Basic.Device.Discovery.Verificators;
using Basic.Device.Discovery.Verificators.Http;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Microsoft.Win32;
using ApexisPtzController = MideDor.ApexisPtzController;
using Mpeg4FrameProvider7 = MideDor.Mpeg4FrameProvider7;
using RtspStreamProvider = MideDor.MjpgReceiver;

public class ALinkingPlugin : IPlugin
{
  /// <summary>
  /// The same GUID text is repeated as literals in RegisterDeviceType and the static constructor.
  /// Every copy must stay identical, or the dictionary lookup by GUID in RegisterDeviceType throws
  /// KeyNotFoundException.
  /// </summary>
  public const string ALinkingDeviceTypeGuid = "00146E5C-A0B8-42cb-8DCB-5796D01B04D7";
  public const string BrandName = "ALinking";
  /// <summary>
  /// Filled only in the static constructor, which runs before the first member access, so the table
  /// already holds its entry when Initialize calls RegisterDeviceType.
  /// </summary>
  public static Dictionary<Guid, string> ALinkingModelNames;

  public Guid Id
  {
    get
    {
      return new Guid("571D7338-EAD0-407a-8B00-066174D79AD9");
    }
  }

  public string Name
  {
    get
    {
      return "ALinking";
    }
  }

  public string ALinkingSystemName
  {
    get
    {
      return "Macroscop";
    }
  }

  private void RegisterDeviceType(IPluginHost host)
  {
    DevType_RegInfo devType_RegInfo = new DevType_RegInfo();
    // The host gets the discovery kit through this delegate. The pattern accepts the brand written
    // in any case, with optional spaces and at most one hyphen between the two parts, so
    // "ALinking", "A-Linking" and "a - linking" all match.
    devType_RegInfo.GetDiscoveryKit = () =>
    {
      Regex regex = new Regex("A\\s*-?\\s*Linking", RegexOptions.IgnoreCase);
      return new OnvifDiscoveryKit(regex, null, null, RegexVerificationFlags.None);
    };
    devType_RegInfo.DeviceTypeGuid = new Guid("00146E5C-A0B8-42cb-8DCB-5796D01B04D7");
    devType_RegInfo.DevTypeModelName = ALinkingModelNames[devType_RegInfo.DeviceTypeGuid];
    devType_RegInfo.DevTypeBrandName = "ALinking";
    devType_RegInfo.Capabilities = DevType_Capabilities.CheckMediaConnection | DevType_Capabilities.MultiformatStreamSupport | DevType_Capabilities.None;
    devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
    {
      NetworkPortCatalog.DefaultPortDescriptor
    };
    // Factory invoked per camera. subParams must hold at least one element, because only
    // subParams[0].StreamFormat picks the Primary provider. A format other than MJPEG or MPEG4
    // leaves Primary unassigned by this delegate.
    devType_RegInfo.GetCameraService = (conParam, subParams) =>
    {
      CameraService cameraService = new CameraService(conParam, subParams);
      cameraService.PtzController = new ApexisPtzController(conParam.Address, conParam.Login, conParam.Password);
      if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
        cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof (RtspStreamProvider);
      else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
        cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof (Mpeg4FrameProvider7);
      return cameraService;
    };
    host.RegisterDevType(devType_RegInfo);
    // Two media-stream records follow for the same device type, one for each format the factory
    // handles. Both are primary-stream only and use two-element parameter arrays that hold default
    // values.
    MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo();
    mediaStream_RegInfo.DeviceTypeGuid = new Guid("00146E5C-A0B8-42cb-8DCB-5796D01B04D7");
    mediaStream_RegInfo.StreamFormat = VideoStreamFormats.MJPEG;
    mediaStream_RegInfo.ConnectionType = NetworkConnectionTypes.PrimaryStream;
    mediaStream_RegInfo.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary;
    mediaStream_RegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
    mediaStream_RegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
    host.RegisterMediaStreamInfo(mediaStream_RegInfo);
    MediaStream_RegInfo mediaStream_RegInfo1 = new MediaStream_RegInfo();
    mediaStream_RegInfo1.DeviceTypeGuid = new Guid("00146E5C-A0B8-42cb-8DCB-5796D01B04D7");
    mediaStream_RegInfo1.StreamFormat = VideoStreamFormats.MPEG4;
    mediaStream_RegInfo1.ConnectionType = NetworkConnectionTypes.PrimaryStream;
    mediaStream_RegInfo1.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary;
    mediaStream_RegInfo1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
    mediaStream_RegInfo1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
    host.RegisterMediaStreamInfo(mediaStream_RegInfo1);
  }

  public void Initialize(IPluginHost host)
  {
    // Installed before the registrations below, so the shared LogFacade is configured by the time
    // any device code from this plugin is created.
    LogFacade.LogManager = host.GetCamerasLogManager();
    this.RegisterDeviceType(host);
  }

  static ALinkingPlugin()
  {
    ALinkingPlugin.ALinkingModelNames = new Dictionary<Guid, string>();
    ALinkingPlugin.ALinkingModelNames.Add(new Guid("00146E5C-A0B8-42cb-8DCB-5796D01B04D7"), "ALC-xxxx");
    foreach (Guid key in ALinkingPlugin.ALinkingModelNames.Keys)
      DeviceTypeRegistry.RegisterModel(key, ALinkingPlugin.ALinkingModelNames[key]);
  }
}
