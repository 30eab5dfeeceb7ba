/*
 * Registers three camera models with the plugin host. A static constructor fills the shared
 * model-name table and enters each name in DeviceTypeRegistry. Initialize then sets the logger and
 * calls one registration method per model. Each method first registers a device type, whose
 * GetCameraService delegate later builds a CameraService and maps stream types to provider
 * classes. It then registers that model's video formats under the same type guid. Two models
 * stream through SavStreamProvider, directly or through the CiscoRtspStreamProvider alias, and one
 * through SessionStreamProvider, which logs in to the camera before opening its stream.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using CiscoRtspStreamProvider = SavStreamProvider;

/// <summary>
/// Класс, описывающий плагин.
/// </summary>
public class CiscoCameraPlugin : Gardalor.IPlugin
{
    /// <summary>
    /// Guid камеры CIVS-IPC-xxxxx.
    /// </summary>
    public const string CivsIpcXxxxxTypeGuid = "A79A3CED-8AC6-487B-A193-0AEFC29CC02A";

    /// <summary>
    /// Guid камеры CIVS-IPC-3421V.
    /// </summary>
    public const string Civs3421VTypeGuid = "E4F9E6DD-0F2F-49CB-ACA6-DE763F7D7035";

    /// <summary>
    /// Guid камеры CIVS-IPC-2935.
    /// </summary>
    public const string Civs2935TypeGuid = "B576AEE7-689E-4699-8D6F-2ECB1380106E";

    /// <summary>
    /// Название производителя камер.
    /// </summary>
    public const string BrandName = "Cisco";

    /// <summary>
    /// Справочник имен моделей камер.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// Регистрирует профиль камеры CIVS-IPC-2935.
    /// </summary>
    /// <param name="host"></param>
    void RegisterCivs2935(Gardalor.IPluginHost host)
    {
        // Описываем тип устройства.
        var devType = new Gardalor.IpDevices.Registration.DevType_RegInfo
        {
            // уникальный идентификатор
            DeviceTypeGuid = new Guid(Civs2935TypeGuid),
            // имя модели камеры
            DevTypeModelName = ModelNames[new Guid(Civs2935TypeGuid)],
            // имя производителя
            DevTypeBrandName = BrandName,
            // возможности камеры
            Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.ExternalNetworkPorts | Gardalor.IpDevices.Registration.DevType_Capabilities.Ptz | Gardalor.IpDevices.Registration.DevType_Capabilities.Sound | Gardalor.IpDevices.Registration.DevType_Capabilities.Video,
            // требуемые сетевые порты
            ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
                  { NetworkPortCatalog.DefaultPortDescriptor },
            // Регистрируем делегат, который будет отвечать за запуск сервиса для камеры.
            GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
            {
                // The delegate body runs only when the host invokes it, not when the device type
                // is registered, and a null subParams would throw at the Length check below. This
                // is the only model that gets a PtzController, matching the Ptz capability flag
                // that only this method sets. The controller is built from the connection's
                // address, login and password.
                var cameraService = new CameraService(conParam, subParams);
                // управление PTZ
                cameraService.PtzController = new MideDor.CgiPtzController4(conParam.Address, conParam.Login, conParam.Password);
                // регистрируем потоки
                cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(CiscoRtspStreamProvider);
                // The extra stream is mapped only when exactly two substream parameter sets
                // arrive. For example, subParams of length 1, or any count other than 2, leaves
                // Primary as the only mapped slot.
                if (subParams.Length == 2) { cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(CiscoRtspStreamProvider); }
                return cameraService;
            }
        };
        // Регистрируем тип устройства.
        host.RegisterDevType(devType);

        // Регистрируем конкретные видеопотоки для данной камеры.
        // Поток h264 без звука.
        var h264Stream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Civs2935TypeGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.ClrReceiver,
            Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream }
        };
        // All three formats of this model use the ClrReceiver connection type, while the other two
        // models use Accessible. Each format covers Primary and ExtraStream, the two slots the
        // delegate can map.
        host.RegisterMediaStreamInfo(h264Stream);

        // Поток JPEG без звука.
        var mjpegStream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Civs2935TypeGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.ClrReceiver,
            Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream }
        };
        // Each format record repeats the type guid registered above, with its own StreamFormat
        // value.
        host.RegisterMediaStreamInfo(mjpegStream);

        // Поток MPEG4 без звука.
        var mpeg4Stream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Civs2935TypeGuid),
            StreamFormat = VideoStreamFormats.Mpeg4,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.ClrReceiver,
            Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream }
        };
        host.RegisterMediaStreamInfo(mpeg4Stream);
    }

    /// <summary>
    /// Регистрирует профиль камеры CIVS-IPC-3421V.
    /// </summary>
    /// <param name="host"></param>
    void RegisterCivs3421V(Gardalor.IPluginHost host)
    {
        // Описываем тип устройства.
        var devType = new Gardalor.IpDevices.Registration.DevType_RegInfo
        {
            // уникальный идентификатор
            DeviceTypeGuid = new Guid(Civs3421VTypeGuid),
            // имя модели камеры
            DevTypeModelName = ModelNames[new Guid(Civs3421VTypeGuid)],
            // имя производителя
            DevTypeBrandName = BrandName,
            // требуемые сетевые порты
            ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
                  { NetworkPortCatalog.DefaultPortDescriptor },
            // возможности камеры
            Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.ExternalNetworkPorts | Gardalor.IpDevices.Registration.DevType_Capabilities.Sound | Gardalor.IpDevices.Registration.DevType_Capabilities.Video,
            // Регистрируем делегат, который будет отвечать за запуск сервиса для камеры.
            GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
            {
                // Both slots use SessionStreamProvider, which posts a login and puts the returned
                // session id into its stream path. No PTZ controller is set, matching the absent
                // Ptz flag.
                var cameraService = new CameraService(conParam, subParams);
                cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(SessionStreamProvider);
                // As for the other models, ExtraStream gets a provider only for exactly two
                // substream parameter sets.
                if (subParams.Length == 2) { cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(SessionStreamProvider); }
                return cameraService;
            }
        };
        // Регистрируем тип устройства.
        host.RegisterDevType(devType);

        // Регистрируем конкретные видеопотоки для данной камеры.
        // Поток JPEG без звука.
        var mjpegStream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Civs3421VTypeGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Accessible,
            Capabilities = { SupportedStreamTypes = ChannelStreamTypes.ExtraStream }
        };
        // MJPEG is offered only for ExtraStream here, so H264 is the one format a primary channel
        // of this model can use.
        host.RegisterMediaStreamInfo(mjpegStream);

        // Поток h264 без звука.
        var h264Stream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Civs3421VTypeGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Accessible,
            Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream }
        };
        // H264 covers both slots, so it is the only format shared by the primary and extra streams
        // of this model.
        host.RegisterMediaStreamInfo(h264Stream);
    }

    /// <summary>
    /// Регистрирует профиль камеры CIVS-IPC-xxxxx.
    /// </summary>
    /// <param name="host"></param>
    void RegisterCivsIpcXxxxx(Gardalor.IPluginHost host)
    {
        // Описываем тип устройства.
        var devType = new Gardalor.IpDevices.Registration.DevType_RegInfo
        {
            // уникальный идентификатор
            DeviceTypeGuid = new Guid(CivsIpcXxxxxTypeGuid),
            // имя модели камеры
            DevTypeModelName = ModelNames[new Guid(CivsIpcXxxxxTypeGuid)],
            // имя производителя
            DevTypeBrandName = BrandName,
            // требуемые сетевые порты
            ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
                  { NetworkPortCatalog.DefaultPortDescriptor },
            // возможности камеры
            Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.ExternalNetworkPorts | Gardalor.IpDevices.Registration.DevType_Capabilities.Sound | Gardalor.IpDevices.Registration.DevType_Capabilities.Video,
            // Регистрируем делегат, который будет отвечать за запуск сервиса для камеры.
            GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
            {
                var cameraService = new CameraService(conParam, subParams);
                // Primary and PrimarySecondary are always mapped. All slots use the same provider
                // class, which picks its RTSP path from format, stream type and sound setting.
                cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(SavStreamProvider);
                cameraService.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(SavStreamProvider);
                if (subParams.Length == 2)
                {
                    // ExtraStream and ExtraArchiveStream are set together, so with one substream
                    // parameter set neither slot exists.
                    cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(SavStreamProvider);
                    cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(SavStreamProvider);
                }
                return cameraService;
            }
        };
        // Регистрируем тип устройства.
        host.RegisterDevType(devType);

        // Регистрируем конкретные видеопотоки для данной камеры.
        // Поток JPEG.
        var mjpegStream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(CivsIpcXxxxxTypeGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Accessible,
            Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream }
        };
        // Every format of this model lists all four stream types the delegate can map, so MJPEG,
        // MPEG4 or H264 may serve any slot.
        host.RegisterMediaStreamInfo(mjpegStream);

        // Поток MPEG4.
        var mpeg4Stream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(CivsIpcXxxxxTypeGuid),
            StreamFormat = VideoStreamFormats.Mpeg4,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Accessible,
            Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream }
        };
        host.RegisterMediaStreamInfo(mpeg4Stream);

        // Поток h264.
        var h264Stream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(CivsIpcXxxxxTypeGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Accessible,
            Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream }
        };
        host.RegisterMediaStreamInfo(h264Stream);
    }

    #region Static constructor
    /// <summary>
    /// Статический конструктор класса.
    /// </summary>
    static CiscoCameraPlugin()
    {
        // The table is built here, before any instance method runs, because each registration
        // method looks its model name up by guid. A guid missing from the table would throw
        // KeyNotFoundException there, and Add throws on a duplicate, so the three constants must
        // stay distinct.
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(CivsIpcXxxxxTypeGuid), "CIVS-IPC-xxxxx");
        ModelNames.Add(new Guid(Civs3421VTypeGuid), "CIVS-IPC-3421V");
        ModelNames.Add(new Guid(Civs2935TypeGuid), "CIVS-IPC-2935");
        // Each model is also entered in DeviceTypeRegistry under the same guid and name. This
        // happens once per process, when the class is first used.
        foreach (var guid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }
    #endregion

    #region IPLugin impl
    /// <summary>
    /// Уникальный идентификатор плагина.
    /// </summary>
    public Guid Id { get { return new Guid(@"43656BB4-3459-4E6C-A377-1390A137117D"); } }

    /// <summary>
    /// Имя плагина.
    /// </summary>
    public string Name { get { return BrandName; } }

    /// <summary>
    /// Поставщик плагина.
    /// </summary>
    public string Provider { get { return "Macroscop"; } }

    /// <summary>
    /// Метод активации плагина.
    /// </summary>
    /// <param name="host"></param>
    public void Initialize(Gardalor.IPluginHost host)
    {
        // Сохраняем ссылку на логгер.
        LogFacade.LogManager = host.GetCamerasLogManager();

        // The logger is set above before any of these calls. Each call registers one model's
        // device type followed by its formats.
        RegisterCivs3421V(host);
        RegisterCivs2935(host);
        RegisterCivsIpcXxxxx(host);
    }
    #endregion
}
