/*
 * Registers one RTSP/RTP device type with the plugin host, backed by AddressRtspFrameProvider. The
 * static constructor fills DeviceTypes and registers the model name for each entry. Initialize
 * then installs the host's camera log manager and registers the device type with its camera
 * factory. It follows this with four media stream descriptions for JPEG, H264, H265 and MPEG4 that
 * all offer the same stream types. The device type GUID text is repeated as a literal at each
 * registration, so changing it means changing every copy.
 */
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using System;
using System.Collections.Generic;

public class RtspRtpPlugin : IPlugin
{
  public const string DeviceTypeGuidText = "3C3CB287-3365-452c-ACF3-9758CECABF4B";

  public const string DeviceTypeName = "RTSP/RTP device";

  /// <summary>
  /// Maps device type GUIDs to model names; RegisterDeviceType looks up its name here, which throws
  /// if the entry added by the static constructor is removed.
  /// </summary>
  public static Dictionary<Guid, string> DeviceTypes;

  static RtspRtpPlugin()
  {
    RtspRtpPlugin.DeviceTypes = new Dictionary<Guid, string>();
    RtspRtpPlugin.DeviceTypes.Add(new Guid("3C3CB287-3365-452c-ACF3-9758CECABF4B"), "RTSP/RTP device");
    foreach (Guid key in RtspRtpPlugin.DeviceTypes.Keys)
      DeviceTypeRegistry.RegisterModel(key, RtspRtpPlugin.DeviceTypes[key]);
  }

  public Guid Id
  {
    get
    {
      return new Guid("0F7B2E74-81D8-4619-B520-7E87E7B299CB");
    }
  }

  public string Name
  {
    get
    {
      return "RTSP/RTP device";
    }
  }

  public string BrandName
  {
    get
    {
      return "LtvGorizont";
    }
  }

  public void Initialize(IPluginHost host)
  {
      // Set first, so the log facade is in place before the device type and stream infos are
      // registered.
      LogFacade.LogManager = host.GetCamerasLogManager();
    this.RegisterDeviceType(host);
  }

  private void RegisterDeviceType(IPluginHost host)
  {
    DevType_RegInfo ri = new DevType_RegInfo();
    ri.DeviceTypeGuid = new Guid("3C3CB287-3365-452c-ACF3-9758CECABF4B");
    ri.DevTypeModelName = RtspRtpPlugin.DeviceTypes[ri.DeviceTypeGuid];
    // The brand field receives the device type name, not the BrandName property value.
    ri.DevTypeBrandName = "RTSP/RTP device";
    ri.Capabilities = DevType_Capabilities.PTZ | DevType_Capabilities.VSThroughTRSUp;
    // The factory maps the primary, primary-secondary and RTSP_T_UDP stream slots to the same
    // provider; only when exactly two sub-stream parameter sets are passed does it also map the
    // extra and extra archive slots. Reassigning RTSP_T_UDP there stores the same type again.
    ri.GetCameraService = (GetCameraServiceDelegate) ((conParam, subParams) =>
        {
            CameraService producer = new CameraService(conParam, subParams);
          producer.StreamClasses[ChannelStreamTypes.Primary] = typeof (AddressRtspFrameProvider);
          producer.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof (AddressRtspFrameProvider);
          producer.StreamClasses[ChannelStreamTypes.RTSP_T_UDP] = typeof (AddressRtspFrameProvider);
          if (subParams.Length == 2)
          {
            producer.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof (AddressRtspFrameProvider);
            producer.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof (AddressRtspFrameProvider);
            producer.StreamClasses[ChannelStreamTypes.RTSP_T_UDP] = typeof (AddressRtspFrameProvider);
          }
          return producer;
        });
      host.RegisterDevType(ri);
      MediaStream_RegInfo mediaInfo = new MediaStream_RegInfo();
      mediaInfo.DeviceTypeGuid = new Guid("3C3CB287-3365-452c-ACF3-9758CECABF4B");
      mediaInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.JPEG;
      mediaInfo.ConnectionType = NetworkConnectionTypes.IP;
      mediaInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.All | ChannelStreamTypes.PrimarySecondary;
      host.RegisterMediaStreamInfo(mediaInfo);
      // The nested initializer Capabilities = { ... } sets SupportedStreamTypes on the
      // Capabilities object the constructor already created, just as the JPEG registration above
      // does with a plain assignment.
      MediaStream_RegInfo ms1 = new MediaStream_RegInfo()
      {
          DeviceTypeGuid = new Guid("3C3CB287-3365-452c-ACF3-9758CECABF4B"),
          StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
          ConnectionType = NetworkConnectionTypes.IP,
          Capabilities = {
        SupportedStreamTypes = (ChannelStreamTypes.All | ChannelStreamTypes.PrimarySecondary)
      }
      };
      host.RegisterMediaStreamInfo(ms1);
      MediaStream_RegInfo ms2 = new MediaStream_RegInfo()
      {
          DeviceTypeGuid = new Guid("3C3CB287-3365-452c-ACF3-9758CECABF4B"),
          StreamFormat = Gardalor.Config.VideoStreamFormats.H265,
          ConnectionType = NetworkConnectionTypes.IP,
          Capabilities = {
        SupportedStreamTypes = (ChannelStreamTypes.All | ChannelStreamTypes.PrimarySecondary)
      }
      };
      host.RegisterMediaStreamInfo(ms2);
      MediaStream_RegInfo msi = new MediaStream_RegInfo()
      {
          DeviceTypeGuid = new Guid("3C3CB287-3365-452c-ACF3-9758CECABF4B"),
          StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4,
          ConnectionType = NetworkConnectionTypes.IP,
          Capabilities = {
        SupportedStreamTypes = (ChannelStreamTypes.All | ChannelStreamTypes.PrimarySecondary)
      }
      };
      host.RegisterMediaStreamInfo(msi);
  }
}
