/*
 * Registers GarvoLix camera and recorder device types with the host when Initialize runs. The
 * static constructor first fills ModelNamesByGuid and passes each model name to
 * DeviceTypeRegistry. Each Register method then reads its display name from that dictionary and
 * fills a DevType_RegInfo with discovery, capabilities, ports and a GetCameraService factory. It
 * registers that info and then registers media stream entries for each supported video format. The
 * factories run later, once per delegate call, and map channel stream types to the sub-stream
 * classes the host should create; many of the using aliases above resolve to one shared class.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.PSIA.IO;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor;
// The drivers this plug-in names, joined to the built classes doing that work (README).
using BelravioDeviceFinder = DHDiscovery3;
using GenericSubStream = GarvolixAudioStream;
using Ipc2NcxxxxxSubStream = MelnonexArchiveSubStream;
using GarvolixSeriesConnectionHandler = CameraStreaming.CameraAlarmOutputController;
using Garvolix1xCamConnectionHandler = CameraStreaming.CameraAlarmOutputController;
using GarvoLix_IPC_Series_AlarmSubStream = MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO.BELRAVIO_DD3_AlarmSubStream;
using GarvoLix_IPC_Series_DetectionSubStream = MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO.BELRAVIO_DD3_AlarmSubStream;
using SnlAlarmSubStream = MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO.BELRAVIO_DD3_AlarmSubStream;
using Garvolix_IPC_12_IOSubStream = MideDor.DevCon.GarvoLix.Models.GarvoLix_IPC43WDN.IO.DigitalInputs.GARVOLIX_IPC43WDN_AlarmSubStream;
using MelnonexMotionSubStream = MotionStream;
using Garvolix1xCamLiveSubStream = GarvolixLiveSubStream;
using Ips4100AStreamProvider = GarvolixLiveSubStream;
using Ips4100AMetaSubStream = GarvolixAudioStream;
using SnlLiveFrameProvider = RtspPortResolver2;
using SnlLiveCameraStream = RtspPortResolver2;
using SnlLiveSimpleCameraStream = RtspPortResolver2;
using PortProbeCameraStream = Ipc11SettingsHandler;
using Garvolix1xCamSubStream = GarvolixArchiveSubStreamFactory;
using Garvolix1xCamFrameHandler = ArchiveFragmentProvider3;
using Garvolix1xCamAudioHandler = IsapiTwoWayAudioChannel;
using GarvolixArchiveBackupSubStream = MelnonexArchiveSubStream;
using GarvolixPlaybackSpeeds = MelnonexArchiveSubStream;
using GarvolixLiveStream = MelnonexArchiveSearch;
using ForwardingArchiveProvider = MelnonexArchiveSearch;
using UpnpRegexVerificator = RegexVerificator;
using PsiaOpticalZoomControl = VideoMotionArchiveSearch;
using MelnonexAlternateConnectionHandler = CameraCredentials;
using MideDor.DevCon.GarvoLix.Models.GarvoLix_IPC43WDN.IO.DigitalInputs;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.Discovery;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO;

/// <summary>
/// Implements Gardalor.IPlugin: the host reads Id, Name and Description and calls Initialize.
/// Because of the aliases, the names GarvoLix_IPC_Series_AlarmSubStream,
/// GarvoLix_IPC_Series_DetectionSubStream and SnlAlarmSubStream are all
/// BELRAVIO_DD3_AlarmSubStream, so registrations that map IO and MdStream through them put one
/// class on both keys.
/// </summary>
public class CameraDevicePlugin3 : Gardalor.IPlugin
{
    /// <summary>
    /// Assigned only in the static constructor, which finishes before any instance member can run;
    /// listed only in the R0xLB recorder's port list.
    /// </summary>
    private static readonly Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor Caldabex6xxxDetectionPort;
    /// <summary>
    /// Listed by the IPS4100A registration. The 1NC registration names
    /// DeviceRegistrationPlugin.MelnonexTcpPort, which belongs to that other class, not this field.
    /// </summary>
    private static readonly Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor MelnonexTcpPort;
    /// <summary>
    /// Used only by IPS4100A, whose port list holds this and MelnonexTcpPort in place of
    /// NetworkPortCatalog.DefaultPortDescriptor.
    /// </summary>
    private static readonly Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor RtspPort;

    /// <summary>
    /// Each string is parsed into a Guid where it is used. The fourteen device type ids below must
    /// stay distinct, because the static constructor Adds them to a Dictionary and Add throws
    /// ArgumentException on a duplicate key.
    /// </summary>
    private const string Ipc11Guid = "4DA77545-1631-4300-9193-7254F5D8E77E";
    private const string Ipc12Guid = "299C30C1-867C-496A-B7C0-4F009A35B453";
    private const string IpcLegacyGuid = "9FF1E649-B244-4ACF-A712-65DA0A7B91D1";
    private const string IpcGuid = "62C5C44C-24FB-41AB-8A47-2C55339FAE39";
    private const string IpsLegacyGuid = "B2350293-E14E-4742-8C4B-2F3602D2B844";
    private const string IpsGuid = "7614DC35-143A-4933-81E2-C0327CAE8CCE";
    private const string IpcSeriesGuid = "A361ACEF-847E-4060-A069-A508E12B4DBB";
    /// <summary>
    /// Used only as an alternative id of the IPC type in RegisterIpcDevice; it is never a
    /// ModelNamesByGuid key and is never looked up there.
    /// </summary>
    private const string IpcAlternativeGuid = "4B4BC731-D937-4295-A737-B09E59CBC4F0";
    private const string Ipc52Dn20Guid = "20823A97-46AF-499F-9483-541180BE04C4";
    private const string Ips4100AGuid = "13B4DF5E-B6E5-4D15-BDF0-38F7DA0DCF39";
    private const string R0xLbGuid = "04808D1E-8A38-46FE-886B-5E556628B390";
    /// <summary>
    /// Used only as the R0xLB alternative id; like IpcAlternativeGuid it has no model name entry
    /// and needs none.
    /// </summary>
    private const string R0xLbAlternativeGuid = "7D083129-ED9B-4AF8-B36F-36A01D9D356A";
    private const string Ipc43WdnGuid = "15276203-3BC4-48AD-A647-23CC0E562641";
    private const string Ipc1xSGuid = "5000A532-CB9E-47C7-9328-FCFC90D1E997";
    private const string Nc1xxxGuid = "24E5E5F5-81A1-44DE-8EA9-A9841FB86812";
    private const string Nc2xxxxxGuid = "10EF46FA-0210-4BAA-BD85-104AC53EE066";

    /// <summary>
    /// Serves as brand name for every type, as the plug-in Name, and as a case-insensitive regex
    /// pattern in the ONVIF discovery kits, so any regex metacharacter added to it would change
    /// what those kits match.
    /// </summary>
    private const string VendorName = "GarvoLix";

    /// <summary>
    /// Filled once in the static constructor and only read afterwards; each Register method indexes
    /// it by its own type Guid, so a type without an entry fails with KeyNotFoundException during
    /// Initialize.
    /// </summary>
    private static readonly Dictionary<Guid, string> ModelNamesByGuid;
    /// <summary>
    /// Matches "UPNP" anywhere in the text, ignoring case. Used with Ipc1xSRegex only in
    /// CreateIpc1xSDiscoveryKit; like the other regex fields it is created per plug-in instance and
    /// shared by every kit that instance builds.
    /// </summary>
    private readonly Regex UpnpRegex = new Regex("UPNP",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    /// <summary>
    /// Matches an "IPC1" model followed by one digit and "S", for example "GARVOLIX-IPC11S" or
    /// "garvolix-ipc12s".
    /// </summary>
    private readonly Regex Ipc1xSRegex = new Regex(@"GARVOLIX-IPC1\dS",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    /// <summary>
    /// Plain case-insensitive substring match on the vendor name, without CultureInvariant; paired
    /// with Ipc12Regex in the ONVIF verificator of CreateIpc12DiscoveryKit.
    /// </summary>
    private readonly Regex GarvolixRegex = new Regex("Garvolix",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Unanchored, so "IPC12W" and also "IPC120" match; nothing after the five characters is
    /// checked.
    /// </summary>
    private readonly Regex Ipc12Regex = new Regex(@"IPC12",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Anything may stand between "GarvoLix" and "IPC12", for example "GarvoLix camera IPC12W".
    /// </summary>
    private readonly Regex GarvolixIpc12Regex = new Regex(@"GarvoLix.*IPC12",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Allows spaces and non-word characters between "GarvoLix" and "IPC&lt;digits&gt;", so "GarvoLix-IPC52",
    /// "garvolix IPC12" and "GarvoLix - IPC3" all match.
    /// </summary>
    private readonly Regex GarvolixIpcRegex = new Regex(@"GarvoLix\s*\W*\s*IPC\d+",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Supplies only id, brand and model name to CameraRegistrar.RegisterCameraDevice and passes
    /// null for the last two arguments; this method builds no DevType_RegInfo and no media stream
    /// entries of its own.
    /// </summary>
    private void Register2NcDevice(Gardalor.IPluginHost host)
	{
		// Same value as the Nc2xxxxxGuid constant, which is why the dictionary lookup on the next
		// line finds "2NCxxxxx".
		var id = new Guid("10EF46FA-0210-4BAA-BD85-104AC53EE066");
		var modelName = ModelNamesByGuid[id];
		CameraRegistrar.RegisterCameraDevice(host, id, VendorName, modelName, null, null);
	}

	/// <summary>
	/// Registers the 1NC type: BELRAVIO-based discovery, the default port plus a TCP control port,
	/// cloud storage, archive playback speeds and a fixed G.711 A-law output codec, then H265, H264
	/// and H265_FAST stream entries on Internet connections.
	/// </summary>
	private void Register1NcDevice(Gardalor.IPluginHost host)
	{
		// Same value as Nc1xxxGuid, so the lookup returns "1NCxxx, IPCxxx".
		Guid guid = new Guid("24E5E5F5-81A1-44DE-8EA9-A9841FB86812");
		string modelName = ModelNamesByGuid[guid];
		// The port list names DeviceRegistrationPlugin.MelnonexTcpPort, not this class's field.
		// ArchivePlaybackSpeeds comes from GarvolixPlaybackSpeeds, an alias of
		// MelnonexArchiveSubStream, the same class the factory below maps to PrimaryArchive
		// through GarvolixArchiveBackupSubStream, so the advertised speeds and the archive reader
		// come from one class.
		Gardalor.IpDevices.Registration.DevType_RegInfo dev_RegInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo
		{
			DeviceTypeGuid = guid,
			DevTypeModelName = modelName,
			DevTypeBrandName = VendorName,
			GetDiscoveryKit = Create1NcDiscoveryKit,
			Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)4284437L,
			ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
			{
				NetworkPortCatalog.DefaultPortDescriptor,
				DeviceRegistrationPlugin.MelnonexTcpPort
			},
			ArchivePlaybackSpeeds = GarvolixPlaybackSpeeds.SpeedSteps,
			StorageType = DeviceStorageType.Cloud,
			SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711AOutputSoundCodec(8000, 320),
			GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
			{
				// Each call of this delegate builds a fresh CameraService and fresh controller
				// objects bound to the given conParam; nothing is kept between calls.
				CameraService service = new CameraService(conParam, subParams);
				// GarvolixSeriesConnectionHandler is an alias of CameraAlarmOutputController, the
				// same digital output class IPC-Series and IPC12 use.
				service.DigitalOutputsController = new GarvolixSeriesConnectionHandler(conParam);
				// GarvolixLiveStream is an alias of MelnonexArchiveSearch, the class the R0xLB
				// recorder also uses as its AnalystControllerSource.
				service.AnalystControllerSource = new GarvolixLiveStream(conParam);
				// Through the aliases, IO and MdStream both receive BELRAVIO_DD3_AlarmSubStream.
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.IO] = typeof(GarvoLix_IPC_Series_AlarmSubStream);
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(GarvoLix_IPC_Series_DetectionSubStream);
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.AudioDirect] = typeof(GarvolixAudioStream);
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimaryArchive] = typeof(GarvolixArchiveBackupSubStream);
				// Every sub-stream's StreamType is turned into a primary and a secondary channel
				// key, and both keys map to BersanMjpegStreamProvider. These writes come after the
				// fixed keys above, so if a conversion yielded one of those keys it would replace
				// that entry. Two sub-streams with the same StreamType write the same two keys
				// twice; an empty subParams adds no video keys at all.
				foreach (Gardalor.RealTimeFrameProviding.SubStreamParameters subStreamParameters in subParams)
				{
					Gardalor.IpDevices.ChannelStreamTypes key = StreamTypeExtensions.ToPrimaryChannelType(subStreamParameters.StreamType);
					Gardalor.IpDevices.ChannelStreamTypes key2 = StreamTypeExtensions.ToSecondaryChannelType(subStreamParameters.StreamType);
					service.SubStreamTypes[key] = typeof(BersanMjpegStreamProvider);
					service.SubStreamTypes[key2] = typeof(BersanMjpegStreamProvider);
				}
				return service;
			}
		};
		// The type is registered before its media streams, which are then registered under the
		// same Guid.
		host.RegisterDevType(dev_RegInfo);
		// Uses the helper that takes a format array and one MediaStream_Capabilities object,
		// instead of building one MediaStream_RegInfo per format as the older registrations below
		// do.
		MediaStreamRegistrationExtensions.RegisterMediaStreams(host, guid, new Gardalor.Config.VideoStreamFormats[]
		{
			Gardalor.Config.VideoStreamFormats.H265,
			Gardalor.Config.VideoStreamFormats.H264,
			Gardalor.Config.VideoStreamFormats.H265_FAST
		}, Gardalor.IpDevices.Registration.NetworkConnectionTypes.Internet, new Gardalor.IpDevices.Registration.MediaStream_Capabilities
		{
			SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)7935
		});
	}

	/// <summary>
	/// Registers IPC43WDN with the same BELRAVIO-style discovery and per-StreamType video mapping
	/// as IPC-Series, but with its own IO alarm class, AlarmOutputsProvider for digital outputs,
	/// only the default port, and H264 and H265 stream entries.
	/// </summary>
	private void RegisterIpc43WdnDevice(Gardalor.IPluginHost host)
	{
		Gardalor.IpDevices.Registration.DevType_RegInfo dev_RegInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(Ipc43WdnGuid)
		};
		// Read after the initializer has set DeviceTypeGuid; reading it any earlier would look up
		// Guid.Empty and throw KeyNotFoundException.
		dev_RegInfo.DevTypeModelName = ModelNamesByGuid[dev_RegInfo.DeviceTypeGuid];
		dev_RegInfo.DevTypeBrandName = VendorName;
		// Builds a new discovery kit each time the host asks for one. It matches the same
		// GarvolixIpcRegex used by the IPC-Series and 1NC kits.
		dev_RegInfo.GetDiscoveryKit = new Gardalor.IpDevices.Registration.GetDiscoveryKitDelegate(CreateIpc43WdnDiscoveryKit);
		dev_RegInfo.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)4276229L;
		dev_RegInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		// Same codec arguments as IPC-Series; the 1NC registration passes 320 in place of 640.
		dev_RegInfo.SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711AOutputSoundCodec(8000, 640);
		dev_RegInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			// Unlike IPC-Series, IO here gets GARVOLIX_IPC43WDN_AlarmSubStream while MdStream
			// still resolves to BELRAVIO_DD3_AlarmSubStream, so the two keys use different
			// classes.
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.IO] = typeof(GARVOLIX_IPC43WDN_AlarmSubStream);
			service.DigitalOutputsController = new AlarmOutputsProvider(conParam);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(GarvoLix_IPC_Series_DetectionSubStream);
			// GenericSubStream is an alias of GarvolixAudioStream, the AudioDirect class 1NC names
			// directly.
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.AudioDirect] = typeof(GenericSubStream);
			// Same per-StreamType mapping as the other Melnonex-style models. The last sub-stream
			// with a given StreamType wins.
			foreach (Gardalor.RealTimeFrameProviding.SubStreamParameters subStreamParameters in subParams)
			{
				Gardalor.IpDevices.ChannelStreamTypes key = StreamTypeExtensions.ToPrimaryChannelType(subStreamParameters.StreamType);
				Gardalor.IpDevices.ChannelStreamTypes key2 = StreamTypeExtensions.ToSecondaryChannelType(subStreamParameters.StreamType);
				service.SubStreamTypes[key] = typeof(BersanMjpegStreamProvider);
				service.SubStreamTypes[key2] = typeof(BersanMjpegStreamProvider);
			}
			return service;
		};
		host.RegisterDevType(dev_RegInfo);
		// Parses the constant again; the result equals dev_RegInfo.DeviceTypeGuid, so the streams
		// attach to the type registered above.
		MediaStreamRegistrationExtensions.RegisterMediaStreams(host, new Guid(Ipc43WdnGuid), new Gardalor.Config.VideoStreamFormats[]
		{
			Gardalor.Config.VideoStreamFormats.H264,
			Gardalor.Config.VideoStreamFormats.H265
		}, Gardalor.IpDevices.Registration.NetworkConnectionTypes.Internet, new Gardalor.IpDevices.Registration.MediaStream_Capabilities
		{
			SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)7807
		});
	}

	/// <summary>
	/// Registers the IPC11S/IPC12SW/IPC42L type: Bonjour discovery checked with a UPnP regex
	/// verificator, PSIA IO classes, an output sound codec queried from the camera at run time,
	/// cloud storage, and separate H264 and H265 entries with different stream-type masks.
	/// </summary>
	private void RegisterIpc1xSDevice(Gardalor.IPluginHost host)
	{
		Gardalor.IpDevices.Registration.DevType_RegInfo dev_RegInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(Ipc1xSGuid),
			GetDiscoveryKit = CreateIpc1xSDiscoveryKit
		};
		dev_RegInfo.DevTypeModelName = ModelNamesByGuid[dev_RegInfo.DeviceTypeGuid];
		dev_RegInfo.DevTypeBrandName = VendorName;
		dev_RegInfo.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)606229L;
		dev_RegInfo.StorageType = DeviceStorageType.Cloud;
		// A DynamicOutputSoundCodec is advertised, and the actual codec comes from
		// GetOutputSoundCodec on the next statement.
		dev_RegInfo.SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.DynamicOutputSoundCodec();
		// Each call creates a new IsapiTwoWayAudioChannel for the given connection and returns its
		// codec; nothing is cached between calls.
		dev_RegInfo.GetOutputSoundCodec = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam)
		{
			IsapiTwoWayAudioChannel costumerService = new IsapiTwoWayAudioChannel(conParam);
			return costumerService.GetOutputSoundCodec();
		};
		dev_RegInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		dev_RegInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.IO] = typeof(Psia_AlarmSubStream);
			service.DigitalOutputsController = new PsiaIoPortControl(conParam);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(AlertStreamFrameProvider);
			// PsiaOpticalZoomControl is an alias of VideoMotionArchiveSearch; the instance is
			// passed straight into ArchiveFragmentProvider3, together with null as the third
			// argument.
			PsiaOpticalZoomControl opticalZoomControl = new PsiaOpticalZoomControl(conParam);
			service.AnalystControllerSource = new ArchiveFragmentProvider3(conParam, opticalZoomControl, null);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.AudioDirect] = typeof(VeldedorAudioSubStream);
			// GarvolixArchiveSubStreamFactory is the same class IPC12 maps to PrimaryArchive
			// through its Garvolix1xCamSubStream alias.
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimaryArchive] = typeof(GarvolixArchiveSubStreamFactory);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(GarvolixLiveSubStream);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(GarvolixLiveSubStream);
			// Extra stream keys are mapped only when exactly two sub-stream parameter sets arrive;
			// with one, or with three or more, ExtraStream and ExtraArchiveStream stay unmapped.
			if (subParams.Length == 2)
			{
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(GarvolixLiveSubStream);
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(GarvolixLiveSubStream);
			}
			return service;
		};
		host.RegisterDevType(dev_RegInfo);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mediaStream_RegInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(Ipc1xSGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
			ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Internet
		};
		// Writes through the Capabilities object the new MediaStream_RegInfo already holds. H264
		// gets mask 122 while H265 below gets 127, so the two formats advertise different stream
		// types.
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)122;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mediaStream_RegInfo2 = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(Ipc1xSGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.H265,
			ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Internet
		};
		mediaStream_RegInfo2.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)127;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo2);
	}

	/// <summary>
	/// Registers IPC11(W) with motion detection and RTSP-based video providers only. This method
	/// sets no discovery kit, IO class or archive class, and it registers H264, H265 and MJPEG on
	/// Intranet connections, all with the same stream-type mask.
	/// </summary>
	private void RegisterIpc11Device(Gardalor.IPluginHost host)
	{
		Gardalor.IpDevices.Registration.DevType_RegInfo dev_RegInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(Ipc11Guid)
		};
		dev_RegInfo.DevTypeModelName = ModelNamesByGuid[dev_RegInfo.DeviceTypeGuid];
		dev_RegInfo.DevTypeBrandName = VendorName;
		dev_RegInfo.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)65797L;
		dev_RegInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		dev_RegInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			// MotionStream is also the class IPC(2x-5x) maps to MdStream through its
			// MelnonexMotionSubStream alias.
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(MotionStream);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(RtspStreamProvider4);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(RtspStreamProvider4);
			// Same exactly-two rule as IPC1xS: the extra keys are mapped only for a two-element
			// subParams.
			if (subParams.Length == 2)
			{
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(RtspStreamProvider4);
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspStreamProvider4);
			}
			return service;
		};
		host.RegisterDevType(dev_RegInfo);
		// The three entries differ only in StreamFormat; ConnectionType and mask 47 are the same
		// for all of them.
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mediaStream_RegInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(Ipc11Guid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
			ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Intranet
		};
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)47;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mediaStream_RegInfo2 = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(Ipc11Guid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.H265,
			ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Intranet
		};
		mediaStream_RegInfo2.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)47;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo2);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mediaStream_RegInfo3 = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(Ipc11Guid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
			ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Intranet
		};
		mediaStream_RegInfo3.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)47;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo3);
	}

	/// <summary>
	/// Registers the recorder type: ONVIF plus BELRAVIO discovery, an IP-address change handler,
	/// local storage, archive speed steps from the Melnonex archive class, the default port plus
	/// Caldabex6xxxDetectionPort, and a single H265 Internet stream entry.
	/// </summary>
	private void RegisterR0xLbRecorder(Gardalor.IPluginHost host)
	{
		Gardalor.IpDevices.Registration.DevType_RegInfo devRegInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo();
		// The ONVIF match needs both the vendor name and an R0<digit>LB model, for example
		// "R04LB". A second finder also accepts BELRAVIO-protocol devices whose reply matches "Group",
		// at BELRAVIO priority Garvolix. Both use admin/admin as the default login.
		devRegInfo.GetDiscoveryKit = delegate()
		{
			var andKeepCredentialsFinder = new OnvifDiscoveryKit(new Regex(VendorName, RegexOptions.IgnoreCase), new Regex(@"R0\dLB", RegexOptions.IgnoreCase));
			Regex regex = new Regex("Group", RegexOptions.IgnoreCase);
			andKeepCredentialsFinder.AddTools(new BelravioDeviceFinder(), new RegexDiscoveryFilter(regex, BelravioPriority.Garvolix));
			andKeepCredentialsFinder.AuthInformation = new NetworkCredential("admin", "admin");
			return andKeepCredentialsFinder;
		};
		// The only registration in this class that sets ChangeIpAddress; it is a method group on
		// RecorderIpAddressChanger.
		devRegInfo.ChangeIpAddress = RecorderIpAddressChanger.ChangeIpAddress;
		devRegInfo.DeviceTypeGuid = new Guid(R0xLbGuid);
		devRegInfo.DevTypeModelName = ModelNamesByGuid[devRegInfo.DeviceTypeGuid];
		devRegInfo.DevTypeBrandName = VendorName;
		// Gives the type a second id; that id is never used as a ModelNamesByGuid key, so it needs
		// no entry there.
		devRegInfo.DeviceAlternativeGuids = new[]{new Guid(R0xLbAlternativeGuid)};
		devRegInfo.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)589974L;
		devRegInfo.StorageType = DeviceStorageType.Local;
		// Ipc2NcxxxxxSubStream is an alias of MelnonexArchiveSubStream, the same class mapped to
		// PrimaryArchive in the factory, so the speed steps and the archive reader come from one
		// class.
		devRegInfo.ArchivePlaybackSpeeds = Ipc2NcxxxxxSubStream.SpeedSteps;
		// Caldabex6xxxDetectionPort carries the same TCP port number as MelnonexTcpPort but under
		// its own name and comment keys.
		devRegInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor,
			Caldabex6xxxDetectionPort
		};
		devRegInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			// Live video for the recorder uses the Melnonex real-time stream. Archive access goes
			// through ForwardingArchiveProvider.
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(MelnonexRealTimeStream);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(MelnonexRealTimeStream);
			// ForwardingArchiveProvider is an alias of MelnonexArchiveSearch.
			service.AnalystControllerSource = new ForwardingArchiveProvider(conParam);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimaryArchive] = typeof(Ipc2NcxxxxxSubStream);
			// Only a two-element subParams maps the extra keys, and they use the live Melnonex
			// class, not the archive one.
			if (subParams.Length == 2)
			{
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(MelnonexRealTimeStream);
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(MelnonexRealTimeStream);
			}
			return service;
		};
		host.RegisterDevType(devRegInfo);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mediaStream_RegInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(R0xLbGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.H265,
			ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Internet
		};
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)143;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo);
	}

	/// <summary>
	/// Registers IPS4100A: ONVIF discovery by vendor and model, RTSP and TCP control ports, an
	/// audio sub-stream, per-format video mapping for up to two sub-streams, and H264 and H265
	/// Internet entries with mask 15.
	/// </summary>
	private void RegisterIps4100ADevice(Gardalor.IPluginHost host)
	{
		Gardalor.IpDevices.Registration.DevType_RegInfo devRegInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo();
		devRegInfo.GetDiscoveryKit = delegate()
		{
			// The model regex accepts optional spaces and a hyphen, so "IPS-4100A", "IPS 4100 A"
			// and "ips4100a" all match, while "IPS4100B" does not.
			return new OnvifDiscoveryKit(new Regex(VendorName, RegexOptions.IgnoreCase), new Regex(@"IPS\s*-?\s*4100\s*A", RegexOptions.IgnoreCase));
		};
		devRegInfo.DeviceTypeGuid = new Guid(Ips4100AGuid);
		devRegInfo.DevTypeModelName = ModelNamesByGuid[devRegInfo.DeviceTypeGuid];
		devRegInfo.DevTypeBrandName = VendorName;
		devRegInfo.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)73862L;
		devRegInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
		{
			RtspPort,
			MelnonexTcpPort
		};
		devRegInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			// Ips4100AMetaSubStream is an alias of GarvolixAudioStream, the same AudioDirect class
			// other Melnonex-style models use.
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.AudioDirect] = typeof(Ips4100AMetaSubStream);
			// subParams[0] is read without a length check, so an empty array throws
			// IndexOutOfRangeException. H264 and H265 both map to Ips4100AStreamProvider
			// (GarvolixLiveSubStream); any other format leaves Primary and PrimarySecondary
			// unmapped.
			if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
			{
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(Ips4100AStreamProvider);
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(Ips4100AStreamProvider);
			}
			else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H265)
			{
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(Ips4100AStreamProvider);
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(Ips4100AStreamProvider);
			}
			// The second sub-stream follows the same per-format rule, and is read only when
			// exactly two are given.
			if (subParams.Length == 2)
			{
				if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
				{
					service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(Ips4100AStreamProvider);
					service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(Ips4100AStreamProvider);
				}
				else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H265)
				{
					service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(Ips4100AStreamProvider);
					service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(Ips4100AStreamProvider);
				}
			}
			return service;
		};
		host.RegisterDevType(devRegInfo);
		// Both entries use the same connection type and mask and differ only in StreamFormat.
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mediaStream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		mediaStream.DeviceTypeGuid = new Guid(Ips4100AGuid);
		mediaStream.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
		mediaStream.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Internet;
		mediaStream.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)15;
		host.RegisterMediaStreamInfo(mediaStream);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mediaStream2 = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		mediaStream2.DeviceTypeGuid = new Guid(Ips4100AGuid);
		mediaStream2.StreamFormat = Gardalor.Config.VideoStreamFormats.H265;
		mediaStream2.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Internet;
		mediaStream2.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)15;
		host.RegisterMediaStreamInfo(mediaStream2);
	}

	/// <summary>
	/// Registers IPC52DN20, found by ONVIF as an "SD65XX-HN" device. IO and MdStream both get
	/// BELRAVIO_DD3_AlarmSubStream, written here with its full name rather than an alias, and video
	/// keys come from the per-StreamType loop.
	/// </summary>
	public void RegisterIpc52Dn20Device(Gardalor.IPluginHost host)
	{
		Gardalor.IpDevices.Registration.DevType_RegInfo dev_RegInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(Ipc52Dn20Guid)
		};
		dev_RegInfo.GetDiscoveryKit = delegate()
		{
			// Discovery looks for "Group" as the maker and the SD65XX-HN model string, not the GarvoLix
			// name. Credentials are passed straight to the kit.
			return new OnvifDiscoveryKit(new Regex(@"Group", RegexOptions.IgnoreCase), new Regex(@"SD65XX-HN", RegexOptions.IgnoreCase), new NetworkCredential("admin", "admin"));
		};
		dev_RegInfo.DevTypeModelName = ModelNamesByGuid[dev_RegInfo.DeviceTypeGuid];
		dev_RegInfo.DevTypeBrandName = VendorName;
		dev_RegInfo.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)4268037L;
		dev_RegInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		dev_RegInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.IO] = typeof(MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO.BELRAVIO_DD3_AlarmSubStream);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO.BELRAVIO_DD3_AlarmSubStream);
			// Same per-StreamType loop as IPC-Series: each sub-stream writes its primary and
			// secondary keys with BersanMjpegStreamProvider, and an empty subParams maps no video
			// keys.
			foreach (Gardalor.RealTimeFrameProviding.SubStreamParameters subStreamParameters in subParams)
			{
				Gardalor.IpDevices.ChannelStreamTypes key = StreamTypeExtensions.ToPrimaryChannelType(subStreamParameters.StreamType);
				Gardalor.IpDevices.ChannelStreamTypes key2 = StreamTypeExtensions.ToSecondaryChannelType(subStreamParameters.StreamType);
				service.SubStreamTypes[key] = typeof(BersanMjpegStreamProvider);
				service.SubStreamTypes[key2] = typeof(BersanMjpegStreamProvider);
			}
			return service;
		};
		host.RegisterDevType(dev_RegInfo);
		// H264 and H265 only, with mask 7791, which differs from the 7807 used by IPC-Series and
		// IPC43WDN.
		MediaStreamRegistrationExtensions.RegisterMediaStreams(host, new Guid(Ipc52Dn20Guid), new Gardalor.Config.VideoStreamFormats[]
		{
			Gardalor.Config.VideoStreamFormats.H264,
			Gardalor.Config.VideoStreamFormats.H265
		}, Gardalor.IpDevices.Registration.NetworkConnectionTypes.Internet, new Gardalor.IpDevices.Registration.MediaStream_Capabilities
		{
			SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)7791
		});
	}

	/// <summary>
	/// Runs once, before the first instance is created or any static member is used, so the port
	/// descriptors and ModelNamesByGuid exist before Initialize calls any Register method.
	/// </summary>
	static CameraDevicePlugin3()
	{
		// Shares port 37777 with MelnonexTcpPort. Only the name and comment keys differ, so R0xLB and
		// IPS4100A show the same TCP port under different labels.
		Caldabex6xxxDetectionPort =
			new Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor(
				37777,
				37777,
				"Caldabex6xxxDetectionPortName",
				"Caldabex6xxxDetection",
				Gardalor.IpDevices.NetworkPorts.NetworkPortType.ControlConnection,
				ProtocolType.Tcp);
		MelnonexTcpPort =
			new Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor(
				37777,
				37777,
				"MelnonexTcpPortName",
				"MelnonexTcpPortComment",
				Gardalor.IpDevices.NetworkPorts.NetworkPortType.ControlConnection,
				ProtocolType.Tcp);
		// Unlike the two 37777 descriptors, this one passes two different numbers, 554 and 1554.
		RtspPort =
			new Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor(
				554,
				1554,
				"RtspPortName",
				"RtspPortComment",
				Gardalor.IpDevices.NetworkPorts.NetworkPortType.ControlConnection,
				ProtocolType.Tcp);
		// Each Add throws ArgumentException on a repeated Guid, which would abort the type
		// initializer and leave the class unusable.
		ModelNamesByGuid = new Dictionary<Guid, string>();
		ModelNamesByGuid.Add(new Guid(IpcSeriesGuid), @"IPC-Series");
		ModelNamesByGuid.Add(new Guid(Nc1xxxGuid), @"1NCxxx, IPCxxx");
		ModelNamesByGuid.Add(new Guid(Ipc52Dn20Guid), @"IPC52DN20");
		ModelNamesByGuid.Add(new Guid(Ipc12Guid), @"IPC12(W)");
		ModelNamesByGuid.Add(new Guid(Ipc11Guid), @"IPC11(W)");
		ModelNamesByGuid.Add(new Guid(IpcGuid), @"IPC(2x, 3x, 4x, 5x), >= v1.6_build044012_010");
		ModelNamesByGuid.Add(new Guid(IpcLegacyGuid), @"IPC(2x, 3x, 4x, 5x), <= v1.6_build044004_002");
		ModelNamesByGuid.Add(new Guid(IpsGuid), @"IPS(125, 4100), >= v1.6_build044013_086");
		ModelNamesByGuid.Add(new Guid(IpsLegacyGuid), @"IPS(125, 4100), < v1.6_build044013_086");
		ModelNamesByGuid.Add(new Guid(Ips4100AGuid), @"IPS4100A");
		ModelNamesByGuid.Add(new Guid(R0xLbGuid), @"R0xLB-x(x), GarvoLix-R04-Mobile, GarvoLix-(xx)RxxLx-C");
		ModelNamesByGuid.Add(new Guid(Ipc43WdnGuid), @"IPC43WDN");
		ModelNamesByGuid.Add(new Guid(Ipc1xSGuid), @"IPC11S, IPC12SW, IPC42L");
		ModelNamesByGuid.Add(new Guid(Nc2xxxxxGuid), @"2NCxxxxx");
		// Enumerates the keys while only reading values, so the dictionary is not changed during
		// the loop. All fourteen entries reach DeviceTypeRegistry; the two alternative ids are not
		// registered here.
		foreach (Guid guid in ModelNamesByGuid.Keys)
		{
			DeviceTypeRegistry.RegisterModel(guid, ModelNamesByGuid[guid]);
		}
	}

	/// <summary>
	/// Parses the same literal on every get, so each call returns an equal but new Guid value.
	/// </summary>
	public Guid Id
	{
		get
		{
			return new Guid("86413F3E-F454-47B6-A5FB-BC13AF1297F3"); // Its own id (65E00308-... is the J2000 plug-in's, MacroscopPlugin26.cs)
		}
	}

	/// <summary>
	/// Same text as the brand name used in every registration.
	/// </summary>
	public string Name
	{
		get
		{
			return VendorName;
		}
	}

	/// <summary>
	/// Always the empty string, never null.
	/// </summary>
	public string Description
	{
		get
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// Does nothing itself; the instance regex field initializers run as part of it, and all
	/// registration work waits for Initialize.
	/// </summary>
	public CameraDevicePlugin3()
	{
	}

	/// <summary>
	/// Sets the log manager before any registration runs, then registers fourteen types in a fixed
	/// order, one per ModelNamesByGuid entry. There is no try/catch, so an exception in one
	/// Register call stops all the ones after it.
	/// </summary>
	public void Initialize(Gardalor.IPluginHost host)
	{
		LogFacade.LogManager = host.GetCamerasLogManager();
		RegisterIpc11Device(host);
		RegisterIpc12Device(host);
		RegisterIpcSeriesDevice(host);
		RegisterIpcLegacyDevice(host);
		RegisterIpcDevice(host);
		RegisterIpsLegacyDevice(host);
		RegisterIpsDevice(host);
		RegisterIpc52Dn20Device(host);
		RegisterIps4100ADevice(host);
		RegisterR0xLbRecorder(host);
		RegisterIpc43WdnDevice(host);
		RegisterIpc1xSDevice(host);
		Register1NcDevice(host);
		Register2NcDevice(host);
	}

	/// <summary>
	/// Registers the older IPS type: ONVIF discovery by vendor name only, AlarmIoController
	/// outputs, four-value CameraCredentials, a single alarm class on both MdStream and IO,
	/// per-format video mapping, a settings callback, and H264 and H265 entries on Local
	/// connections.
	/// </summary>
	private void RegisterIpsLegacyDevice(Gardalor.IPluginHost host)
	{
		Gardalor.IpDevices.Registration.DevType_RegInfo resetDeviceRegInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo();
		resetDeviceRegInfo.GetDiscoveryKit = delegate()
		{
			// Only a maker regex is passed; the IPS, IPC and IPC-legacy kits are built the same
			// way.
			OnvifDiscoveryKit devTypeSpecificDiscovery = new OnvifDiscoveryKit(new Regex(VendorName, RegexOptions.IgnoreCase));
			return devTypeSpecificDiscovery;
		};
		resetDeviceRegInfo.DeviceTypeGuid = new Guid(IpsLegacyGuid);
		resetDeviceRegInfo.DevTypeModelName = ModelNamesByGuid[resetDeviceRegInfo.DeviceTypeGuid];
		resetDeviceRegInfo.DevTypeBrandName = VendorName;
		resetDeviceRegInfo.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)24582L;
		resetDeviceRegInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			service.DigitalOutputsController = new AlarmIoController(conParam);
			// Includes ChannelNum, unlike the three-value CameraCredentials used by the IPC-legacy
			// registration.
			service.Credentials = new CameraCredentials(conParam.Address, conParam.Login, conParam.Password, conParam.ChannelNum);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(SnlAlarmSubStream);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.IO] = typeof(SnlAlarmSubStream);
			// H264 maps to Ipc11SettingsHandler and H265 to PortProbeCameraStream, an alias of
			// that same class, so both branches resolve to one type. An empty subParams throws
			// IndexOutOfRangeException, and other formats leave the live keys unmapped.
			if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
			{
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(Ipc11SettingsHandler);
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(Ipc11SettingsHandler);
			}
			else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H265)
			{
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(PortProbeCameraStream);
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(PortProbeCameraStream);
			}
			// The second sub-stream is mapped only when exactly two are given, using the same
			// per-format rule.
			if (subParams.Length == 2)
			{
				if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
				{
					service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(Ipc11SettingsHandler);
					service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(Ipc11SettingsHandler);
				}
				else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H265)
				{
					service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(PortProbeCameraStream);
					service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(PortProbeCameraStream);
				}
			}
			return service;
		};
		// Calls the static SetCameraSettings of Ipc11SettingsHandler for either format, since both
		// names refer to that class. It returns true for every format, including those neither
		// branch handles, where nothing is applied.
		resetDeviceRegInfo.SetDeviceParameters = (Gardalor.IpDevices.Registration.SetDeviceParametersDelegate)((Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) =>
		{
			if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
			{
				Ipc11SettingsHandler.SetCameraSettings(conParams, subParams);
			}
			else if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H265)
			{
				PortProbeCameraStream.SetCameraSettings(conParams, subParams);
			}
			return true;
		});
		host.RegisterDevType(resetDeviceRegInfo);
		// Two Local entries, H264 and H265, with the same mask 111 that the IPC-legacy type uses.
		Gardalor.IpDevices.Registration.MediaStream_RegInfo vhcu = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		vhcu.DeviceTypeGuid = new Guid(IpsLegacyGuid);
		vhcu.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
		vhcu.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Local;
		vhcu.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)111;
		host.RegisterMediaStreamInfo(vhcu);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo cvb = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		cvb.DeviceTypeGuid = new Guid(IpsLegacyGuid);
		cvb.StreamFormat = Gardalor.Config.VideoStreamFormats.H265;
		cvb.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Local;
		cvb.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)111;
		host.RegisterMediaStreamInfo(cvb);
	}

	/// <summary>
	/// Registers the newer IPS type. It mirrors the legacy IPS registration but sets no digital
	/// outputs controller and no alarm sub-streams, uses RTSP live classes for video, and registers
	/// H264 and H265 Local entries with mask 15.
	/// </summary>
	private void RegisterIpsDevice(Gardalor.IPluginHost host)
	{
		Gardalor.IpDevices.Registration.DevType_RegInfo resetDeviceRegInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo();
		resetDeviceRegInfo.GetDiscoveryKit = delegate()
		{
			OnvifDiscoveryKit devTypeSpecificDiscovery = new OnvifDiscoveryKit(new Regex(VendorName, RegexOptions.IgnoreCase));
			return devTypeSpecificDiscovery;
		};
		resetDeviceRegInfo.DeviceTypeGuid = new Guid(IpsGuid);
		resetDeviceRegInfo.DevTypeModelName = ModelNamesByGuid[resetDeviceRegInfo.DeviceTypeGuid];
		resetDeviceRegInfo.DevTypeBrandName = VendorName;
		resetDeviceRegInfo.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)8198L;
		resetDeviceRegInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			// The credentials object here is a MelnonexAlternateConnectionHandler, built from the
			// same four connection values that CameraCredentials takes in the legacy registration.
			service.Credentials = new MelnonexAlternateConnectionHandler(conParam.Address, conParam.Login, conParam.Password, conParam.ChannelNum);
			// SnlLiveSimpleCameraStream and SnlLiveCameraStream are both aliases of
			// RtspPortResolver2, so H264 and H265 resolve to the same class; subParams[0] is read
			// without a length check.
			if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
			{
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(SnlLiveSimpleCameraStream);
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(SnlLiveSimpleCameraStream);
			}
			else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H265)
			{
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(SnlLiveCameraStream);
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(SnlLiveCameraStream);
			}
			// The second sub-stream is mapped only for exactly two entries, by the same format
			// test.
			if (subParams.Length == 2)
			{
				if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
				{
					service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(SnlLiveSimpleCameraStream);
					service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(SnlLiveSimpleCameraStream);
				}
				else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H265)
				{
					service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(SnlLiveCameraStream);
					service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(SnlLiveCameraStream);
				}
			}
			return service;
		};
		// Identical to the legacy IPS callback: settings go through Ipc11SettingsHandler even
		// though live video here uses RtspPortResolver2, and the result is true for any format.
		resetDeviceRegInfo.SetDeviceParameters = (Gardalor.IpDevices.Registration.SetDeviceParametersDelegate)((Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) =>
		{
			if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
			{
				Ipc11SettingsHandler.SetCameraSettings(conParams, subParams);
			}
			else if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H265)
			{
				PortProbeCameraStream.SetCameraSettings(conParams, subParams);
			}
			return true;
		});
		host.RegisterDevType(resetDeviceRegInfo);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo priority = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		priority.DeviceTypeGuid = new Guid(IpsGuid);
		priority.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
		priority.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Local;
		priority.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)15;
		host.RegisterMediaStreamInfo(priority);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo engineering = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		engineering.DeviceTypeGuid = new Guid(IpsGuid);
		engineering.StreamFormat = Gardalor.Config.VideoStreamFormats.H265;
		engineering.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Local;
		engineering.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)15;
		host.RegisterMediaStreamInfo(engineering);
	}

	/// <summary>
	/// Registers IPC12(W): UPnP and ONVIF discovery, cloud storage, archive speed steps, alarm
	/// outputs, two-way audio, IO inputs, live and archive sub-streams, and three stream entries
	/// with mask 79.
	/// </summary>
	private void RegisterIpc12Device(Gardalor.IPluginHost host)
	{
		Gardalor.IpDevices.Registration.DevType_RegInfo dev_RegInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(Ipc12Guid),
			GetDiscoveryKit = CreateIpc12DiscoveryKit
		};
		dev_RegInfo.DevTypeModelName = ModelNamesByGuid[dev_RegInfo.DeviceTypeGuid];
		dev_RegInfo.DevTypeBrandName = VendorName;
		// Garvolix1xCamSubStream is an alias of GarvolixArchiveSubStreamFactory, the class mapped
		// to PrimaryArchive below, so the advertised speeds match the archive reader.
		dev_RegInfo.ArchivePlaybackSpeeds = Garvolix1xCamSubStream.SpeedSteps;
		dev_RegInfo.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)606484L;
		dev_RegInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		dev_RegInfo.StorageType = DeviceStorageType.Cloud;
		dev_RegInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			// Garvolix1xCamConnectionHandler is an alias of CameraAlarmOutputController, the same
			// class IPC-Series and 1NC use.
			service.DigitalOutputsController = new Garvolix1xCamConnectionHandler(conParam);
			// IsapiTwoWayAudioChannel, the class IPC1xS queries for its output codec; here it is
			// set as the service's audio handler.
			service.AudioHandler = new Garvolix1xCamAudioHandler(conParam);
			// Garvolix_IPC_12_IOSubStream is an alias of GARVOLIX_IPC43WDN_AlarmSubStream, so
			// IPC12 and IPC43WDN share the IO class.
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.IO] = typeof(Garvolix_IPC_12_IOSubStream);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(Garvolix1xCamLiveSubStream);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(Garvolix1xCamLiveSubStream);
			// Garvolix1xCamFrameHandler is an alias of ArchiveFragmentProvider3, built here from
			// conParam alone, whereas IPC1xS passes a zoom control and null as well.
			service.AnalystControllerSource = new Garvolix1xCamFrameHandler(conParam);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimaryArchive] = typeof(Garvolix1xCamSubStream);
			// Extra keys reuse the live class and are mapped only for exactly two sub-streams.
			if (subParams.Length == 2)
			{
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(Garvolix1xCamLiveSubStream);
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(Garvolix1xCamLiveSubStream);
			}
			return service;
		};
		host.RegisterDevType(dev_RegInfo);
		// The H264 entry uses a Direct connection while MJPEG and H265 use Internet. The entries
		// are registered in the order H264, MJPEG, H265.
		Gardalor.IpDevices.Registration.MediaStream_RegInfo h264StreamInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		h264StreamInfo.DeviceTypeGuid = new Guid(Ipc12Guid);
		h264StreamInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
		h264StreamInfo.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Direct;
		h264StreamInfo.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)79;
		h264StreamInfo.Capabilities.SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[]
		{
			Gardalor.IpDevices.Registration.DeviceParameters.VideoSource,
			Gardalor.IpDevices.Registration.DeviceParameters.VideoSource
		};
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mjpegStreamInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		mjpegStreamInfo.DeviceTypeGuid = new Guid(Ipc12Guid);
		mjpegStreamInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG;
		mjpegStreamInfo.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Internet;
		mjpegStreamInfo.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)79;
		mjpegStreamInfo.Capabilities.SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[]
		{
			Gardalor.IpDevices.Registration.DeviceParameters.VideoSource,
			Gardalor.IpDevices.Registration.DeviceParameters.VideoSource
		};
		host.RegisterMediaStreamInfo(h264StreamInfo);
		host.RegisterMediaStreamInfo(mjpegStreamInfo);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo h265StreamInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		h265StreamInfo.DeviceTypeGuid = new Guid(Ipc12Guid);
		h265StreamInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.H265;
		h265StreamInfo.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Internet;
		h265StreamInfo.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)79;
		h265StreamInfo.Capabilities.SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[]
		{
			Gardalor.IpDevices.Registration.DeviceParameters.VideoSource,
			Gardalor.IpDevices.Registration.DeviceParameters.VideoSource
		};
		host.RegisterMediaStreamInfo(h265StreamInfo);
	}

	/// <summary>
	/// Registers IPC-Series: BELRAVIO-based discovery, CameraAlarmOutputController outputs, one
	/// alarm class on both IO and MdStream, an audio sub-stream, per-StreamType video mapping, and
	/// H264, H265 and H265_FAST Internet entries with mask 7807.
	/// </summary>
	private void RegisterIpcSeriesDevice(Gardalor.IPluginHost host)
	{
		Gardalor.IpDevices.Registration.DevType_RegInfo dev_RegInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(IpcSeriesGuid)
		};
		dev_RegInfo.DevTypeModelName = ModelNamesByGuid[dev_RegInfo.DeviceTypeGuid];
		dev_RegInfo.DevTypeBrandName = VendorName;
		// Method group; the host gets a newly built kit each time it calls it.
		dev_RegInfo.GetDiscoveryKit = CreateIpcSeriesDiscoveryKit;
		dev_RegInfo.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)4284421L;
		dev_RegInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		dev_RegInfo.SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711AOutputSoundCodec(8000, 640);
		dev_RegInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			service.DigitalOutputsController = new GarvolixSeriesConnectionHandler(conParam);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.IO] = typeof(GarvoLix_IPC_Series_AlarmSubStream);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(GarvoLix_IPC_Series_DetectionSubStream);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.AudioDirect] = typeof(GenericSubStream);
			// Writes after the fixed IO, MdStream and AudioDirect keys, so a StreamType whose
			// conversion yields one of those keys would replace it.
			foreach (Gardalor.RealTimeFrameProviding.SubStreamParameters subStreamParameters in subParams)
			{
				Gardalor.IpDevices.ChannelStreamTypes key = StreamTypeExtensions.ToPrimaryChannelType(subStreamParameters.StreamType);
				Gardalor.IpDevices.ChannelStreamTypes key2 = StreamTypeExtensions.ToSecondaryChannelType(subStreamParameters.StreamType);
				service.SubStreamTypes[key] = typeof(BersanMjpegStreamProvider);
				service.SubStreamTypes[key2] = typeof(BersanMjpegStreamProvider);
			}
			return service;
		};
		host.RegisterDevType(dev_RegInfo);
		MediaStreamRegistrationExtensions.RegisterMediaStreams(host, new Guid(IpcSeriesGuid), new Gardalor.Config.VideoStreamFormats[]
		{
			Gardalor.Config.VideoStreamFormats.H264,
			Gardalor.Config.VideoStreamFormats.H265,
			Gardalor.Config.VideoStreamFormats.H265_FAST
		}, Gardalor.IpDevices.Registration.NetworkConnectionTypes.Internet, new Gardalor.IpDevices.Registration.MediaStream_Capabilities
		{
			SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)7807
		});
	}

	/// <summary>
	/// Registers the older IPC(2x-5x) type: ONVIF discovery by vendor name, AlarmIoController
	/// outputs, CameraCredentials without a channel number, one alarm class on MdStream and IO, and
	/// RtspPortResolver2 on every video key regardless of format.
	/// </summary>
	private void RegisterIpcLegacyDevice(Gardalor.IPluginHost host)
	{
		Gardalor.IpDevices.Registration.DevType_RegInfo resetDeviceRegInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo();
		resetDeviceRegInfo.GetDiscoveryKit = delegate()
		{
			OnvifDiscoveryKit devTypeSpecificDiscovery = new OnvifDiscoveryKit(new Regex(VendorName, RegexOptions.IgnoreCase));
			return devTypeSpecificDiscovery;
		};
		resetDeviceRegInfo.DeviceTypeGuid = new Guid(IpcLegacyGuid);
		resetDeviceRegInfo.DevTypeModelName = ModelNamesByGuid[resetDeviceRegInfo.DeviceTypeGuid];
		resetDeviceRegInfo.DevTypeBrandName = VendorName;
		resetDeviceRegInfo.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)24581L;
		resetDeviceRegInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			service.DigitalOutputsController = new AlarmIoController(conParam);
			service.Credentials = new CameraCredentials(conParam.Address, conParam.Login, conParam.Password);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(SnlAlarmSubStream);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.IO] = typeof(SnlAlarmSubStream);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(SnlLiveFrameProvider);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(SnlLiveFrameProvider);
			// Uses greater than one, so two or more sub-streams map the extra keys, unlike the
			// exactly-two test in most other registrations.
			if (subParams.Length > 1)
			{
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(SnlLiveFrameProvider);
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(SnlLiveFrameProvider);
			}
			return service;
		};
		host.RegisterDevType(resetDeviceRegInfo);
		// H264 and H265 Local entries, both with mask 111.
		Gardalor.IpDevices.Registration.MediaStream_RegInfo comfort = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		comfort.DeviceTypeGuid = new Guid(IpcLegacyGuid);
		comfort.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
		comfort.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Local;
		comfort.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)111;
		host.RegisterMediaStreamInfo(comfort);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo cbc = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		cbc.DeviceTypeGuid = new Guid(IpcLegacyGuid);
		cbc.StreamFormat = Gardalor.Config.VideoStreamFormats.H265;
		cbc.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Local;
		cbc.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)111;
		host.RegisterMediaStreamInfo(cbc);
	}

	/// <summary>
	/// Registers the newer IPC(2x-5x) type with an alternative id, CameraCredentials through its
	/// alias, motion detection, RTSP live video on every video key, and H264 and H265 Internet
	/// entries with mask 47.
	/// </summary>
	private void RegisterIpcDevice(Gardalor.IPluginHost host)
	{
		Gardalor.IpDevices.Registration.DevType_RegInfo resetDeviceRegInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo();
		resetDeviceRegInfo.GetDiscoveryKit = delegate()
		{
			OnvifDiscoveryKit devTypeSpecificDiscovery = new OnvifDiscoveryKit(new Regex(VendorName, RegexOptions.IgnoreCase));
			return devTypeSpecificDiscovery;
		};
		resetDeviceRegInfo.DeviceTypeGuid = new Guid(IpcGuid);
		// Guid.Parse gives the same value as new Guid for this hyphenated form. The alternative id
		// has no ModelNamesByGuid entry, and none is needed.
		resetDeviceRegInfo.DeviceAlternativeGuids = new[]{Guid.Parse(IpcAlternativeGuid)};
		resetDeviceRegInfo.DevTypeModelName = ModelNamesByGuid[resetDeviceRegInfo.DeviceTypeGuid];
		resetDeviceRegInfo.DevTypeBrandName = VendorName;
		resetDeviceRegInfo.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)8197L;
		resetDeviceRegInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			service.Credentials = new MelnonexAlternateConnectionHandler(conParam.Address, conParam.Login, conParam.Password, conParam.ChannelNum);
			// MelnonexMotionSubStream is an alias of MotionStream, the MdStream class IPC11 also
			// uses; this type maps no IO key.
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(MelnonexMotionSubStream);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(SnlLiveFrameProvider);
			service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(SnlLiveFrameProvider);
			if (subParams.Length > 1)
			{
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(SnlLiveFrameProvider);
				service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(SnlLiveFrameProvider);
			}
			return service;
		};
		host.RegisterDevType(resetDeviceRegInfo);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mediaStream_RegInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		mediaStream_RegInfo.DeviceTypeGuid = new Guid(IpcGuid);
		mediaStream_RegInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
		mediaStream_RegInfo.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Internet;
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)47;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mediaStream_RegInfo2 = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		mediaStream_RegInfo2.DeviceTypeGuid = new Guid(IpcGuid);
		mediaStream_RegInfo2.StreamFormat = Gardalor.Config.VideoStreamFormats.H265;
		mediaStream_RegInfo2.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Internet;
		mediaStream_RegInfo2.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)47;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo2);
	}

    /// <summary>
    /// The regex accepts "GarvoLix-IPC52" and "garvolix IPC43WDN" (matching on "IPC43"), but not
    /// "GarvoLix camera IPC12", because only spaces and non-word characters may sit between the two
    /// parts.
    /// </summary>
    private Gardalor.IpDevices.Discovery.DiscoveryKit Create1NcDiscoveryKit()
    {
        // A new BELRAVIO finder and filter are created for each call, while the regex itself is shared
        // by the instance.
        return new SingleFinderDiscoveryKit(new BelravioDeviceFinder(),
            new RegexDiscoveryFilter(GarvolixIpcRegex, BelravioPriority.Garvolix), new NetworkCredential("admin", "admin"));
    }

    /// <summary>
    /// Built exactly like the 1NC and IPC-Series kits, but as a separate method, so changing one of
    /// the three does not change the others.
    /// </summary>
    private Gardalor.IpDevices.Discovery.DiscoveryKit CreateIpc43WdnDiscoveryKit()
    {
        return new SingleFinderDiscoveryKit(new BelravioDeviceFinder(),
            new RegexDiscoveryFilter(GarvolixIpcRegex, BelravioPriority.Garvolix), new NetworkCredential("admin", "admin"));
    }

    /// <summary>
    /// Starts from an empty DiscoveryKit and adds one Bonjour finder, verified by both UpnpRegex
    /// and Ipc1xSRegex with the ExactHostOrIp flag; a new kit is built for each call, with
    /// admin/admin as the login.
    /// </summary>
    private Gardalor.IpDevices.Discovery.DiscoveryKit CreateIpc1xSDiscoveryKit()
    {
        Gardalor.IpDevices.Discovery.DiscoveryKit discoveryKit = new Gardalor.IpDevices.Discovery.DiscoveryKit();

        discoveryKit.AddTools(new BonjourFinder(),
            new UpnpRegexVerificator(UpnpRegex, Ipc1xSRegex,
                RegexVerificationFlags.ExactHostOrIp));
        discoveryKit.AuthInformation = new NetworkCredential("admin", "admin");
        return discoveryKit;
    }

    /// <summary>
    /// Order matters in GarvolixIpc12Regex: "GarvoLix camera IPC12W" passes the UPnP check, but
    /// "IPC12 GarvoLix" and a bare "IPC12W" do not. The ONVIF pair tests the vendor and model
    /// regexes each on its own.
    /// </summary>
    private Gardalor.IpDevices.Discovery.DiscoveryKit CreateIpc12DiscoveryKit()
    {
        Gardalor.IpDevices.Discovery.DiscoveryKit discoveryKit = new Gardalor.IpDevices.Discovery.DiscoveryKit();

        // Two independent search paths: UPnP broadcast matching "GarvoLix...IPC12" in one string, and
        // ONVIF with the vendor and model checked separately.
        discoveryKit.AddTools(new BonjourFinder(),
            new UpnpRegexVerificator(GarvolixIpc12Regex));
        discoveryKit.AddTools(new OnvifDeviceFinder(), new OnvifDeviceVerificator(
            GarvolixRegex, Ipc12Regex));
        discoveryKit.AuthInformation = new NetworkCredential("admin", "admin");
        return discoveryKit;
    }

    /// <summary>
    /// Same construction as the 1NC and IPC43WDN kits, so all three filter BELRAVIO replies with
    /// the one shared GarvolixIpcRegex and admin/admin.
    /// </summary>
    private Gardalor.IpDevices.Discovery.DiscoveryKit CreateIpcSeriesDiscoveryKit()
    {
        return new SingleFinderDiscoveryKit(new BelravioDeviceFinder(),
            new RegexDiscoveryFilter(GarvolixIpcRegex, BelravioPriority.Garvolix), new NetworkCredential("admin", "admin"));
    }
}
