using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Gardalor.RealTimeFrameProviding;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;

/// <summary>
/// Подключаемый модул. 
/// Задет константы и список поддерживаемых камер с хешэм гуидов и обозначений камер. 
/// С помощью DevType_RegInfo регистрируются устройства и задаются их параметры по протоколу MediaStream_RegInfo.
/// </summary>
public class FoscamDevicePlugin : IPlugin
{

    /// <summary>
    /// Гуид камеры Foscam FI8909W. 
    /// </summary>
    public const string DeviceTypeGuidText = "F6CBC668-8411-41AC-817B-A063CAA79027";
    /// <summary>
    /// Хеш гуидов подключаемых устройств и комментариев к ним. 
    /// Далее по хешу в функции регистрации устройств с помощью RegisterDevType и RegisterMediaStreamInfo
    /// регистрируются плагины Foscam с конкретными характеристиками. 
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid;
    /// <summary>
    /// Бренд устройства 
    /// </summary>
    public const string BrandName = "Foscam";

    /// <summary>
    /// Runs once, before the type is first used, so the dictionary is filled before
    /// RegisterDeviceTypes reads it.
    /// </summary>
    static FoscamDevicePlugin()
    {
        ModelNamesByGuid = new Dictionary<Guid, string>();

        //Устройства - начало
        ModelNamesByGuid.Add(new Guid(DeviceTypeGuidText), "FI-8909W");
        //Устройства - Конец

        foreach (Guid guid in ModelNamesByGuid.Keys)
        {
            // Each guid is registered with its model name. Add throws on a duplicate guid, so each
            // model is listed once.
            DeviceTypeRegistry.RegisterModel(guid, ModelNamesByGuid[guid]);
        }
    }

    /// <summary>
    /// Идентификатор подключаемого модуля Midedor
    /// </summary>
    public Guid Id { get { return new Guid("801BC10F-667A-4F38-B389-C4B37259C625"); } }
    /// <summary>
    /// Имя подключаемого модуля (плагина) - Foscam
    /// </summary>
    public string Name { get { return BrandName; } }

    public string TargetSystemName
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// Подключение к логам и регистрации устройства. 
    /// </summary>
    /// <param name="host"></param>
    public void Initialize(IPluginHost host)
    {
        // Set before device registration so the log manager is in place before any camera created
        // through the registered types can log.
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterDeviceTypes(host);


    }
    /// <summary>
    /// Регистрация устройств с помощью Гуидов, считанных с хеша ModelNamesByGuid в FoscamDevicePlugin().
    /// Далее задаются параметры регистрации - например, функция, создающая камеру, тип потока (основной или дополнительный).  
    /// </summary>
    /// <param name="host"></param>
    public void RegisterDeviceTypes(IPluginHost host)
    {
        //Регистрация устройств
        DevType_RegInfo
             devTypeRegInfo = new DevType_RegInfo();
        devTypeRegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        // The indexer throws KeyNotFoundException if this guid was not added in the static
        // constructor.
        devTypeRegInfo.DevTypeModelName = ModelNamesByGuid[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = BrandName;
        devTypeRegInfo.Capabilities = DevType_Capabilities.IsCamera;
        // This runs for each camera the host creates. subParams[0] is read, so an empty array
        // throws IndexOutOfRangeException.
        devTypeRegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            // When the first substream is MJPEG, the video stream service is replaced with
            // FoscamVideoStream. Other formats keep the provider's default stream type.
            CameraService foscamCCC = new CameraService(conParam, subParams);
            ///Для MJPEG видеопоток берется по HTTP через videostream.cgi.
            if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
                foscamCCC.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(FoscamVideoStream);
            return foscamCCC;
        };
        host.RegisterDevType(devTypeRegInfo);
        //Задаем параметры - Гуид, формат, тип подключения, типы потоков и параметры устройства. 
        MediaStream_RegInfo
            stream = new MediaStream_RegInfo();
        stream.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        // Only the MJPEG-over-HTTP stream is registered for this device type.
        stream.StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG;
        stream.ConnectionType = NetworkConnectionTypes.HTTP;

        stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;

        stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        host.RegisterMediaStreamInfo(stream);

    }

}
