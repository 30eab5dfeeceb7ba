/*
 * Registers one camera device type with the host under DeviceTypeGuidText and BrandName. The
 * static constructor fills the model-name table, creates the TCP port descriptor for alarms and
 * registers each model. Initialize then installs the host's camera log manager and calls
 * RegisterDeviceTypes. That method builds the device-type record with a discovery kit, two network
 * ports and a factory that maps detection, visual and thermal streams to sub-stream classes. It
 * registers the record and then registers a single H.264 RTSP streaming description that covers
 * all stream types.
 */
using System;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using System.Net.Sockets;
using Gardalor.IpDevices;
using MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection;
using System.Collections.Generic;

public class MacroscopCaldabexPlugin : Gardalor.IPlugin
{
  public const string            DeviceTypeGuidText =
                                  "AD42B1E2-346E-45FF-96CF-312857F679CF";
  public const string            BrandName =
                                  "Alert";

  public static Dictionary<Guid, string>                            MacroscopModelNames;

  /// <summary>
  ///  Порт присылающий тревоги
  /// </summary>
  public static ExternalNetworkPortDescriptor CaldabexDetectionPort;

  static MacroscopCaldabexPlugin()
  {
    MacroscopModelNames = new Dictionary<Guid, string>();
    MacroscopModelNames.Add(new Guid(DeviceTypeGuidText), "APD-xxxx IPC");

    // 34567 is passed as both numeric arguments over TCP. This descriptor is later listed next to
    // the default port in the device type's port list.
    CaldabexDetectionPort = new ExternalNetworkPortDescriptor(34567, 34567, "Caldabex6xxxDetectionPortName", "Caldabex6xxxDetection", NetworkPortType.Tcp, ProtocolType.Tcp);

    foreach (Guid dtId in MacroscopModelNames.Keys)
      DeviceTypeRegistry.RegisterModel(dtId, MacroscopModelNames[dtId]);
  }

  public Guid Id
  { get { return new Guid("134EAD42-3EE3-49D9-8F16-C0F1FC661F89"); } }

  public string Name
  { get { return BrandName; } }

  public string Vendor
  { get { return "Macroscop"; } }

  public void Initialize(Gardalor.IPluginHost host)
  {
    // The log manager is assigned before registration, so it is already set by the time the host
    // can reach the camera-service factory registered below.
    LogFacade.LogManager = host.GetCamerasLogManager();

    RegisterDeviceTypes(host);
  }

  private void RegisterDeviceTypes(Gardalor.IPluginHost host)
  {
    var regInfo = new DevType_RegInfo
    {
      DeviceTypeGuid = new Guid(DeviceTypeGuidText),
      GetDiscoveryKit =
        () =>
        {
          // Each call returns a new DiscoveryKit that carries fixed credentials.
          return new Gardalor.IpDevices.Discovery.DiscoveryKit() { AuthInformation = new System.Net.NetworkCredential("admin", "") };
        }
    };
    // The lookup key is the same GUID text that the static constructor added, so the indexer finds
    // it; a GUID missing from the table would throw KeyNotFoundException.
    regInfo.DevTypeModelName = MacroscopModelNames[regInfo.DeviceTypeGuid];
    regInfo.DevTypeBrandName = BrandName;

    regInfo.Capabilities = DevType_Capabilities.Audio | DevType_Capabilities.MultiStreams;
    regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor, CaldabexDetectionPort };

    regInfo.GetCameraService =
      (Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams) =>
      {
        var cameraService = new CameraService(conParam, subParams);
        cameraService.SubStreamTypes[ChannelStreamTypes.Detection] = typeof(Caldabex_6xxx_DetectionSubStream);
        cameraService.SubStreamTypes[ChannelStreamTypes.Visual] = typeof(CaldabexSubStream);
        cameraService.SubStreamTypes[ChannelStreamTypes.Thermal] = typeof(CaldabexSubStream);

        // Short and Medium are mapped only when exactly two sub-stream parameters arrive; with any
        // other count no class is set for them here, and a null array throws
        // NullReferenceException at this line.
        if (subParams.Length == 2)
        {
          cameraService.SubStreamTypes[ChannelStreamTypes.Short] = typeof(CaldabexSubStream);
          cameraService.SubStreamTypes[ChannelStreamTypes.Medium] = typeof(CaldabexSubStream);
        }

        return cameraService;
      };

    host.RegisterDevType(regInfo);


    // -----------------------------------------------
    // регистрация потоков

    MediaStream_RegInfo mI = new MediaStream_RegInfo
    {
      DeviceTypeGuid = new Guid(DeviceTypeGuidText),
      StreamFormat = VideoStreamFormats.H264,
      ConnectionType = NetworkConnectionTypes.RtspStreaming
    };
    // One description, H.264 only, covers every stream type through RtspStreaming.
    mI.Capabilities.SupportedStreamTypes = ChannelStreamTypes.All;
    host.RegisterMediaStreamInfo(mI);
  }
}
