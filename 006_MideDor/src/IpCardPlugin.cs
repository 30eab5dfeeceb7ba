/*
 * Plugin that registers one device type under the brand name with a single model, IP Card 2.2. The
 * static constructor registers the model with DeviceTypeRegistry once, before the type is first
 * used. Initialize then registers the device type with the host. Its camera service factory serves
 * both the video and alarm channels with IpCardAlarmSubStream. An MJPEG-over-Ethernet media stream
 * description is registered for the same GUID.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.ConceptSmokeScreen.IO;
using DeviceTypeRegInfo = Gardalor.IpDevices.Registration.DevType_RegInfo;
using DigitalIoRegInfo = Gardalor.IpDevices.Registration.UniqueDigitalInputOutputDeviceInfo;
using MediaStreamRegInfo = Gardalor.IpDevices.Registration.MediaStream_RegInfo;
using NetCon = Gardalor.IpDevices.Registration.NetworkConnectionTypes;

internal class IpCardPlugin : IPlugin
{
    private const string _conceptSmokeScreenBrandName = "Concept Smoke Screen";
    /// <summary>
    /// One GUID serves as the plugin Id, the device type GUID and the key into
    /// _devTypeGuidParameters.
    /// </summary>
    private const string _ipCardIii = "548E200C-CC79-4A73-8C20-9B526D8B0E29";

    /// <summary>
    /// Maps device type GUID to model name; filled once in the static constructor and read during
    /// registration.
    /// </summary>
    private static readonly Dictionary<Guid, string> _devTypeGuidParameters = new Dictionary<Guid, string>();

    static IpCardPlugin()
    {
        _devTypeGuidParameters.Add(new Guid(_ipCardIii), "IP Card 2.2");
        foreach (var guid in _devTypeGuidParameters.Keys)
        {
            // Each model in the map is registered exactly once, since a static constructor runs
            // only once per type.
            DeviceTypeRegistry.RegisterModel(guid, _devTypeGuidParameters[guid]);
        }
    }

    #region реализация IPlugin

    /// <summary>
    /// Уникальный идентификатор плагина
    /// </summary>
    public Guid Id => new Guid(_ipCardIii);

    /// <summary>
    /// Название плагина
    /// </summary>
    public string Name => _conceptSmokeScreenBrandName;

    /// <summary>
    /// Название разработчика плагина
    /// </summary>
    public string Manufacturer => "Macroscop";

    /// <summary>
    /// Метод регистрации плагина в системе
    /// </summary>
    /// <param name="host">Экземпляр хоста Плагинов</param>
    public void Initialize(IPluginHost host)
    {
        RegisterAsIpDeviceWithAlarmSubStream(host);
    }

    #endregion

    /// <summary>
    /// Метод регистрации плагина в системе
    /// </summary>
    /// <param name="host">Экземпляр хоста Плагинов</param>
    private static void RegisterAsIpDeviceWithAlarmSubStream(IPluginHost host)
    {
        // The model name is looked up by the same GUID the static constructor added, so the lookup
        // always finds it.
        var guid = new Guid(_ipCardIii);
        var devTypeRegInfo =
            new DeviceTypeRegInfo
            {
                DeviceTypeGuid = guid,
                DevTypeBrandName = _conceptSmokeScreenBrandName,
                DevTypeModelName = _devTypeGuidParameters[guid],
                Capabilities = DevType_Capabilities.AudioStreamFromCamera |
                               DevType_Capabilities.DigitalInputOutput,
                GetCameraService =
                    (ConnectionParameters conParameters, SubStreamParameters[] subParameters) =>
                    {
                        var cameraServiceFactory =
                            new CameraService(conParameters, subParameters);

                        // Both the alarm channel and the video channel are served by
                        // IpCardAlarmSubStream. Each call builds a new CameraService with this
                        // mapping.
                        cameraServiceFactory.StreamClasses[ChannelStreamTypes.AlarmChannel] = typeof(IpCardAlarmSubStream);
                        cameraServiceFactory.StreamClasses[ChannelStreamTypes.Video] = typeof(IpCardAlarmSubStream);
                        return cameraServiceFactory;
                    }
            };
        host.RegisterDevType(devTypeRegInfo);

        var ipCardMedia = new MediaStreamRegInfo
        {
            DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.MJpeg,
            ConnectionType = NetCon.Ethernet
        };
        // Matches the two stream types mapped in GetCameraService.
        ipCardMedia.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video | ChannelStreamTypes.AlarmChannel;
        host.RegisterMediaStreamInfo(ipCardMedia);
    }
}
