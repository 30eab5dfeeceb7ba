/*
 * Registers a family of IP camera and video server device types with the plugin host, one private
 * method per model group, all called from Initialize. Each method builds a DevType_RegInfo whose
 * GetCameraService delegate picks stream-handler classes from the format of the first (and
 * optional second) sub-stream. It then registers one MediaStream_RegInfo per supported format and
 * connection type. The static constructor fills ModelNames and copies it into DeviceTypeRegistry,
 * and every registration method reads its display name from that dictionary. Several using aliases
 * at the top point at the same class, so differently named stream types below can be one
 * implementation.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Net;
using Gardalor;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Video.Http;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor.Config;
using MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Alarm;
using MideDor;
using MjpegCameraProvider = CgiJpegStreamProvider;
using DLink_NIPCA_AlarmSubStream = InputStateMonitor;
using DLink_Dvs_310_1_AlarmSubStream = InputStateMonitor;
using Dvs310DigitalOutputs = GpoOutputController;
using DLinkVideoStream = MideDor.DevCon.Trendnet.Basic.PhysicalDevices.AcvsCameraStream;
using SdCardArchiveProvider = VivotekArchiveProvider;
using ArchiveSubStreamReader = PsiaArchiveStream;
using DLinkAudioStream9xx = FennoDorAudioProvider;
using DLinkMjpegStream68xx = MideDor.DevCon.Trendnet.Basic.PhysicalDevices.MjpegCameraStream;
using VideoPortLocator = MideDor.DevCon.Trendnet.Basic.PhysicalDevices.AcvsCameraStream;

/// <summary>
/// Host-facing plugin entry point; the host gets the device types only when it calls Initialize on
/// an instance, while the model dictionary is filled once per process by the static constructor.
/// </summary>
public class MacroscopPlugin36 : IPlugin
{
	#region Fields

	/// <summary>
	/// Brand pattern shared by every discovery kit below. It allows spaces around the hyphen, so a
	/// spaced and an unspaced spelling of the brand both match; IgnoreCase applies to the whole
	/// pattern.
	/// </summary>
	private static readonly Regex _regexBrand = new Regex(@"D\s*-\s*[Ll]ink", RegexOptions.IgnoreCase);
	/// <summary>
	/// Broad model pattern used only by the NIPCA series kit. It is not anchored and takes any four
	/// digits, so "DCS-1234" matches, and so does any model string that a narrower pattern in
	/// another method also matches. "DCS-942" matches through the 942 alternative, and "DCS-94"
	/// matches neither branch.
	/// </summary>
	private static readonly Regex _regexModel = new Regex(@"DCS\s*-\s*(\d\d\d\d|942)", RegexOptions.IgnoreCase);

	/// <summary>
	/// Device type identifiers parsed with new Guid or Guid.Parse in the registration methods; a
	/// malformed string would throw FormatException at registration time. Alternate IDs are passed
	/// as DeviceAlternativeGuids so that other GUIDs resolve to the same registered type.
	/// </summary>
	public const string Dcs9xxAlternateId = "8735F613-8C58-4c85-A356-714DFD1D124C";
	public const string Dcs3110ModelId = "2DF0FB91-D068-4bbb-AA99-8D4BC691F7A2";
	public const string Dcs3110AlternateIdA = "75FF2EF7-4C52-4bb6-90A2-6A1183738E1D";
	public const string Dcs3420ModelId = "FDFC5037-A8C3-49a5-9C19-B26C029232AB";
	public const string DcsSeries7xxxAlternateId4 = "24BF90AB-74D6-4241-9AAE-92E4310CE0D1";
	public const string DcsSeries7xxxAlternateId3 = "6F45FF2C-72A5-4DFB-8C97-C05B94518810";
	public const string DcsSeries7xxxAlternateId5 = "C6DAED6D-3A35-4F57-95D7-7768D7680EF4";
	public const string DcsSeries7xxxAlternateId1 = "4C762B54-0A58-4EDD-A3EF-09AE67D16B6E";
	public const string DcsSeries7xxxAlternateId2 = "0BF2728D-75E3-44F8-A4C2-EFAC3A74D76C";
	public const string Dcs3110AlternateIdB = "4FAD030F-277B-4942-934F-AD5CA90C2311";
	public const string Dcs68xxModelId = "08E7FF9B-69DB-4255-9760-C0592BA4DEA2";
	public const string Dcs6112ModelId = "DECE48DE-9EFA-4EC3-B8BC-B8C1F31A494E";
	public const string Dcs6112AlternateIdA = "40E95D8E-2842-481C-B5C1-0EAC8188E788";
	public const string Dcs6112AlternateIdB = "ED137B5B-A47E-4AA9-B137-F172D03D59A1";
	public const string DcsSeries7xxxAlternateId7 = "09456975-25E2-430B-8924-7A238AAA2118";
	public const string Dvs104ModelId = "06AD85AF-525B-4404-8B49-49989B03E735";
	public const string DcsSeries7xxxAlternateId6 = "426DBCD1-2D51-4D81-A002-D630BC3B1738";
	public const string Dcs950ModelId = "7C2154EC-4905-4C9F-A5D1-96698EE8430F";
	public const string Dcs9xxModelId = "726D8A59-79C1-465B-9B3F-D7136DC978B0";
	public const string DcsSeries7xxxAlternateId8 = "33728D80-E8C7-405C-9547-5BC1F43CEC16";
	/// <summary>
	/// Main GUID for the NIPCA series registration, which lists the eight DcsSeries7xxxAlternateId
	/// values as its alternates.
	/// </summary>
	public const string DcsSeries7xxxModelId = "239DEB40-4EC4-4E95-B055-61DBD780199C";
	public const string Dcs6616ModelId = "A8C0C814-3804-4F2A-A4A3-EB589058CBE2";
	public const string Dcs6915ModelId = "517D8A68-5D63-4E51-AA1B-5AD4F3CEFEC4";
	public const string Dcs900ModelId = "49D4387D-A7BC-4BB2-B727-FBA04D4A5869";
	public const string Dvs210ModelId = "693AC9BC-B411-4058-9279-A0B73026F866";
	public const string Dvs310ModelId = "3C9E2FB9-FF0E-4A50-B539-E92F8A84D569";

	/// <summary>
	/// Отображаемое имя бренда устройства.
	/// </summary>
	public const string DEVICE_BRAND = "D-Link";
	/// <summary>
	/// Словарь: keу = device type guid; value = device type model name
	/// </summary>
	public static Dictionary<Guid, string> ModelNames;

	#endregion

	#region Methods

	#region Регистрация поддержки мед. потоков

	/// <summary>
	/// Registers the DVS_104_301 type with only MJPEG over HTTP on the primary stream, and with
	/// device-parameter support instead of the HasMediaStreams flag.
	/// </summary>
	private static void RegisterDVS_104_301_MediaStreams(IPluginHost host)
	{
		DevType_RegInfo regInfo = new DevType_RegInfo();

		// Discovery accepts 104 or 301 after the prefix and passes a null credential, unlike the
		// methods that supply a fixed default login.
		regInfo.GetDiscoveryKit = () => { return new OnvifDiscoveryKit(_regexBrand, new Regex(@"DVS\s*-\s*((104)|(301))", RegexOptions.IgnoreCase), null, RegexVerificationFlags.None); };
		regInfo.DeviceTypeGuid = new Guid(Dvs104ModelId);
		// Indexing ModelNames throws KeyNotFoundException if the static constructor did not add
		// this GUID, so every GUID registered here needs a matching entry there.
		regInfo.DevTypeModelName = ModelNames[new Guid(Dvs104ModelId)];
		regInfo.DevTypeBrandName = DEVICE_BRAND;
		regInfo.Capabilities = DevType_Capabilities.DeviceParamsSupport;
		// subParams[0] is read unconditionally, so the host must pass at least one sub-stream
		// parameter set. For any format other than MJPEG no Primary class is assigned.
		regInfo.GetCameraService = (conParam, subParams) =>
		{
			CameraService deviceMediaPlugin = new CameraService(conParam, subParams);

			if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(MjpegCameraProvider);

			return deviceMediaPlugin;
		};
		// Pushes camera settings only for MJPEG and reports true in every case, including when
		// nothing was sent.
		regInfo.SetDeviceParameters = (conParams, subParams) =>
		{
			if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
				MjpegCameraProvider.SetCameraSettings(conParams, subParams);

			return true;
		};

		host.RegisterDevType(regInfo);

		MediaStream_RegInfo mediaStreamRegInfo;

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dvs104ModelId), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
		// Two-slot arrays of default DeviceParameters values, repeated in most registrations
		// below; three methods leave these properties unset.
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);
	}
	/// <summary>
	/// Registers the DCS_900 type. It has no discovery kit, and the primary stream is always
	/// VideoCgiStream regardless of the requested format.
	/// </summary>
	private static void Register_DCS_900_MediaStreams(IPluginHost host)
	{
		DevType_RegInfo regInfo = new DevType_RegInfo();
		regInfo.DeviceTypeGuid = new Guid(Dcs900ModelId);
		regInfo.DevTypeModelName = ModelNames[new Guid(Dcs900ModelId)];
		regInfo.DevTypeBrandName = DEVICE_BRAND;
		regInfo.Capabilities = DevType_Capabilities.HasMediaStreams;
		regInfo.GetCameraService = (conParam, subParams) =>
		{
			CameraService deviceMediaPlugin = new CameraService(conParam, subParams);

			deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(VideoCgiStream);

			return deviceMediaPlugin;
		};

		host.RegisterDevType(regInfo);

		MediaStream_RegInfo mediaStreamRegInfo;

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs900ModelId), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);
	}
	/// <summary>
	/// Registers the DCS_950 type for MPEG4 over HTTP only.
	/// </summary>
	private static void Register_DCS_950_MediaStreams(IPluginHost host)
	{
		DevType_RegInfo regInfo = new DevType_RegInfo();

		regInfo.GetDiscoveryKit = () => { return new OnvifDiscoveryKit(_regexBrand, new Regex(@"DCS\s*-\s*950", RegexOptions.IgnoreCase), null, RegexVerificationFlags.None); };
		regInfo.DeviceTypeGuid = new Guid(Dcs950ModelId);
		regInfo.DevTypeModelName = ModelNames[new Guid(Dcs950ModelId)];
		regInfo.DevTypeBrandName = DEVICE_BRAND;
		regInfo.Capabilities = DevType_Capabilities.HasMediaStreams;
		regInfo.GetCameraService = (conParam, subParams) =>
		{
			CameraService deviceMediaPlugin = new CameraService(conParam, subParams);

			// One MacroscopStreamClient type serves both the primary video and the
			// PrimarySecondary slot. With any other format the service has no stream classes.
			if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
			{
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(MacroscopStreamClient);
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(MacroscopStreamClient);
			}

			return deviceMediaPlugin;
		};

		host.RegisterDevType(regInfo);

		MediaStream_RegInfo mediaStreamRegInfo;

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs950ModelId), StreamFormat = VideoStreamFormats.MPEG4, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);
	}
	/// <summary>
	/// Registers the DCS_6616 type with PTZ, audio, digital outputs and alarm sub-streams,
	/// advertised identically for MJPEG, MPEG4 and H264 over HTTP.
	/// </summary>
	private static void Register_DCS_6616_MediaStreams(IPluginHost host)
	{
		DevType_RegInfo regInfo = new DevType_RegInfo();
		regInfo.DeviceTypeGuid = new Guid(Dcs6616ModelId);
		regInfo.DevTypeModelName = ModelNames[new Guid(Dcs6616ModelId)];
		// The discovery kit for this model carries a fixed default credential, which is also used
		// by most of the later kits.
		regInfo.GetDiscoveryKit = () => { return new OnvifDiscoveryKit(_regexBrand, new Regex(@"DCS\s*-\s*6616", RegexOptions.IgnoreCase), new NetworkCredential("admin", "admin"), RegexVerificationFlags.None); };
		regInfo.DevTypeBrandName = DEVICE_BRAND;
		regInfo.Capabilities = DevType_Capabilities.PresetsSupport | DevType_Capabilities.Ptz | DevType_Capabilities.Audio | DevType_Capabilities.HasMediaStreams;
		regInfo.GetCameraService = (conParam, subParams) =>
		{
			CameraService deviceMediaPlugin = new CameraService(conParam, subParams);

			// Audio comes from AudioStreamProvider6 in both the live PrimarySecondary and
			// ExtraArchiveStream slots. The alarm alias handles both motion (MdStream) and input
			// (IO) events.
			deviceMediaPlugin.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(AudioStreamProvider6);
			deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(AudioStreamProvider6);
			deviceMediaPlugin.StreamClasses[ChannelStreamTypes.MdStream] = typeof(DLink_NIPCA_AlarmSubStream);
			deviceMediaPlugin.StreamClasses[ChannelStreamTypes.IO] = typeof(DLink_NIPCA_AlarmSubStream);
			deviceMediaPlugin.DigitalOutputs = new DLinkOutputDevice(conParam);
			// The PTZ controller is built from the raw address and login fields rather than from
			// conParam as a whole.
			deviceMediaPlugin.PtzController = new DLinkFocusControllerBase(conParam.Address, conParam.Login, conParam.Password);

			// MJPEG uses DLinkFrameProvider; MPEG4 and H264 both fall to SequenceCheckedStream
			// through the else branch.
			if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(DLinkFrameProvider);
			else
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(SequenceCheckedStream);

			// A second sub-stream is configured only when exactly two parameter sets arrive; with
			// three or more, index 1 is ignored.
			if (subParams.Length == 2)
			{
				if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
					deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(DLinkFrameProvider);
				else
					deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(SequenceCheckedStream);
			}

			return deviceMediaPlugin;
		};

		host.RegisterDevType(regInfo);

		MediaStream_RegInfo mediaStreamRegInfo;

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs6616ModelId), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs6616ModelId), StreamFormat = VideoStreamFormats.MPEG4, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs6616ModelId), StreamFormat = VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);
	}
	/// <summary>
	/// Registers the DCS_6915 type over StandardRtspOverHttp. H264 is advertised only for the
	/// primary stream and MJPEG only for the extra stream.
	/// </summary>
	private static void Register_DCS_6915_MediaStreams(IPluginHost host)
	{
		DevType_RegInfo regInfo = new DevType_RegInfo();
		regInfo.DeviceTypeGuid = new Guid(Dcs6915ModelId);
		regInfo.DevTypeModelName = ModelNames[new Guid(Dcs6915ModelId)];
		regInfo.DevTypeBrandName = DEVICE_BRAND;
		regInfo.GetDiscoveryKit = () => { return new OnvifDiscoveryKit(_regexBrand, new Regex(@"DCS\s*-\s*6915", RegexOptions.IgnoreCase), new NetworkCredential("admin", "admin"), RegexVerificationFlags.None); };
		regInfo.Capabilities = DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.Ptz | DevType_Capabilities.Audio | DevType_Capabilities.HasMediaStreams;
		// Capabilities include ExternalNetworkPorts, so the default port descriptor is supplied
		// alongside it.
		regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };
		regInfo.GetCameraService = (conParam, subParams) =>
		{
			CameraService deviceMediaPlugin = new CameraService(conParam, subParams);
			deviceMediaPlugin.PtzController = new DLinkContinuousFocusController(conParam.Address, conParam.Login, conParam.Password);

			// The slot assignments mirror the media registrations: CodecFallbackStream is set for
			// Primary only when the first sub-stream is H264, and for ExtraStream only when the
			// second is MJPEG. Any other combination leaves that slot empty.
			if (subParams[0].StreamFormat == VideoStreamFormats.H264)
			{
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(CodecFallbackStream);
			}

			if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
			{
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(CodecFallbackStream);
			}

			return deviceMediaPlugin;
		};

		host.RegisterDevType(regInfo);

		MediaStream_RegInfo mediaStreamRegInfo;

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs6915ModelId), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.StandardRtspOverHttp };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs6915ModelId), StreamFormat = VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.StandardRtspOverHttp };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);
	}
	/// <summary>
	/// Registers the NIPCA series type, the most fully featured one: panoramic modes, SD-card
	/// archive, speaker output, PTZ, digital outputs and eight alternate GUIDs. It is built in a
	/// single object initializer.
	/// </summary>
	private static void RegisterNIPCA_Series_MediaStreams(IPluginHost host)
	{
		DevType_RegInfo regInfo = new DevType_RegInfo()
		{
			DeviceTypeGuid = new Guid(DcsSeries7xxxModelId),
			GetDiscoveryKit = () => { return new OnvifDiscoveryKit(_regexBrand, _regexModel, new NetworkCredential("admin", "admin"), RegexVerificationFlags.None); },
			DevTypeModelName = ModelNames[new Guid(DcsSeries7xxxModelId)],
			DevTypeBrandName = DEVICE_BRAND,
			PanoramicModes = new PanoramicMode[]
			{
				new DLink_NIPCA_PanoramicMode("Plugins.Cameras.Overview", "1O"),
				new DLink_NIPCA_PanoramicMode("Plugins.Cameras.Panorama", "1R"),
				new DLink_NIPCA_PanoramicMode("Plugins.Cameras.DoublePanorama", "2P"),
				new DLink_NIPCA_PanoramicMode("Plugins.Cameras.TriplePanoramaAndOverview", "1O3R"),
				new DLink_NIPCA_PanoramicMode("Plugins.Cameras.QuadPanorama", "4R")
			},
			DeviceAlternativeGuids = new Guid[] { Guid.Parse(DcsSeries7xxxAlternateId2), Guid.Parse(DcsSeries7xxxAlternateId7), Guid.Parse(DcsSeries7xxxAlternateId3), Guid.Parse(DcsSeries7xxxAlternateId4), Guid.Parse(DcsSeries7xxxAlternateId1), Guid.Parse(DcsSeries7xxxAlternateId5), Guid.Parse(DcsSeries7xxxAlternateId6), Guid.Parse(DcsSeries7xxxAlternateId8) },

			Capabilities = DevType_Capabilities.PresetsSupport | DevType_Capabilities.Ptz | DevType_Capabilities.Archive | DevType_Capabilities.GetCameraParamsMethodImplemented | DevType_Capabilities.OutputSound | DevType_Capabilities.Audio | DevType_Capabilities.HasMediaStreams,
			SupportedOutputSoundCodec = new DynamicOutputSoundCodec(),
			GetOutputSoundCodec = (conParams) => { return new CameraConfigClient(conParams).GetOutputSoundCodec(); },
			GetCameraService = (conParam, subParams) =>
			{
				// Outputs, PTZ, capability queries and the archive provider are created eagerly
				// for each service, whatever streams are later opened.
				CameraService deviceMediaPlugin = new CameraService(conParam, subParams)
				{
					DigitalOutputs = new DLinkOutputDevice(conParam),
					PtzController = new DLinkPtzDevice(conParam.Address, conParam.Login, conParam.Password),
					CapabilitiesProvider = new DeviceInfoProvider(conParam),
					ArchiveProvider = new SdCardArchiveProvider(conParam)
				};

				// Same rule as the DCS_6616 method: MJPEG gets DLinkFrameProvider and every other
				// format gets SequenceCheckedStream. For example, an H264 first sub-stream selects
				// SequenceCheckedStream.
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = subParams[0].StreamFormat == VideoStreamFormats.MJPEG ? typeof(DLinkFrameProvider) : typeof(SequenceCheckedStream);
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(AudioStreamProvider6);
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.MdStream] = typeof(DLink_NIPCA_AlarmSubStream);
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.IO] = typeof(DLink_NIPCA_AlarmSubStream);
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(SpeakerStream);
				// The archive stream class is always assigned, but only the H264 media
				// registration below advertises MainArchiveStream.
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.MainArchiveStream] = typeof(ArchiveSubStreamReader);

				if (subParams.Length == 2)
				{
					deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraStream] = subParams[1].StreamFormat == VideoStreamFormats.MJPEG ? typeof(DLinkFrameProvider) : typeof(SequenceCheckedStream);
					// The extra-archive audio slot is filled only when a second sub-stream exists,
					// whereas the live audio slot is always filled.
					deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(AudioStreamProvider6);
				}

				return deviceMediaPlugin;
			}
		};

		MediaStream_RegInfo mediaStreamRegInfo;

		// The device type is registered before its media stream entries, which take the GUID from
		// regInfo.DeviceTypeGuid instead of re-parsing the constant.
		host.RegisterDevType(regInfo);

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = regInfo.DeviceTypeGuid, StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		// The NIPCA registrations leave SupportedExtraParameters and SupportedDeviceParameters at
		// MediaStream_RegInfo's own defaults.
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = regInfo.DeviceTypeGuid, StreamFormat = VideoStreamFormats.MPEG4, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = regInfo.DeviceTypeGuid, StreamFormat = VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.MainArchiveStream;
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);
	}
	/// <summary>
	/// Registers the DCS_9xx type with H264 and MJPEG over HTTP and one alternate GUID.
	/// </summary>
	private static void RegisterDCS_9xx_MediaStreams(IPluginHost host)
	{
		DevType_RegInfo regInfo = new DevType_RegInfo();

		// The model alternatives are unanchored prefixes: "DCS-905" matches 90\d, and "DCS-9300"
		// also matches because 93\d matches its first three digits.
		regInfo.GetDiscoveryKit = () => { return new OnvifDiscoveryKit(_regexBrand, new Regex(@"DCS\s*-\s*(5020|90\d|91\d|93\d)", RegexOptions.IgnoreCase), new NetworkCredential("admin", "admin"), RegexVerificationFlags.None); };
		regInfo.DeviceTypeGuid = new Guid(Dcs9xxModelId);
		regInfo.DevTypeModelName = ModelNames[new Guid(Dcs9xxModelId)];
		regInfo.DevTypeBrandName = DEVICE_BRAND;
		regInfo.DeviceAlternativeGuids = new Guid[] { Guid.Parse(Dcs9xxAlternateId) };
		regInfo.Capabilities = DevType_Capabilities.Ptz | DevType_Capabilities.GetCameraParamsMethodImplemented | DevType_Capabilities.Audio | DevType_Capabilities.HasMediaStreams;
		regInfo.GetCameraService = (conParam, subParams) =>
		{
			CameraService deviceMediaPlugin = new CameraService(conParam, subParams);

			// FirmwareVersionReader2 backs the GetCameraParamsMethodImplemented capability flag.
			// The PTZ controller is the only one in this plugin that also receives conParam.Id.
			deviceMediaPlugin.CapabilitiesProvider = new FirmwareVersionReader2(conParam);
			deviceMediaPlugin.PtzController = new DLinkPtzController2(conParam.Address, conParam.Login, conParam.Password, conParam.Id);

			// DLinkAudioStream9xx is an alias for FennoDorAudioProvider.
			deviceMediaPlugin.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(DLinkAudioStream9xx);
			deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(DLinkAudioStream9xx);

			// Only H264 and MJPEG get a primary class. An MPEG4 request would leave Primary unset,
			// and MPEG4 is not registered for this type.
			if (subParams[0].StreamFormat == VideoStreamFormats.H264)
			{
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(H264StreamProvider8);
			}
			else if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
			{
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(MjpegStreamProvider11);
			}

			if (subParams.Length == 2)
			{
				if (subParams[1].StreamFormat == VideoStreamFormats.H264)
				{
					deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(H264StreamProvider8);
				}
				else if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
				{
					deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegStreamProvider11);
				}
			}

			return deviceMediaPlugin;
		};

		host.RegisterDevType(regInfo);

		MediaStream_RegInfo mediaStreamRegInfo;

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs9xxModelId), StreamFormat = VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs9xxModelId), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);
	}
	/// <summary>
	/// Registers the DVS_210_1 type without a discovery kit. IpCamStream handles both sub-streams
	/// for MJPEG and MPEG4.
	/// </summary>
	private static void RegisterDVS_210_1_MediaStreams(IPluginHost host)
	{
		DevType_RegInfo regInfo = new DevType_RegInfo()
		{
			DeviceTypeGuid = new Guid(Dvs210ModelId),
			DevTypeModelName = ModelNames[new Guid(Dvs210ModelId)],
			DevTypeBrandName = DEVICE_BRAND,
			Capabilities = DevType_Capabilities.Audio | DevType_Capabilities.HasMediaStreams,
			GetCameraService = (conParam, subParams) =>
			{
				CameraService deviceMediaPlugin = new CameraService(conParam, subParams);
				// IpCamStream is assigned without checking the format, so it must cope with both
				// registered formats itself.
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(IpCamStream);

				if (subParams.Length == 2)
				{
					deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(IpCamStream);
				}

				return deviceMediaPlugin;
			}
		};

		MediaStream_RegInfo mediaStreamRegInfo;

		host.RegisterDevType(regInfo);

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dvs210ModelId), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dvs210ModelId), StreamFormat = VideoStreamFormats.MPEG4, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);
	}
	/// <summary>
	/// Registers the DVS_310_1 type with PTZ, digital outputs and alarm events over
	/// StandardRtspOverHttp in three formats.
	/// </summary>
	private static void RegisterDVS_310_1_MediaStreams(IPluginHost host)
	{
		DevType_RegInfo regInfo = new DevType_RegInfo()
		{
			DeviceTypeGuid = new Guid(Dvs310ModelId),
			DevTypeModelName = ModelNames[new Guid(Dvs310ModelId)],
			DevTypeBrandName = DEVICE_BRAND,
			Capabilities = DevType_Capabilities.PresetsSupport | DevType_Capabilities.Ptz | DevType_Capabilities.Audio | DevType_Capabilities.HasMediaStreams,
			GetCameraService = (conParam, subParams) =>
			{
				CameraService deviceMediaPlugin = new CameraService(conParam, subParams)
				{
					DigitalOutputs = new Dvs310DigitalOutputs(conParam),
					PtzController = new VbPtzController(conParam)
				};

				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.IO] = typeof(DLink_Dvs_310_1_AlarmSubStream);
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.MdStream] = typeof(DLink_Dvs_310_1_AlarmSubStream);
				// MediaPathStreamProvider serves primary and extra streams for every format
				// without branching.
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(MediaPathStreamProvider);

				if (subParams.Length == 2)
				{
					deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MediaPathStreamProvider);
				}

				return deviceMediaPlugin;
			}
		};

		host.RegisterDevType(regInfo);

		MediaStream_RegInfo mediaStreamRegInfo;

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dvs310ModelId), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.StandardRtspOverHttp };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dvs310ModelId), StreamFormat = VideoStreamFormats.MPEG4, ConnectionType = NetworkConnectionTypes.StandardRtspOverHttp };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dvs310ModelId), StreamFormat = VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.StandardRtspOverHttp };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);
	}
	/// <summary>
	/// Registers the DCS_3420_66XX type for MJPEG and MPEG4 over HTTP with PTZ, digital outputs and
	/// input monitoring.
	/// </summary>
	private static void RegisterDCS_3420_66XX_MediaStreams(IPluginHost host)
	{
		DevType_RegInfo regInfo = new DevType_RegInfo();

		// The pattern accepts 3420 or any 66 followed by two digits. "DCS-6616" therefore matches
		// here as well as in the DCS_6616 kit.
		regInfo.GetDiscoveryKit = () => { return new OnvifDiscoveryKit(_regexBrand, new Regex(@"DCS\s*-\s*((3420)|(66\d\d))", RegexOptions.IgnoreCase), null, RegexVerificationFlags.None); };
		regInfo.DeviceTypeGuid = new Guid(Dcs3420ModelId);
		regInfo.DevTypeModelName = ModelNames[new Guid(Dcs3420ModelId)];
		regInfo.DevTypeBrandName = DEVICE_BRAND;

		regInfo.Capabilities = DevType_Capabilities.PresetsSupport | DevType_Capabilities.Ptz | DevType_Capabilities.HasMediaStreams;
		regInfo.GetCameraService = (conParam, subParams) =>
		{
			CameraService deviceMediaPlugin = new CameraService(conParam, subParams);
			deviceMediaPlugin.DigitalOutputs = new DigitalOutputController2(conParam);
			deviceMediaPlugin.PtzController = new LegacyPtzDriver(conParam.Address, conParam.Login, conParam.Password);
			// Input monitoring is assigned before the format check, so the IO slot is filled even
			// when neither video branch runs.
			deviceMediaPlugin.StreamClasses[ChannelStreamTypes.IO] = typeof(DigitalInputMonitor);

			// Both branches assign the same DLinkVideoStream alias (AcvsCameraStream) to Primary,
			// PrimarySecondary and MdStream, so the format test only decides whether those slots
			// are filled at all.
			if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
			{
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(DLinkVideoStream);
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(DLinkVideoStream);
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.MdStream] = typeof(DLinkVideoStream);
			}
			else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
			{
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(DLinkVideoStream);
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(DLinkVideoStream);
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.MdStream] = typeof(DLinkVideoStream);
			}

			return deviceMediaPlugin;
		};
		host.RegisterDevType(regInfo);

		MediaStream_RegInfo mediaStreamRegInfo;

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs3420ModelId), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs3420ModelId), StreamFormat = VideoStreamFormats.MPEG4, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);
	}
	/// <summary>
	/// Registers the DCS_51XX_61XX gen2 type: MJPEG over HTTP and MPEG4 over StandardRtspOverHttp,
	/// with PTZ, digital outputs, input polling and two alternate GUIDs.
	/// </summary>
	private static void RegisterDCS_51XX_61XX_gen2_MediaStreams(IPluginHost host)
	{
		DevType_RegInfo regInfo = new DevType_RegInfo();

		regInfo.GetDiscoveryKit = () => { return new OnvifDiscoveryKit(_regexBrand, new Regex(@"DCS\s*-\s*(3110|3415|5610|5220|6110|6111)", RegexOptions.IgnoreCase), new NetworkCredential("admin", "admin"), RegexVerificationFlags.None); };
		regInfo.DeviceTypeGuid = new Guid(Dcs3110ModelId);
		regInfo.DevTypeModelName = ModelNames[new Guid(Dcs3110ModelId)];
		regInfo.DevTypeBrandName = DEVICE_BRAND;
		regInfo.DeviceAlternativeGuids = new Guid[] { Guid.Parse(Dcs3110AlternateIdA), Guid.Parse(Dcs3110AlternateIdB) };
		regInfo.Capabilities = DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.Ptz | DevType_Capabilities.Audio | DevType_Capabilities.HasMediaStreams;
		regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };
		regInfo.GetCameraService = (conParam, subParams) =>
		{
			CameraService deviceMediaPlugin = new CameraService(conParam, subParams);
			deviceMediaPlugin.PtzController = new DLinkPtzController(conParam.Address, conParam.Login, conParam.Password);
			deviceMediaPlugin.DigitalOutputs = new DigitalOutputDevice(conParam);
			deviceMediaPlugin.StreamClasses[ChannelStreamTypes.IO] = typeof(DigitalInputPoller);

			// MJPEG uses CameraStreamSource for video only. MPEG4 uses Port80Stream for both video
			// and the PrimarySecondary slot, which matches the MPEG4 registration being the only
			// one that lists PrimarySecondary.
			if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
			{
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(CameraStreamSource);
			}
			else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
			{
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(Port80Stream);
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(Port80Stream);
			}

			// For a second MPEG4 sub-stream, Port80Stream also fills ExtraArchiveStream; a second
			// MJPEG sub-stream gets no archive slot.
			if (subParams.Length == 2)
			{
				if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
				{
					deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(CameraStreamSource);
				}
				else if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
				{
					deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(Port80Stream);
					deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(Port80Stream);
				}
			}

			return deviceMediaPlugin;
		};

		host.RegisterDevType(regInfo);

		MediaStream_RegInfo mediaStreamRegInfo;

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs3110ModelId), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.IO;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs3110ModelId), StreamFormat = VideoStreamFormats.MPEG4, ConnectionType = NetworkConnectionTypes.StandardRtspOverHttp };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.IO;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		// Only this MPEG4 entry advertises a device parameter, QualityParameter in the first slot,
		// with a default value in the second.
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2] { DeviceParameters.QualityParameter, default(DeviceParameters) };
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);
	}
	/// <summary>
	/// Registers the DCS_68XX type over a plain Tcp connection, the only registration here that
	/// uses Tcp.
	/// </summary>
	private static void RegisterDCS_68XX_MediaStreams(IPluginHost host)
	{
		DevType_RegInfo regInfo = new DevType_RegInfo();
		regInfo.GetDiscoveryKit = () => { return new OnvifDiscoveryKit(_regexBrand, new Regex(@"DCS\s*-\s*68\d\d", RegexOptions.IgnoreCase), new NetworkCredential("admin", "admin"), RegexVerificationFlags.None); };
		regInfo.DeviceTypeGuid = new Guid(Dcs68xxModelId);
		regInfo.DevTypeModelName = ModelNames[new Guid(Dcs68xxModelId)];
		regInfo.DevTypeBrandName = DEVICE_BRAND;
		regInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.Ptz;
		regInfo.GetCameraService = (conParams, subParams) =>
		{
			CameraService deviceMediaPlugin = new CameraService(conParams, subParams);
			// This type gets only a pan-tilt controller; no digital outputs or audio are wired.
			deviceMediaPlugin.PtzController = new PanTiltDevice(conParams.Address, conParams.Login, conParams.Password);

			if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
			{
				// The same class serves video and motion events. MJPEG uses MjpegCameraStream,
				// while MPEG4 uses the VideoPortLocator alias, which is AcvsCameraStream, the
				// class used by the DCS_3420_66XX method.
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(DLinkMjpegStream68xx);
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.MdStream] = typeof(DLinkMjpegStream68xx);
			}
			else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
			{
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(VideoPortLocator);
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.MdStream] = typeof(VideoPortLocator);
			}

			return deviceMediaPlugin;
		};

		host.RegisterDevType(regInfo);

		MediaStream_RegInfo mediaStreamRegInfo;

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs68xxModelId), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.Tcp };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MdStream;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs68xxModelId), StreamFormat = VideoStreamFormats.MPEG4, ConnectionType = NetworkConnectionTypes.Tcp };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MdStream;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);
	}
	/// <summary>
	/// Registers the DCS_6112 type with MJPEG over HTTP and MPEG4/H264 over StandardRtspOverHttp,
	/// plus an external-port descriptor and two alternate GUIDs.
	/// </summary>
	private static void RegisterDCS_6112_MediaStreams(IPluginHost host)
	{
		DevType_RegInfo regInfo = new DevType_RegInfo();

		regInfo.DeviceTypeGuid = new Guid(Dcs6112ModelId);
		regInfo.DevTypeModelName = ModelNames[new Guid(Dcs6112ModelId)];
		// The alternates here use new Guid while other methods use Guid.Parse; both produce the
		// same value from these strings.
		regInfo.DeviceAlternativeGuids = new Guid[] { new Guid(Dcs6112AlternateIdA), new Guid(Dcs6112AlternateIdB) };
		regInfo.DevTypeBrandName = DEVICE_BRAND;
		regInfo.GetDiscoveryKit = () => { return new OnvifDiscoveryKit(_regexBrand, new Regex(@"DCS\s*-\s*(6112|6113|7110)", RegexOptions.IgnoreCase), new NetworkCredential("admin", "admin"), RegexVerificationFlags.None); };
		regInfo.Capabilities = DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.Ptz | DevType_Capabilities.Audio | DevType_Capabilities.HasMediaStreams;
		regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };
		regInfo.GetCameraService = (conParam, subParams) =>
		{
			CameraService deviceMediaPlugin = new CameraService(conParam, subParams);

			// Any format other than MJPEG takes the else branch, so MPEG4 and H264 both get
			// CodecFallbackStream for video and the PrimarySecondary slot.
			if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
			{
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(DLinkFrameProvider);
			}
			else
			{
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.Primary] = typeof(CodecFallbackStream);
				deviceMediaPlugin.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(CodecFallbackStream);
			}

			// For a second non-MJPEG sub-stream, the fallback class also fills ExtraArchiveStream,
			// which parallels the primary-stream choice.
			if (subParams.Length == 2)
			{
				if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
				{
					deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(DLinkFrameProvider);
				}
				else
				{
					deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(CodecFallbackStream);
					deviceMediaPlugin.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(CodecFallbackStream);
				}
			}

			return deviceMediaPlugin;
		};

		host.RegisterDevType(regInfo);

		MediaStream_RegInfo mediaStreamRegInfo;

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs6112ModelId), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.Http };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs6112ModelId), StreamFormat = VideoStreamFormats.MPEG4, ConnectionType = NetworkConnectionTypes.StandardRtspOverHttp };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);

		mediaStreamRegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Dcs6112ModelId), StreamFormat = VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.StandardRtspOverHttp };
		mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
		mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediaStreamRegInfo);
	}

	#endregion

	/// <summary>
	/// The Guid is rebuilt from a fixed string on every get, so each call returns an equal value.
	/// </summary>
	public Guid Id
	{
		get
		{
			return new Guid("DDC34FB3-8787-424f-ACD0-BC7EE6D22256");
		}
	}

	/// <summary>
	/// The plugin name reuses the brand constant given to every device type.
	/// </summary>
	public string Name
	{
		get { return DEVICE_BRAND; }
	}

	public string PluginVendor
	{
		get { return "Macroscop"; }
	}

	/// <summary>
	/// The host calls this to receive all device types; each registration method adds one device
	/// type and its media stream entries.
	/// </summary>
	public void Initialize(IPluginHost host)
	{
		// The host's camera log manager is assigned before any registration call runs.
		LogFacade.LogManager = host.GetCamerasLogManager();
		RegisterDVS_104_301_MediaStreams(host);
		Register_DCS_950_MediaStreams(host);
		Register_DCS_900_MediaStreams(host);
		RegisterDCS_3420_66XX_MediaStreams(host);
		RegisterDCS_68XX_MediaStreams(host);
		RegisterDCS_6112_MediaStreams(host);
		Register_DCS_6616_MediaStreams(host);
		Register_DCS_6915_MediaStreams(host);
		RegisterDCS_9xx_MediaStreams(host);
		RegisterDCS_51XX_61XX_gen2_MediaStreams(host);
		RegisterNIPCA_Series_MediaStreams(host);
		RegisterDVS_210_1_MediaStreams(host);
		RegisterDVS_310_1_MediaStreams(host);
	}

	/// <summary>
	/// Runs once before the first use of the class. It fills ModelNames, which every registration
	/// method indexes, so Initialize always finds the names. Adding the same GUID twice would throw
	/// ArgumentException and make the type unusable.
	/// </summary>
	static MacroscopPlugin36()
	{
		ModelNames = new Dictionary<Guid, string>();
		ModelNames.Add(new Guid(Dcs3420ModelId), "DCS-(3420, 3220, 66xx)");
		ModelNames.Add(new Guid(Dcs68xxModelId), "DCS-68xx (H/W Ver A1)");
		ModelNames.Add(new Guid(Dcs6112ModelId), "DCS-(6112(V), 6113(V), 6915, 7110)");
		ModelNames.Add(new Guid(Dvs104ModelId), "DVS-(104, 301)");
		ModelNames.Add(new Guid(Dcs950ModelId), "DCS-950");
		ModelNames.Add(new Guid(Dcs6616ModelId), "DCS-6616");
		ModelNames.Add(new Guid(Dcs6915ModelId), "DCS-6915");
		ModelNames.Add(new Guid(Dcs9xxModelId), "DCS-(9xx(L), 5020L)");
		ModelNames.Add(new Guid(Dcs3110ModelId), "DCS-(3110, 3415, 5220, 5610, 6110, 6111)");
		ModelNames.Add(new Guid(DcsSeries7xxxModelId), "DCS-((1,2,3,4,5,6,7)xxx, 94xL)");
		ModelNames.Add(new Guid(Dcs900ModelId), "DCS-900");
		ModelNames.Add(new Guid(Dvs210ModelId), "DVS-210-1");
		ModelNames.Add(new Guid(Dvs310ModelId), "DVS-310-1");

		// Copies every GUID-to-name pair into DeviceTypeRegistry. Alternate GUIDs are not added
		// here, only the main model GUIDs.
		foreach (Guid dvcTypeId in ModelNames.Keys)
			DeviceTypeRegistry.RegisterModel(dvcTypeId, ModelNames[dvcTypeId]);
	}

	#endregion
}
