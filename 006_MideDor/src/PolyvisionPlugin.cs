/*
 * Registers four Polyvision device types with the plugin host. The static constructor fills
 * ModelNames with four device-type GUIDs and their model labels and registers each model with
 * DeviceTypeRegistry. Initialize then sets the log manager and registers cameras, DVRs, UNI/PRO
 * and PVC devices, in that order. The camera and PVC types are built by hand: each gets a
 * capability set, the default port descriptor and a factory delegate that maps channel stream
 * types to sub stream classes. The DVR and UNI types are passed to shared registration helpers.
 * Every registration reads its model name from ModelNames, so its GUID must be a key there.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using PvcProtocolProcessor = OnvifPtzController;

/// <summary>
/// Плагин добавления оборудования Polyvision.
/// </summary>
public class PolyvisionPlugin : Gardalor.IPlugin
{
	/// <summary>
	/// Идентификатор типа устройств P(N,D,Q,S,R)XX-XX-XXXX.
	/// </summary>
	private const string CameraDeviceTypeId = "E0A4B02F-450E-42F1-900E-BF94F3110B0F";

	/// <summary>
	/// Идентификатор типа устройств PVDR-xxxxxx.
	/// </summary>
	private const string DvrDeviceTypeId = "F69C2817-6440-4EBE-AF28-794917B65C6A";

	/// <summary>
	/// Идентификатор типа устройств UNI, PRO.
	/// </summary>
	private const string UniDeviceTypeId = "2896E740-9B64-431D-9F92-35663D6F537C";

	/// <summary>
	/// Идентификатор типа устройств PVC.
	/// </summary>
	private const string PvcDeviceTypeId = "5644A011-FB4B-4052-B4AD-B1B8C810878F";

	/// <summary>
	/// Общий префикс названия устройств
	/// </summary>
	public const string BrandName = "Polyvision";

	/// <summary>
	/// This runs once, before the first static access or instance, so ModelNames is filled before
	/// Initialize reads it. Dictionary.Add throws on a repeated key, so the four GUID constants
	/// must stay distinct.
	/// </summary>
	static PolyvisionPlugin()
	{
		ModelNames = new Dictionary<Guid, string>();
		ModelNames.Add(new Guid(CameraDeviceTypeId), ("P(N,D,Q,S,R)XX-XX-XXXX"));
		ModelNames.Add(new Guid(DvrDeviceTypeId), ("PVDR-xxxxxx"));
		ModelNames.Add(new Guid(UniDeviceTypeId), ("UNI, PRO"));
		ModelNames.Add(new Guid(PvcDeviceTypeId), ("PVC"));

		// Looping over the dictionary keeps DeviceTypeRegistry in step with ModelNames when an
		// entry is added or removed.
		foreach (Guid deviceTypeId in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(deviceTypeId, ModelNames[deviceTypeId]);
		}
	}

	/// <summary>
	/// Справочник названий моделей в зависимости от идентификатора
	/// </summary>
	public static Dictionary<Guid, string> ModelNames;

    /// <inheritdoc />
    public Guid Id =>  new Guid("DAB6C155-A8AD-41F6-99B7-4E8827E2CE1B");
    
    /// <inheritdoc />
    public string Name =>  BrandName;

    /// <inheritdoc />
    public string Description => string.Empty;


    /// <inheritdoc />
    public void Initialize(Gardalor.IPluginHost host)
	{
		LogFacade.LogManager = host.GetCamerasLogManager();

	    this.RegisterCameras(host);
		this.RegisterDvr(host);
		RegisterUni(host);
		this.RegisterPvc(host);
	}

	/// <summary>
	/// Регистрация устройств PVC.
	/// </summary>
	/// <param name="b"> The host. </param>
	private void RegisterPvc(Gardalor.IPluginHost b)
	{
	    Guid deviceTypeId = new Guid(PvcDeviceTypeId);
	    DevType_RegInfo c = new DevType_RegInfo
	    {
	        DeviceTypeGuid = deviceTypeId,
	        DevTypeModelName = ModelNames[deviceTypeId]
	    };
	    c.DevTypeBrandName = BrandName;
        // These are the same flags as the camera type without Discovery, and no discovery kit is
        // set for this type.
        c.Capabilities = DevType_Capabilities.GetCameraParamsMethodImplemented | DevType_Capabilities.Audio | DevType_Capabilities.OutputSound | DevType_Capabilities.HasMediaStreams | DevType_Capabilities.Ptz;
	    c.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };

	    // Primary and PrimarySecondary always map to MjpegSubStream. ExtraStream and
	    // ExtraArchiveStream are added only when more than one parameter set arrives. For example,
	    // a Length of 1 gives two mappings, while 2 or 3 gives four.
	    c.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
	    {
	        CameraService m;
	        CameraService p = new CameraService(conParam, subParams);
	        // PvcProtocolProcessor is an alias for OnvifPtzController, set by the using directive
	        // at the top of the file.
	        p.ProtocolProcessor = new PvcProtocolProcessor(conParam);
	        p.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(MjpegSubStream);
	        p.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(MjpegSubStream);
	        // m and p refer to the same CameraService object.
	        m = p;
	        if (subParams.Length > 1)
	        {
	            m.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(MjpegSubStream);
	            m.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(MjpegSubStream);
	        }
	        return m;
	    };
	    b.RegisterDevType(c);
		// Three formats are registered, all with the Native connection type. The supported stream
		// types leave out Event, and the factory above maps no event stream either.
		MediaStreamRegistrationExtensions.RegisterMediaStreams(b, deviceTypeId, new VideoStreamFormats[3]
		{
			VideoStreamFormats.Mpeg2TransportStream,
			VideoStreamFormats.RawRtp,
			VideoStreamFormats.Http
		}, NetworkConnectionTypes.Native, new MediaStream_Capabilities
		{
			SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream
		});
	}
	
	/// <summary>
	/// Регистрация устройств UNI, PRO.
	/// </summary>
	/// <param name="b"> The host. </param>
	private  static void RegisterUni(Gardalor.IPluginHost b)
	{
		Guid deviceTypeId = new Guid(UniDeviceTypeId);
		UniDeviceRegistration.RegisterDeviceType(b, deviceTypeId, ModelNames[deviceTypeId], BrandName, "");
	}

	/// <summary>
	/// Регистрация видеорегистраторов PVDR.
	/// </summary>
	/// <param name="b"> The host. </param>
	private void RegisterDvr(Gardalor.IPluginHost b)
	{
		Guid deviceTypeId = new Guid(DvrDeviceTypeId);
		CameraTypeRegistration.RegisterDeviceType(b, deviceTypeId, ModelNames[deviceTypeId], BrandName);
	}
	
	/// <summary>
	/// Регистрация устройств P(N,D,Q,S,R)XX-XX-XXXX с поиском по названию марки.
	/// </summary>
	/// <param name="b"> The host. </param>
	private void RegisterCameras(Gardalor.IPluginHost b)
	{
        // The discovery kit is given a case-insensitive regex built from BrandName.
        DevType_RegInfo m_devtype_reg_info = new DevType_RegInfo
		{
			GetDiscoveryKit = delegate { return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None); },
			DeviceTypeGuid = new Guid(CameraDeviceTypeId)
		};
		// This lookup works because DeviceTypeGuid has already been assigned in the object
		// initializer above.
		m_devtype_reg_info.DevTypeModelName = ModelNames[m_devtype_reg_info.DeviceTypeGuid];
		m_devtype_reg_info.DevTypeBrandName = BrandName;
	    m_devtype_reg_info.Capabilities = DevType_Capabilities.GetCameraParamsMethodImplemented
	                           | DevType_Capabilities.Audio | DevType_Capabilities.OutputSound
	                           | DevType_Capabilities.HasMediaStreams | DevType_Capabilities.Ptz
	                           | DevType_Capabilities.Discovery;
        m_devtype_reg_info.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>{NetworkPortCatalog.DefaultPortDescriptor};
        m_devtype_reg_info.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService m_camera_service = new CameraService(conParam, subParams);
			// The event channel is served by a detection sub stream class from the Caldabex_6xxx
			// namespace.
			m_camera_service.SubStreamTypes[ChannelStreamTypes.Event] = typeof(MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream);
			m_camera_service.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(PolyvisionVideoAudioSubStream);
			m_camera_service.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(PolyvisionVideoAudioSubStream);
            // This needs exactly two parameter sets, unlike the PVC factory's greater-than-one
            // test. Three sets here give only the Event, Primary and PrimarySecondary mappings.
            if (subParams.Length == 2)
			{
				m_camera_service.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(PolyvisionVideoAudioSubStream);
				m_camera_service.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(PolyvisionVideoAudioSubStream);
			}
			return m_camera_service;
		};
		b.RegisterDevType(m_devtype_reg_info);

		var regInfo = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(CameraDeviceTypeId),
			StreamFormat = VideoStreamFormats.Mpeg2TransportStream,
			ConnectionType = NetworkConnectionTypes.Native
		}; 
		// Only the Mpeg2TransportStream format is registered for cameras. Event is included here,
		// which matches the event sub stream mapped in the factory.
		regInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Event;
		MediaStream_RegInfo m_mediastream_reg_info = regInfo;
		b.RegisterMediaStreamInfo(m_mediastream_reg_info);
	}
}
