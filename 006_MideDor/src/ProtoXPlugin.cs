using Gardalor;
using Gardalor.Config;
using Gardalor.CustomValueTypes;
using Gardalor.IpDevices;
using Gardalor.IpDevices.ChannelMapping;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection;
using System;
using System.Collections.Generic;

/// <summary>
/// Plugin that registers the Proto-X device type, whose detection substream and detection port come
/// from the Caldabex plugin.
/// </summary>
public class ProtoXPlugin : IPlugin
{

    #region Поля класса

    public const String ProtoXModelGuid = "74578FD5-C363-487C-998A-0B4F2F143E01";
    public const String BrandName = "Proto-X";

    /// <summary>
    /// Список моделей
    /// </summary>
    public static Dictionary<Guid, String> ModelNames;

    #endregion Поля класса

    #region Конструктор класса

    /// <summary>
    /// The static constructor runs once, before the first use of the class, so the model is already
    /// in DeviceTypeRegistry when RegisterDeviceType reads ModelNames.
    /// </summary>
    static ProtoXPlugin()
    {
        ModelNames = new Dictionary<Guid, String>();
        ModelNames.Add(new Guid(ProtoXModelGuid), "IP-(HW,H1W,TW,HD,TV,D)xxxxxx(IR)");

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
            // The plugin identifier must stay constant, because the host tells plugins apart by
            // it.
            return new Guid("2BF970AF-0FC9-45A2-A5BC-B6E3BE72D6BD");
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

    #region Методы

    /// <summary>
    /// Загрузка плагина в память.
    /// </summary>
    /// <param name="host">Объект, предоставляющий различные службы, доступные плагину для вызовов в обратном направлении.</param>
    public void Initialize(IPluginHost host)
    {
        RegisterDeviceType(host);
    }

    /// <summary>
    /// Регистрация типа устройства в реестре.
    /// </summary>
    /// <param name="pluginHost">Объект, предоставляющий различные службы, доступные плагину для вызовов в обратном направлении.</param>
    private void RegisterDeviceType(IPluginHost pluginHost)
    {
        DevType_RegInfo devType = new DevType_RegInfo();
        devType.DeviceTypeGuid = new Guid(ProtoXModelGuid);
        // The key must be the same Guid that the static constructor added, or this lookup throws
        // KeyNotFoundException.
        devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = BrandName;
        devType.Capabilities = DevType_Capabilities.HasMainSubStreams | DevType_Capabilities.HasIndependentSubStreams | DevType_Capabilities.HasDetectionSubStream;

        // The detection port descriptor is needed because the detection substream below is served
        // by the Caldabex detection class.
        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor, CaldabexPlugin.CaldabexDetectionPort };
        devType.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService cameraService = new CameraService(conParam, subParams);

            // Detection is always mapped, while the independent pair is mapped only when two
            // substream parameter sets arrive.
            cameraService.SubStreamTypes[ChannelStreamTypes.Detection] = typeof(Caldabex_6xxx_DetectionSubStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(ProtoXRtspSubStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.MainSub] = typeof(ProtoXRtspSubStream);

            // With one parameter set, only the main and main-sub streams are available; any other
            // count also leaves the independent types unmapped.
            if (subParams.Length == 2)
            {
                cameraService.SubStreamTypes[ChannelStreamTypes.Independent] = typeof(ProtoXRtspSubStream);
                cameraService.SubStreamTypes[ChannelStreamTypes.IndependentSub] = typeof(ProtoXRtspSubStream);
            }

            return cameraService;
        };

        pluginHost.RegisterDevType(devType);

        MediaStream_RegInfo ms = new MediaStream_RegInfo();
        ms.DeviceTypeGuid = new Guid(ProtoXModelGuid);
        // One registration carries the combined RTSP and MPEG4 flags, unlike Proline, which
        // registers each format separately.
        ms.StreamFormat = VideoStreamFormats.RTSP | VideoStreamFormats.MPEG4;
        ms.ConnectionType = NetworkConnectionTypes.PassiveTCP | NetworkConnectionTypes.SimpleTCP;
        // Detection must be listed here as well as in the capabilities, to match the
        // HasDetectionSubStream flag.
        ms.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Independent | ChannelStreamTypes.MainSub | ChannelStreamTypes.IndependentSub | ChannelStreamTypes.Detection;
        pluginHost.RegisterMediaStreamInfo(ms);
    }
    #endregion Методы
}
