/*
 * Registers two ABUS camera device types with a plugin host. The static constructor fills a
 * GUID-to-model-name map and registers each model with DeviceTypeRegistry before any instance
 * exists. Initialize then registers the TVIP type by hand: its discovery kit, capabilities,
 * stream-source mapping and two media stream entries. After that it registers the IPCB type
 * through CameraRegistrar. Both registrations read model names from the shared map by GUID, so
 * each GUID used must stay in it.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Device.Camera;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Basic.Helpers;
using Basic.NetworkCommunications;
using MideDor.DevCon.Brinevan.IO;
using MideDor.DevCon.Abus.Detection;
using Gardalor.RealTimeFrameProviding.PipeFramePrepareServices;
using System;
using System.Collections.Generic;
using Basic.Device.Discovery;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using System.Net;


public class AbusTvipPlugin : IPlugin
{
	private const string BrandName = "ABUS";
	private const string TvipDeviceTypeGuid = "A93BA2F2-30F4-472B-9DA2-93C4AD900EB8";
	private const string IpcbDeviceTypeGuid = "C78AA794-58D9-447B-A02D-8E7FCB6E9380";
	/// <summary>
	/// Filled only in the static constructor; both register methods index it by GUID, so a GUID
	/// missing here would make them throw KeyNotFoundException.
	/// </summary>
	private static readonly Dictionary<Guid, string> _models;

	public Guid PluginId
	{
		get
		{
			// Builds a new Guid on each call, but always from the same string; IPlugin.Id forwards
			// here.
			return new Guid("ED034CC5-DE97-4ABF-A415-2662A1A1FCB8");
		}
	}

	Guid IPlugin.Id
	{
		get
		{
			return PluginId;
		}
	}

	public string Name
	{
		get
		{
			return BrandName;
		}
	}

	public string Description
	{
		get
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// Runs once before first use of the type, so both models are in DeviceTypeRegistry before the
	/// host can call Initialize.
	/// </summary>
	static AbusTvipPlugin()
	{
		_models = new Dictionary<Guid, string>();
		_models.Add(new Guid(TvipDeviceTypeGuid), "TVIPXXXXX");
		_models.Add(new Guid(IpcbDeviceTypeGuid), "IPCB425xx");
		foreach (Guid current in _models.Keys)
		{
			DeviceTypeRegistry.RegisterModel(current, _models[current]);
		}
	}

	public void Initialize(IPluginHost host)
	{
		RegisterTvipDevice(host);
		RegisterIpcbDevice(host);
	}

	private static void RegisterIpcbDevice(IPluginHost host)
	{
		Guid deviceTypeGuid = new Guid(IpcbDeviceTypeGuid);
		// The shared registrar gets null for its last two arguments, so none of the TVIP
		// discovery, capability or stream setup below applies to this type.
		CameraRegistrar.RegisterCameraDevice(host, deviceTypeGuid, BrandName, _models[deviceTypeGuid], null, null);
	}

	private void RegisterTvipDevice(IPluginHost host)
	{
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(TvipDeviceTypeGuid),
			DevTypeBrandName = BrandName
		};
		devType_RegInfo.DevTypeModelName = _models[devType_RegInfo.DeviceTypeGuid];
		// Each call builds a fresh kit. It pairs an ONVIF finder with a verificator that checks,
		// ignoring case, for the brand name and for "TVIP", and it carries fixed credentials for
		// discovery.
		devType_RegInfo.GetDiscoveryKit = delegate
		{
			DiscoveryKit discoveryKit = new DiscoveryKit();
			discoveryKit.AuthInformation = new NetworkCredential("installer", "installer");
			discoveryKit.AddTools(new OnvifDeviceFinder(), new RegexVerificator(new Regex(BrandName, RegexOptions.IgnoreCase), new Regex("TVIP", RegexOptions.IgnoreCase), RegexVerificationFlags.ForbidUsingAdditionalParameters));
			return discoveryKit;
		};
		devType_RegInfo.Capabilities = (DevType_Capabilities.HasMediaStreams | DevType_Capabilities.GetCameraParamsMethodImplemented | DevType_Capabilities.MotionDetection);
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		// Builds one CameraService per connection. Primary goes to MacroscopStreamSource and
		// MdStream to the motion substream. ExtraStream is mapped only when exactly two sub-stream
		// parameter sets arrive: a length of 2 gets three mappings, while 1 or 3 get two.
		// subStreamParams must not be null, since Length is read.
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters connParams, SubStreamParameters[] subStreamParams)
		{
			CameraService cameraService = new CameraService(connParams, subStreamParams)
			{
				CapabilitiesSource = new StreamInfoService(connParams)
			};
			cameraService.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MacroscopStreamSource);
			cameraService.StreamSourceTypes[ChannelStreamTypes.MdStream] = typeof(AbusTVIPCamSerialsMotionDetectionSubStream);
			if (subStreamParams.Length == 2)
			{
				cameraService.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MacroscopStreamSource);
				cameraService.StreamSourceTypes[ChannelStreamTypes.MdStream] = typeof(AbusTVIPCamSerialsMotionDetectionSubStream);
			}
			return cameraService;
		};
		// The device type is registered first; both media stream entries below reuse its
		// DeviceTypeGuid.
		host.RegisterDevType(devType_RegInfo);
		// Two entries differ only in format: MJPEG here and MPEG4 below, both over TCP with the
		// same stream types.
		MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo();
		mediaStream_RegInfo.DeviceTypeGuid = devType_RegInfo.DeviceTypeGuid;
		mediaStream_RegInfo.StreamFormat = VideoStreamFormats.MJPEG;
		mediaStream_RegInfo.ConnectionType = NetworkConnectionTypes.Tcp;
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream);
		mediaStream_RegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[]
		{
			DeviceParameters.OverlaySupported,
			DeviceParameters.OverlaySupported
		};
		MediaStream_RegInfo mediaStream_RegInfo2 = mediaStream_RegInfo;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo2);
		mediaStream_RegInfo = new MediaStream_RegInfo();
		mediaStream_RegInfo.DeviceTypeGuid = devType_RegInfo.DeviceTypeGuid;
		mediaStream_RegInfo.StreamFormat = VideoStreamFormats.MPEG4;
		mediaStream_RegInfo.ConnectionType = NetworkConnectionTypes.Tcp;
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream);
		mediaStream_RegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[]
		{
			DeviceParameters.OverlaySupported,
			DeviceParameters.OverlaySupported
		};
		MediaStream_RegInfo mediaStream_RegInfo3 = mediaStream_RegInfo;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo3);
	}
}
