/*
 * Registers seven camera device types with the plugin host, each with its model name,
 * capabilities, network ports, optional discovery credentials and a factory that builds a
 * CameraService for a connection. The static constructor runs before any other member of the class
 * is used; it builds the two port descriptors, fills ModelNames and records every model in
 * DeviceTypeRegistry. After that, Initialize sets up logging and calls one Register method per
 * device type. Each Register method first calls RegisterDevType, then registers one or more
 * MediaStream_RegInfo entries under the same device GUID that describe the formats and stream
 * types the host may request. The GetCameraService delegates run later, once per connection, and
 * fill StreamSourceTypes to choose which class handles each channel stream type.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.BSP.B050_VF_01.Detection;
using MideDor.DevCon.BSP.MPX5_4_2.Detection;
using MideDor.DevCon.BSP.PTZ20_02.Detection;
using MideDor.DevCon.NoviCAM.Models.Detection;
using MideDor.DevCon.PSIA.IO;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using NoviCamVideoStream = AkSubStream;

/// <summary>
/// The main MideDor plugin.
/// </summary>
public class MacroscopPlugin16 : IPlugin
{
	/// <summary>
	/// External port value for the ONVIF descriptor; only the descriptor built in the static
	/// constructor reads it.
	/// </summary>
	private const int OnvifExternalPort = 2000;

	/// <summary>
	/// Set once in the static constructor; only the first PTZ model lists it among its external
	/// ports.
	/// </summary>
	private static readonly ExternalNetworkPortDescriptor OnvifPortDescriptor;

	/// <summary>
	/// Public and writable, but RegisterBspVfNv copies its value into the registration list at
	/// registration time, so assigning a new descriptor afterwards does not change a device type
	/// that is already registered.
	/// </summary>
	public static ExternalNetworkPortDescriptor BspDetectionPortDescriptor;

	/// <summary>
	/// The registration methods and the static constructor also write this GUID out as a literal,
	/// so a change must be made in every place, or the ModelNames lookup for that device will throw
	/// KeyNotFoundException.
	/// </summary>
	private const string BoDoDi20Guid = "AF187296-B201-4C28-9061-C5F11FBE178C";

	private const string BoDiXxGuid = "6AF529A2-8C9D-490B-A381-FABEB50975D9";

	private const string BspVfNvGuid = "6AC069D3-0EC6-44CD-84BD-9BC90DFFC49A";

	private const string Ptz20_02Guid = "91230693-BF39-466F-80F9-BACDA443DF1A";

	private const string Mpx5_4_2Guid = "5074D976-3063-4823-9FF2-31D74155BCFB";

	private const string Ptz20_01Guid = "3A64AE24-E32F-4598-8087-2F4AC978021B";

	private const string DaFlVfGuid = "873865C4-7779-49C9-B74E-4777FA9F161E";

	private const string BrandName = "BSP";

	/// <summary>
	/// Maps each device type GUID to its display model name. The static constructor fills it, and
	/// every Register method indexes it, so a GUID missing here makes registration throw.
	/// </summary>
	private static readonly Dictionary<Guid, string> ModelNames;

	/// <summary>
	/// Builds a new Guid on each read, but the value is always the same, so the plugin's identity
	/// stays stable.
	/// </summary>
	public Guid Id => new Guid("F9330237-0BED-4B0A-94F5-1A1888184A08");

	public string Name => BrandName;

	public string Vendor => "Macroscop";


	/// <summary>
	/// Plugin initialization.
	/// </summary>
	public void Initialize(IPluginHost host)
	{
		// Set before any registration so that classes created by the registrations can log through
		// LogFacade.
		LogFacade.LogManager = host.GetCamerasLogManager();
		// Each call registers its device type first and its media stream entries after it; the
		// calls do not depend on each other's results.
		RegisterPtz20_01(host);
		RegisterBoDoDi20(host);
		RegisterBoDiXx(host);
		RegisterBspVfNv(host);
		RegisterPtz20_02(host);
		RegisterMpx5_4_2(host);
		RegisterDaFlVf(host);
	}

	private void RegisterPtz20_01(IPluginHost b)
	{
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(Ptz20_01Guid)
		};
		devType_RegInfo.DevTypeBrandName = BrandName;
		// Throws KeyNotFoundException if the GUID was not added to ModelNames in the static
		// constructor.
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.Capabilities = (DevType_Capabilities)90117L;
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			OnvifPortDescriptor,
			NetworkPortCatalog.DefaultPortDescriptor
		};
		// Runs once for each connection the host opens. The returned service maps each channel
		// stream type to the class that will serve it.
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters connParams, SubStreamParameters[] subStreamParameters)
		{
			CameraService obj = new CameraService(connParams, subStreamParameters)
			{
				AlarmSource = new AlarmIoController2(connParams),
				PtzController = new OnvifPtzController(connParams, true)
			};
			obj.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(HdVgaStreamSource);
			obj.StreamSourceTypes[ChannelStreamTypes.PrimarySecondary] = typeof(HdVgaStreamSource);
			obj.StreamSourceTypes[ChannelStreamTypes.MdStream] = typeof(AlarmPollingSource);
			obj.StreamSourceTypes[ChannelStreamTypes.IO] = typeof(AlarmPollingSource);
			// Extra streams are mapped only when exactly two sub-stream parameter sets are passed:
			// with one set only the primary types get a source, and three or more sets also leave
			// the extra types unmapped.
			if (subStreamParameters.Length == 2)
			{
				obj.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(HdVgaStreamSource);
				obj.StreamSourceTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(HdVgaStreamSource);
			}
			return obj;
		};
		b.RegisterDevType(devType_RegInfo);
		// The nested "Capabilities = { ... }" initializer sets properties on the object the
		// constructor already created, so it relies on MediaStream_RegInfo never leaving
		// Capabilities null; otherwise it throws NullReferenceException.
		MediaStream_RegInfo objectToRegister = new MediaStream_RegInfo
		{
			DeviceTypeGuid = devType_RegInfo.DeviceTypeGuid,
			StreamFormat = (VideoStreamFormats)3,
			ConnectionType = (NetworkConnectionTypes)5,
			Capabilities = 
			{
				SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO)
			}
		};
		b.RegisterMediaStreamInfo(objectToRegister);
		// The same stream types are registered a second time, here for a different video format
		// value, so the host can accept either format.
		MediaStream_RegInfo objectToRegister2 = new MediaStream_RegInfo
		{
			DeviceTypeGuid = devType_RegInfo.DeviceTypeGuid,
			StreamFormat = (VideoStreamFormats)1,
			ConnectionType = (NetworkConnectionTypes)5,
			Capabilities = 
			{
				SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO)
			}
		};
		b.RegisterMediaStreamInfo(objectToRegister2);
	}

	private void RegisterPtz20_02(IPluginHost b)
	{
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid("91230693-BF39-466F-80F9-BACDA443DF1A")
		};
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;
		devType_RegInfo.Capabilities = (DevType_Capabilities)73733L;
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		// Only the motion-detection stream gets a model-specific source. Video uses
		// VideoSubStreamSource, and PTZ goes through PtzConfigSource.
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService obj = new CameraService(conParam, subParams)
			{
				PtzController = new PtzConfigSource(conParam)
			};
			obj.StreamSourceTypes[ChannelStreamTypes.MdStream] = typeof(PTZ20_02_DetectionSubStream);
			obj.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(VideoSubStreamSource);
			obj.StreamSourceTypes[ChannelStreamTypes.PrimarySecondary] = typeof(VideoSubStreamSource);
			if (subParams.Length == 2)
			{
				obj.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(VideoSubStreamSource);
				obj.StreamSourceTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(VideoSubStreamSource);
			}
			return obj;
		};
		b.RegisterDevType(devType_RegInfo);
		MediaStream_RegInfo objectToRegister = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("91230693-BF39-466F-80F9-BACDA443DF1A"),
			StreamFormat = (VideoStreamFormats)3,
			ConnectionType = (NetworkConnectionTypes)5,
			Capabilities = 
			{
				SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream)
			}
		};
		b.RegisterMediaStreamInfo(objectToRegister);
		// Unlike the first entry, this format lists ExtraStream and MdStream but not Primary.
		MediaStream_RegInfo objectToRegister2 = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("91230693-BF39-466F-80F9-BACDA443DF1A"),
			StreamFormat = (VideoStreamFormats)1,
			ConnectionType = (NetworkConnectionTypes)5,
			Capabilities = 
			{
				SupportedStreamTypes = (ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream)
			}
		};
		b.RegisterMediaStreamInfo(objectToRegister2);
	}

	private void RegisterMpx5_4_2(IPluginHost b)
	{
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid("5074D976-3063-4823-9FF2-31D74155BCFB"),
			GetDiscoveryKit = () => new DiscoveryKit
			{
				AuthInformation = new NetworkCredential("admin", "admin")
			}
		};
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;
		devType_RegInfo.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.Ptz | DevType_Capabilities.ExternalNetworkPorts;
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		// No PtzController or AlarmSource is set here, even though the Ptz capability flag is
		// declared for this type.
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService obj = new CameraService(conParam, subParams);
			obj.StreamSourceTypes[ChannelStreamTypes.MdStream] = typeof(MPX5_4_2_DetectionSubStream);
			obj.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(AvStreamSource);
			obj.StreamSourceTypes[ChannelStreamTypes.PrimarySecondary] = typeof(AvStreamSource);
			if (subParams.Length == 2)
			{
				obj.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(AvStreamSource);
				obj.StreamSourceTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(AvStreamSource);
			}
			return obj;
		};
		b.RegisterDevType(devType_RegInfo);
		MediaStream_RegInfo objectToRegister = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("5074D976-3063-4823-9FF2-31D74155BCFB"),
			StreamFormat = (VideoStreamFormats)3,
			ConnectionType = (NetworkConnectionTypes)5,
			Capabilities = 
			{
				SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream)
			}
		};
		b.RegisterMediaStreamInfo(objectToRegister);
		MediaStream_RegInfo objectToRegister2 = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("5074D976-3063-4823-9FF2-31D74155BCFB"),
			StreamFormat = (VideoStreamFormats)1,
			ConnectionType = (NetworkConnectionTypes)5,
			Capabilities = 
			{
				SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream)
			}
		};
		b.RegisterMediaStreamInfo(objectToRegister2);
		// This third format entry goes through MediaStreamRegistrar.RegisterIfKnownFormat and is
		// not passed to the host directly like the other two.
		MediaStream_RegInfo objectToRegister3 = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("5074D976-3063-4823-9FF2-31D74155BCFB"),
			StreamFormat = (VideoStreamFormats)4,
			ConnectionType = (NetworkConnectionTypes)5,
			Capabilities = 
			{
				SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream)
			}
		};
		MediaStreamRegistrar.RegisterIfKnownFormat(b, objectToRegister3);
	}

	private void RegisterBoDiXx(IPluginHost b)
	{
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid("6AF529A2-8C9D-490B-A381-FABEB50975D9"),
			GetDiscoveryKit = () => new DiscoveryKit
			{
				AuthInformation = new NetworkCredential("admin", "")
			}
		};
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;
		devType_RegInfo.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.Ptz | DevType_Capabilities.ExternalNetworkPorts;
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		// Video streams use AkSubStream through the NoviCamVideoStream alias, and detection uses
		// NoviCAM_DetectionSubStream.
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService obj = new CameraService(conParam, subParams);
			obj.StreamSourceTypes[ChannelStreamTypes.MdStream] = typeof(NoviCAM_DetectionSubStream);
			obj.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(NoviCamVideoStream);
			obj.StreamSourceTypes[ChannelStreamTypes.PrimarySecondary] = typeof(NoviCamVideoStream);
			if (subParams.Length == 2)
			{
				obj.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(NoviCamVideoStream);
				obj.StreamSourceTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(NoviCamVideoStream);
			}
			return obj;
		};
		b.RegisterDevType(devType_RegInfo);
		MediaStream_RegInfo objectToRegister = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("6AF529A2-8C9D-490B-A381-FABEB50975D9"),
			StreamFormat = (VideoStreamFormats)3,
			ConnectionType = (NetworkConnectionTypes)5,
			Capabilities = 
			{
				SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream)
			}
		};
		b.RegisterMediaStreamInfo(objectToRegister);
	}

	private void RegisterBspVfNv(IPluginHost b)
	{
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid("6AC069D3-0EC6-44CD-84BD-9BC90DFFC49A"),
			GetDiscoveryKit = () => new DiscoveryKit
			{
				AuthInformation = new NetworkCredential("admin", "123456")
			}
		};
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;
		devType_RegInfo.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.Ptz | DevType_Capabilities.ExternalNetworkPorts;
		// The detection port descriptor is listed next to the default port, so the host also
		// offers this device's detection port as an external port.
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor,
			BspDetectionPortDescriptor
		};
		// Only Primary and, with exactly two sub-stream sets, ExtraStream are mapped;
		// PrimarySecondary and the archive types get no source.
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService obj = new CameraService(conParam, subParams);
			obj.StreamSourceTypes[ChannelStreamTypes.MdStream] = typeof(BSP_DetectionSubStream);
			obj.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(PsiaMpeg4Stream2);
			if (subParams.Length == 2)
			{
				obj.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(PsiaMpeg4Stream2);
			}
			return obj;
		};
		b.RegisterDevType(devType_RegInfo);
		MediaStream_RegInfo objectToRegister = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("6AC069D3-0EC6-44CD-84BD-9BC90DFFC49A"),
			StreamFormat = (VideoStreamFormats)3,
			ConnectionType = (NetworkConnectionTypes)5,
			Capabilities = 
			{
				SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream)
			}
		};
		b.RegisterMediaStreamInfo(objectToRegister);
	}

	private void RegisterBoDoDi20(IPluginHost b)
	{
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid("AF187296-B201-4C28-9061-C5F11FBE178C"),
			GetDiscoveryKit = () => new DiscoveryKit
			{
				AuthInformation = new NetworkCredential("admin", "admin")
			}
		};
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;
		devType_RegInfo.Capabilities = (DevType_Capabilities)4276229L;
		// The codec is declared dynamic. GetOutputSoundCodec reads the actual codec over a new
		// IsapiTwoWayAudioChannel built from the connection parameters on each call.
		devType_RegInfo.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
		devType_RegInfo.GetOutputSoundCodec = (ConnectionParameters conParam) => new IsapiTwoWayAudioChannel(conParam).GetOutputSoundCodec();
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService obj = new CameraService(conParam, subParams)
			{
				AlarmSource = new PsiaIoPortControl(conParam)
			};
			// The fixed IO, motion and audio mappings are set before the loop, which only writes
			// the video channel types derived from the sub-streams.
			obj.StreamSourceTypes[ChannelStreamTypes.IO] = typeof(Psia_AlarmSubStream);
			obj.StreamSourceTypes[ChannelStreamTypes.MdStream] = typeof(AlertStreamFrameProvider);
			obj.StreamSourceTypes[ChannelStreamTypes.AudioDirect] = typeof(VeldedorAudioSubStream);
			SubStreamParameters[] array = subParams;
			// Unlike the other models, the video mapping here is driven by each sub-stream's
			// StreamType and not by the array length. Any number of sub-streams is handled. If two
			// sets share a StreamType, they write the same keys and the later write simply
			// replaces the earlier one.
			foreach (SubStreamParameters subStreamParameters in array)
			{
				// Each sub-stream fills two channel types: its primary one and its secondary one,
				// as computed by StreamTypeExtensions. Both are mapped to the same class.
				ChannelStreamTypes channelStreamTypes = StreamTypeExtensions.ToPrimaryChannelType(subStreamParameters.StreamType);
				ChannelStreamTypes channelStreamTypes2 = StreamTypeExtensions.ToSecondaryChannelType(subStreamParameters.StreamType);
				obj.StreamSourceTypes[channelStreamTypes] = typeof(PortOverrideCameraService);
				obj.StreamSourceTypes[channelStreamTypes2] = typeof(PortOverrideCameraService);
			}
			return obj;
		};
		b.RegisterDevType(devType_RegInfo);
		// Declares the widest set of stream types of all the models, including audio, IO and the
		// Extra2 and Extra3 live and archive streams, to match the per-sub-stream loop.
		MediaStream_RegInfo objectToRegister = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("AF187296-B201-4C28-9061-C5F11FBE178C"),
			StreamFormat = (VideoStreamFormats)3,
			ConnectionType = (NetworkConnectionTypes)5,
			Capabilities = 
			{
				SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3ArchiveStream)
			}
		};
		b.RegisterMediaStreamInfo(objectToRegister);
	}

	/// <summary>
	/// Static, and written as a single object initializer; the GUID is held in a local so that the
	/// registration and the model name lookup use the same value.
	/// </summary>
	private static void RegisterDaFlVf(IPluginHost b)
	{
		Guid guid = new Guid("873865C4-7779-49C9-B74E-4777FA9F161E");
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = guid,
			DevTypeBrandName = BrandName,
			DevTypeModelName = ModelNames[guid],
			GetDiscoveryKit = () => new DiscoveryKit
			{
				AuthInformation = new NetworkCredential("admin", "admin")
			},
			Capabilities = DevType_Capabilities.Video | DevType_Capabilities.Ptz | DevType_Capabilities.ExternalNetworkPorts,
			ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
			{
				NetworkPortCatalog.DefaultPortDescriptor
			},
			GetCameraService = delegate(ConnectionParameters conParams, SubStreamParameters[] subStreamParameterses)
			{
				CameraService obj = new CameraService(conParams, subStreamParameterses);
				obj.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(AvStreamSource);
				// As in the other models, the extra stream is mapped only when exactly two
				// sub-stream sets are given.
				if (subStreamParameterses.Length == 2)
				{
					obj.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(AvStreamSource);
				}
				return obj;
			}
		};
		b.RegisterDevType(devType_RegInfo);
		// Both formats get the same entry from one helper, which differs only in StreamFormat.
		MediaStream_RegInfo objectToRegister = Create_DA_xx_xx_MediaStreamInfo((VideoStreamFormats)3);
		b.RegisterMediaStreamInfo(objectToRegister);
		MediaStream_RegInfo objectToRegister2 = Create_DA_xx_xx_MediaStreamInfo((VideoStreamFormats)1);
		b.RegisterMediaStreamInfo(objectToRegister2);
	}

	/// <summary>
	/// Hard-codes the same GUID as RegisterDaFlVf, so the two must change together. It assigns a
	/// new MediaStream_Capabilities object, where the other entries fill the existing Capabilities
	/// instance.
	/// </summary>
	private static MediaStream_RegInfo Create_DA_xx_xx_MediaStreamInfo(VideoStreamFormats streamFormat)
	{
		return new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("873865C4-7779-49C9-B74E-4777FA9F161E"),
			StreamFormat = streamFormat,
			ConnectionType = (NetworkConnectionTypes)5,
			Capabilities = new MediaStream_Capabilities
			{
				SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream)
			}
		};
	}

	/// <summary>
	/// The runtime runs this once, before the first use of any static member or the first instance,
	/// so ModelNames and the descriptors are ready when Initialize runs.
	/// </summary>
	static MacroscopPlugin16()
	{
		// Built with 80 and OnvifExternalPort as its first two arguments; the two strings are the
		// names passed for the port's name and comment.
		OnvifPortDescriptor = new ExternalNetworkPortDescriptor(80, OnvifExternalPort, "OnvifPort", "OnvifPortComment", (NetworkPortType)1, ProtocolType.Tcp);
		BspDetectionPortDescriptor = new ExternalNetworkPortDescriptor(8091, 8091, "BSPDetectionPortName", "BSPDetectionPortComment", (NetworkPortType)1, ProtocolType.Tcp);
		// Dictionary.Add throws ArgumentException on a duplicate key, so each GUID may appear only
		// once in the lines below.
		ModelNames = new Dictionary<Guid, string>();
		ModelNames.Add(new Guid("AF187296-B201-4C28-9061-C5F11FBE178C"), "BO,DO,DI)20-(FL,WA,WDR)-0(2,3)");
		ModelNames.Add(new Guid("6AF529A2-8C9D-490B-A381-FABEB50975D9"), "(BO,DI)xx-(FL,IR,POE)-0(2,3,4)");
		ModelNames.Add(new Guid("6AC069D3-0EC6-44CD-84BD-9BC90DFFC49A"), "(B0,D0,DI)xx-(VF,NV)-01");
		ModelNames.Add(new Guid("91230693-BF39-466F-80F9-BACDA443DF1A"), "PTZ20-xxx-02");
		ModelNames.Add(new Guid("5074D976-3063-4823-9FF2-31D74155BCFB"), "MPX5_4_2");
		ModelNames.Add(new Guid("3A64AE24-E32F-4598-8087-2F4AC978021B"), "PTZ20-xxx-01");
		ModelNames.Add(new Guid("873865C4-7779-49C9-B74E-4777FA9F161E"), "DA-FL-07, DA-VF-35");
		// Every model in the dictionary is recorded in DeviceTypeRegistry here, before Initialize
		// registers the device types with the host.
		foreach (Guid key in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
		}
	}
}
