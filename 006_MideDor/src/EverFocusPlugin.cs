/*
 * Registers a set of network camera device types with a plugin host, so the host can find those
 * cameras and build stream and control objects for them. The host calls Initialize, which sets the
 * camera log manager and then runs seven registration routines. Each routine builds a device-type
 * descriptor with a GUID, model name, brand, capabilities and optionally a discovery kit, plus
 * delegates the host calls later to build a camera service. That service maps channel slots to
 * provider types based on the sub-stream formats in use. Each routine then registers media-stream
 * descriptors for the formats it accepts. Model names come from a static dictionary that the
 * static constructor fills before Initialize can run, and every routine reads from that
 * dictionary.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.EverFocus.Models.EverFocus_EAN2350.IO;
using MideDor.DevCon.EverFocus.Models.EverFocus_EMN2320.Detection;
using MideDor.DevCon.EverFocus.Models.EverFocus_EZN3340.IO;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using PlugIn;
using EverFocus_EZN3340_AlarmSubStream = MideDor.DevCon.PSIA.IO.Psia_AlarmSubStream;
using EverFocus_EMN2320_DetectionSubStream = AlertStreamFrameProvider;
using DiscoveringStreamProvider = PlugIn.HttpPortDiscoveryProvider;

/// <summary>
/// Holds no instance state. All per-camera work happens inside delegates that Initialize creates
/// and hands to the host, and those delegates run later, each time the host builds a service for a
/// configured camera.
/// </summary>
public class EverFocusPlugin: IPlugin {

	/// <summary>
	/// Each constant names one device type. It is parsed into a Guid for the descriptors and also
	/// used as a ModelNames key, so the strings must stay valid GUID text and stay distinct: the
	/// static constructor adds them with Dictionary.Add, which throws on a duplicate key.
	/// </summary>
	public const string Epn2700Guid = "F15ED0F8-1305-499D-874D-15C9FAB16DCE";
	public const string Ean850AGuid = "E2644BF6-706A-432B-B5BB-CA73E09E7931";
	public const string Ean750Guid = "16B4B221-DE14-4714-AA2A-FFD3012DE376";
	public const string Ezn3xxxGuid = "FC8AC047-BA72-4EDC-BC19-72E6EB610FCA";
	public const string Ean23xxGuid = "1C0E3BA7-8C39-4E32-8BD7-4D00EC80CAC9";
	public const string Epn4xxxGuid = "2D673DB6-8047-4BDE-8D89-D6E375CF4B9D";
	public const string Epn3600Guid = "841FE959-C6BE-4930-97A6-0B9C3AC589ED";
	/// <summary>
	/// The brand name is used in three places: as the brand on every descriptor, as the plugin
	/// Name, and as the case-insensitive vendor pattern in the 3xxx and 4xxx discovery kits.
	/// Changing it changes what those kits match.
	/// </summary>
	public const string BrandName = "EverFocus";

	/// <summary>
	/// Filled only by the static constructor. Every Register method reads it through the indexer,
	/// which throws KeyNotFoundException for a GUID that was never added, so a new device type
	/// needs an entry here before its Register method runs.
	/// </summary>
	public static Dictionary<Guid, string> ModelNames;

	/// <summary>
	/// Parses the same literal on every call, so each read returns an equal Guid value.
	/// </summary>
	public Guid Id {get {return new Guid("75E71AD3-6823-42D8-8F81-65E3CC683B1F");}}
	public string Name {get {return BrandName;}}
	public string PlatformName {get {return "Macroscop";}}

	/// <summary>
	/// The log manager is stored in the static LogFacade before any registration, so anything that
	/// logs through LogFacade afterwards goes to the host's camera log manager. Every routine
	/// registers its device type before that type's media streams.
	/// </summary>
	public void Initialize(IPluginHost host) {
		LogFacade.LogManager = host.GetCamerasLogManager();
		RegisterEpn2700(host);
		RegisterEan750(host);
		RegisterEan850A(host);
		RegisterEan23xx(host);
		RegisterEzn3xxx(host);
		RegisterEpn3600(host);
		RegisterEpn4xxx(host);
	}

	/// <summary>
	/// Registers a PTZ-capable type with ONVIF discovery and three video formats over HTTP. Which
	/// provider handles a slot depends only on the format of sub-stream 0 or sub-stream 1.
	/// </summary>
	private void RegisterEpn2700(IPluginHost b) {
		DevType_RegInfo devType = new DevType_RegInfo();
		// The vendor pattern allows any whitespace between the two words and ignores case. The
		// null model pattern and null credential leave discovery with only the vendor check. Each
		// call builds a fresh kit and Regex.
		devType.GetDiscoveryKit = delegate() {return new OnvifDiscoveryKit(new Regex("Ever\\s*Focus", RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);};
		devType.DeviceTypeGuid = new Guid(Epn2700Guid);
		// Throws KeyNotFoundException if ModelNames has no entry for this GUID.
		devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;
		devType.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.MultiStream | DevType_Capabilities.None | DevType_Capabilities.Ptz;
		// Assumes subParams has at least one element, because subParams[0] is read
		// unconditionally; an empty array throws IndexOutOfRangeException. Every service gets the
		// CGI PTZ controller.
		devType.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams) {
			CameraService service = new CameraService(conParam, subParams);
			service.PtzController = new CgiPtzController5(conParam.Address, conParam.Login, conParam.Password);
			// Only a JPEG first sub-stream fills the Primary and PrimarySecondary slots, both with
			// the same provider type. With any other first format, this delegate leaves those
			// slots unset.
			if(subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.Jpeg) {
				service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(ModeSwitchingCgiStream);
				service.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(ModeSwitchingCgiStream);
			}
			// The second sub-stream is examined only when there are exactly two. For example, if
			// sub-stream 1 is H.264, ExtraStream gets CgiStreamProvider; with three entries, no
			// extra slot is filled.
			if(subParams.Length == 2) {
				if(subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.Mpeg4) service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(FixedSubStreamCgiStream);
				else if(subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H264) service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(CgiStreamProvider);
				else if(subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.Jpeg) service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(ModeSwitchingCgiStream);
			}
			return service;
		};
		// Sends the settings to the static SetCameraSettings of the provider that GetCameraService
		// would pick for the same format on the extra stream. It returns true in every case,
		// including a format none of the branches match, where nothing is sent.
		devType.SetDeviceParameters = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) {
			if(subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.Mpeg4) FixedSubStreamCgiStream.SetCameraSettings(conParams, subParams);
			else if(subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264) CgiStreamProvider.SetCameraSettings(conParams, subParams);
			else if(subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.Jpeg) ModeSwitchingCgiStream.SetCameraSettings(conParams, subParams);
			return true;
		};
		b.RegisterDevType(devType);
		// MPEG-4 is offered only on ExtraStream, which matches GetCameraService assigning MPEG-4 a
		// provider only for the second sub-stream.
		MediaStream_RegInfo mpeg4Stream = new MediaStream_RegInfo();
		mpeg4Stream.DeviceTypeGuid = new Guid(Epn2700Guid);
		mpeg4Stream.StreamFormat = Gardalor.Config.VideoStreamFormats.Mpeg4;
		mpeg4Stream.ConnectionType = NetworkConnectionTypes.HTTP;
		mpeg4Stream.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.ExtraStream;
		mpeg4Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		// The first entry is None and the second carries quality, frame rate and resolution. The
		// JPEG descriptor below carries that flag set in both entries, and JPEG is the only format
		// also offered on Primary.
		mpeg4Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[] {DeviceParameters.None, DeviceParameters.QualityParameter | DeviceParameters.MacroscopMpeg4_FrameRate | DeviceParameters.MacroscopMpeg4_Resolution};
		b.RegisterMediaStreamInfo(mpeg4Stream);
		MediaStream_RegInfo h264Stream = new MediaStream_RegInfo();
		h264Stream.DeviceTypeGuid = new Guid(Epn2700Guid);
		h264Stream.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
		h264Stream.ConnectionType = NetworkConnectionTypes.HTTP;
		h264Stream.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.ExtraStream;
		h264Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		h264Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[] {DeviceParameters.None, DeviceParameters.QualityParameter | DeviceParameters.MacroscopMpeg4_FrameRate | DeviceParameters.MacroscopMpeg4_Resolution};
		b.RegisterMediaStreamInfo(h264Stream);
		MediaStream_RegInfo jpegStream = new MediaStream_RegInfo();
		jpegStream.DeviceTypeGuid = new Guid(Epn2700Guid);
		jpegStream.StreamFormat = Gardalor.Config.VideoStreamFormats.Jpeg;
		jpegStream.ConnectionType = NetworkConnectionTypes.HTTP;
		// JPEG is the only format registered for Primary and PrimarySecondary, matching the only
		// branch that fills those slots.
		jpegStream.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream | Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary;
		jpegStream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		jpegStream.Capabilities.SupportedDeviceParameters = new DeviceParameters[] {DeviceParameters.QualityParameter | DeviceParameters.MacroscopMpeg4_FrameRate | DeviceParameters.MacroscopMpeg4_Resolution, DeviceParameters.QualityParameter | DeviceParameters.MacroscopMpeg4_FrameRate | DeviceParameters.MacroscopMpeg4_Resolution};
		b.RegisterMediaStreamInfo(jpegStream);
	}

	/// <summary>
	/// Has no discovery kit and no multistream capability, so the service delegate reads only
	/// subParams[0]. JPEG has no branch and no registration here.
	/// </summary>
	private void RegisterEan750(IPluginHost b) {
		DevType_RegInfo devType = new DevType_RegInfo();
		devType.DeviceTypeGuid = new Guid(Ean750Guid);
		devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;
		devType.Capabilities = DevType_Capabilities.Video;
		devType.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams) {
			CameraService service = new CameraService(conParam, subParams);
			// DiscoveringStreamProvider is an alias of HttpPortDiscoveryProvider, so MPEG-4 and
			// H.264 both put the same provider type in the Primary slot.
			if(subParams[0].StreamFormat == VideoStreamFormats.Mpeg4) service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(DiscoveringStreamProvider);
			else if(subParams[0].StreamFormat == VideoStreamFormats.H264) service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(HttpPortDiscoveryProvider);
			return service;
		};
		// Because of the alias, both branches call the same static SetCameraSettings. The result
		// is true even when no branch matches.
		devType.SetDeviceParameters = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) {
			if(subParams.StreamFormat == VideoStreamFormats.Mpeg4) DiscoveringStreamProvider.SetCameraSettings(conParams, subParams);
			else if(subParams.StreamFormat == VideoStreamFormats.H264) HttpPortDiscoveryProvider.SetCameraSettings(conParams, subParams);
			return true;
		};
		b.RegisterDevType(devType);
		MediaStream_RegInfo mpeg4Stream = new MediaStream_RegInfo();
		mpeg4Stream.DeviceTypeGuid = new Guid(Ean750Guid);
		mpeg4Stream.StreamFormat = VideoStreamFormats.Mpeg4;
		// Uses TCP, unlike the HTTP connection types of the other registered types that build
		// services from the first sub-stream.
		mpeg4Stream.ConnectionType = NetworkConnectionTypes.TCP;
		mpeg4Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
		mpeg4Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		// Both arrays hold two default-valued entries, with no parameter flags set explicitly.
		mpeg4Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		b.RegisterMediaStreamInfo(mpeg4Stream);
		MediaStream_RegInfo h264Stream = new MediaStream_RegInfo();
		h264Stream.DeviceTypeGuid = new Guid(Ean750Guid);
		h264Stream.StreamFormat = VideoStreamFormats.H264;
		h264Stream.ConnectionType = NetworkConnectionTypes.TCP;
		h264Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
		h264Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		h264Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		b.RegisterMediaStreamInfo(h264Stream);
	}

	/// <summary>
	/// Follows the same layout as the 2700 registration but has no PTZ controller, uses different
	/// provider types, and always adds a motion stream.
	/// </summary>
	private void RegisterEan850A(IPluginHost b) {
		DevType_RegInfo devType = new DevType_RegInfo();
		devType.GetDiscoveryKit = delegate() {return new OnvifDiscoveryKit(new Regex("Ever\\s*Focus", RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);};
		devType.DeviceTypeGuid = new Guid(Ean850AGuid);
		devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;
		devType.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.MultiStream | DevType_Capabilities.None;
		devType.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams) {
			CameraService service = new CameraService(conParam, subParams);
			// The motion slot is filled before any format check, so every service of this type has
			// MotionZoneProvider whatever formats are configured.
			service.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(MotionZoneProvider);
			if(subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.Jpeg) {
				service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(CgiStreamProvider2);
				service.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(CgiStreamProvider2);
			}
			// As in the 2700 type, sub-stream 1 is mapped only when exactly two entries are
			// present.
			if(subParams.Length == 2) {
				if(subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.Mpeg4) service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(SecondStreamProvider);
				else if(subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H264) service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(CameraSettingsFrameProvider);
				else if(subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.Jpeg) service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(CgiStreamProvider2);
			}
			return service;
		};
		// Uses the same format-to-provider mapping as the ExtraStream branches above, and returns
		// true even for an unmatched format.
		devType.SetDeviceParameters = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) {
			if(subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.Mpeg4) SecondStreamProvider.SetCameraSettings(conParams, subParams);
			else if(subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264) CameraSettingsFrameProvider.SetCameraSettings(conParams, subParams);
			else if(subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.Jpeg) CgiStreamProvider2.SetCameraSettings(conParams, subParams);
			return true;
		};
		b.RegisterDevType(devType);
		MediaStream_RegInfo mpeg4Stream = new MediaStream_RegInfo();
		mpeg4Stream.DeviceTypeGuid = new Guid(Ean850AGuid);
		mpeg4Stream.StreamFormat = Gardalor.Config.VideoStreamFormats.Mpeg4;
		mpeg4Stream.ConnectionType = NetworkConnectionTypes.HTTP;
		// MdStream appears in every format's supported types here, matching the unconditional
		// motion slot in the service delegate.
		mpeg4Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;
		mpeg4Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mpeg4Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[] {DeviceParameters.None, DeviceParameters.QualityParameter | DeviceParameters.MacroscopMpeg4_FrameRate | DeviceParameters.MacroscopMpeg4_Resolution};
		b.RegisterMediaStreamInfo(mpeg4Stream);
		MediaStream_RegInfo h264Stream = new MediaStream_RegInfo();
		h264Stream.DeviceTypeGuid = new Guid(Ean850AGuid);
		h264Stream.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
		h264Stream.ConnectionType = NetworkConnectionTypes.HTTP;
		h264Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;
		h264Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		h264Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[] {DeviceParameters.None, DeviceParameters.QualityParameter | DeviceParameters.MacroscopMpeg4_FrameRate | DeviceParameters.MacroscopMpeg4_Resolution};
		b.RegisterMediaStreamInfo(h264Stream);
		MediaStream_RegInfo jpegStream = new MediaStream_RegInfo();
		jpegStream.DeviceTypeGuid = new Guid(Ean850AGuid);
		jpegStream.StreamFormat = Gardalor.Config.VideoStreamFormats.Jpeg;
		jpegStream.ConnectionType = NetworkConnectionTypes.HTTP;
		jpegStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.MdStream;
		jpegStream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		// Same flag set in both entries, as for the 2700 JPEG stream; only the first entry differs
		// from MPEG-4 and H.264.
		jpegStream.Capabilities.SupportedDeviceParameters = new DeviceParameters[] {DeviceParameters.QualityParameter | DeviceParameters.MacroscopMpeg4_FrameRate | DeviceParameters.MacroscopMpeg4_Resolution,  DeviceParameters.QualityParameter | DeviceParameters.MacroscopMpeg4_FrameRate | DeviceParameters.MacroscopMpeg4_Resolution};
		b.RegisterMediaStreamInfo(jpegStream);
	}

	/// <summary>
	/// Like the 850A type, but with a PTZ controller and an extra archive slot for a JPEG second
	/// stream.
	/// </summary>
	private void RegisterEpn3600(IPluginHost b) {
		DevType_RegInfo devType = new DevType_RegInfo();
		devType.GetDiscoveryKit = delegate() {return new OnvifDiscoveryKit(new Regex("Ever\\s*Focus", RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);};
		devType.DeviceTypeGuid = new Guid(Epn3600Guid);
		devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;
		devType.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.MultiStream | DevType_Capabilities.Ptz;
		devType.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams) {
			CameraService service = new CameraService(conParam, subParams);
			// Unlike the CGI PTZ controller of the 2700 type, this controller also receives the
			// connection Id.
			service.PtzController = new Epn3600PtzController(conParam.Address, conParam.Login, conParam.Password, conParam.Id);
			service.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(MotionZoneProvider);
			if(subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.Jpeg) {
				service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(CgiStreamProvider2);
				service.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(CgiStreamProvider2);
			}
			if(subParams.Length == 2) {
				if(subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.Mpeg4) service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(SecondStreamProvider);
				else if(subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H264) service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(CameraSettingsFrameProvider);
				else if(subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.Jpeg) {
					service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(CgiStreamProvider2);
					service.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(CgiStreamProvider2);
				}
			}
			return service;
		};
		b.RegisterDevType(devType);
		MediaStream_RegInfo mpeg4Stream = new MediaStream_RegInfo();
		mpeg4Stream.DeviceTypeGuid = new Guid(Epn3600Guid);
		mpeg4Stream.StreamFormat = Gardalor.Config.VideoStreamFormats.Mpeg4;
		mpeg4Stream.ConnectionType = NetworkConnectionTypes.HTTP;
		mpeg4Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;
		mpeg4Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		// These arrays keep two default-valued entries, unlike the 850A registration, which sets
		// quality, frame rate and resolution flags.
		mpeg4Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		b.RegisterMediaStreamInfo(mpeg4Stream);
		MediaStream_RegInfo h264Stream = new MediaStream_RegInfo();
		h264Stream.DeviceTypeGuid = new Guid(Epn3600Guid);
		h264Stream.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
		h264Stream.ConnectionType = NetworkConnectionTypes.HTTP;
		h264Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;
		h264Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		h264Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		b.RegisterMediaStreamInfo(h264Stream);
		MediaStream_RegInfo jpegStream = new MediaStream_RegInfo();
		jpegStream.DeviceTypeGuid = new Guid(Epn3600Guid);
		jpegStream.StreamFormat = Gardalor.Config.VideoStreamFormats.Jpeg;
		jpegStream.ConnectionType = NetworkConnectionTypes.HTTP;
		jpegStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream;
		jpegStream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		jpegStream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		b.RegisterMediaStreamInfo(jpegStream);
	}

	/// <summary>
	/// Uses ONVIF discovery with vendor and model patterns and a preset credential, and exposes
	/// sound output and digital outputs. Every stream goes through the external port descriptor.
	/// </summary>
	private void RegisterEan23xx(IPluginHost b) {
		DevType_RegInfo devType = new DevType_RegInfo();
		devType.DeviceTypeGuid = new Guid(Ean23xxGuid);
		// This extra GUID is listed with the main one but is not a ModelNames key, so the model
		// name lookup below uses only DeviceTypeGuid.
		devType.DeviceAlternativeGuids = new Guid[] {Guid.Parse("30C81691-538B-4A4D-8AC9-D3C409901C33")};
		devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;
		// This vendor pattern has no whitespace allowance, so the two words must be adjacent. The
		// model pattern has no IgnoreCase flag, so its match depends on case.
		devType.GetDiscoveryKit	 = delegate() {return new OnvifDiscoveryKit(new Regex("Everfocus", RegexOptions.IgnoreCase), new Regex("network camera"), new NetworkCredential("Admin", "1234"), RegexVerificationFlags.None);};
		devType.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.MultiStream | DevType_Capabilities.OutputSound | DevType_Capabilities.DigitalOutputs;
		// A single default descriptor; all three media streams below use
		// NetworkConnectionTypes.ExternalPort.
		devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>{NetworkPortCatalog.DefaultPortDescriptor};
		devType.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
		// The method group is assigned as the delegate, so the codec is chosen at call time rather
		// than fixed like the G711U codec of the 3xxx and 4xxx types.
		devType.GetOutputSoundCodec = OutputCodecProvider.GetOutputCodec;
		devType.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams) {
			CameraService service = new CameraService(conParam, subParams);
			service.DigitalOutputsController = new AlarmOutputController2(conParam);
			service.StreamProviderTypes[ChannelStreamTypes.AudioDirect] = typeof(AudioTransmitStream);
			service.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(EverFocusMotionStream);
			service.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(EverFocus_EAN2350_AlarmSubStream);
			// The provider does not depend on format: Primary and PrimarySecondary always get
			// CameraStreamProvider3, whatever subParams[0] holds.
			service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(CameraStreamProvider3);
			service.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(CameraStreamProvider3);
			// Uses more than one entry rather than exactly two, so any configuration with a second
			// sub-stream fills both extra slots.
			if(subParams.Length > 1) {
				service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(CameraStreamProvider3);
				service.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(CameraStreamProvider3);
			}
			return service;
		};
		// Set explicitly to null, so no device-parameter callback exists for this type.
		devType.SetDeviceParameters = null;
		b.RegisterDevType(devType);
		// All three formats share the same set of supported stream types and two-entry default
		// parameter arrays.
		MediaStream_RegInfo jpegStream = new MediaStream_RegInfo();
		jpegStream.DeviceTypeGuid = new Guid(Ean23xxGuid);
		jpegStream.StreamFormat = Gardalor.Config.VideoStreamFormats.Jpeg;
		jpegStream.ConnectionType = NetworkConnectionTypes.ExternalPort;
		jpegStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO| ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.PrimarySecondary;
		jpegStream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		jpegStream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		b.RegisterMediaStreamInfo(jpegStream);
		MediaStream_RegInfo mpeg4Stream = new MediaStream_RegInfo();
		mpeg4Stream.DeviceTypeGuid = new Guid(Ean23xxGuid);
		mpeg4Stream.StreamFormat = Gardalor.Config.VideoStreamFormats.Mpeg4;
		mpeg4Stream.ConnectionType = NetworkConnectionTypes.ExternalPort;
		mpeg4Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO| ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.PrimarySecondary;
		mpeg4Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mpeg4Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		b.RegisterMediaStreamInfo(mpeg4Stream);
		MediaStream_RegInfo h264Stream = new MediaStream_RegInfo();
		h264Stream.DeviceTypeGuid = new Guid(Ean23xxGuid);
		h264Stream.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
		h264Stream.ConnectionType = NetworkConnectionTypes.ExternalPort;
		h264Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO| ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.PrimarySecondary;
		h264Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		h264Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		b.RegisterMediaStreamInfo(h264Stream);
	}

	/// <summary>
	/// Uses PSIA stream providers for every video slot, plus alarm, detection and audio upload
	/// providers. It also declares audio capability and a G711U output codec.
	/// </summary>
	private void RegisterEzn3xxx(IPluginHost b) {
		DevType_RegInfo devType = new DevType_RegInfo();
		devType.DeviceTypeGuid = new Guid(Ezn3xxxGuid);
		devType.DeviceAlternativeGuids = new Guid[] {Guid.Parse("F2383B5A-9344-402D-AA7D-E8F300031B91")};
		devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;
		// Matches the vendor by the brand constant and the model by a case-insensitive pattern,
		// using a preset credential.
		devType.GetDiscoveryKit	 = delegate() {return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), new Regex("EZN3340", RegexOptions.IgnoreCase), new NetworkCredential("user1", "11111111"), RegexVerificationFlags.None);};
		devType.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.MultiStream | DevType_Capabilities.OutputSound | DevType_Capabilities.DigitalOutputs | DevType_Capabilities.Audio;
		devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>{NetworkPortCatalog.DefaultPortDescriptor};
		devType.SupportedOutputSoundCodec = new G711UOutputSoundCodec();
		devType.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams) {
			CameraService service = new CameraService(conParam, subParams);
			service.DigitalOutputsController = new AlarmOutputController(conParam);
			// The alarm type name is an alias for the PSIA alarm sub-stream, and the detection
			// name is an alias for AlertStreamFrameProvider.
			service.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(EverFocus_EZN3340_AlarmSubStream);
			service.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(EverFocus_EMN2320_DetectionSubStream);
			service.StreamProviderTypes[ChannelStreamTypes.AudioDirect] = typeof(AudioUploadProvider);
			// Each sub-stream's StreamType is converted to a primary channel slot and a secondary
			// channel slot, and both get PsiaStreamProvider. Slots are filled only for configured
			// sub-streams, and a slot reached twice gets the same type again.
			foreach(var parameters in subParams) {
				var streamType = StreamTypeExtensions.ToPrimaryChannelType(parameters.StreamType);
				var bitrateStreamType = StreamTypeExtensions.ToSecondaryChannelType(parameters.StreamType);
				service.StreamProviderTypes[streamType] = typeof(PsiaStreamProvider);
				service.StreamProviderTypes[bitrateStreamType] = typeof(PsiaStreamProvider);
			}
			return service;
		};
		b.RegisterDevType(devType);
		// Registers only JPEG and MPEG-4 through the shared helper, with a single capabilities
		// object. The four-entry parameter arrays are twice the length used by the other types and
		// sit alongside the Extra2 and Extra3 slots.
		MediaStreamRegistrationExtensions.RegisterMediaStreams(b, new Guid(Ezn3xxxGuid), new VideoStreamFormats[] { VideoStreamFormats.Jpeg, VideoStreamFormats.Mpeg4 }, NetworkConnectionTypes.ExternalPort, new MediaStream_Capabilities() {SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO |
		ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra3ArchiveStream, SupportedExtraParameters = new DeviceParameters[4], SupportedDeviceParameters = new DeviceParameters[4]});
	}

	/// <summary>
	/// Same structure as the 3xxx registration, but with PTZ over a PSIA serial controller and a
	/// different model pattern.
	/// </summary>
	private void RegisterEpn4xxx(IPluginHost b) {
		DevType_RegInfo devType = new DevType_RegInfo();
		devType.DeviceTypeGuid = new Guid(Epn4xxxGuid);
		devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;
		devType.GetDiscoveryKit = delegate() {return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), new Regex("EPN4220", RegexOptions.IgnoreCase), new NetworkCredential("user1", "11111111"), RegexVerificationFlags.None);};
		devType.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.MultiStream 
		| DevType_Capabilities.Ptz | DevType_Capabilities.OutputSound | DevType_Capabilities.DigitalOutputs | DevType_Capabilities.Audio;
		devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>{NetworkPortCatalog.DefaultPortDescriptor};
		devType.SupportedOutputSoundCodec = new G711UOutputSoundCodec();
		devType.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams) {
			CameraService service = new CameraService(conParam, subParams);
			service.DigitalOutputsController = new AlarmOutputController(conParam);
			// Like the 3600 controller, it receives the connection Id along with address and
			// credentials.
			service.PtzController = new PsiaSerialPtzController(conParam.Address, conParam.Login, conParam.Password, conParam.Id);
			service.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(EverFocus_EZN3340_AlarmSubStream);
			service.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(EverFocus_EMN2320_DetectionSubStream);
			service.StreamProviderTypes[ChannelStreamTypes.AudioDirect] = typeof(AudioUploadProvider);
			// Same slot mapping as the 3xxx loop: each configured sub-stream fills its primary and
			// secondary slots with PsiaStreamProvider.
			foreach(Gardalor.RealTimeFrameProviding.SubStreamParameters parameters in subParams) {
				var streamType = StreamTypeExtensions.ToPrimaryChannelType(parameters.StreamType);
				var bitrateStreamType = StreamTypeExtensions.ToSecondaryChannelType(parameters.StreamType);
				service.StreamProviderTypes[streamType] = typeof(PsiaStreamProvider);
				service.StreamProviderTypes[bitrateStreamType] = typeof(PsiaStreamProvider);
			}
			return service;
		};
		b.RegisterDevType(devType);
		// Uses the same format list and capability layout as the 3xxx type, keyed by this type's
		// GUID.
		MediaStreamRegistrationExtensions.RegisterMediaStreams(b, new Guid(Epn4xxxGuid), new VideoStreamFormats[] {VideoStreamFormats.Jpeg,  VideoStreamFormats.Mpeg4}, NetworkConnectionTypes.ExternalPort, new MediaStream_Capabilities() {SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO |
		ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra3ArchiveStream, SupportedExtraParameters = new DeviceParameters[4], SupportedDeviceParameters = new DeviceParameters[4]});
	}

	/// <summary>
	/// Runs once, before the first instance is created or any static member is used, so ModelNames
	/// is ready when Initialize runs. A duplicate key makes Add throw, and an exception here
	/// surfaces as TypeInitializationException, leaving the class unusable.
	/// </summary>
	static EverFocusPlugin() {
		ModelNames = new Dictionary<Guid, string>();
		ModelNames.Add(new Guid(Epn2700Guid), "EPN 2700/3100");
		ModelNames.Add(new Guid(Ean850AGuid), "EAN 850A");
		ModelNames.Add(new Guid(Ean750Guid), "EAN 750");
		ModelNames.Add(new Guid(Ezn3xxxGuid), "EAN/EDN/EHN/EZN 3xxx");
		ModelNames.Add(new Guid(Epn3600Guid), "EPN 3600");
		ModelNames.Add(new Guid(Ean23xxGuid), "EAN 23xx, EDN 22xx");
		ModelNames.Add(new Guid(Epn4xxxGuid), "EPN 4xxx,EPN/EAN 2218"); 
		// Publishes every GUID and name pair to the registry. The loop only reads the dictionary,
		// so enumerating Keys while indexing it is valid.
		foreach(var guid in ModelNames.Keys) {
			DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
		}
	}
}
