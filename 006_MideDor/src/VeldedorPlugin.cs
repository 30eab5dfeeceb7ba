/*
 * Registers one plugin that tells the host how to discover, connect to and stream from a family of
 * network cameras, recorders and related devices. When the class is first touched, its static
 * constructor puts every model name into the device type registry. Initialize then runs one
 * registration method per device family. Each of those methods builds a descriptor with delegates
 * that the host calls later: a discovery-kit factory, a sound codec factory and a camera-service
 * factory. The camera-service factory maps channel stream types to provider types. Each family
 * then declares its video formats and stream types through separate media stream registrations.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

using Basic.Device.Discovery.Verificators.RegularExpression;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.VeldeDor.Discovery;
using MideDor.DevCon.PSIA.IO;

// Joined: the ISAPI/PSIA drivers these names mean, as the built registrars and this file's older twin
// VeldedorPlugin.2.cs bind the same models.
using CameraServiceProvider = Gardalor.IpDevices.Registration.CameraService;
using DeviceFinder = UpnpFinder;
using MulticastFinder = BonjourFinder;
using HttpProbeFinder = OnvifDeviceFinder;
using VeldedorDeviceVerificator = PrioritizedRegexVerificator;
using DiscoveryKit2 = OnvifDiscoveryKit;
using RegexDiscoveryRegistrar = DeviceTypeRegistration;
using OutputSoundCodecBuilder = IsapiTwoWayAudioChannel;
using AlternateOutputSoundCodecFactory = TwoWayAudioChannel;
using LiveStreamHandler = SoundSubStreamProvider;
using DefaultStreamHandler = StandardSubStreamProvider;
using RecordingStreamHandler = PsiaStreamProvider;
using SnapshotStreamHandler = PsiaStreamProvider;
using PlaybackStreamHandler = PsiaStreamProvider;
using LiveControlHandler = PsiaPtzControl;
using ControlChannelHandler = PtzUrlTemplates;
using CameraEventsHandler = PtzUrlTemplates;
using Psia_PtzEventsConModule = PsiaIoPortControl;
using CameraAudioHandler = ArchiveFragmentProvider3;
using AlarmSubstream = VeldedorAudioSubStream;
using AnalystAlarmStreamBase = AlertStreamFrameProvider;
using FrameProviderBase4 = ArchiveSubStreamProvider2;
using ArchiveProviderBase2 = ArchiveSubStreamProvider2;
using CameraAnalystDescription = PlateRecognitionAnalystDescription;
using BuiltInAnalystDescriptor = AccessControlAnalystDescription;

/// <summary>
/// The plugin has no per-device state; its instance fields are only the regex anchors that the
/// discovery delegates capture, and those delegates keep this instance alive.
/// </summary>
public class VeldedorPlugin : IPlugin
{
	/// <summary>
	/// Each of these GUID constants is a key in ModelMap. Every registration method looks up its
	/// model name with ModelMap[...], which throws KeyNotFoundException if a constant is ever left
	/// out of the map.
	/// </summary>
	private const string ModelGuid_Universal = "D2FF6DE8-2F64-412C-AEDB-A058F1A47BB5";
	private const string ModelGuid_DS_2DF5284 = "218278B9-E015-44E0-B795-DF43ABF61D96";
	private const string ModelGuid_6701HWI = "C8D61545-C1EA-4699-A2E2-B1ECB4757FC7";
	private const string ModelGuid_DS_N104P = "8509D0DB-88A4-4856-BD0F-99F2DD5CA1D8";
	private const string ModelGuid_DS_2CD636F = "F88478AA-1558-46BF-9A9C-0147E5DD3702";
	private const string ModelGuid_HTVR = "FC795691-9846-4E37-AFE2-7430C2480430";
	private const string ModelGuid_DS_Series = "16B84238-E9EB-4A7E-BB21-BDEE7D819DDC";
	private const string ModelGuid_iDS_TCM = "E9B8F84D-1289-473F-8FC8-DCFEE4E29DA1";
	private const string ModelGuid_DS_K1T = "C64B1D5E-2EFD-4B85-B1A2-6FB28FEC81D6";
	/// <summary>
	/// Returned as Name and passed as the brand name in every registration below, so renaming it
	/// changes the brand on every model at once.
	/// </summary>
	private const string _deviceBrand = "VeldeDor";

	/// <summary>
	/// This pattern is unanchored and case-insensitive, so "veldedor" anywhere in a response
	/// matches, including inside a longer word.
	/// </summary>
	private static readonly Regex _regexBrand = new Regex ( "VELDEDOR", RegexOptions.IgnoreCase );
	/// <summary>
	/// This is also unanchored, so "ds-n104p" and longer codes that start with "DS-N104P" match
	/// too.
	/// </summary>
	private static readonly Regex _regexAnchorDsN104P = new Regex ( "DS-N104P", RegexOptions.IgnoreCase );
	/// <summary>
	/// Only the DS-Series kit uses this single shared instance; the other kits each build a new
	/// NetworkCredential with the same user name and password.
	/// </summary>
	private static readonly NetworkCredential _defaultCredential = new NetworkCredential ( "admin", "12345" );
	/// <summary>
	/// Maps each model GUID to the display text used both for the registry and as DevTypeModelName.
	/// Static field initializers run before the static constructor body, so the map is complete
	/// when that constructor walks it.
	/// </summary>
	private static readonly Dictionary<Guid, string> ModelMap = new Dictionary<Guid, string>
		{
			{ new Guid ( ModelGuid_Universal ), "DS-2xxxxxx, DS-N2xx" },
			{ new Guid ( ModelGuid_DS_2DF5284 ), "DS-2DF5284-A, DS-2DF1-514,572" },
			{ new Guid ( ModelGuid_6701HWI ), "DS-6701HWI" },
			{ new Guid ( ModelGuid_DS_N104P ), "DS-N104P" },
			{ new Guid ( ModelGuid_DS_2CD636F ), "DS-2CD636F-IVS" },
			{ new Guid ( ModelGuid_HTVR ), "HTVR-xxxxLT" },
			{ new Guid ( ModelGuid_DS_Series ), "DS-Series" },
			{ new Guid ( ModelGuid_iDS_TCM ), "iDS-TCMxxx" },
			{ new Guid ( ModelGuid_DS_K1T ), "DS-K1Txxxxx" }
		};

	/// <summary>
	/// This is unanchored and case-insensitive, so a match anywhere in the response counts. The
	/// first branch accepts "VeldeDor", "VeldeDor" or "VeldeDor". The second accepts model
	/// codes such as "DS-2CD2142FWD-I": "2", "CD", "2142", "FWD", "-", "I".
	/// </summary>
	private readonly Regex _regexUniversalVeldeDorAnchor = new Regex ( "Hik\\s*-?\\s*Vision|DS-\\d?\\w{1,2}\\d{2,4}\\w{0,3}-?\\w{0,2}\\D{0,1}", RegexOptions.IgnoreCase );
	/// <summary>
	/// This has the same tail as the DS model pattern, after an "iDS-TCM" prefix. At its shortest
	/// the match is the prefix, one word character and two digits, for example "iDS-TCMX12".
	/// Because \w also matches digits, "iDS-TCM1234" matches too: \d? takes "1", \w takes "2" and
	/// \d{2,4} takes "34".
	/// </summary>
	private readonly Regex _regexAnchor8100 = new Regex ( "iDS-TCM\\d?\\w{1,2}\\d{2,4}\\w{0,3}-?\\w{0,2}\\D{0,1}", RegexOptions.IgnoreCase );
	/// <summary>
	/// This is the model branch of _regexUniversalVeldeDorAnchor on its own, without the brand
	/// alternative. The universal kits pass it as the second pattern.
	/// </summary>
	private readonly Regex _regexUniversalDsAnchor = new Regex ( "DS-\\d?\\w{1,2}\\d{2,4}\\w{0,3}-?\\w{0,2}\\D{0,1}", RegexOptions.IgnoreCase );

	/// <summary>
	/// This runs once, before the first instance is made or any static member is used. It registers
	/// every model in ModelMap, including DS-N104P, which gets no DevType registration of its own
	/// and appears only as an alternative GUID of DS-Series.
	/// </summary>
	static VeldedorPlugin ()
	{
		foreach ( Guid modelGuid in ModelMap.Keys )
		{
			// The keys come from Keys, so every indexer lookup here succeeds.
			DeviceTypeRegistry.RegisterModel ( modelGuid, ModelMap [ modelGuid ] );
		}
	}

	public Guid Id
	{
		get
		{
			// A new Guid is built on every read, but it always has the same value, so comparisons
			// by value still work.
			return new Guid ( "FE571283-E97F-4E3A-81A2-FF61F5BB54BB" );
		}
	}
	public string Name
	{
		get
		{
			return _deviceBrand;
		}
	}
	public string Description
	{
		get
		{
			// The plugin supplies no description text.
			return string.Empty;
		}
	}
	/// <summary>
	/// Each call registers every family again, so calling Initialize twice on one host repeats all
	/// the registrations. The families are registered in the order of the calls below.
	/// </summary>
	public void Initialize ( IPluginHost host )
	{
		// The log manager is set before any registration, so code run during or after registration
		// finds it already in place.
		LogFacade.LogManager = host.GetCamerasLogManager ();
		RegisterVeldeDorCamera_Universal ( host );
		RegisterVeldeDorCamera_DS_2DF5284 ( host );
		RegisterVeldeDorCamera_6701HWI ( host );
		RegisterVeldeDorCamera_DS_2CD636F ( host );
		RegisterVeldeDorDvr ( host );
		RegisterVeldeDorCamera_DS_Series ( host );
		RegisterIdsTcmDevice ( host );
		RegisterVeldeDorCamera_DS_K1T ( host );
	}
	/// <summary>
	/// Unlike the other families, this one hands a ready-made kit and its alternative GUIDs to
	/// CameraRegistrar instead of filling in a DevType_RegInfo itself. That means one kit object is
	/// built at registration time, not one per discovery.
	/// </summary>
	private void RegisterVeldeDorCamera_Universal ( IPluginHost host )
	{
		Guid modelGuid = new Guid ( ModelGuid_Universal );
		DiscoveryKit discoveryKit = new DiscoveryKit ();
		// Each finder gets its own verificator instance, but all three share the same two Regex
		// objects. Matching with a Regex instance is safe to do from several threads.
		discoveryKit.AddTools ( new DeviceFinder (), new VeldedorDeviceVerificator ( VeldedorPriority.Genuine, _regexUniversalVeldeDorAnchor, _regexUniversalDsAnchor, (RegexVerificationFlags) 2 ) );
		discoveryKit.AddTools ( new MulticastFinder (), new VeldedorDeviceVerificator ( VeldedorPriority.Genuine, _regexUniversalVeldeDorAnchor, _regexUniversalDsAnchor, (RegexVerificationFlags) 2 ) );
		discoveryKit.AddTools ( new HttpProbeFinder (), new VeldedorDeviceVerificator ( VeldedorPriority.Genuine, _regexUniversalVeldeDorAnchor, _regexUniversalDsAnchor, (RegexVerificationFlags) 2 ) );
		// This login is set on the kit and has the same values as _defaultCredential, but it is a
		// separate object.
		discoveryKit.AuthInformation = new NetworkCredential ( "admin", "12345" );
		// These GUIDs are passed to CameraRegistrar together with the model GUID. They are not
		// model keys and are not in ModelMap.
		Guid [] alternativeGuids =
			{
				Guid.Parse ( "F1B8B1F3-CD9C-41F4-8653-36E009C913C6" ),
				Guid.Parse ( "6CCA814B-4DF3-48A8-9EB6-964F43E2061D" ),
				Guid.Parse ( "87B5805E-F5DD-4C78-BFF5-AAABD79295D8" ),
				Guid.Parse ( "E5B9916C-1BA9-4AB7-8434-B9AAD7F2FC8A" ),
				Guid.Parse ( "F10234BA-02F1-408B-B1AF-A7D81EB2BA05" ),
				Guid.Parse ( "A9FBCE63-9B3E-4E32-8A26-150CCB08494B" )
			};
		// ModelMap[modelGuid] gives the display name for ModelGuid_Universal.
		CameraRegistrar.RegisterCameraDevice ( host, modelGuid, _deviceBrand, ModelMap [ modelGuid ], discoveryKit, alternativeGuids );
	}
	/// <summary>
	/// The capabilities and storage type are raw enum values cast from numbers and taken as they
	/// are. Discovery reuses the universal kit through a method group bound to this instance.
	/// </summary>
	private void RegisterVeldeDorCamera_DS_2CD636F ( IPluginHost host )
	{
		Guid modelGuid = new Guid ( ModelGuid_DS_2CD636F );
		// GetDiscoveryKit receives UniversalDiscoveryKitProvider itself, not a kit, so every call
		// from the host gets a fresh kit.
		host.RegisterDevType ( new DevType_RegInfo
		                       {
								   DeviceTypeGuid = modelGuid,
								   GetDiscoveryKit = UniversalDiscoveryKitProvider,
								   DevTypeModelName = ModelMap [ modelGuid ],
								   DevTypeBrandName = _deviceBrand,
								   ArchivePlaybackSpeeds = PsiaArchiveStream.SpeedSteps,
								   Capabilities = (DevType_Capabilities) 618513,
								   StorageType = (DeviceStorageType) 1,
								   PanoramicModes = new PanoramicMode [] { new PanoramicModeAreaNumber ( 1 ) },
								   SupportedOutputSoundCodec = new DynamicOutputSoundCodec (),
								   GetOutputSoundCodec = conParam => new OutputSoundCodecBuilder ( conParam ).GetOutputSoundCodec (),
								   ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor },
								   GetCameraService = ( conParam, subParams ) =>
								                      {
														  // A new provider, PTZ controller and alarm source
														  // are built on each GetCameraService call, so camera
														  // connections share none of these objects.
														  var cameraServiceProvider = new CameraServiceProvider ( conParam, subParams )
										                                              {
												                                           PtzController = new CameraEventsHandler ( conParam ),
												                                           AlarmSource = new Psia_PtzEventsConModule ( conParam )
										                                              };
														  // Later assignments to the same StreamProviderTypes key
														  // replace earlier ones, so each stream type here
														  // ends up with exactly one handler.
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.IO ] = typeof ( Psia_AlarmSubStream );
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.AudioDirect ] = typeof ( AlarmSubstream );
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.MdStream ] = typeof ( AnalystAlarmStreamBase );
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.Primary ] = typeof ( LiveStreamHandler );
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.PrimarySecondary ] = typeof ( LiveStreamHandler );
														  // The archive provider is built with only the
														  // connection parameters. Its other two arguments are
														  // null.
														  cameraServiceProvider.ArchiveProvider = new CameraAudioHandler ( conParam, null, null );
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.PrimaryArchive ] = typeof ( FrameProviderBase4 );
														  return cameraServiceProvider;
								                      }
		                       } );
		// This model declares only H264 over HTTP or RTSP, so there is a single media stream
		// registration.
		host.RegisterMediaStreamInfo ( new MediaStream_RegInfo
		                               {
										   DeviceTypeGuid = modelGuid,
										   StreamFormat = VideoStreamFormats.H264,
										   ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp,
										   Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO }
		                               } );
	}

	/// <summary>
	/// This builds the same finders, verificators and login as RegisterVeldeDorCamera_Universal,
	/// so the two should be kept in step. Every call returns a new kit with new verificator
	/// instances.
	/// </summary>
	private DiscoveryKit UniversalDiscoveryKitProvider ()
	{
		// The DS model pattern goes second, so a device matches either by brand text or by a
		// DS-style model code, as the universal registration does.
		DiscoveryKit discoveryKit = new DiscoveryKit ();
		discoveryKit.AddTools ( new DeviceFinder (), new VeldedorDeviceVerificator ( VeldedorPriority.Genuine, _regexUniversalVeldeDorAnchor, _regexUniversalDsAnchor, (RegexVerificationFlags) 2 ) );
		discoveryKit.AddTools ( new MulticastFinder (), new VeldedorDeviceVerificator ( VeldedorPriority.Genuine, _regexUniversalVeldeDorAnchor, _regexUniversalDsAnchor, (RegexVerificationFlags) 2 ) );
		discoveryKit.AddTools ( new HttpProbeFinder (), new VeldedorDeviceVerificator ( VeldedorPriority.Genuine, _regexUniversalVeldeDorAnchor, _regexUniversalDsAnchor, (RegexVerificationFlags) 2 ) );
		discoveryKit.AuthInformation = new NetworkCredential ( "admin", "12345" );
		return discoveryKit;
	}
	/// <summary>
	/// The method is static because it uses only static fields and local values. The analyst
	/// description is built once here and captured by the camera-service lambda, so the Id
	/// registered in CameraBuiltInAnalystDescriptions is the same key used in AnalystTypes.
	/// </summary>
	private static void RegisterVeldeDorCamera_DS_K1T ( IPluginHost host )
	{
		Guid modelGuid = new Guid ( ModelGuid_DS_K1T );
		// This description is put into CameraBuiltInAnalystDescriptions and supplies the
		// AnalystTypes key below.
		CameraBuiltInAnalystDescription analystDescription = new BuiltInAnalystDescriptor ();
		host.RegisterDevType ( new DevType_RegInfo
		                       {
								   DeviceTypeGuid = modelGuid,
								   DevTypeBrandName = _deviceBrand,
								   DevTypeModelName = ModelMap [ modelGuid ],
								   Capabilities = DevType_Capabilities.Video | DevType_Capabilities.Ptz | DevType_Capabilities.ExternalNetworkPorts,
								   CameraBuiltInAnalystDescriptions = new CameraBuiltInAnalystDescription [] { analystDescription },
								   SupportedOutputSoundCodec = new DynamicOutputSoundCodec (),
								   GetOutputSoundCodec = conParam => new OutputSoundCodecBuilder ( conParam ).GetOutputSoundCodec (),
								   ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor },
								   GetCameraService = ( conParam, subParams ) =>
								                      {
														  // No PTZ controller or alarm source is set here;
														  // only stream and analyst types are mapped.
														  var cameraServiceProvider = new CameraServiceProvider ( conParam, subParams );
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.AudioDirect ] = typeof ( AlarmSubstream );
														  // Stream types here come from the sub-stream
														  // parameters, not from a fixed list. With an empty
														  // subParams, only AudioDirect and the analyst are
														  // mapped. If two parameters map to the same channel
														  // type, the later write sets the same value again,
														  // so repeats do no harm.
														  foreach ( SubStreamParameters subParam in subParams )
														  {
															  ChannelStreamTypes primaryStreamType = StreamTypeExtensions.ToPrimaryChannelType ( subParam.StreamType );
															  ChannelStreamTypes secondaryStreamType = StreamTypeExtensions.ToSecondaryChannelType ( subParam.StreamType );
															  // Each sub-stream contributes both its primary and
															  // its secondary channel type, both served by the
															  // same provider type.
															  cameraServiceProvider.StreamProviderTypes [ primaryStreamType ] = typeof ( DefaultStreamHandler );
															  cameraServiceProvider.StreamProviderTypes [ secondaryStreamType ] = typeof ( DefaultStreamHandler );
														  }
														  // The analyst Id is the key, and
														  // BuiltInAnalystSubStream is the type that serves
														  // it.
														  cameraServiceProvider.AnalystTypes [ analystDescription.Id ] = typeof ( BuiltInAnalystSubStream );
														  return cameraServiceProvider;
								                      }
		                       } );
		// MJPEG is registered on its own with the extra and audio stream types only. It leaves out
		// Primary and PrimarySecondary, which the later call declares for the other formats.
		host.RegisterMediaStreamInfo ( new MediaStream_RegInfo
		                               {
										   DeviceTypeGuid = modelGuid,
										   StreamFormat = VideoStreamFormats.MJPEG,
										   ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp,
										   Capabilities = { SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra3ArchiveStream }
		                               } );
		// All three formats are passed with one shared capability set. This set is the MJPEG
		// stream types plus Primary and PrimarySecondary.
		MediaStreamRegistrar.RegisterMediaStreams ( host, modelGuid,
		                                            new [] { VideoStreamFormats.H264, VideoStreamFormats.H265, VideoStreamFormats.MPEG4 },
		                                            NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp,
		                                            new MediaStream_Capabilities { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra3ArchiveStream } );
	}
	/// <summary>
	/// This method is public, unlike the other registration methods. Its discovery lambda reads
	/// instance regex fields, so it captures this instance.
	/// </summary>
	public void RegisterIdsTcmDevice ( IPluginHost host )
	{
		// This uses a different analyst description type from the DS-K1T registration. It is
		// likewise captured once and supplies the AnalystTypes key.
		CameraBuiltInAnalystDescription analystDescription = new CameraAnalystDescription ();
		Guid modelGuid = new Guid ( ModelGuid_iDS_TCM );
		host.RegisterDevType ( new DevType_RegInfo
		                       {
								   DeviceTypeGuid = modelGuid,
								   GetDiscoveryKit = () =>
								                     {
									                     // A new kit and new verificators are built on each
									                     // host call, as in UniversalDiscoveryKitProvider.
									                     DiscoveryKit discoveryKit = new DiscoveryKit ();
									                     // The general VeldeDor anchor is used here, but
									                     // with the iDS-TCM model pattern in place of the DS
									                     // pattern used by the universal kit.
									                     discoveryKit.AddTools ( new DeviceFinder (), new VeldedorDeviceVerificator ( VeldedorPriority.Genuine, _regexUniversalVeldeDorAnchor, _regexAnchor8100, (RegexVerificationFlags) 2 ) );
									                     discoveryKit.AddTools ( new MulticastFinder (), new VeldedorDeviceVerificator ( VeldedorPriority.Genuine, _regexUniversalVeldeDorAnchor, _regexAnchor8100, (RegexVerificationFlags) 2 ) );
									                     discoveryKit.AddTools ( new HttpProbeFinder (), new VeldedorDeviceVerificator ( VeldedorPriority.Genuine, _regexUniversalVeldeDorAnchor, _regexAnchor8100, (RegexVerificationFlags) 2 ) );
									                     discoveryKit.AuthInformation = new NetworkCredential ( "admin", "12345" );
									                     return discoveryKit;
								                     },
								   DevTypeModelName = ModelMap [ modelGuid ],
								   DevTypeBrandName = _deviceBrand,
								   Capabilities = DevType_Capabilities.Video | DevType_Capabilities.Ptz | DevType_Capabilities.ExternalNetworkPorts,
								   CameraBuiltInAnalystDescriptions = new CameraBuiltInAnalystDescription [] { analystDescription },
								   StorageType = (DeviceStorageType) 1,
								   ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor },
								   GetCameraService = ( conParam, subParams ) =>
								                      {
														  // Primary and PrimarySecondary are always mapped,
														  // whatever the number of sub-streams.
														  var cameraServiceProvider = new CameraServiceProvider ( conParam, subParams );
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.Primary ] = typeof ( DefaultStreamHandler );
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.PrimarySecondary ] = typeof ( DefaultStreamHandler );
														  // The extra streams are mapped only for exactly two
														  // sub-stream parameters. With one or three, only the
														  // two primary types are present. With two, four
														  // stream types map to DefaultStreamHandler.
														  if ( subParams.Length == 2 )
														  {
															  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.ExtraStream ] = typeof ( DefaultStreamHandler );
															  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.ExtraArchiveStream ] = typeof ( DefaultStreamHandler );
														  }
														  // TcmFrameProvider serves the analyst under the
														  // description Id registered above.
														  cameraServiceProvider.AnalystTypes [ analystDescription.Id ] = typeof ( TcmFrameProvider );
														  return cameraServiceProvider;
								                      }
		                       } );
		// MJPEG, H264 and H265 all share the same four stream types.
		MediaStreamRegistrar.RegisterMediaStreams ( host, modelGuid,
		                                            new [] { VideoStreamFormats.MJPEG, VideoStreamFormats.H264, VideoStreamFormats.H265 },
		                                            NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp,
		                                            new MediaStream_Capabilities { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream } );
	}
	/// <summary>
	/// DS-Series uses a different discovery kit type and registrar from the other families. It
	/// matches by the brand text and the DS-N104P anchor, not by the general DS model pattern.
	/// </summary>
	private static void RegisterVeldeDorCamera_DS_Series ( IPluginHost host )
	{
		Guid modelGuid = new Guid ( ModelGuid_DS_Series );
		// DS-N104P appears only here, as an alternative of DS-Series, and has no DevType
		// registration of its own.
		Guid [] alternativeGuids = { new Guid ( ModelGuid_DS_N104P ) };
		// The brand is matched by plain "VELDEDOR" (case-insensitive) together with the DS-N104P
		// anchor. Unlike the universal kits, this uses flag value 0.
		DiscoveryKit2 discoveryKit = new DiscoveryKit2 ( _regexBrand, _regexAnchorDsN104P, _defaultCredential, (RegexVerificationFlags) 0 );
		// The same discovery kit object is handed to the registrar, together with the model name
		// and the alternative GUID.
		RegexDiscoveryRegistrar.Register ( host, modelGuid, _deviceBrand, ModelMap [ modelGuid ], discoveryKit, alternativeGuids );
	}
	/// <summary>
	/// No GetDiscoveryKit is set, so this registration provides no discovery kit. Its capabilities
	/// and storage type are raw enum casts and differ from those of the cameras.
	/// </summary>
	private static void RegisterVeldeDorDvr ( IPluginHost host )
	{
		Guid modelGuid = new Guid ( ModelGuid_HTVR );
		// The sound codec comes from AlternateOutputSoundCodecFactory here, not from the builder
		// that the cameras use.
		host.RegisterDevType ( new DevType_RegInfo
		                       {
								   DeviceTypeGuid = modelGuid,
								   DevTypeModelName = ModelMap [ modelGuid ],
								   DevTypeBrandName = _deviceBrand,
								   Capabilities = (DevType_Capabilities) 606294,
								   StorageType = (DeviceStorageType) 2,
								   SupportedOutputSoundCodec = new DynamicOutputSoundCodec (),
								   GetOutputSoundCodec = conParam => new AlternateOutputSoundCodecFactory ( conParam ).GetOutputSoundCodec (),
								   ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor },
								   GetCameraService = ( conParam, subParams ) =>
								                      {
														  // The archive provider is built with its last two
														  // arguments null, as for DS-2CD636F.
														  var cameraServiceProvider = new CameraServiceProvider ( conParam, subParams )
										                                              {
												                                           ArchiveProvider = new ArchiveFragmentProvider3 ( conParam, null, null )
										                                              };
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.PrimaryArchive ] = typeof ( ArchiveProviderBase2 );
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.MdStream ] = typeof ( AnalystAlarmStreamBase );
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.IO ] = typeof ( Psia_AlarmSubStream );
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.Primary ] = typeof ( PlaybackStreamHandler );
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.PrimarySecondary ] = typeof ( PlaybackStreamHandler );
														  // The same two-sub-stream rule as in
														  // RegisterIdsTcmDevice applies. Exactly two
														  // parameters add ExtraStream and ExtraArchiveStream,
														  // using the same provider type as the primary
														  // streams.
														  if ( subParams.Length == 2 )
														  {
															  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.ExtraStream ] = typeof ( PlaybackStreamHandler );
															  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.ExtraArchiveStream ] = typeof ( PlaybackStreamHandler );
														  }
														  return cameraServiceProvider;
								                      }
		                       } );
		// The declared stream types take in the archive, motion and IO types mapped above, for
		// both H264 and H265.
		MediaStreamRegistrar.RegisterMediaStreams ( host, modelGuid,
		                                            new [] { VideoStreamFormats.H264, VideoStreamFormats.H265 },
		                                            NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp,
		                                            new MediaStream_Capabilities { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive } );
	}
	/// <summary>
	/// No discovery kit and no sound codec are set. The capabilities are a raw enum cast.
	/// </summary>
	private void RegisterVeldeDorCamera_6701HWI ( IPluginHost host )
	{
		Guid modelGuid = new Guid ( ModelGuid_6701HWI );
		// The PTZ controller is created on each GetCameraService call, while stream types are
		// mapped as types only.
		host.RegisterDevType ( new DevType_RegInfo
		                       {
								   DeviceTypeGuid = modelGuid,
								   DevTypeModelName = ModelMap [ modelGuid ],
								   DevTypeBrandName = _deviceBrand,
								   Capabilities = (DevType_Capabilities) 8197,
								   ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor },
								   GetCameraService = ( conParam, subParams ) =>
								                      {
														  var cameraServiceProvider = new CameraServiceProvider ( conParam, subParams );
														  cameraServiceProvider.PtzController = new LiveControlHandler ( conParam );
														  // Only Primary is always mapped. PrimarySecondary is
														  // never mapped here, and ExtraStream is mapped only
														  // with exactly two sub-stream parameters.
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.Primary ] = typeof ( SnapshotStreamHandler );
														  if ( subParams.Length == 2 )
														  {
															  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.ExtraStream ] = typeof ( SnapshotStreamHandler );
														  }
														  return cameraServiceProvider;
								                      }
		                       } );
		// H264, MPEG4 and MJPEG each get their own registration with identical capabilities, which
		// are Primary and ExtraStream over HTTP or RTSP.
		host.RegisterMediaStreamInfo ( new MediaStream_RegInfo
		                               {
										   DeviceTypeGuid = modelGuid,
										   StreamFormat = VideoStreamFormats.H264,
										   ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp,
										   Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream }
		                               } );
		host.RegisterMediaStreamInfo ( new MediaStream_RegInfo
		                               {
										   DeviceTypeGuid = modelGuid,
										   StreamFormat = VideoStreamFormats.MPEG4,
										   ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp,
										   Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream }
		                               } );
		host.RegisterMediaStreamInfo ( new MediaStream_RegInfo
		                               {
										   DeviceTypeGuid = modelGuid,
										   StreamFormat = VideoStreamFormats.MJPEG,
										   ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp,
										   Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream }
		                               } );
	}
	/// <summary>
	/// Discovery here uses only the brand alternative shared with _regexUniversalVeldeDorAnchor.
	/// The second anchor argument is null, and the flag value is 0.
	/// </summary>
	private void RegisterVeldeDorCamera_DS_2DF5284 ( IPluginHost host )
	{
		Guid modelGuid = new Guid ( ModelGuid_DS_2DF5284 );
		// The alternative GUID is set directly on the reg info here, not passed to a registrar as
		// in the universal and DS-Series registrations.
		host.RegisterDevType ( new DevType_RegInfo
		                       {
								   DeviceTypeGuid = modelGuid,
								   GetDiscoveryKit = () => new DiscoveryKit2 ( new Regex ( "Hik\\s*-?\\s*Vision", RegexOptions.IgnoreCase ), null, new NetworkCredential ( "admin", "12345" ), (RegexVerificationFlags) 0 ),
								   DeviceAlternativeGuids = new Guid [] { Guid.Parse ( "EF947A15-7E65-487A-A84F-509106D82D83" ) },
								   DevTypeModelName = ModelMap [ modelGuid ],
								   DevTypeBrandName = _deviceBrand,
								   Capabilities = (DevType_Capabilities) 73733,
								   ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor },
								   GetCameraService = ( conParam, subParams ) =>
								                      {
														  // The PTZ controller is built from
														  // ControlChannelHandler, once per GetCameraService
														  // call.
														  var cameraServiceProvider = new CameraServiceProvider ( conParam, subParams )
										                                              {
												                                           PtzController = new ControlChannelHandler ( conParam )
										                                              };
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.Primary ] = typeof ( RecordingStreamHandler );
														  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.PrimarySecondary ] = typeof ( RecordingStreamHandler );
														  // With exactly two sub-stream parameters, all four
														  // stream types map to RecordingStreamHandler.
														  // Otherwise only the two primary types are mapped.
														  if ( subParams.Length == 2 )
														  {
															  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.ExtraStream ] = typeof ( RecordingStreamHandler );
															  cameraServiceProvider.StreamProviderTypes [ ChannelStreamTypes.ExtraArchiveStream ] = typeof ( RecordingStreamHandler );
														  }
														  return cameraServiceProvider;
								                      }
		                       } );
		// MJPEG is declared only for the extra streams. Every format here carries two-element
		// SupportedExtraParameters and SupportedDeviceParameters arrays that are left at their
		// default element values.
		host.RegisterMediaStreamInfo ( new MediaStream_RegInfo
		                               {
										   DeviceTypeGuid = modelGuid,
										   StreamFormat = VideoStreamFormats.MJPEG,
										   ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp,
										   Capabilities =
										   {
											   SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream,
											   SupportedExtraParameters = new DeviceParameters [ 2 ],
											   SupportedDeviceParameters = new DeviceParameters [ 2 ]
										   }
		                               } );
		// MPEG4 and H264 declare the same four stream types, so between them they cover every type
		// mapped in GetCameraService.
		host.RegisterMediaStreamInfo ( new MediaStream_RegInfo
		                               {
										   DeviceTypeGuid = modelGuid,
										   StreamFormat = VideoStreamFormats.MPEG4,
										   ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp,
										   Capabilities =
										   {
											   SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream,
											   SupportedExtraParameters = new DeviceParameters [ 2 ],
											   SupportedDeviceParameters = new DeviceParameters [ 2 ]
										   }
		                               } );
		host.RegisterMediaStreamInfo ( new MediaStream_RegInfo
		                               {
										   DeviceTypeGuid = modelGuid,
										   StreamFormat = VideoStreamFormats.H264,
										   ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp,
										   Capabilities =
										   {
											   SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream,
											   SupportedExtraParameters = new DeviceParameters [ 2 ],
											   SupportedDeviceParameters = new DeviceParameters [ 2 ]
										   }
		                               } );
	}
}
