/*
 * Registers a set of IP camera device types with a plugin host. The static constructor builds a
 * GUID-to-model-name table and announces each model to DeviceTypeRegistry before any instance
 * member runs. Initialize then calls one Register method per model, and all but the last build a
 * DevType_RegInfo (discovery matching, capability flags, port descriptors, optional sound codec
 * and a GetCameraService factory that binds stream slots to provider types), pass it to
 * RegisterDevType, and then register one MediaStream_RegInfo per supported video format under the
 * same GUID. The MiniBullet M4 model instead builds a discovery kit and hands everything to a
 * separate registrar.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.Brinevan.IO;
using MotionEventProvider = TcpFrameProvider3;
using AudioStreamProvider = AudioStreamProvider5;
using MjpegFrameProvider8 = MjpegCameraSource;
using H264FrameProvider2 = H264CameraSource;
using Brinevan_DetectionSubStream = VideoFormatStreamProvider;
using SoundOutputStreamProvider = VdgFrameProvider;
using BoxE2StreamProvider = CameraStreamProvider3;
using BoxE2DigitalOutputs = CameraDigitalOutputs;
using Evidence_ApixBoxE2_AlarmSubStream = DigitalInputMonitor2;
using Evidence_ApixBoxE2_DetectionSubStream = TcpFrameProvider3;
using Evidence_ApixBulletE4_DetectionSubStream = TcpFrameProvider3;
using UdpSoundStreamProvider = UdpAudioUplink;

public class ApixDevicePlugin : IPlugin
{

	#region [Discovery]

	/// <summary>
	/// Model-string pattern used only by RegisterMiniBulletM4's verificator. It is built once in
	/// the static constructor and shared.
	/// </summary>
	private static readonly Regex miniBulletM4Regex;
	/// <summary>
	/// Vendor-string pattern used alongside miniBulletM4Regex. Like it, this pattern is assigned
	/// once in the static constructor, so it is non-null before Initialize can run.
	/// </summary>
	private static readonly Regex vendorRegex;
	#endregion

	#region [GUIDs]
	/// <summary>
	/// Each device-type GUID string below is parsed with new Guid(...) at every use. A malformed
	/// string would throw FormatException at the first parse, and that parse happens in the static
	/// constructor.
	/// </summary>
	private const string devTypeId_M1_Box = "9825BBB6-7346-4CD1-A797-3A5E5E85D6E5";
	private const string devTypeId_M2_Box = "BB3A196A-232B-416A-8015-2B1D31752BE3";
	private const string devTypeId_M1_MiniDome = "6463B5E6-3A87-41AD-AF06-EC75BF2E4105";
	private const string devTypeId_M2_Dome = "13F585EF-88E7-44A9-9E75-B352006526B4";
	private const string devTypeId_M2_ZDome = "3FA7F526-07B6-4E92-BCC5-27DD785B3BC9";
	private const string devTypeId_M1_18ZBox = "D2EA5ED3-59DC-433D-BE95-95F8DEDE02F9";

	private const string devTypeId_E2_Box = "ECD00FD8-0B64-4D17-B48E-BD96A985682E";
	private const string devTypeId_E2_Dome = "70B82117-E609-45B7-A2F3-3CE618EEA8F1";
	private const string devTypeId_E2_Bullet = "398DA2D6-7F2E-45CA-A2D7-30CD19382F31";
	private const string devTypeId_E4_Bullet = "B74A7C48-C46B-4B0F-A202-693C9A99B994";
	private const string devTypeId_M4_Dome = "BE52EB31-FFCD-4327-A3EA-85EA15768123";
	private const string devTypeId_M4_MiniBullet = "63EE90F0-A253-4A58-AE2A-51D7056073EC";

	/// <summary>
	/// Used both as the brand name on every DevType_RegInfo and as the vendor pattern in most
	/// discovery kits. Editing it changes which devices those kits match.
	/// </summary>
	private const string devBrand = "Evidence";

	/// <summary>
	/// Maps each device-type GUID to its display model name. Every Register method reads its model
	/// name from this table, so a GUID used there without an entry here throws
	/// KeyNotFoundException.
	/// </summary>
	private static Dictionary<Guid, string> devTypeNames;
	#endregion

	/// <summary>
	/// Runs once before first use of the type, so the regexes, the name table and the
	/// DeviceTypeRegistry entries all exist before the host can call Initialize.
	/// </summary>
	static ApixDevicePlugin()
	{
		// The MiniBullet model pattern is unanchored and case-insensitive, so it matches any model
		// string that contains this text, for example "APIX-MINIBULLET/M4 v2".
		miniBulletM4Regex = new Regex("Apix-MiniBullet/M4", RegexOptions.IgnoreCase);
		vendorRegex = new Regex("evidence", RegexOptions.IgnoreCase);

		// Dictionary.Add throws ArgumentException on a duplicate key, so the twelve GUID constants
		// must stay distinct or the static constructor fails. A failure here makes the type
		// unusable.
		devTypeNames = new Dictionary<Guid, string>();
		devTypeNames.Add(new Guid(devTypeId_M1_Box), "Apix-(Box/M1, Box/M3, Box/M5)");
		devTypeNames.Add(new Guid(devTypeId_M2_Box), "Apix-(Box/M2, Box/M2 Lite)");
		devTypeNames.Add(new Guid(devTypeId_M1_MiniDome), "Apix-(MiniDome/M1, VDome/M1)");
		devTypeNames.Add(new Guid(devTypeId_M2_Dome), "Apix-Dome/M2 (Led, Lite)");
		devTypeNames.Add(new Guid(devTypeId_M2_ZDome), "Apix-xxZDome/(M2, D1)(Ext)");
		devTypeNames.Add(new Guid(devTypeId_M1_18ZBox), "Apix-(10ZBox/M1, 18ZBox/M2)");
		devTypeNames.Add(new Guid(devTypeId_E2_Box), "Apix-(Box/E2, Box/E3)");
		devTypeNames.Add(new Guid(devTypeId_E2_Dome), "Apix-(Dome/E2, Dome/E3)");
		devTypeNames.Add(new Guid(devTypeId_E2_Bullet), "Apix-Bullet/E2");
		devTypeNames.Add(new Guid(devTypeId_E4_Bullet), "Apix-Bullet/E4");
		devTypeNames.Add(new Guid(devTypeId_M4_Dome), "Apix-Dome/M4");
		devTypeNames.Add(new Guid(devTypeId_M4_MiniBullet), "Apix-MiniBullet/M4");

		// Registers each GUID/name pair with the global registry. This happens once per process,
		// from the static constructor, not from Initialize.
		foreach (Guid typeGuid in devTypeNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(typeGuid, devTypeNames[typeGuid]);
		}
	}

	/// <summary>
	/// A new Guid is built on each read, but the value is constant, so comparisons by value stay
	/// stable.
	/// </summary>
	public Guid Id
	{
		get { return new Guid("F479101C-3D3D-4130-A1F2-3D6EE884F361"); }
	}

	/// <summary>
	/// The plugin name is the same brand string that is attached to every registered device type.
	/// </summary>
	public string Name
	{
		get { return devBrand; }
	}

	public string VendorName
	{
		get { return "Macroscop"; }
	}

	#region [IPlugin.Initialize]
	/// <summary>
	/// The entry point that the host calls. It wires logging first and then registers the twelve
	/// models in a fixed order. Calling it twice would repeat every RegisterDevType and
	/// RegisterMediaStreamInfo call with the same GUIDs.
	/// </summary>
	public void Initialize(IPluginHost host)
	{
		// Assigned before any registration, so any code that later logs through LogFacade uses the
		// host's camera log manager.
		LogFacade.LogManager = host.GetCamerasLogManager();

		// The registration order follows this list rather than the order of the regions below. For
		// example, the E2/E3 dome is registered before the E2/E3 box.
		RegisterBoxM1M3M5(host);
		RegisterBoxM2(host);
		RegisterMiniDomeM1(host);
		RegisterDomeM2(host);
		RegisterZDomeM2D1(host);
		RegisterZBoxM1M2(host);
		RegisterDomeE2E3(host);
		RegisterBoxE2E3(host);
		RegisterBulletE2(host);
		RegisterBulletE4(host);
		RegisterDomeM4(host);
		RegisterMiniBulletM4(host);
	}
	#endregion

	#region [Device Registration]
	#region [RegisterBoxM1M3M5]
	/// <summary>
	/// Registers the Box M1/M3/M5 type with three media formats: MJPEG, MPEG4 and H264, all over
	/// HTTP|TCP.
	/// </summary>
	public void RegisterBoxM1M3M5(IPluginHost host)
	{
		DevType_RegInfo di = new DevType_RegInfo();
		// The factory builds a fresh kit with new Regex objects on each call. It matches the
		// vendor against the brand string and the model with an unanchored pattern that tolerates
		// optional spaces, hyphen and slash, so "Apix-Box/M3", "apix box m5" and "Apix - Box / M1"
		// all match. No credential is supplied.
		di.GetDiscoveryKit = () =>
		{
			return new OnvifDiscoveryKit(new Regex(devBrand, RegexOptions.IgnoreCase),
				new Regex(@"Apix\s*-?\s*((Box\s*/?\s*M1)|(Box\s*/?\s*M3)|(Box\s*/?\s*M5))", RegexOptions.IgnoreCase),
				null, RegexVerificationFlags.None);
		};

		di.DeviceTypeGuid = new Guid(devTypeId_M1_Box);
		// Works only because the static constructor already added this GUID to devTypeNames.
		di.DevTypeModelName = devTypeNames[di.DeviceTypeGuid];
		di.DevTypeBrandName = devBrand;

		// Flags are OR-combined. DTC_HasExternalNetworkPorts goes together with the
		// ExternalNetworkPortDescriptors list set just below, and every type in this file that
		// sets the flag also sets that list.
		di.Capabilities = DevType_Capabilities.HttpAddressable | DevType_Capabilities.DeviceParamsSupport |
		 DevType_Capabilities.DigitalOutputs | DevType_Capabilities.DTC_HasExternalNetworkPorts;

		di.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};

		// Called by the host per camera. It maps each ChannelStreamTypes slot to a provider type
		// that the CameraService will create. Primary and PrimarySecondary always use the same
		// provider; the Extra slots are filled only when exactly two sub-stream parameter sets are
		// given.
		di.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		{
			// The digital-output object is attached here through AlarmSource. The other M-series
			// types assign the same class to DigitalOutputsController instead.
			var camera = new CameraService(conParam, subParams) { AlarmSource = new CameraDigitalOutputs(conParam) };

			camera.StreamClasses[ChannelStreamTypes.Event] = typeof(DigitalInputMonitor2);
			// MotionEventProvider is an alias for TcpFrameProvider3, the same type the M2 box
			// names directly.
			camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(MotionEventProvider);
			camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(CameraStreamProvider3);
			camera.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(CameraStreamProvider3);

			// With one sub-stream parameter set only the Primary, PrimarySecondary, Event and
			// MdStream slots are mapped. With two, ExtraStream and ExtraArchiveStream are mapped
			// too. Any other length also leaves the Extra slots empty.
			if (subParams.Length == 2)
			{
				camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(CameraStreamProvider3);
				camera.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(CameraStreamProvider3);
			}

			return camera;
		};

		// Pushes the settings for one sub-stream to the camera through CameraStreamProvider3. The
		// result is true whenever SetCameraSettings returns without throwing.
		di.SetDeviceParameters = (ConnectionParameters conParams, SubStreamParameters subParams) =>
		 {
			CameraStreamProvider3.SetCameraSettings(conParams, subParams);
			return true;

		};

		// The device type is registered before its media-stream infos, and each info refers back
		// to it by the same GUID.
		host.RegisterDevType(di);

		// 1
		MediaStream_RegInfo r1 = new MediaStream_RegInfo();
		// MJPEG entry. It advertises Primary, ExtraStream and Event but not PrimarySecondary,
		// ExtraArchiveStream or MdStream, which the MPEG4 and H264 entries below do list.
		r1.DeviceTypeGuid = new Guid(devTypeId_M1_Box);
		r1.StreamFormat = VideoStreamFormats.MJPEG;
		r1.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		r1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Event;
		// Both parameter arrays have two elements, each left at its default value. The same shape
		// is used for every media-stream entry in this file.
		r1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r1);

		// 2
		MediaStream_RegInfo r2 = new MediaStream_RegInfo();
		r2.DeviceTypeGuid = new Guid(devTypeId_M1_Box);
		r2.StreamFormat = VideoStreamFormats.MPEG4;
		r2.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		// MPEG4 and H264 advertise the full set of slots that the factory can map, including
		// MdStream.
		r2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.Event;
		r2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r2);

		// 3
		MediaStream_RegInfo r3 = new MediaStream_RegInfo();
		r3.DeviceTypeGuid = new Guid(devTypeId_M1_Box);
		r3.StreamFormat = VideoStreamFormats.H264;
		r3.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		r3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.Event;
		r3.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r3.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r3);
	}
	#endregion

	#region [RegisterBoxM2]
	/// <summary>
	/// Registers the Box M2/M2 Lite type with the same provider wiring as Box M1 but narrower
	/// per-format slot lists.
	/// </summary>
	public void RegisterBoxM2(IPluginHost host)
	{
		DevType_RegInfo di = new DevType_RegInfo();
		di.GetDiscoveryKit = () =>
		{
			// The pattern is unanchored, so "Apix-Box/M2 Lite" already matches the first
			// alternative through its "Box/M2" prefix.
			return new OnvifDiscoveryKit(new Regex(devBrand, RegexOptions.IgnoreCase),
				new Regex(@"Apix\s*-?\s*((Box\s*/?\s*M2)|(Box\s*/?\s*M2\s*Lite))", RegexOptions.IgnoreCase),
				null, RegexVerificationFlags.None);
		};

		di.DeviceTypeGuid = new Guid(devTypeId_M2_Box);
		di.DevTypeModelName = devTypeNames[di.DeviceTypeGuid];
		di.DevTypeBrandName = devBrand;

		di.Capabilities = DevType_Capabilities.HttpAddressable | DevType_Capabilities.DeviceParamsSupport |
		 DevType_Capabilities.DigitalOutputs | DevType_Capabilities.DTC_HasExternalNetworkPorts;

		di.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};

		di.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		{
			// Unlike the M1 box, the digital outputs here go to DigitalOutputsController rather
			// than AlarmSource.
			var camera = new CameraService(conParam, subParams);

			camera.DigitalOutputsController = new CameraDigitalOutputs(conParam);

			camera.StreamClasses[ChannelStreamTypes.Event] = typeof(DigitalInputMonitor2);
			camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(TcpFrameProvider3);
			camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(CameraStreamProvider3);
			camera.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(CameraStreamProvider3);

			if (subParams.Length == 2)
			{
				camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(CameraStreamProvider3);
				camera.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(CameraStreamProvider3);
			}

			return camera;
		};

		di.SetDeviceParameters = (ConnectionParameters conParams, SubStreamParameters subParams) =>
		 {
			CameraStreamProvider3.SetCameraSettings(conParams, subParams);
			return true;
		};

		host.RegisterDevType(di);

		// 1
		MediaStream_RegInfo r1 = new MediaStream_RegInfo();
		r1.DeviceTypeGuid = new Guid(devTypeId_M2_Box);
		r1.StreamFormat = VideoStreamFormats.MJPEG;
		r1.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		// On this model MJPEG is advertised only for Primary and Event.
		r1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Event;
		r1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r1);

		// 2
		MediaStream_RegInfo r2 = new MediaStream_RegInfo();
		r2.DeviceTypeGuid = new Guid(devTypeId_M2_Box);
		r2.StreamFormat = VideoStreamFormats.MPEG4;
		r2.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		// MPEG4 is advertised only for the extra slots and Event, so MPEG4 applies only to the
		// second sub-stream.
		r2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Event;
		r2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r2);

		// 3
		MediaStream_RegInfo r3 = new MediaStream_RegInfo();
		r3.DeviceTypeGuid = new Guid(devTypeId_M2_Box);
		r3.StreamFormat = VideoStreamFormats.H264;
		r3.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		// H264 covers both main and extra slots but, unlike Box M1, lists no MdStream, even though
		// the factory maps one.
		r3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Event;
		r3.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r3.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r3);
	}
	#endregion

	#region [RegisterMiniDomeM1]
	/// <summary>
	/// Registers the MiniDome/VDome M1 type. The wiring matches Box M2, with MJPEG and H264 formats
	/// only.
	/// </summary>
	public void RegisterMiniDomeM1(IPluginHost host)
	{
		DevType_RegInfo di = new DevType_RegInfo();
		di.GetDiscoveryKit = () =>
		{
			// Matches "MiniDome M1" and "VDome M1" with the same optional space, hyphen and slash
			// tolerance as the other patterns.
			return new OnvifDiscoveryKit(new Regex(devBrand, RegexOptions.IgnoreCase),
				new Regex(@"Apix\s*-?\s*((MiniDome\s*/?\s*M1)|(VDome\s*/?\s*M1))", RegexOptions.IgnoreCase),
				null, RegexVerificationFlags.None);
		};

		di.DeviceTypeGuid = new Guid(devTypeId_M1_MiniDome);
		di.DevTypeModelName = devTypeNames[di.DeviceTypeGuid];
		di.DevTypeBrandName = devBrand;

		di.Capabilities = DevType_Capabilities.HttpAddressable | DevType_Capabilities.DeviceParamsSupport |
		 DevType_Capabilities.DigitalOutputs | DevType_Capabilities.DTC_HasExternalNetworkPorts;

		di.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};

		di.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		{
			var camera = new CameraService(conParam, subParams);

			camera.DigitalOutputsController = new CameraDigitalOutputs(conParam);

			camera.StreamClasses[ChannelStreamTypes.Event] = typeof(DigitalInputMonitor2);
			camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(TcpFrameProvider3);
			camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(CameraStreamProvider3);
			camera.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(CameraStreamProvider3);

			if (subParams.Length == 2)
			{
				camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(CameraStreamProvider3);
				camera.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(CameraStreamProvider3);
			}

			return camera;
		};

		di.SetDeviceParameters = (ConnectionParameters conParams, SubStreamParameters subParams) =>
		 {
			CameraStreamProvider3.SetCameraSettings(conParams, subParams);
			return true;
		};

		host.RegisterDevType(di);

		// 1
		MediaStream_RegInfo r1 = new MediaStream_RegInfo();
		r1.DeviceTypeGuid = new Guid(devTypeId_M1_MiniDome);
		r1.StreamFormat = VideoStreamFormats.MJPEG;
		r1.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		// MJPEG again omits PrimarySecondary and ExtraArchiveStream. Neither format here
		// advertises MdStream.
		r1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Event;
		r1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r1);

		// 2
		MediaStream_RegInfo r2 = new MediaStream_RegInfo();
		r2.DeviceTypeGuid = new Guid(devTypeId_M1_MiniDome);
		r2.StreamFormat = VideoStreamFormats.H264;
		r2.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		r2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Event;
		r2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r2);
	}
	#endregion

	#region [RegisterDomeM2]
	/// <summary>
	/// Registers the Dome M2 type. It is the only M-series type whose video provider depends on the
	/// chosen format, and it has no external port descriptors.
	/// </summary>
	public void RegisterDomeM2(IPluginHost host)
	{
		DevType_RegInfo di = new DevType_RegInfo();
		di.GetDiscoveryKit = () =>
		{
			// Because the pattern is unanchored, model strings such as "Apix-Dome/M2 Led" or
			// "Apix-Dome/M2 Lite" match as well.
			return new OnvifDiscoveryKit(new Regex(devBrand, RegexOptions.IgnoreCase),
				new Regex(@"Apix\s*-?\s*Dome\s*/?\s*M2", RegexOptions.IgnoreCase),
				null, RegexVerificationFlags.None);
		};

		di.DeviceTypeGuid = new Guid(devTypeId_M2_Dome);
		di.DevTypeModelName = devTypeNames[di.DeviceTypeGuid];
		di.DevTypeBrandName = devBrand;

		// No DTC_HasExternalNetworkPorts flag and no port descriptor list are set for this type.
		di.Capabilities = DevType_Capabilities.HttpAddressable | DevType_Capabilities.DeviceParamsSupport |
		 DevType_Capabilities.DigitalOutputs;

		di.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		{
			var camera = new CameraService(conParam, subParams);

			camera.DigitalOutputsController = new CameraDigitalOutputs(conParam);

			// Both secondary slots are bound to the audio provider alias whatever the sub-stream
			// formats are.
			camera.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(AudioStreamProvider);
			camera.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(AudioStreamProvider);

			// The Primary provider is chosen from the first sub-stream's format. MJPEG gives
			// MjpegCameraSource (through its alias) and H264 gives H264CameraSource. Any other
			// format leaves Primary unmapped.
			if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
			{
				camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(MjpegFrameProvider8);
			}
			else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
			{
				camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(H264FrameProvider2);
			}

			// The second sub-stream gets its own format check, so MJPEG on Primary with H264 on
			// ExtraStream works.
			if (subParams.Length == 2)
			{
				if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
				{
					camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegFrameProvider8);
				}
				else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
				{
					camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(H264FrameProvider2);
				}
			}

			return camera;
		};

		// Settings go to the provider matching the format. For other formats nothing is sent, but
		// the result is still true.
		di.SetDeviceParameters = (ConnectionParameters conParams, SubStreamParameters subParams) =>
		 {
			if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
			{
				MjpegFrameProvider8.SetCameraSettings(conParams, subParams);
			}
			else if (subParams.StreamFormat == VideoStreamFormats.H264)
			{
				H264FrameProvider2.SetCameraSettings(conParams, subParams);
			}
			return true;
		};

		host.RegisterDevType(di);

		// 1
		MediaStream_RegInfo r1 = new MediaStream_RegInfo();
		r1.DeviceTypeGuid = new Guid(devTypeId_M2_Dome);
		r1.StreamFormat = VideoStreamFormats.MJPEG;
		// Both Dome M2 entries use HTTP only, while most other types here use HTTP|TCP.
		r1.ConnectionType = NetworkConnectionTypes.HTTP;

		r1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
		r1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r1);

		// 2
		MediaStream_RegInfo r2 = new MediaStream_RegInfo();
		r2.DeviceTypeGuid = new Guid(devTypeId_M2_Dome);
		r2.StreamFormat = VideoStreamFormats.H264;
		r2.ConnectionType = NetworkConnectionTypes.HTTP;

		r2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
		r2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r2);
	}
	#endregion

	#region [RegisterZDomeM2D1]
	/// <summary>
	/// Registers the ZDome M2/D1 type. It adds the Ptz capability, supplies a fixed credential to
	/// discovery, and uses three formats.
	/// </summary>
	public void RegisterZDomeM2D1(IPluginHost host)
	{
		DevType_RegInfo di = new DevType_RegInfo();
		// The GUID is set before the discovery factory, but DevTypeModelName still reads the table
		// entry by this GUID further down.
		di.DeviceTypeGuid = new Guid(devTypeId_M2_ZDome);
		di.GetDiscoveryKit = () =>
		{
			// In the model pattern ".." matches any two characters, so "Apix-10ZDome/M2" and
			// "Apix-18ZDome/D1" both match. The kit also carries a fixed NetworkCredential.
			return new OnvifDiscoveryKit(new Regex(@"\s*Evidence\s*", RegexOptions.IgnoreCase),
				new Regex(@"\s*Apix\s*-?\s*..ZDome\s*/?\s*((M2)|(D1))\s*", RegexOptions.IgnoreCase),
				new NetworkCredential("Admin", "1234"), RegexVerificationFlags.None);
		};

		di.DevTypeModelName = devTypeNames[di.DeviceTypeGuid];
		di.DevTypeBrandName = devBrand;

		di.Capabilities = DevType_Capabilities.HttpAddressable | DevType_Capabilities.DeviceParamsSupport |
		 DevType_Capabilities.DigitalOutputs | DevType_Capabilities.Ptz | DevType_Capabilities.DTC_HasExternalNetworkPorts;

		di.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};

		di.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		{
			// Uses object-initializer syntax. It sets AlarmSource to the digital-output class and
			// ArchiveSourceProvider to PtzController4, both built from the same connection
			// parameters.
			var camera = new CameraService(conParam, subParams)
			{
				AlarmSource = new CameraDigitalOutputs(conParam),
				ArchiveSourceProvider = new PtzController4(conParam)
			};

			camera.StreamClasses[ChannelStreamTypes.Event] = typeof(DigitalInputMonitor2);
			camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(MotionEventProvider);
			camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(CameraStreamProvider3);
			camera.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(CameraStreamProvider3);

			if (subParams.Length == 2)
			{
				camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(CameraStreamProvider3);
				camera.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(CameraStreamProvider3);
			}

			return camera;
		};

		di.SetDeviceParameters = (ConnectionParameters conParams, SubStreamParameters subParams) =>
		 {
			CameraStreamProvider3.SetCameraSettings(conParams, subParams);
			return true;
		};

		host.RegisterDevType(di);

		// 1
		MediaStream_RegInfo r1 = new MediaStream_RegInfo();
		r1.DeviceTypeGuid = new Guid(devTypeId_M2_ZDome);
		r1.StreamFormat = VideoStreamFormats.MJPEG;
		r1.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		// All three formats here advertise every slot the factory maps, including MdStream and
		// Event.
		r1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.Event;
		r1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r1);

		// 2
		MediaStream_RegInfo r2 = new MediaStream_RegInfo();
		r2.DeviceTypeGuid = new Guid(devTypeId_M2_ZDome);
		r2.StreamFormat = VideoStreamFormats.MPEG4;
		r2.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		r2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.Event;
		r2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r2);

		// 3
		MediaStream_RegInfo r3 = new MediaStream_RegInfo();
		r3.DeviceTypeGuid = new Guid(devTypeId_M2_ZDome);
		r3.StreamFormat = VideoStreamFormats.H264;
		r3.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		r3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.Event;
		r3.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r3.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r3);
	}
	#endregion

	#region [RegisterZBoxM1M2]
	/// <summary>
	/// Registers the 10ZBox M1/18ZBox M2 type. Its wiring matches Box M2 and its discovery supplies
	/// the same fixed credential as the ZDome.
	/// </summary>
	public void RegisterZBoxM1M2(IPluginHost host)
	{
		DevType_RegInfo di = new DevType_RegInfo();
		di.GetDiscoveryKit = () =>
		{
			// The pattern accepts "10ZBox M1" or "18ZBox M2", but not the cross pairs "10ZBox M2"
			// or "18ZBox M1".
			return new OnvifDiscoveryKit(new Regex(devBrand, RegexOptions.IgnoreCase),
				new Regex(@"Apix\s*-?\s*((10ZBox\s*/?\s*M1)|(18ZBox\s*/?\s*M2))", RegexOptions.IgnoreCase),
				new NetworkCredential("Admin", "1234"), RegexVerificationFlags.None);
		};

		di.DeviceTypeGuid = new Guid(devTypeId_M1_18ZBox);
		di.DevTypeModelName = devTypeNames[di.DeviceTypeGuid];
		di.DevTypeBrandName = devBrand;

		di.Capabilities = DevType_Capabilities.HttpAddressable | DevType_Capabilities.DeviceParamsSupport |
		 DevType_Capabilities.DigitalOutputs | DevType_Capabilities.DTC_HasExternalNetworkPorts;

		di.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};

		di.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		{
			var camera = new CameraService(conParam, subParams);

			camera.DigitalOutputsController = new CameraDigitalOutputs(conParam);

			camera.StreamClasses[ChannelStreamTypes.Event] = typeof(DigitalInputMonitor2);
			camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(TcpFrameProvider3);
			camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(CameraStreamProvider3);
			camera.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(CameraStreamProvider3);

			if (subParams.Length == 2)
			{
				camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(CameraStreamProvider3);
				camera.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(CameraStreamProvider3);
			}

			return camera;
		};

		di.SetDeviceParameters = (ConnectionParameters conParams, SubStreamParameters subParams) =>
		 {
			CameraStreamProvider3.SetCameraSettings(conParams, subParams);
			return true;
		};

		host.RegisterDevType(di);

		// 1
		MediaStream_RegInfo r1 = new MediaStream_RegInfo();
		r1.DeviceTypeGuid = new Guid(devTypeId_M1_18ZBox);
		r1.StreamFormat = VideoStreamFormats.MJPEG;
		r1.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		// MJPEG lists only Primary, ExtraStream and Event. MPEG4 and H264 add the secondary slots
		// but, like Box M2, no MdStream.
		r1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Event;
		r1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r1);

		// 2
		MediaStream_RegInfo r2 = new MediaStream_RegInfo();
		r2.DeviceTypeGuid = new Guid(devTypeId_M1_18ZBox);
		r2.StreamFormat = VideoStreamFormats.MPEG4;
		r2.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		r2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Event;
		r2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r2);

		// 3
		MediaStream_RegInfo r3 = new MediaStream_RegInfo();
		r3.DeviceTypeGuid = new Guid(devTypeId_M1_18ZBox);
		r3.StreamFormat = VideoStreamFormats.H264;
		r3.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		r3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Event;
		r3.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r3.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r3);
	}
	#endregion

	#region [RegisterBoxE2E3]
	/// <summary>
	/// Registers the Box E2/E3 type. It adds an output sound codec and an AudioDirect slot, and it
	/// sets no SetDeviceParameters delegate.
	/// </summary>
	public void RegisterBoxE2E3(IPluginHost host)
	{
		DevType_RegInfo di = new DevType_RegInfo();
		di.DeviceTypeGuid = new Guid(devTypeId_E2_Box);

		di.GetDiscoveryKit = () =>
		{
			// The vendor pattern here differs from devBrand, so only devices reporting that vendor
			// string are matched. The model pattern "Box/E" matches E2, E3 and any other
			// "Box/E..." model.
			return new OnvifDiscoveryKit(new Regex(@"Topview", RegexOptions.IgnoreCase),
				new Regex(@"Apix\s*-?\s*Box\s*/?\s*E", RegexOptions.IgnoreCase),
				null, RegexVerificationFlags.None);
		};

		di.DevTypeModelName = devTypeNames[di.DeviceTypeGuid];
		di.DevTypeBrandName = devBrand;

		di.Capabilities = DevType_Capabilities.HttpAddressable | DevType_Capabilities.DeviceParamsSupport |
		 DevType_Capabilities.DigitalOutputs | DevType_Capabilities.DTC_HasExternalNetworkPorts;

		di.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};

		// A fixed G.711 μ-law output codec. The values of its two constructor arguments are used
		// as given.
		di.SupportedOutputSoundCodec = new G711UOutputSoundCodec(8000, 1024);

		di.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		{
			var camera = new CameraService(conParam, subParams);

			// BoxE2DigitalOutputs is an alias for CameraDigitalOutputs, the same class the
			// M-series types use.
			camera.DigitalOutputsController = new BoxE2DigitalOutputs(conParam);

			camera.StreamClasses[ChannelStreamTypes.Event] = typeof(Evidence_ApixBoxE2_AlarmSubStream);
			// AudioDirect is bound to UdpAudioUplink through its alias. This is what pairs with
			// the output sound codec above.
			camera.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(UdpSoundStreamProvider);
			camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(Evidence_ApixBoxE2_DetectionSubStream);
			camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(BoxE2StreamProvider);
			camera.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(BoxE2StreamProvider);

			if (subParams.Length == 2)
			{
				camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(BoxE2StreamProvider);
				camera.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(BoxE2StreamProvider);
			}

			return camera;
		};

		host.RegisterDevType(di);

		// 1
		MediaStream_RegInfo r1 = new MediaStream_RegInfo();
		r1.DeviceTypeGuid = new Guid(devTypeId_E2_Box);
		r1.StreamFormat = VideoStreamFormats.MJPEG;
		r1.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		// Both formats advertise ChannelStreamTypes.All, even though the factory binds only a
		// subset of slots.
		r1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.All;
		r1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r1);

		// 2
		MediaStream_RegInfo r2 = new MediaStream_RegInfo();
		r2.DeviceTypeGuid = new Guid(devTypeId_E2_Box);
		r2.StreamFormat = VideoStreamFormats.H264;
		r2.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		r2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.All;
		r2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r2);
	}
	#endregion

	#region [RegisterDomeE2E3]
	/// <summary>
	/// Registers the Dome E2/E3 type. It uses a dynamic output codec, UDP connections and a
	/// separate set of provider classes.
	/// </summary>
	public void RegisterDomeE2E3(IPluginHost host)
	{
		DevType_RegInfo di = new DevType_RegInfo();
		di.DeviceTypeGuid = new Guid(devTypeId_E2_Dome);

		di.GetDiscoveryKit = () =>
		{
			// This type uses yet another vendor pattern. The model pattern "Dome/E" accepts any
			// "Dome/E..." model string.
			return new OnvifDiscoveryKit(new Regex(@"STA", RegexOptions.IgnoreCase),
				new Regex(@"Apix\s*-?\s*Dome\s*/?\s*E", RegexOptions.IgnoreCase),
				null, RegexVerificationFlags.None);
		};

		di.DevTypeModelName = devTypeNames[di.DeviceTypeGuid];
		di.DevTypeBrandName = devBrand;

		di.Capabilities = DevType_Capabilities.HttpAddressable | DevType_Capabilities.DeviceParamsSupport |
		 DevType_Capabilities.DigitalOutputs;

		// The supported codec is dynamic, so the actual codec comes from the resolver delegate
		// assigned on the next line rather than from a fixed instance.
		di.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
		// A method group assigned as the delegate. OutputCodecResolver.GetOutputCodec is called by
		// whatever invokes GetOutputSoundCodec.
		di.GetOutputSoundCodec = OutputCodecResolver.GetOutputCodec;

		di.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		{
			var camera = new CameraService(conParam, subParams);

			// DigitalOutputController5 is used here instead of the CameraDigitalOutputs class
			// shared by the other types.
			camera.DigitalOutputsController = new DigitalOutputController5(conParam);

			// AudioDirect uses VdgFrameProvider through the SoundOutputStreamProvider alias.
			// MdStream and Primary both resolve to VideoFormatStreamProvider, because
			// Brinevan_DetectionSubStream is its alias.
			camera.StreamClasses[ChannelStreamTypes.Event] = typeof(Brinevan_AlarmSubStream);
			camera.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(SoundOutputStreamProvider);
			camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(Brinevan_DetectionSubStream);
			camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(VideoFormatStreamProvider);
			// The secondary slots get the audio provider, while the main and extra video slots
			// share VideoFormatStreamProvider.
			camera.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(AudioStreamProvider5);


			if (subParams.Length == 2)
			{
				camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(VideoFormatStreamProvider);
				camera.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(AudioStreamProvider5);
			}

			return camera;
		};

		host.RegisterDevType(di);

		// 1
		MediaStream_RegInfo r1 = new MediaStream_RegInfo();
		r1.DeviceTypeGuid = new Guid(devTypeId_E2_Dome);
		r1.StreamFormat = VideoStreamFormats.MJPEG;
		// This is the only type in this file registered with the UDP connection type.
		r1.ConnectionType = NetworkConnectionTypes.UDP;

		r1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.All;
		r1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r1);

		// 2
		MediaStream_RegInfo r2 = new MediaStream_RegInfo();
		r2.DeviceTypeGuid = new Guid(devTypeId_E2_Dome);
		r2.StreamFormat = VideoStreamFormats.H264;
		r2.ConnectionType = NetworkConnectionTypes.UDP;

		r2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.All;
		r2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r2);
	}
	#endregion

	#region [RegisterBulletE2]
	/// <summary>
	/// Registers the Bullet E2 type. No discovery kit, no digital outputs and no
	/// SetDeviceParameters are set; it has RTSP providers only.
	/// </summary>
	public void RegisterBulletE2(IPluginHost host)
	{
		DevType_RegInfo di = new DevType_RegInfo();
		di.DeviceTypeGuid = new Guid(devTypeId_E2_Bullet);

		di.DevTypeModelName = devTypeNames[di.DeviceTypeGuid];
		di.DevTypeBrandName = devBrand;

		di.Capabilities = DevType_Capabilities.HttpAddressable | DevType_Capabilities.DeviceParamsSupport |
		 DevType_Capabilities.DTC_HasExternalNetworkPorts;

		di.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};

		// The parameterless codec constructor is used here, unlike Box E2's explicit arguments. No
		// AudioDirect slot is mapped for this type.
		di.SupportedOutputSoundCodec = new G711UOutputSoundCodec();

		di.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		{
			var camera = new CameraService(conParam, subParams);

			// One RtspConnectionProvider type serves every mapped slot. No Event or MdStream slot
			// is bound.
			camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspConnectionProvider);
			camera.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(RtspConnectionProvider);


			if (subParams.Length == 2)
			{
				camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RtspConnectionProvider);
				camera.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspConnectionProvider);
			}

			return camera;
		};

		host.RegisterDevType(di);

		// 1
		MediaStream_RegInfo r1 = new MediaStream_RegInfo();
		r1.DeviceTypeGuid = new Guid(devTypeId_E2_Bullet);
		r1.StreamFormat = VideoStreamFormats.MJPEG;
		r1.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		r1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
		r1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r1);

		// 2
		MediaStream_RegInfo r2 = new MediaStream_RegInfo();
		r2.DeviceTypeGuid = new Guid(devTypeId_E2_Bullet);
		r2.StreamFormat = VideoStreamFormats.H264;
		r2.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		r2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
		r2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r2);
	}
	#endregion

	#region [RegisterBulletE4]
	/// <summary>
	/// Registers the Bullet E4 type. Like Bullet E2 it has no discovery kit, and it maps only
	/// Primary, ExtraStream and a motion slot.
	/// </summary>
	public void RegisterBulletE4(IPluginHost host)
	{
		DevType_RegInfo di = new DevType_RegInfo();
		di.DeviceTypeGuid = new Guid(devTypeId_E4_Bullet);

		di.DevTypeModelName = devTypeNames[di.DeviceTypeGuid];
		di.DevTypeBrandName = devBrand;

		di.Capabilities = DevType_Capabilities.HttpAddressable | DevType_Capabilities.DeviceParamsSupport |
		 DevType_Capabilities.DTC_HasExternalNetworkPorts;

		di.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};

		di.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		{
			var camera = new CameraService(conParam, subParams);

			// The detection alias resolves to TcpFrameProvider3, the same motion provider the
			// M-series uses.
			camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(Evidence_ApixBulletE4_DetectionSubStream);
			camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspMediaStreamProvider);

			// No PrimarySecondary or ExtraArchiveStream slot is mapped for this type, whatever the
			// sub-stream count.
			if (subParams.Length == 2)
			{
				camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RtspMediaStreamProvider);
			}

			return camera;
		};

		host.RegisterDevType(di);

		// 1
		MediaStream_RegInfo r1 = new MediaStream_RegInfo();
		r1.DeviceTypeGuid = new Guid(devTypeId_E4_Bullet);
		r1.StreamFormat = VideoStreamFormats.MJPEG;
		r1.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		// Both formats list MdStream alongside the two video slots, matching the three slots the
		// factory binds.
		r1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;
		r1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r1);

		// 2
		MediaStream_RegInfo r2 = new MediaStream_RegInfo();
		r2.DeviceTypeGuid = new Guid(devTypeId_E4_Bullet);
		r2.StreamFormat = VideoStreamFormats.H264;
		r2.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		r2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;
		r2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r2);
	}
	#endregion

	#region [RegisterDomeM4]
	/// <summary>
	/// Registers the Dome M4 type. It has no discovery kit and maps two video slots plus motion,
	/// using CameraStreamProvider3.
	/// </summary>
	public void RegisterDomeM4(IPluginHost host)
	{
		DevType_RegInfo di = new DevType_RegInfo();
		di.DeviceTypeGuid = new Guid(devTypeId_M4_Dome);

		di.DevTypeModelName = devTypeNames[di.DeviceTypeGuid];
		di.DevTypeBrandName = devBrand;

		// It has no DigitalOutputs flag and, matching that, no digital-output controller is
		// attached in the factory.
		di.Capabilities =
		DevType_Capabilities.HttpAddressable | DevType_Capabilities.DeviceParamsSupport |
		DevType_Capabilities.DTC_HasExternalNetworkPorts;

		di.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};

		di.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		{
			var camera = new CameraService(conParam, subParams);

			// MotionEventProvider here is again TcpFrameProvider3.
			camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(MotionEventProvider);
			camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(CameraStreamProvider3);

			if (subParams.Length == 2)
			{
				camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(CameraStreamProvider3);
			}

			return camera;
		};

		host.RegisterDevType(di);

		// 1
		MediaStream_RegInfo r1 = new MediaStream_RegInfo();
		r1.DeviceTypeGuid = new Guid(devTypeId_M4_Dome);
		r1.StreamFormat = VideoStreamFormats.MJPEG;
		r1.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;

		// MdStream is advertised only for the H264 entry, not for MJPEG, although the factory
		// always maps it.
		r1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
		r1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r1);

		// 2
		MediaStream_RegInfo r2 = new MediaStream_RegInfo();
		r2.DeviceTypeGuid = new Guid(devTypeId_M4_Dome);
		r2.StreamFormat = VideoStreamFormats.H264;
		r2.ConnectionType = NetworkConnectionTypes.HTTP | NetworkConnectionTypes.TCP;
		r2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;
		r2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		r2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(r2);

	}
	#endregion

	#region [RegisterMiniBulletM4]
	/// <summary>
	/// Unlike the other Register methods this one is private static and builds no DevType_RegInfo.
	/// It composes a discovery kit from a finder and a verificator and passes it, with the GUID,
	/// brand and table name, to the registrar, which handles all further registration for this
	/// model.
	/// </summary>
	private static void RegisterMiniBulletM4(IPluginHost host)
	{
		Guid deviceTypeGuid = new Guid(devTypeId_M4_MiniBullet);

		OnvifDeviceFinder finder = new OnvifDeviceFinder();
		// Reuses the two static regexes, so this model matches devices whose vendor contains the
		// lowercase brand text and whose model contains "Apix-MiniBullet/M4", both
		// case-insensitively.
		OnvifDeviceVerificator verificator = new OnvifDeviceVerificator(vendorRegex, miniBulletM4Regex, RegexVerificationFlags.None);

		// The kit carries a fixed credential pair, and AddTools attaches the finder and the
		// verificator to it.
		DiscoveryKit kit = new DiscoveryKit { AuthInformation = new NetworkCredential("root", "root") };
		kit.AddTools(finder, verificator);

		// Relies on devTypeNames already holding this GUID, which the static constructor
		// guarantees.
		UniviewDeviceRegistrar.RegisterUniviewCamera(host, deviceTypeGuid, devBrand, devTypeNames[deviceTypeGuid], kit);
	}
	#endregion
	#endregion
}
