/*
 * Registers a camera brand with the host. The static constructor registers the device model with
 * DeviceTypeRegistry. Initialize hands the host's log manager to LogFacade, then registers one
 * device type and two media stream descriptions. The device type's factory builds a CameraService
 * with a control channel, device settings and a map from stream types to handler classes.
 * RegisterDeviceTypes reads the model name from ModelNamesByGuid, so that dictionary must hold an
 * entry under DeviceTypeGuidText.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Registration;
using MideDor.DevCon.Dynacolor.IO;

public class DynacolorPlugin : Gardalor.IPlugin
{
	public const String DeviceTypeGuidText = "8D228B00-F99F-4BE3-9287-9D9C203916DB";

	/// <summary>
	/// The static constructor fills this once. RegisterDeviceTypes indexes it by
	/// DeviceTypeGuidText, and the lookup throws KeyNotFoundException if that entry is missing.
	/// </summary>
	public static Dictionary<Guid, string> ModelNamesByGuid;

	public const string BrandName = "Dynacolor";

	/// <summary>
	/// This runs before the type is first used, so the model is registered with DeviceTypeRegistry
	/// even if Initialize is never called.
	/// </summary>
	static DynacolorPlugin()
	{
		ModelNamesByGuid = new Dictionary<Guid, string>();
		ModelNamesByGuid.Add(new Guid(DeviceTypeGuidText), "DynacolorCam");
		foreach (var key in ModelNamesByGuid.Keys)
			DeviceTypeRegistry.RegisterModel(key, ModelNamesByGuid[key]);
	}

	public Guid Id
	{
		get
		{
			// A new Guid is built on every read, but always from the same text, so all returned
			// values compare equal.
			return new Guid("0E60A74B-DBEA-488E-8B2D-A877CAD2365C");
		}
	}

	public string Name
	{
		get
		{
			return BrandName;
		}
	}

	public string TargetVms
	{
		get
		{
			return "Macroscop";
		}
	}

	public void Initialize(Gardalor.IPluginHost host)
	{
		// The log manager is assigned before the device types are registered.
		LogFacade.LogManager =
			host.GetCamerasLogManager();

		RegisterDeviceTypes(host);
	}

	private void RegisterDeviceTypes(Gardalor.IPluginHost host)
	{
		var devType = new DevType_RegInfo();
		devType.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
		devType.DevTypeModelName = ModelNamesByGuid[devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;
		devType.Capabilities =
		(
			DevType_Capabilities.EmbeddedNetworkInterface |			// Устройство имеет встроенный сетевой интерфейс.
			DevType_Capabilities.SupportsSubConnection |			// Устройство поддерживает подключение к нескольким потокам видео каждого канала аудио/видеопотока (главному и вспомогательным).
			DevType_Capabilities.LiveVideo |						// Устройство поддерживает Live-потоки (видео)
			DevType_Capabilities.ArchiveVideoPlayback |				// архив
			DevType_Capabilities.LiveAudio							// аудио
		);
		devType.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
		(new []
		{
			PortDescriptors.RtspPort
		});
		// The host calls this factory per camera with its connection and substream parameters.
		// Main, audio and archive streams all map to one handler class, and the JPEG stream maps
		// to the I/O substream class.
		devType.GetCameraService = (conParam, subParams) =>
		{
			var cam = new CameraService(conParam, subParams)
			{
				ControlChannel = new DynacolorControlChannel(conParam),
				DeviceSettings = new DynacolorDeviceSettings(conParam)
			};

			cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.JpegStream] = typeof(Dynacolor_IO_SubStream);
			cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.ArchiveStream] = typeof(DynacolorStreamHandler);
			cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.MainStream] = typeof(DynacolorStreamHandler);
			cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.MainStreamAudio] = typeof(DynacolorStreamHandler);

			// Alternative video and audio streams are mapped only when exactly two substream
			// parameter sets are given. With any other count, only the main, main audio, archive
			// and JPEG entries exist.
			if (subParams.Length == 2)
			{
				cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.AlternativeStream] = typeof(DynacolorStreamHandler);
				cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.AlternativeStreamAudio] = typeof(DynacolorStreamHandler);
			}

			return cam;
		};

		host.RegisterDevType(devType);

		// This entry describes H264 over TCP. The JPEG entry below declares the same set of stream
		// types but uses HTTP.
		var main =
			new MediaStream_RegInfo
			{
				DeviceTypeGuid = new Guid(DeviceTypeGuidText),
				StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
				ConnectionType = NetworkConnectionTypes.TCP,
				Capabilities =
					{
						SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.MainStream | Gardalor.IpDevices.ChannelStreamTypes.AlternativeStream |
											   Gardalor.IpDevices.ChannelStreamTypes.MainStreamAudio |
											   Gardalor.IpDevices.ChannelStreamTypes.AlternativeStreamAudio |
											   Gardalor.IpDevices.ChannelStreamTypes.ArchiveStream |
											   Gardalor.IpDevices.ChannelStreamTypes.JpegStream,
						SupportedExtraParameters = new DeviceParameters[2],
						SupportedDeviceParameters = new DeviceParameters[2]
					}
			};

		host.RegisterMediaStreamInfo(main);

		var sub =
			new MediaStream_RegInfo
			{
				DeviceTypeGuid = new Guid(DeviceTypeGuidText),
				StreamFormat = Gardalor.Config.VideoStreamFormats.JPEG,
				ConnectionType = NetworkConnectionTypes.HTTP,
				Capabilities =
					{
						SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.MainStream | Gardalor.IpDevices.ChannelStreamTypes.AlternativeStream |
											   Gardalor.IpDevices.ChannelStreamTypes.MainStreamAudio |
											   Gardalor.IpDevices.ChannelStreamTypes.AlternativeStreamAudio |
											   Gardalor.IpDevices.ChannelStreamTypes.ArchiveStream |
											   Gardalor.IpDevices.ChannelStreamTypes.JpegStream,
						SupportedExtraParameters = new DeviceParameters[2],
						SupportedDeviceParameters = new DeviceParameters[2]
					}
			};

		host.RegisterMediaStreamInfo(sub);
	}
}
