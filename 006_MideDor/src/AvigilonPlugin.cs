/*
 * Registers one camera type with the plugin host. The static constructor maps the type GUID to its
 * model name in DeviceTypeRegistry once per process, before any instance exists. Initialize first
 * points LogFacade at the host's camera log manager. It then builds the type's registration info
 * and declares its media stream formats. The registration's GetCameraService delegate is what the
 * host calls for each camera. It maps every stream slot it fills to DefaultRtspSource, so all
 * video for this type goes through one RTSP provider that picks its path by stream type.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using System;
using System.Collections.Generic;

/// <summary>
/// Плагин для реализации работы со сторонними устройствами. Может не регистрировать типы устройств,
/// если работа с ними осуществляется другим механизмом.
/// </summary>
internal class AvigilonPlugin : IPlugin
{
    /// <summary>
    /// Parsed by both the static constructor and _RegisterDeviceTypes, so both produce the same
    /// Guid; the model-name lookup during registration depends on that match.
    /// </summary>
    private const string _DeviceTypeGuidString = "CF451146-535D-4577-AC8C-4995A824D571";
    private const string _DevTypeModelNameGuiString = "xxx-H3-xxx";
    private const string _BrandNameString = "Avigilon";

    /// <summary>
    /// Keyed by device type GUID and read during registration to fetch the model name, so any type
    /// registered here needs an entry or the lookup throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<Guid, string> _DeviceGuidToModelNameDictionary;

    static AvigilonPlugin()
    {
        _DeviceGuidToModelNameDictionary =
            new Dictionary<Guid, string>
            {
                    {
                        new Guid(_DeviceTypeGuidString), _DevTypeModelNameGuiString
                    },
            };
        // Runs once per process, before the first instance is created, so the model name is
        // already in the registry when Initialize runs.
        foreach (var guid in _DeviceGuidToModelNameDictionary.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, _DeviceGuidToModelNameDictionary[guid]);
        }
    }

    /// <summary>
    /// Builds a new Guid from the constant on each read; the values are equal by value every time.
    /// </summary>
    public Guid Id { get { return new Guid("03888F18-5B8C-4E33-8238-7247DFB26D01"); } }

    public string Name { get { return _BrandNameString; } }

    public string ProductLabel { get { return string.Empty; } }



    /// <summary>
    /// The log manager is set first, so it is in place before any registration code runs.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        _RegisterDeviceTypes(host);
    }

    /// <summary>
    /// РЕГИСТРАЦИЯ ВСЕХ ТИПОВ УСТРОЙСТВ данного домена 
    /// </summary>
    private void _RegisterDeviceTypes(IPluginHost pluginHost)
    {
        Guid cameraTypeGuid = new Guid(_DeviceTypeGuidString);
        DevType_RegInfo cameraDevTypeRegInfo = new DevType_RegInfo
        {
            //Доменное имя камеры на основе GUID
            DeviceTypeGuid = cameraTypeGuid,
            //Название.(так камера будет называться в интерфейсе программы)
            DevTypeModelName = _DeviceGuidToModelNameDictionary[cameraTypeGuid],
            //Добавили имя из константы выше
            DevTypeBrandName = _BrandNameString,
            // Что значит что можно использовать потоки sub1 и sub2 (могут быть активированы)
            Capabilities =
                    DevType_Capabilities.Audio | DevType_Capabilities.Video |
                    DevType_Capabilities.ControlableViaDevCon |
                    DevType_Capabilities.ChannelQuantity_2, // 2 канала видеопотока (главный и сторонний)
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor },
            GetCameraService = (conParam, subParams) =>
            {
                // Primary and PrimarySecondary are always mapped, so a camera with a single
                // sub-stream still gets both main-stream slots.
                CameraService cameraService = new CameraService(conParam, subParams);
                cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(DefaultRtspSource);
                cameraService.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(DefaultRtspSource);
                // Only a second sub-stream entry adds the extra live and extra archive slots; with
                // Length 1, or any length other than 2, just the two primary slots exist.
                if (subParams.Length == 2)
                {
                    cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(DefaultRtspSource);
                    cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(DefaultRtspSource);
                }
                return cameraService;
            }
        };
        //Фабричный метод регистрации типа устройства 
        pluginHost.RegisterDevType(cameraDevTypeRegInfo);
        // Declares H264 and MJPEG over TCP or UDP with the same four stream types the camera
        // service fills.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(pluginHost, cameraTypeGuid,
            new VideoStreamFormats[] { VideoStreamFormats.H264, VideoStreamFormats.MJPEG },
            NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Udp,
            new MediaStream_Capabilities
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                       ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream
            });
    }
}
