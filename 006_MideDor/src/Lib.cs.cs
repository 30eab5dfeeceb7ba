/*
 * Registers one device type with the plugin host. The static constructor fills the model-name
 * table and registers each entry with DeviceTypeRegistry; Initialize then builds the type's
 * registration, taking its model name from that table and attaching a camera-service factory. It
 * then registers MJPEG and RTSP/RTP stream descriptions for the same type guid, each limited to
 * primary, extra and metadata streams.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;

public class IpCamDevicePlugin : IPlugin
{
  public const string IpCamDeviceTypeGuid = "4ACEA5C8-E338-4446-8215-74B1046387E3";

  public const string GreenBrandName = "Green";

  public static Dictionary<Guid, string> IpCamModelNames;

  /// <summary>
  /// Runs before the type is first used, so the table lookup in the registration method finds its
  /// entry.
  /// </summary>
  static IpCamDevicePlugin()
  {
    IpCamModelNames = new Dictionary<Guid, string>();
    IpCamModelNames.Add(new Guid(IpCamDeviceTypeGuid), "IP-Cam");

    foreach (Guid guid in IpCamModelNames.Keys)
      DeviceTypeRegistry.RegisterModel(guid, IpCamModelNames[guid]);
  }

  public Guid Id
  {
    get
    {
      return new Guid("0736D59C-083F-44D7-B855-F9C6A9A1ACEF");
    }
  }

  public string Name
  {
    get { return GreenBrandName; }
  }

  public string VendorName { get { return "Macroscop"; } }

  public void Initialize(IPluginHost host)
  {
    RegisterDevicesGreen(host);
  }

  private void RegisterDevicesGreen(IPluginHost host)
  {
    DevType_RegInfo pRegInfo = new DevType_RegInfo
    {
      DeviceTypeGuid = new Guid(IpCamDeviceTypeGuid)
    };
    // Throws KeyNotFoundException if the static constructor did not add this guid.
    pRegInfo.DevTypeModelName = IpCamModelNames[pRegInfo.DeviceTypeGuid];
    pRegInfo.DevTypeBrandName = GreenBrandName;
    pRegInfo.Capabilities =
              DevType_Capabilities.HardwareResolutionIndifferent |
              DevType_Capabilities.AutoForceTranscoding |
              DevType_Capabilities.DirectFileAccess;
    // Only the default HTTP port is listed; no PTZ port is declared for this type.
    pRegInfo.ExternalNetworkPortDescriptors =
              new List<ExternalNetworkPortDescriptor>
                                            {
                                                HttpPortDescriptors.DefaultHttpPort
                                            };
    // Called per camera: metadata goes to the detection sub-stream class and the primary stream to
    // PrimarySubStream, which also serves the extra stream only when exactly two sub-stream
    // parameter sets are given.
    pRegInfo.GetCameraService = (conParam, subParams) =>
                {
                  CameraService pCamera = new CameraService(conParam, subParams);
                  pCamera.StreamClasses[ChannelStreamTypes.Metadata] = typeof(MideDor.DevCon.AK.Detection.AK_DetectionSubStream);
                  pCamera.StreamClasses[ChannelStreamTypes.Primary] = typeof(PrimarySubStream);
                  if (subParams.Length == 2)
                    pCamera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(PrimarySubStream);
                  return pCamera;
                };
    host.RegisterDevType(pRegInfo);

    MediaStream_RegInfo pMediaStreamType = new MediaStream_RegInfo
                                                                     {
                                                                         DeviceTypeGuid = new Guid(IpCamDeviceTypeGuid),
                                                                         StreamFormat = VideoStreamFormats.Mjpeg,
                                                                         ConnectionType = NetworkConnectionTypes.Direct
                                                                     };
    // Both stream descriptions list the same three stream types and differ only in stream format.
    pMediaStreamType.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Metadata;
    host.RegisterMediaStreamInfo(pMediaStreamType);

    MediaStream_RegInfo pMediaStreamType1 = new MediaStream_RegInfo
                                                                       {
                                                                           DeviceTypeGuid = new Guid(IpCamDeviceTypeGuid),
                                                                           StreamFormat = VideoStreamFormats.RtspRtp,
                                                                           ConnectionType = NetworkConnectionTypes.Direct
                                                                       };
    pMediaStreamType1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Metadata;
    host.RegisterMediaStreamInfo(pMediaStreamType1);
  }
}
