/*
 * Plugin entry point that registers one camera device type with the host. The static constructor
 * fills DeviceTypeNames and registers each entry with DeviceTypeRegistry when the class is first
 * used. Initialize then attaches logging and calls RegisterDevices, which looks up the model name
 * in that same dictionary, so the C_S_ID entry must already be there. RegisterDevices describes
 * the device type and supplies a factory that builds a CameraService with Ch00Stream classes. It
 * then registers H264 media stream info for the primary and extra streams.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using System.Runtime.CompilerServices;

// На базе этого класса формируется драйвер (имя, id, описание и т.д.)
// Так же для регистрации плагина в системе нужно передать/получить необходимые данные для работы системы DeviceControl
public class NessPlugin : IPlugin
{
  public const string C_S_ID = "5BB19BCD-223B-4AF9-99D6-DF11F8743598";
  public const string BrandName = "NESS";

  /// <summary>
  /// Maps device type GUIDs to model names. It is static and mutable, and the static constructor
  /// fills it.
  /// </summary>
  public static Dictionary<Guid, string> DeviceTypeNames = new Dictionary<Guid, string>();

  static NessPlugin()
  {
    DeviceTypeNames.Add(new Guid(C_S_ID), "Cameras");

    foreach (Guid guid in DeviceTypeNames.Keys)
    {
      DeviceTypeRegistry.RegisterModel(guid, DeviceTypeNames[guid]);
    }
  }

  #region Члены IPlugin

  public Guid Id
  {
    get
    {
      return new Guid("BA023E05-8472-4D99-8067-75083C30D6DD");
    }
  }

  public string Name
  {
    get
    {
      return BrandName;
    }
  }

  public string VendorName
  {
    get
    {
      return "Macroscop";
    }
  }

  public void Initialize(IPluginHost host)
  {
    // Set before RegisterDevices so the logger is already in place while registration runs.
    LogFacade.LogManager = host.GetCamerasLogManager();
    RegisterDevices(host);
  }

  #endregion

  private void RegisterDevices(IPluginHost host)
  {
    DevType_RegInfo devRegInfo = new DevType_RegInfo { DeviceTypeGuid = new Guid(C_S_ID) };
    devRegInfo.DevTypeModelName = DeviceTypeNames[devRegInfo.DeviceTypeGuid];
    devRegInfo.DevTypeBrandName = BrandName;
    devRegInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.HasAxis | DevType_Capabilities.HasZoom;

    // Передаем метод, который будет вызван при работе с потоками
    // Каждый метод должен вернуть класс потока используемый при работе драйвера с камерой
    devRegInfo.GetCameraService =
      ((conParam, subParams) =>
        {
          CameraService returnService = new CameraService(conParam, subParams);
          returnService.StreamClasses[ChannelStreamTypes.Primary] = typeof(Ch00Stream);
          // When subParams has exactly two entries, an extra stream is added using the same stream
          // class. Any other length gets only the primary stream.
          if (subParams.Length == 2)
          {
            returnService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(Ch00Stream);
          }
          return returnService;
        });

    host.RegisterDevType(devRegInfo);

    MediaStream_RegInfo lMediaRegInfo = new MediaStream_RegInfo
      {
        DeviceTypeGuid = new Guid(C_S_ID), 
        StreamFormat = Gardalor.Config.VideoStreamFormats.H264, 
        ConnectionType = NetworkConnectionTypes.Both
      };

    lMediaRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
    host.RegisterMediaStreamInfo(lMediaRegInfo);
  }
}
