/*
 * Registers one camera model with the host. The static constructor fills the GUID-to-model-name
 * map and registers each entry with DeviceTypeRegistry. Initialize then takes the host's camera
 * log manager and registers the device type and its media streams. The device type carries two TCP
 * port descriptors and a factory that builds a CameraService whose stream slots are served by
 * ValnovanRtspStream. Two media stream entries, MPEG4 and MJPEG, both over RTSP, are registered
 * under the same device GUID.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using System.Net.Sockets;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Gardalor.Threading;

/// <summary>
/// Плагин для Macroscope
/// </summary>
public class ValnovanPlugin : IPlugin
{
	public const string DeviceTypeGuidText = "D7C56525-FEFB-4E10-8F95-AB13252794A2";
	public const string BrandName = "Valnovan";

	/// <summary>
	/// Filled by the static constructor before any member of the class is used, so the lookup in
	/// RegisterDeviceTypes finds the model; a missing key there would throw KeyNotFoundException.
	/// </summary>
	public static Dictionary<Guid, string> ModelNamesByGuid = new Dictionary<Guid, string>();

	/// <summary>
	/// Its port value is the same constant that GetTcpPort uses as the key into
	/// ExternalNetworkPortStorage for the main stream.
	/// </summary>
	private static readonly ExternalNetworkPortDescriptor MainPortDescriptor = new ExternalNetworkPortDescriptor(ValnovanRtspStream.MainRtspPort, ValnovanRtspStream.MainRtspPort, "MainRtspPort", "RtspMainPortComment", NetworkPortType.Tcp, ProtocolType.Tcp);

	private static readonly ExternalNetworkPortDescriptor AlternativePortDescriptor = new ExternalNetworkPortDescriptor(ValnovanRtspStream.AlternativeRtspPort, ValnovanRtspStream.AlternativeRtspPort, "AlternativeRtspPort", "RtspAlternativePortComment", NetworkPortType.Tcp, ProtocolType.Tcp);

	public Guid Id
	{
		get { return new Guid("7AC3BDCF-6973-4F8B-808F-48731C5F9201"); }
	}

	public string Name
	{
		get { return BrandName; }
	}

	public string PlatformName
	{
		get { return "Macroscop"; }
	}

	static ValnovanPlugin()
	{
		// Dictionary.Add throws on a duplicate key, so each GUID can be added only once.
		ModelNamesByGuid.Add(new Guid(DeviceTypeGuidText), "Nck222");
		foreach (Guid id in ModelNamesByGuid.Keys)
		{
			DeviceTypeRegistry.RegisterModel(id, ModelNamesByGuid[id]);
		}
	}

	public void Initialize(IPluginHost host)
	{
		LogFacade.LogManager = host.GetCamerasLogManager();
		RegisterDeviceTypes(host);
	}

	private void RegisterDeviceTypes(IPluginHost host)
	{
		DevType_RegInfo devTypeRegInfo = new DevType_RegInfo();
		devTypeRegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
		devTypeRegInfo.DevTypeBrandName = BrandName;
		devTypeRegInfo.DevTypeModelName = ModelNamesByGuid[devTypeRegInfo.DeviceTypeGuid];
		devTypeRegInfo.Capabilities = DevType_Capabilities.MULTIPLE_BRAND_NAMES | DevType_Capabilities.NO_HW_ID_REQIRED;
		devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
		{
			MainPortDescriptor,
			AlternativePortDescriptor
		};
		devTypeRegInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService cameraService = new CameraService(conParam, subParams);
			cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(ValnovanRtspStream);
			// Only a request with exactly two sub-stream parameter sets also maps the extra
			// stream; any other length leaves just the primary slot.
			if (subParams.Length == 2)
			{
				cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(ValnovanRtspStream);
			}
			return cameraService;
		};
		host.RegisterDevType(devTypeRegInfo);
		MediaStream_RegInfo mediaStreamRegInfo = new MediaStream_RegInfo();
		mediaStreamRegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
		mediaStreamRegInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4;
		mediaStreamRegInfo.ConnectionType = NetworkConnectionTypes.RTSP;
		MediaStream_RegInfo item = mediaStreamRegInfo;
		// Both formats declare the primary and extra stream types, matching the two slots the
		// factory can fill.
		item.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
		host.RegisterMediaStreamInfo(item);
		MediaStream_RegInfo mediaStreamRegInfo2 = new MediaStream_RegInfo();
		mediaStreamRegInfo2.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
		mediaStreamRegInfo2.StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG;
		mediaStreamRegInfo2.ConnectionType = NetworkConnectionTypes.RTSP;
		MediaStream_RegInfo mediaStreamRegInfo3 = mediaStreamRegInfo2;
		mediaStreamRegInfo3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
		host.RegisterMediaStreamInfo(mediaStreamRegInfo3);
	}
}
