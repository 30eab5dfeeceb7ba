/*
 * Registers two camera models with the host and tells it how to build a camera service for each.
 * The static constructor fills the GUID-to-model-name map and registers every entry in
 * DeviceTypeRegistry. It runs before any member is used, so the lookups in the register methods
 * always find their names. Initialize first installs the host's camera log manager, then registers
 * each model. A model registration is one device type, whose factory picks stream provider types
 * from the first substream's format, plus two media stream descriptions, MPEG4 and MJPEG, both
 * over TCP.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.Config;
using System.Text.RegularExpressions;
using Basic.Device.Discovery.Verificators.RegularExpression;
using CameraConnection5 = MideDor.CameraConnectionInfo;
using CameraStreamSource2 = MideDor.CameraStreamSource2;
using SimpleIpCameraStream = MideDor.SimpleIpCameraStream;

public  class MacroscopPlugin33 : IPlugin {
#region Поля

	/// <summary>
	/// Both type ids are parsed with new Guid in the static constructor and in the register
	/// methods, so they must stay in a valid GUID format or the type initializer throws.
	/// </summary>
	public const string Ipc6049TypeId = "3F676151-359C-427E-9815-E2A019D7051C";
	public const string Ipc7061TypeId = "351E652B-5429-44F2-A21E-6468DAAA6EA3";
	public const string BrandName = "Obdalix";
	/// <summary>
	/// Keys are the parsed type GUIDs. The register methods look up DevTypeModelName here by
	/// DeviceTypeGuid, so a model missing from this map makes registration throw
	/// KeyNotFoundException.
	/// </summary>
	public static Dictionary<Guid, string> ModelNames;
#endregion


#region Конструкторы

	static MacroscopPlugin33() {
		// добавление в словарь моделей камер
		ModelNames = new Dictionary<Guid, string>();
		ModelNames.Add(new Guid(Ipc6049TypeId), "IPC-6049");
		ModelNames.Add(new Guid(Ipc7061TypeId), "IPC-7061");
		// Only the second model is also added to the shared SimpleIpPlugin map, and Dictionary.Add
		// throws if that GUID is already a key there.
		SimpleIpPlugin.DeviceModelNames.Add(new Guid(Ipc7061TypeId), "IPC-7061");

		// Each entry is registered under the same name used later for DevTypeModelName, which
		// keeps the two registries in step.
		foreach (Guid typeId in ModelNames.Keys)
			DeviceTypeRegistry.RegisterModel(typeId, ModelNames[typeId]);
	}

#endregion


#region Свойства

	public Guid Id {
		// A new Guid is built on every read, but it always has the same value, so the plugin
		// identity is stable.
		get { return new Guid("3076A3A6-A2AD-4105-B46B-65ACDE8E3264"); }
	}
	public string Name {
		get { return BrandName; }
	}
	public string Manufacturer {
		get { return "Macroscop"; }
	}
#endregion


#region Методы

	/// <summary>
	/// The static LogFacade is switched to the host's log manager before any registration runs. The
	/// models are then registered in a fixed order, 6049 first.
	/// </summary>
	public void Initialize(IPluginHost host) {
		LogFacade.LogManager = host.GetCamerasLogManager();

		RegisterIpc6049(host);
		RegisterIpc7061(host);
	}

	private void RegisterIpc6049(IPluginHost host) {
		DevType_RegInfo devTypeInfo = new DevType_RegInfo();

		devTypeInfo.DeviceTypeGuid = new Guid(Ipc6049TypeId);
		devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
		devTypeInfo.DevTypeBrandName = BrandName;
		devTypeInfo.Capabilities = DevType_Capabilities.None;
		// The host calls this once per camera. The format of subParams[0] picks the provider type
		// for both primary and extra streams, so the array must not be empty. A format other than
		// MPEG4 or MJPEG leaves StreamProviderTypes untouched, and the service is still returned.
		devTypeInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
			CameraService camera = new CameraService(conParam, subParams);
			
			if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4) {
				camera.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(PrimarySecondaryFrameProvider);
				camera.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(PrimarySecondaryFrameProvider);
			} else if(subParams[0].StreamFormat == VideoStreamFormats.MJPEG) {
				camera.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(IndexedCameraFrameProvider);
				camera.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(IndexedCameraFrameProvider);
			}
			return camera;
		};
		// Settings go to the static SetCameraSettings of the provider that matches the format.
		// Other formats are skipped, yet true is returned in every case.
		devTypeInfo.SetDeviceParameters = delegate (ConnectionParameters conParams, SubStreamParameters subParams) {
			if (subParams.StreamFormat == VideoStreamFormats.MPEG4) {
				PrimarySecondaryFrameProvider.SetCameraSettings(conParams, subParams);
			}
			else if(subParams.StreamFormat == VideoStreamFormats.MJPEG) {
				IndexedCameraFrameProvider.SetCameraSettings(conParams, subParams);
			}
			return true;
		};

		
		host.RegisterDevType(devTypeInfo);

		// The two entries mirror the factory's two format branches. Each new DeviceParameters[2]
		// array holds only default elements.
		MediaStream_RegInfo info = new MediaStream_RegInfo();
		info.DeviceTypeGuid =  new Guid(Ipc6049TypeId);
		info.StreamFormat = VideoStreamFormats.MPEG4;
		info.ConnectionType = NetworkConnectionTypes.Tcp;
		info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
		info.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		info.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(info);

		MediaStream_RegInfo info1 = new MediaStream_RegInfo();
		info1.DeviceTypeGuid = new Guid(Ipc6049TypeId);
		info1.StreamFormat = VideoStreamFormats.MJPEG;
		info1.ConnectionType = NetworkConnectionTypes.Tcp;
		info1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
		info1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		info1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(info1);
	}

	private void RegisterIpc7061(IPluginHost host) {
		DevType_RegInfo devType = new DevType_RegInfo();
		// A new discovery kit is created on each call. It matches devices through ONVIF discovery
		// with a case-insensitive "SimpleIP" pattern, and its remaining arguments are null or
		// default.
		devType.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex("SimpleIP", RegexOptions.IgnoreCase), null, null, default(RegexVerificationFlags));
		devType.DeviceTypeGuid = new Guid(Ipc7061TypeId);
		devType.DevTypeBrandName = BrandName;
		devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
		devType.Capabilities = DevType_Capabilities.None | DevType_Capabilities.DeviceParamsSupport;
		
		devType.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
			CameraService camera = new CameraService(conParam, subParams);
			// The device client is built from the connection's address, login, password and id
			// before the format branch, so both MPEG4 and MJPEG services carry it.
			camera.DeviceClient = new CameraConnection5(conParam.Address, conParam.Login, conParam.Password, conParam.Id);

			if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4) {
				camera.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(CameraStreamSource2);
				camera.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(CameraStreamSource2);
			} else if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG) {
				camera.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(SimpleIpCameraStream);
				camera.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(SimpleIpCameraStream);
			}
			return camera;
		};
		host.RegisterDevType(devType);

		MediaStream_RegInfo info = new MediaStream_RegInfo();
		info.DeviceTypeGuid = new Guid(Ipc7061TypeId);
		info.StreamFormat = VideoStreamFormats.MPEG4;
		info.ConnectionType = NetworkConnectionTypes.Tcp;
		info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary
			| ChannelStreamTypes.ExtraStream;
		info.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		info.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(info);

		MediaStream_RegInfo info1 = new MediaStream_RegInfo();
		info1.DeviceTypeGuid = new Guid(Ipc7061TypeId);
		info1.StreamFormat = VideoStreamFormats.MJPEG;
		info1.ConnectionType = NetworkConnectionTypes.Tcp;
		info1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary
			| ChannelStreamTypes.ExtraStream;
		info1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		info1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(info1);
	}
#endregion
}
