/*
 * Registers one camera model with the plugin host. The static constructor fills ModelNames and
 * registers each entry with DeviceTypeRegistry. Initialize then sets the log manager and calls
 * RegisterDeviceType, which looks up the model name by the same GUID, supplies a camera-service
 * factory and a discovery kit, and registers three media stream formats. Every stream class the
 * factory assigns is LiveSdpSubStream, which derives its path from stream type and format.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

public class ProlinePlugin : IPlugin
{
  #region Поля класса

  /// <summary>
  /// The same GUID string is parsed for the model table, the device type and each media stream
  /// registration below.
  /// </summary>
  public const String ProlineModelGuid = "2D50F5E1-D817-46E7-BED6-61602F9D9211";
  public const String BrandName = "Proline";

  /// <summary>
  /// Список моделей
  /// </summary>
  public static Dictionary<Guid, String> ModelNames;

  #endregion Поля класса

  #region Конструктор класса

  /// <summary>
  /// Runs once, before the type is first used, so ModelNames is filled before RegisterDeviceType
  /// reads it.
  /// </summary>
  static ProlinePlugin()
  {
    ModelNames = new Dictionary<Guid, String>();
    // Dictionary.Add throws on a duplicate key, so each model GUID may be added only once.
    ModelNames.Add(new Guid(ProlineModelGuid), "PR-NC238P-IR");

    foreach (Guid item in ModelNames.Keys)
    {
      DeviceTypeRegistry.RegisterModel(item, ModelNames[item]);
    }
  }

  #endregion Конструктор класса

  #region Свойства интерфейса IPlugin

  /// <summary>
  /// Идентификатор плагина.
  /// </summary>
  public Guid Id
  {
    get
    {
      return new Guid("59870FA6-C12B-40ED-82AF-5A1FD56631AC");
    }
  }

  /// <summary>
  /// Получить наименование плагина.
  /// </summary>
  public string Name
  {
    get
    {
      return BrandName;
    }
  }

  /// <summary>
  /// Получить название разработчика плагина.
  /// </summary>
  public string VendorName
  {
    get
    {
      return "Macroscop";
    }
  }

  #endregion Свойства интерфейса IPlugin

  #region Методы пплагина
  /// <summary>
  /// Загрузка плагина в память.
  /// </summary>
  /// <param name="host">Объект, предоставляющий различные службы, доступные плагину для вызовов в обратном направлении.</param>
  public void Initialize(IPluginHost host)
  {
    // The log manager is assigned before any registration runs.
    LogFacade.LogManager = host.GetCamerasLogManager();
    RegisterDeviceType(host);
  }



  /// <summary>
  /// Регистрация типа устройства в реестре.
  /// </summary>
  /// <param name="pluginHost">Объект, предоставляющий различные службы, доступные плагину для вызовов в обратном направлении.</param>
  private void RegisterDeviceType(IPluginHost pluginHost)
  {
    DevType_RegInfo devType = new DevType_RegInfo();

    devType.DeviceTypeGuid = new Guid(ProlineModelGuid);
    // A GUID absent from ModelNames would throw KeyNotFoundException here.
    devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
    devType.DevTypeBrandName = BrandName;
    devType.Capabilities = DevType_Capabilities.SupportsSubStream | DevType_Capabilities.MultiStream;

    devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };

    // устройство может проверить себя     
    devType.GetDiscoveryKit = this.GetDiscoveryKit;

    // Called with a device's substream parameters. Primary and primary-secondary always map to
    // LiveSdpSubStream, while extra and extra-archive are mapped only when exactly two parameter
    // sets are passed, so not with one or three.
    devType.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
    {
      CameraService cameraService = new CameraService(conParam, subParams);
      cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(LiveSdpSubStream);
      cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(LiveSdpSubStream);

      if (subParams.Length == 2)
      {
        cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(LiveSdpSubStream);
        cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(LiveSdpSubStream);
      }

      return cameraService;
    };

    pluginHost.RegisterDevType(devType);

    // Three entries follow that differ only in format; each is a new object, so reassigning ms
    // leaves the one already registered unchanged.
    MediaStream_RegInfo ms = new MediaStream_RegInfo();
    ms.DeviceTypeGuid = new Guid(ProlineModelGuid);
    ms.StreamFormat = VideoStreamFormats.H264;
    ms.ConnectionType = NetworkConnectionTypes.Tcp;
    // These four stream type flags are the same four the camera-service factory can map.
    ms.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
    pluginHost.RegisterMediaStreamInfo(ms);

    ms = new MediaStream_RegInfo();
    ms.DeviceTypeGuid = new Guid(ProlineModelGuid);
    ms.StreamFormat = VideoStreamFormats.MJPEG;
    ms.ConnectionType = NetworkConnectionTypes.Tcp;
    ms.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
    pluginHost.RegisterMediaStreamInfo(ms);

    ms = new MediaStream_RegInfo();
    ms.DeviceTypeGuid = new Guid(ProlineModelGuid);
    ms.StreamFormat = VideoStreamFormats.MPEG4;
    ms.ConnectionType = NetworkConnectionTypes.Tcp;
    ms.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
    pluginHost.RegisterMediaStreamInfo(ms);
  }
  #endregion Методы

  #region Регулярные выражения для проверки устройства

  private readonly Regex manufacturerRegex = new Regex("", RegexOptions.IgnoreCase);
  /// <summary>
  /// Given to the ONVIF verifier as the model pattern and matched ignoring case.
  /// </summary>
  private readonly Regex modelRegex = new Regex("PR-NC238P-IR", RegexOptions.IgnoreCase);

  #endregion Регулярные выражения для проверки устройства

  #region Поиск устройств

  /// <summary>
  /// Получить набор инструментов для обнаружения устройства данной модели.
  /// </summary>
  /// <returns>Набор инструментов для обнаружения устройства данной модели.</returns>
  private DiscoveryKit GetDiscoveryKit()
  {
    // A new kit is built on each call, pairing an ONVIF finder with a verifier that uses the two
    // patterns above, plus fixed default credentials.
    DiscoveryKit tools = new DiscoveryKit();

    tools.AddTools(new OnvifDeviceFinder(), new OnvifDeviceVerificator(this.manufacturerRegex, this.modelRegex));
    tools.AuthInformation = new NetworkCredential("admin", "admin");

    return tools;
  }

  #endregion Поиск устройств
}
