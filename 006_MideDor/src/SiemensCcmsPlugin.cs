/*
 * Plugin that registers one camera model with the host. The static constructor fills ModelNames
 * and registers each entry with DeviceTypeRegistry. Initialize wires logging, then registers the
 * device type and three media stream descriptions. The device type's factory builds a
 * CameraService and picks a stream provider type for each of up to two streams, based on the
 * requested video format.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

using Basic;

public class SiemensCcmsPlugin : Gardalor.IPlugin
{
	public const string DeviceTypeGuidText = "B8CEC2D6-CFEF-4D47-A2BF-24F2A96CAEDF";

	public const string BrandName = "Siemens";

	/// <summary>
	/// Keyed by device type Guid; holds the single model entry, which RegisterDeviceTypes looks up
	/// by DeviceTypeGuidText.
	/// </summary>
	public static Dictionary<Guid, string> ModelNames;

	/// <summary>
	/// As a static constructor it runs once, before first use of the class, so model registration
	/// happens before Initialize.
	/// </summary>
	static SiemensCcmsPlugin()
	{
		ModelNames = new Dictionary<Guid, string>();
		ModelNames.Add(new Guid(DeviceTypeGuidText), "CCMS-2025");
		foreach(Guid c in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(c, ModelNames[c]);
		}
	}

	/// <summary>
	/// Returns a new Guid each call, but always with the same value.
	/// </summary>
	public Guid Id => new Guid("C8B1A4F3-7A5D-4B6A-A848-9E3CA37B8E78");

	public string Name => BrandName;

	public string ProductName => "Macroscop";

	public void Initialize(IPluginHost host)
	{
		// Set before registration so that logging goes through the host's camera log manager.
		LogFacade.LogManager = host.GetCamerasLogManager();
		RegisterDeviceTypes(host);
	}

	private void RegisterDeviceTypes(IPluginHost b)
	{
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo();
		devType_RegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;
		// Flags are combined with bitwise OR, declaring video, PTZ and external network ports
		// together.
		devType_RegInfo.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.Ptz | DevType_Capabilities.ExternalNetworkPorts;
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		// The factory reads subParams[0] without a length check, so it expects at least one
		// element; an empty array throws IndexOutOfRangeException.
		devType_RegInfo.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		{
			CameraService customChannelStreamService = new CameraService(conParam, subParams);
			// H265 maps to LiveStreamProvider, MJPEG to AltReadFileStreamProvider and Mpeg4 to
			// SiemensMpeg4StreamProvider. Other formats leave the service's Primary entry as the
			// constructor set it.
			if (subParams[0].StreamFormat == VideoStreamFormats.H265)
			{
				customChannelStreamService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(LiveStreamProvider);
			}
			else if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
			{
				customChannelStreamService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(AltReadFileStreamProvider);
			}
			else if (subParams[0].StreamFormat == VideoStreamFormats.Mpeg4)
			{
				customChannelStreamService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(SiemensMpeg4StreamProvider);
			}
			// A second element selects the ExtraStream provider by the same format mapping.
			if (subParams.Length > 1)
			{
				if (subParams[1].StreamFormat == VideoStreamFormats.H265)
				{
					customChannelStreamService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(LiveStreamProvider);
				}
				else if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
				{
					customChannelStreamService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(AltReadFileStreamProvider);
				}
				else if (subParams[1].StreamFormat == VideoStreamFormats.Mpeg4)
				{
					customChannelStreamService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(SiemensMpeg4StreamProvider);
				}
			}
			return customChannelStreamService;
		};
		b.RegisterDevType(devType_RegInfo);
		// The three stream registrations differ only in StreamFormat: H265, MJPEG and Mpeg4. Each
		// uses UDP, allows Primary and ExtraStream, and has two-element parameter arrays left at
		// default values.
		MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo();
		mediaStream_RegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
		mediaStream_RegInfo.StreamFormat = VideoStreamFormats.H265;
		mediaStream_RegInfo.ConnectionType = NetworkConnectionTypes.UDP;
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
		mediaStream_RegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStream_RegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		b.RegisterMediaStreamInfo(mediaStream_RegInfo);
		MediaStream_RegInfo mediaStream_RegInfo2 = new MediaStream_RegInfo();
		mediaStream_RegInfo2.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
		mediaStream_RegInfo2.StreamFormat = VideoStreamFormats.MJPEG;
		mediaStream_RegInfo2.ConnectionType = NetworkConnectionTypes.UDP;
		mediaStream_RegInfo2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
		mediaStream_RegInfo2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStream_RegInfo2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		b.RegisterMediaStreamInfo(mediaStream_RegInfo2);
		MediaStream_RegInfo mediaStream_RegInfo3 = new MediaStream_RegInfo();
		mediaStream_RegInfo3.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
		mediaStream_RegInfo3.StreamFormat = VideoStreamFormats.Mpeg4;
		mediaStream_RegInfo3.ConnectionType = NetworkConnectionTypes.UDP;
		mediaStream_RegInfo3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
		mediaStream_RegInfo3.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStream_RegInfo3.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		b.RegisterMediaStreamInfo(mediaStream_RegInfo3);
	}
}
