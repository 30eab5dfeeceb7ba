/*
 * Registers one camera device type with the plugin host. A static constructor fills the
 * GUID-to-model-name table and registers each model. Initialize first points the shared log facade
 * at the host's camera log manager, then registers the device type and its MPEG-4 media stream.
 * The device-type registration includes a factory that builds a CameraService for each connection
 * and uses PsiaMpeg4Stream2 for each MPEG-4 sub-stream.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;

using Gardalor.Config;
using Gardalor.IpDevices;

using System.Windows;

using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;

public class MacroscopPlugin : IPlugin
{
    #region Константы - идентификаторы плагина

    /***********************************************/
    /*              КОНСТАНТЫ ИДЕНТИФИКАЦИИ        */
    /*                    ПЛАГИНА                  */
    /***********************************************/

    /// <summary>
    /// Идентификатор типа устройства
    /// </summary>
    public const string DeviceTypeId = "C33DF6E7-DA65-4BAD-A6A8-5A433DB952DF";

    /// <summary>
    /// Имя прошивки устройства
    /// </summary>
    public const string DEVICE_FIRMWARE = "Colin";
    
    /// <summary>
    /// Сопоставление имен подключаемых устройств с именами типов устройств из базы
    /// </summary>
    static public Dictionary< Guid, string > ModelNames;

	/// <summary>
	/// Runs once before the type is first used, so the table is filled before RegisterPlugin reads
	/// it.
	/// </summary>
	static MacroscopPlugin()
	{
		ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(
            new Guid(DeviceTypeId),
            "CL-xxxx"
            );

        foreach (Guid camGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(camGuid, ModelNames[camGuid]);
        }
	}

    #endregion

    #region Реализация IPlugin

    /// <summary>
    /// Builds a new Guid from the same literal on each call, so every read gives an equal value;
    /// the explicit IPlugin.Id forwards here.
    /// </summary>
    public Guid PluginId
    {
        get { return new Guid("AC3463B4-F319-40B6-87A6-11E4D3435375"); }
    }

    Guid IPlugin.Id
    {
        get { return PluginId; }
    }

    public string Name
    {
       // The name reuses the firmware constant, which registration also uses as the brand name.
       get { return DEVICE_FIRMWARE; } 
    }

    public string SystemName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        // Set before registration so that logging during registration already goes through the
        // host's manager.
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterPlugin(host);
	}

    #endregion

    #region Регистрация плагина

    private void RegisterPlugin(IPluginHost host)
    {
        // регистрация типа устройства 
        DevType_RegInfo info = new DevType_RegInfo();
        info.DeviceTypeGuid = new Guid(DeviceTypeId);
        // This lookup depends on the static constructor having added this GUID; a missing key
        // would throw KeyNotFoundException.
        info.DevTypeModelName = ModelNames[info.DeviceTypeGuid];
        info.DevTypeBrandName = DEVICE_FIRMWARE;

        info.Capabilities = DevType_Capabilities.Emitter | DevType_Capabilities.WriteRTSPServerB | DevType_Capabilities.NetCameraHost;
        // добавление сетевых портов подключения
        info.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>()
		{
			RtspPortDefaults.RtspPortDescriptor
		};

        // subParams[0] describes the primary stream, and a second element, if present, describes
        // the extra stream.
        info.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService service = new CameraService(conParam, subParams);
            if (subParams[0].StreamFormat == VideoStreamFormats.Mp4)
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(PsiaMpeg4Stream2);
            // The extra stream is overridden only when exactly two sub-stream descriptions arrive;
            // otherwise it keeps CameraService's default provider.
            if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.Mp4)
                service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(PsiaMpeg4Stream2);
            return service;
        };
        host.RegisterDevType(info);


        // регистрация потоков
        MediaStream_RegInfo videoInfo = new MediaStream_RegInfo();
        videoInfo.DeviceTypeGuid = new Guid(DeviceTypeId);
        videoInfo.StreamFormat = VideoStreamFormats.Mp4;

        videoInfo.ConnectionType = NetworkConnectionTypes.Unicast | NetworkConnectionTypes.ConnectionType1;
        videoInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        videoInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        videoInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(videoInfo);
    }

    #endregion
}
