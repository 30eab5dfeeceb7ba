/*
 * Plugin that registers four ActiveCam camera models with the host. The static constructor builds
 * the ModelNames table from the four GUID constants and records each name in DeviceTypeRegistry
 * before any instance exists; Initialize then sets the log manager and registers each model in
 * turn. The 23xxx and 6xxx models go through DiscoveryRegistrar. The 4031 and 4151 models build
 * their own device-type records, each with a factory that picks a stream provider type for every
 * stream slot from the requested video format. Each of these two then registers one media-stream
 * record per supported format.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;

public class MacroscopPlugin14 : IPlugin
{
	private static readonly Regex _vendorRegex;

	private static readonly Regex _modelRegex;

	public const string Model4031Guid = "2A559D7D-948B-43A2-8A69-B3E093F45990";

	public const string Model4151Guid = "DB822235-97FB-4A5E-96DB-608F696F10BD";

	public const string Model23xxxGuid = "F73A01AB-2C0E-48E6-B512-245F860729DB";

	public const string Model6xxxGuid = "17F2016C-39AD-4954-A552-99E8CC14A344";

	public const string BrandName = "ActiveCam";

	/// <summary>
	/// Public and mutable; the Register methods look names up here by GUID, so each GUID they use
	/// must be one of the four keys added in the static constructor.
	/// </summary>
	public static Dictionary<Guid, string> ModelNames;

	static MacroscopPlugin14()
	{
		// The pattern is "ActiveCam" matched case-sensitively, unlike the IgnoreCase "ACTIVECAM"
		// patterns used for the 4031 and 4151 models.
		_vendorRegex = new Regex(BrandName);
		_modelRegex = new Regex("AC-D6");
		ModelNames = new Dictionary<Guid, string>();
		ModelNames.Add(new Guid(Model4031Guid), "AC-D4031");
		ModelNames.Add(new Guid(Model4151Guid), "AC-D4151IR1");
		ModelNames.Add(new Guid(Model23xxxGuid), "AC-D(2,3)xxx");
		ModelNames.Add(new Guid(Model6xxxGuid), "AC-D6xxx");
		foreach (Guid key in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
		}
	}

	public Guid Id
	{
		get
		{
			// A new Guid is built on every call, but from the same constant, so the value never
			// changes.
			return new Guid("080CEFBE-DD15-4B51-8B11-DFDDC9A1D90A");
		}
	}

	public string Name
	{
		get
		{
			return BrandName;
		}
	}

	public string VendorName
	{
		get
		{
			return "Macroscop";
		}
	}

	public void Initialize(IPluginHost host)
	{
		LogFacade.LogManager = host.GetCamerasLogManager();
		RegisterModel4031(host);
		RegisterModel4151(host);
		RegisterModel23xxx(host);
		RegisterModel6xxx(host);
	}

	private void RegisterModel6xxx(IPluginHost host)
	{
		Guid deviceTypeGuid = new Guid(Model6xxxGuid);
		// Only the discovery kit is set on the record that DiscoveryRegistrar returns. The kit
		// matches vendor "ActiveCam" and any model text containing "AC-D6", since neither pattern
		// is anchored.
		DevType_RegInfo regInfo = DiscoveryRegistrar.Register(host, deviceTypeGuid, BrandName, ModelNames[deviceTypeGuid], null);
		regInfo.GetDiscoveryKit = () =>
		{
			OnvifDiscoveryKit discoveryKit = new OnvifDiscoveryKit(_vendorRegex, _modelRegex, null, RegexVerificationFlags.None);
			return discoveryKit;
		};
	}

	private void RegisterModel4151(IPluginHost host)
	{
		DevType_RegInfo regInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(Model4151Guid)
		};
		regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
		regInfo.DevTypeBrandName = BrandName;
		// Both patterns are unanchored and case-insensitive, so any model string containing
		// "4151IR1" matches, in any letter case.
		regInfo.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex("ACTIVECAM", RegexOptions.IgnoreCase), new Regex("4151IR1", RegexOptions.IgnoreCase), null, RegexVerificationFlags.None);
		regInfo.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.SupportsSubStream;
		// subParams must hold at least one element. Slot 0 sets the Primary and PrimarySecondary
		// providers, and slot 1 sets ExtraStream and ExtraArchiveStream only when exactly two
		// sub-streams are given. MJPEG and H264 both pick FormatPathStream, and any other format
		// leaves the slot unset.
		regInfo.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		{
			CameraService service = new CameraService(conParam, subParams);
			if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
			{
				service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(FormatPathStream);
				service.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(FormatPathStream);
			}
			else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
			{
				service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(FormatPathStream);
				service.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(FormatPathStream);
			}
			if (subParams.Length == 2)
			{
				if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
				{
					service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(FormatPathStream);
					service.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(FormatPathStream);
				}
				else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
				{
					service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(FormatPathStream);
					service.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(FormatPathStream);
				}
			}
			return service;
		};
		host.RegisterDevType(regInfo);
		// The H264 and MJPEG records both list all four stream types, the same slots the factory
		// can fill.
		MediaStream_RegInfo h264Info = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(Model4151Guid),
			StreamFormat = VideoStreamFormats.H264,
			ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Http
		};
		h264Info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
		host.RegisterMediaStreamInfo(h264Info);
		MediaStream_RegInfo mjpegInfo = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(Model4151Guid),
			StreamFormat = VideoStreamFormats.MJPEG,
			ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Http
		};
		mjpegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
		host.RegisterMediaStreamInfo(mjpegInfo);
	}

	private void RegisterModel23xxx(IPluginHost host)
	{
		Guid deviceTypeGuid = new Guid(Model23xxxGuid);
		// Registered through DiscoveryRegistrar only; this model gets no discovery kit,
		// camera-service factory or media-stream records here.
		DiscoveryRegistrar.Register(host, deviceTypeGuid, BrandName, ModelNames[deviceTypeGuid], null);
	}

	private void RegisterModel4031(IPluginHost host)
	{
		DevType_RegInfo regInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(Model4031Guid)
		};
		regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
		regInfo.DevTypeBrandName = BrandName;
		regInfo.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex("ACTIVECAM", RegexOptions.IgnoreCase), new Regex("4031", RegexOptions.IgnoreCase), null, RegexVerificationFlags.None);
		// Unlike 4151, this model also declares external network ports, with the default port
		// descriptor as its only entry.
		regInfo.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.SupportsSubStream | DevType_Capabilities.ExternalNetworkPorts;
		regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		// The format picks the provider: MJPEG uses PortSetStream, H264 uses PortSetQueryStream,
		// and MPEG4 is handled only for the second sub-stream, with PortSetSecondaryStream. For
		// example, H264 first and MPEG4 second give PortSetQueryStream for Primary and
		// PortSetSecondaryStream for ExtraStream. Other formats leave a slot unset.
		regInfo.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		{
			CameraService service = new CameraService(conParam, subParams);
			if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
			{
				service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(PortSetStream);
				service.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(PortSetStream);
			}
			else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
			{
				service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(PortSetQueryStream);
				service.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(PortSetQueryStream);
			}
			if (subParams.Length == 2)
			{
				if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
				{
					service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(PortSetStream);
					service.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(PortSetStream);
				}
				else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
				{
					service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(PortSetQueryStream);
					service.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(PortSetQueryStream);
				}
				else if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
				{
					service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(PortSetSecondaryStream);
					service.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(PortSetSecondaryStream);
				}
			}
			return service;
		};
		host.RegisterDevType(regInfo);
		MediaStream_RegInfo h264Info;
		MediaStream_RegInfo mjpegInfo;
		MediaStream_RegInfo mpeg4Info;
		// One record is filled per format and registered before streamInfo is pointed at a new
		// object, so each registration gets its own instance.
		MediaStream_RegInfo streamInfo = new MediaStream_RegInfo();
		streamInfo.DeviceTypeGuid = new Guid(Model4031Guid);
		streamInfo.StreamFormat = VideoStreamFormats.H264;
		streamInfo.ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Http;
		streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
		// Both parameter arrays have two elements, left at their default values.
		streamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		h264Info = streamInfo;
		host.RegisterMediaStreamInfo(h264Info);
		streamInfo = new MediaStream_RegInfo();
		streamInfo.DeviceTypeGuid = new Guid(Model4031Guid);
		streamInfo.StreamFormat = VideoStreamFormats.MJPEG;
		streamInfo.ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Http;
		streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
		streamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		mjpegInfo = streamInfo;
		host.RegisterMediaStreamInfo(mjpegInfo);
		streamInfo = new MediaStream_RegInfo();
		streamInfo.DeviceTypeGuid = new Guid(Model4031Guid);
		streamInfo.StreamFormat = VideoStreamFormats.MPEG4;
		streamInfo.ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Http;
		// MPEG4 is offered only for the extra streams, which matches the factory mapping MPEG4
		// only from the second sub-stream.
		streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream;
		streamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		mpeg4Info = streamInfo;
		host.RegisterMediaStreamInfo(mpeg4Info);
	}
}
