/*
 * Registers one camera device type under a fixed GUID with the plug-in host. The static
 * constructor fills the model-name table and registers each model, then Initialize calls
 * RegisterDeviceTypes, which looks up the model name and passes it to CreateDevTypeRegInfo. That
 * method builds the device-type record, attaches a factory that maps stream types to sub-stream
 * classes, and registers the record. It then registers three RTSP media-stream descriptions
 * (MJPEG, H.264 and H.265) for the same GUID. Because CreateDevTypeRegInfo is public and static,
 * it can register other GUIDs and names with the same settings.
 */
using System;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using System.Net.Sockets;
using Gardalor.IpDevices;
using System.Collections.Generic;
using MideDor.DevCon.AK.Detection;


public class AkTechnologyPlugin : Gardalor.IPlugin
{
  public const string AkDeviceTypeGuidText = "D827694F-8627-4E47-BBC6-CA668BF7A151";
  public const string BrandName =            "AK Technology"; // только так!!!!

  /// <summary>
  /// Keyed by device-type GUID and filled once in the static constructor, which runs before any
  /// instance exists, so RegisterDeviceTypes finds the entry for AkDeviceTypeGuidText; a GUID that
  /// was never added would make the indexer throw KeyNotFoundException.
  /// </summary>
  public static Dictionary<Guid, string> AkModelNames;

  // All the streams the camera service maps: the camera's motion detection, the main and the alternative stream's video
  // and sound.
  private const ChannelStreamTypes AllStreams = ChannelStreamTypes.MdStream | ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary
    | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream;

  private void RegisterDeviceTypes(Gardalor.IPluginHost host)
  {
    Guid          deviceTypeGuid=new Guid(AkDeviceTypeGuidText);
    CreateDevTypeRegInfo(host, deviceTypeGuid, BrandName, AkModelNames[deviceTypeGuid]);
  }

  public static DevType_RegInfo CreateDevTypeRegInfo(Gardalor.IPluginHost host, Guid deviceTypeGuid, string brandName, string modelName, bool withContacts = false)
  {
    var regInfo = new DevType_RegInfo
    {
      DeviceTypeGuid = deviceTypeGuid,
      DevTypeBrandName = brandName,
      DevTypeModelName = modelName
    };

    // Every device type registered here gets V1 and DcPower. Contacts is added only when
    // withContacts is true, and RegisterDeviceTypes never passes it.
    regInfo.Capabilities = DevType_Capabilities.V1 | Gardalor.IpDevices.Registration.DevType_Capabilities.DcPower;

    if (withContacts)
      regInfo.Capabilities |= DevType_Capabilities.Contacts;

    regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };

    // The factory builds a new CameraService on each call and fills its SubStreamTypes table.
    // Motion detection gets AK_DetectionSubStream, and both primary stream types share
    // AkSubStream, which picks path /0 for the main stream and /1 for any other stream type.
    regInfo.GetCameraService = (Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams) =>
    {
      var cameraService = new CameraService(conParam, subParams);
      cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(AK_DetectionSubStream);
      cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(AkSubStream);
      cameraService.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(AkSubStream);

      // As with the Caldabex plug-in, Short and Medium are mapped only when exactly two sub-stream
      // parameters are passed.
      if (subParams.Length == 2)
      {
        cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(AkSubStream);
        cameraService.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(AkSubStream);
      }

      return cameraService;

    };
    // The device type is registered before its media-stream descriptions, and each of those
    // descriptions carries the same deviceTypeGuid.
    host.RegisterDevType(regInfo);

    MediaStream_RegInfo mI = new MediaStream_RegInfo
    {
      DeviceTypeGuid = deviceTypeGuid,
      StreamFormat = VideoStreamFormats.MJpeg,
      ConnectionType = NetworkConnectionTypes.Rtsp
    };
    // All three descriptions offer the same AllStreams set; only StreamFormat differs between
    // them.
    mI.Capabilities.SupportedStreamTypes = AllStreams;


    host.RegisterMediaStreamInfo(mI);



     mI = new MediaStream_RegInfo
    {
      DeviceTypeGuid = deviceTypeGuid,
      StreamFormat = VideoStreamFormats.H264,
      ConnectionType = NetworkConnectionTypes.Rtsp
    };
    mI.Capabilities.SupportedStreamTypes = AllStreams;

    host.RegisterMediaStreamInfo(mI);


    mI = new MediaStream_RegInfo
    {
      DeviceTypeGuid = deviceTypeGuid,
      StreamFormat = VideoStreamFormats.H265,
      ConnectionType = NetworkConnectionTypes.Rtsp
    };
    mI.Capabilities.SupportedStreamTypes = AllStreams;

    host.RegisterMediaStreamInfo(mI);

    return regInfo;
  }


  static AkTechnologyPlugin()
  {
    AkModelNames = new Dictionary<Guid, string>();
    AkModelNames.Add(new Guid(AkDeviceTypeGuidText), "AK-series ");

    foreach (Guid dtId in AkModelNames.Keys)
      DeviceTypeRegistry.RegisterModel(dtId, AkModelNames[dtId]);
  }

  /// <summary>
  /// A new Guid is parsed on each access, but the value is always the same.
  /// </summary>
  public Guid Id
  { get { return new Guid("1EF7EDDD-FA46-4CE2-A1D3-0146E1EE942E"); } }

  public string Name
  { get { return BrandName; } }

  public string Vendor
  { get { return "Macroscop"; } }

  public void Initialize(Gardalor.IPluginHost host)
  {
    RegisterDeviceTypes(host);
  }
}
