/*
 * Registers one 3S camera device type with the plugin host. The static constructor fills
 * ModelNamesByGuid with a single model name keyed by the device type GUID and registers it in
 * DeviceTypeRegistry, so the lookup made later during registration finds it. Initialize first
 * hands the host's log manager to LogFacade. It then registers the device type with an ONVIF
 * discovery kit, fixed capabilities, the default network port and a factory that builds a
 * CameraService per connection, followed by one MJPEG and one H.264 media stream description.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.Config;
using System.Text.RegularExpressions;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon._3S.IO;

public class ThreeSDevicePlugin : IPlugin 
{
  #region CONSTS
  public const string DeviceTypeGuidText = "4C2C3083-21D9-4F32-AE8E-42903EA64241";
  public const string BrandName          = "3S";
  #endregion

  #region PROPERTIES

  /// <summary>
  /// A new Guid is parsed from the same text on every read, so the value never changes.
  /// </summary>
  public Guid Id{
    get { return new Guid("936FD1DC-2850-45FE-9488-2A2A99EE4633"); }
  }

  public string Name {
    get { return BrandName; }
  }

  public string VendorName {
    get { return "Macroscop"; }
  }

  #endregion                      

  #region METHODS

  public static Dictionary<Guid, string> ModelNamesByGuid;

  static ThreeSDevicePlugin() {
    ModelNamesByGuid = new Dictionary<Guid, string>();
    ModelNamesByGuid.Add(new Guid(DeviceTypeGuidText), "N10xx");
    // Runs once, when the type is first used, and registers every entry of the dictionary, which
    // is one model here.
    foreach (Guid guid in ModelNamesByGuid.Keys) { DeviceTypeRegistry.RegisterModel(guid, ModelNamesByGuid[guid]); }
  }    

  public void Initialize(IPluginHost host) {
    LogFacade.LogManager = host.GetCamerasLogManager();
    RegisterDevcamDevTypes(host);
  }

  /// <summary>
  /// Регистрация Plugin-а
  /// </summary>
  private void RegisterDevcamDevTypes(IPluginHost t_Host) {
    DevType_RegInfo devType_RegInfo = new DevType_RegInfo();
    devType_RegInfo.DeviceTypeGuid    = new Guid  (DeviceTypeGuidText);
    // The kit is built anew on each call of the delegate. The first pattern matches the brand "3S"
    // in any case. The second matches model names such as "N1031", "N 1031" or "N-1031".
    devType_RegInfo.GetDiscoveryKit   = () => new OnvifDiscoveryKit(
                                          new Regex("3[Ss]", RegexOptions.IgnoreCase),
                                          new Regex("N[\\s-]?10\\d\\d", RegexOptions.IgnoreCase),
                                          new NetworkCredential("root", "root"),
                                          default(RegexVerificationFlags));
    // This lookup depends on the static constructor having added this GUID, and a missing key
    // would throw KeyNotFoundException.
    devType_RegInfo.DevTypeModelName  =           ModelNamesByGuid[devType_RegInfo.DeviceTypeGuid];
    devType_RegInfo.DevTypeBrandName  =           BrandName;
    devType_RegInfo.Capabilities      = (DevType_Capabilities)81925L;
    devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };
    // The IO stream always uses ThreeS_IOSubStream. The primary, primary-secondary and
    // motion-detection sources follow the format of the first sub-parameter, so subParams needs at
    // least one element, and a format other than MJPEG or H.264 leaves those entries unset.
    devType_RegInfo.GetCameraService = (conParam, subParams) => {
      var nwCameraService = new CameraService(conParam, subParams) { AlarmSource = new RelayOutputController2(conParam) };
          nwCameraService.StreamClasses[ChannelStreamTypes.IO] = typeof(ThreeS_IOSubStream);
          if (subParams[0].StreamFormat==VideoStreamFormats.MJPEG) {
            nwCameraService.StreamClasses[ChannelStreamTypes.Primary  ] = typeof(MjpegStreamSource);
            nwCameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary ] = typeof(MjpegStreamSource);
            nwCameraService.StreamClasses[ChannelStreamTypes.MdStream ] = typeof(MjpegStreamSource);
          } else if (subParams[0].StreamFormat==VideoStreamFormats.H264) {
            nwCameraService.StreamClasses[ChannelStreamTypes.Primary  ] = typeof(H264MotionStreamSource);
            nwCameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary ] = typeof(H264MotionStreamSource);
            nwCameraService.StreamClasses[ChannelStreamTypes.MdStream ] = typeof(H264MotionStreamSource);
          }
          // Extra and extra-archive streams are set only when there are exactly two
          // sub-parameters, e.g. three sub-parameters assign neither.
          if (subParams.Length==2) {
            if (subParams[1].StreamFormat==VideoStreamFormats.MJPEG) {
              nwCameraService.StreamClasses[ChannelStreamTypes.ExtraStream ] = typeof(MjpegStreamSource);
              nwCameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(MjpegStreamSource);
            } else if (subParams[1].StreamFormat==VideoStreamFormats.H264) {
              nwCameraService.StreamClasses[ChannelStreamTypes.ExtraStream ] = typeof(H264MotionStreamSource);
              nwCameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(H264MotionStreamSource);
            }
          }
      return nwCameraService;
    };
    t_Host.RegisterDevType(devType_RegInfo);

    // Both stream descriptions declare the same supported stream types, IO included, over the same
    // connection type, and differ only in video format.
    MediaStream_RegInfo MJPEGStream = new MediaStream_RegInfo()
    { DeviceTypeGuid = new Guid(DeviceTypeGuidText), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.StandardRtspOverHttp };
    MJPEGStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.MdStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.IO;
    MediaStream_RegInfo mjpegM = MJPEGStream;
    t_Host.RegisterMediaStreamInfo(mjpegM);
    MediaStream_RegInfo primary_H264 = new MediaStream_RegInfo()
    { DeviceTypeGuid = new Guid(DeviceTypeGuidText), StreamFormat = VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.StandardRtspOverHttp };
    primary_H264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.MdStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.IO;
    MediaStream_RegInfo h264Modality = primary_H264;
    t_Host.RegisterMediaStreamInfo(h264Modality);
  }
  #endregion
}
