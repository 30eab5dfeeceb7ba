/*
 * Registers one camera model with the plugin host as an MJPEG device with up to two video streams,
 * each read by UdpVideoStream. The static constructor fills the model table and registers it
 * globally. Initialize stores the log manager and then calls RegisterDevice. RegisterDevice builds
 * and registers the device-type record with discovery, a resolution list and callbacks, then
 * registers a stream description that covers the primary and extra streams with the same three
 * adjustable parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

using System.Net.Sockets;

using Basic.Utils.Network;

using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.DeviceObjects;
using Gardalor.IpDevices.DeviceRegistration;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.ConnectionMonitoring;
using Gardalor.PluginSupport.Logging;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.DeviceDiscovery;
using Basic.Device.CameraService;
using Basic.Device.Discovery.Verificators.RegularExpression;

using Basic.Utils.IO;
using Gardalor.IpDevices.Util;

using System.Text.RegularExpressions;

/// <summary>
/// Holds no instance state: the data sits in constants and the static model table, and the instance
/// members only answer host queries and register the device.
/// </summary>
public class MacroscopPlugin12 : IPlugin
{
    /// <summary>
    /// Идентификатор типа устройства
    /// </summary>
    public const string DevId_VKVR = "8F432755-CB1A-4583-AD6B-4B69DA2613A3";

    /// <summary>
    /// имя устройства
    /// </summary>
    public const string BrandName = "IRZ";

    /// <summary>
    /// Названия моделей по идентификаторам типов устройств
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// Runs once before the type is first used, so the ModelNames lookup in RegisterDevice finds
    /// the single key added here.
    /// </summary>
    static MacroscopPlugin12()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(DevId_VKVR), "VKVR(-01)");
        foreach (Guid guid in ModelNames.Keys)
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
    }

    /// <summary>
    /// Доступные разрешения
    /// </summary>
    /// <returns>Список разрешений</returns>
    private static List<Resolution> GetAvailableResolutions()
    {
        // A new list is built on every call, so a caller may change it without affecting later
        // calls. Entries keep the listed order, which is not sorted by width: 1920x1080 comes
        // before 1600x1200.
        List<Resolution> resolutions = new List<Resolution>() {
            new Resolution(320, 240), new Resolution(640, 480), new Resolution(704, 528),
            new Resolution(800, 600), new Resolution(1024, 768), new Resolution(1280, 720),
            new Resolution(1920, 1080), new Resolution(1600, 1200), new Resolution(2048, 1536),
            new Resolution(2592, 1944)
        };

        return resolutions;
    }

    /// <summary>
    /// Уникальный идентификатор
    /// </summary>
    public Guid Id
    {
        // A new Guid is parsed on every call, but always from the same constant text, so the value
        // is stable.
        get { return new Guid("576827DC-1E0F-4F63-90E2-A98A0BE209A0"); }
    }

    /// <summary>
    /// Имя плагина
    /// </summary>
    public string Name
    {
        get { return BrandName; }
    }

    /// <summary>
    /// Поставщик
    /// </summary>
    public string Vendor
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// Инициализация устройства
    /// </summary>
    /// <param name="host">Хост устройства (сервер Macroscop)</param>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDevice(host);
    }

    /// <summary>
    /// Регистрация устройств в системе
    /// </summary>
    /// <param name="host">Хост, на котором работает плагин</param>
    private void RegisterDevice(IPluginHost host)
    {
        // BrandName is used directly as the regex pattern, so any text that contains those three
        // letters in any case matches.
        DevType_RegInfo devInfo = new DevType_RegInfo()
        {
            GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None),
            DeviceTypeGuid = new Guid(DevId_VKVR)
        };

        // The lookup throws KeyNotFoundException unless the static constructor added this GUID,
        // which it does.
        devInfo.DevTypeModelName = ModelNames[devInfo.DeviceTypeGuid];
        devInfo.DevTypeBrandName = BrandName;
        devInfo.AvailableResolutions = GetAvailableResolutions();
        // The flags are combined with a bitwise OR, so media-connection checking and MJPEG are
        // both advertised.
        devInfo.Capabilities = DevType_Capabilities.CheckMediaConnection | DevType_Capabilities.MJPEG;

        devInfo.GetCameraService = new GetCameraServiceDelegate((conParam, subParams) =>
        {
            var camServ = new CameraService(conParam, subParams);
            // The primary stream is always read with UdpVideoStream, whatever its format.
            camServ.StreamClasses[ChannelStreamTypes.Primary] = typeof(UdpVideoStream);

            // An extra stream class is added only for exactly two sub-streams. With one, or with
            // three or more, only the primary stream is set up.
            if (subParams.Length == 2)
                camServ.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(UdpVideoStream);

            return camServ;
        });

        devInfo.SetDeviceParameters = new SetDeviceParametersDelegate((conParams, subParams) =>
        {
            // Only the MJPEG format triggers a settings call. The delegate still returns true for
            // every other format.
            if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
                UdpVideoStream.SetCameraSettings(conParams, subParams);

            return true;
        });

        host.RegisterDevType(devInfo);

        // Both stream types are declared at once with a bitwise OR. SupportedDeviceParameters
        // holds two identical entries, each combining the frame-rate, compression-rate and
        // resolution flags. SupportedExtraParameters holds two entries left at the enum's default
        // value.
        MediaStream_RegInfo streamRegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(DevId_VKVR),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Http,

            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[]
                {
                    DeviceParameters.MacroscopMpeg4_FrameRate | DeviceParameters.MacroscopMpeg4_CompressionRate | DeviceParameters.MacroscopMpeg4_Resolution,
                    DeviceParameters.MacroscopMpeg4_FrameRate | DeviceParameters.MacroscopMpeg4_CompressionRate | DeviceParameters.MacroscopMpeg4_Resolution
                }
            }
        };

        host.RegisterMediaStreamInfo(streamRegInfo);
    }
}
