/*
 * Registers four camera device types with the plugin host. Each Init_ method builds a
 * DevType_RegInfo with a model name, brand, capabilities, a discovery-kit factory and a
 * camera-service factory, registers it, and then registers one MediaStream_RegInfo per supported
 * video format under the same device-type GUID. Initialize sets up the host's camera log manager
 * and then runs the four Init_ methods. The static constructor fills ModelNames from the four
 * model GUID constants and registers each model with DeviceTypeRegistry, and every Init_ method
 * reads its model name back from that dictionary. Discovery kits and camera services are handed
 * over as delegates, so they are built only when the host invokes them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.OutputSoundCodecs;

using Gardalor;
using MideDor.DevCon.GNS.Discovery;
using MideDor.DevCon.GNS.Models.GNS_A_Series.Detection;

using GNS_C1201L_AlarmSubStream = MideDor.DevCon.Brinevan.IO.Brinevan_AlarmSubStream;
using GNS_B_Series_AlarmSubStream = MideDor.DevCon.J2000.Models.Dwv120Ir1Dn.DetectionIO.J2000_Dwv120_AlarmSubStream;
using GNS_C3203LE_DetectionSubStream = VideoFormatStreamProvider;
using GNS_C3203LE_AlarmSubStream = MideDor.DevCon.Brinevan.IO.Brinevan_AlarmSubStream;
using Basic.Device.Discovery.Verificators.RegularExpression;
using KeyedRegexVerificator = AdditionalParameterVerificator;
using ASeriesVideoSubStream = VideoFormatStreamProvider;
using C3203LeVideoSubStream = VideoFormatStreamProvider;
using BSeriesVideoSubStream = GarvolixLiveSubStream;
using ASeriesAuxStream = VdgFrameProvider;
using C1201LPtzSubStream = VdgFrameProvider;
using C1201LEventSource = DigitalOutputController5;
using C3203LeEventSource = DigitalOutputController5;
using BSeriesEventSource = AlarmOutputController;


/// <summary>
/// Implements IPlugin. Id, Name and VendorName identify the plugin to the host, and Initialize is
/// where all of its device types are registered.
/// </summary>
public class GnsPlugin : IPlugin
{
	/// <summary>
	/// A new Guid is parsed on every read, but it always has the same value, so the plugin's
	/// identity is stable.
	/// </summary>
	public  Guid Id { get {return new Guid("5B9F1523-D91F-4370-897A-62C8E69DCFEA");} }
	/// <summary>
	/// Each model GUID constant serves as a key in ModelNames and as the DeviceTypeGuid for both
	/// the device type and its media stream registrations. The same string must be used in both
	/// places, or the stream infos will not line up with their device type.
	/// </summary>
	public const string C1201LModelGuid = "DA10F5BC-91C7-43D8-AE6D-2771B75BA9F3";
	public const string C3203LEModelGuid = "8B9181F8-F395-468A-B363-3DB9483D0C2B";
	public const string BSeriesModelGuid = "A9604181-36B0-460B-BDC0-0965D7F7BC34";
	public const string ASeriesModelGuid = "4C52091A-8081-43F6-9355-5627D765117A";

	private void Init_ASeriesType(IPluginHost host)
	{
		// DeviceTypeGuid is set before anything else because the next line uses it as the
		// ModelNames key. For this type, that lookup resolves to "A series". A GUID missing from
		// the dictionary would throw KeyNotFoundException.
		var devRegInfo = new DevType_RegInfo { DeviceTypeGuid = new Guid(ASeriesModelGuid) };

		devRegInfo.DevTypeModelName = ModelNames[devRegInfo.DeviceTypeGuid];
		devRegInfo.DevTypeBrandName = BrandName;
		// Each call returns a fresh kit that carries only a fixed default credential. No finder or
		// verifier tools are added here, unlike the other three types.
		devRegInfo.GetDiscoveryKit = () => new DiscoveryKit { AuthInformation = new NetworkCredential("admin", "admin") };
		devRegInfo.Capabilities = DevType_Capabilities.Archive
									| DevType_Capabilities.GetCameraParamsMethodImplemented
									| DevType_Capabilities.None;

		// Only the A series and C1201L types declare an output sound codec. The two use different
		// codec classes and different constructor arguments.
		devRegInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(834);

		// DetectionPortDescriptor is added next to the default port so that the port used by
		// GNS_A_Series_DetectionSubStream is declared for this device type.
		devRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>{ NetworkPortCatalog.DefaultPortDescriptor, DetectionPortDescriptor};
		// The factory receives the connection and the substream array, then records which class
		// handles each channel stream type. Both Primary and PrimarySecondary map to the same
		// video class.
		devRegInfo.GetCameraService = (con, subs) => 
		{
			var cameraService = new CameraService(con, subs);

			cameraService.StreamClasses[ChannelStreamTypes.MdStream] = typeof(GNS_A_Series_DetectionSubStream);
			// ASeriesAuxStream is an alias of VdgFrameProvider, the same class that C1201L maps
			// for AudioDirect.
			cameraService.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(ASeriesAuxStream);
			cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(ASeriesVideoSubStream);
			cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(ASeriesVideoSubStream);

			// The extra streams are mapped only when exactly two substreams are configured. With
			// one, or with three or more, ExtraStream and ExtraArchiveStream stay unmapped.
			if (subs.Length == 2)
			{
				cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(ASeriesVideoSubStream);
				cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(ASeriesVideoSubStream);
			}

			return cameraService;
		};

		host.RegisterDevType(devRegInfo);

		var mediaStreamInfoN1 = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(ASeriesModelGuid), StreamFormat = Gardalor.Config.VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.None };
		// Unlike the other types, the A series advertises ChannelStreamTypes.All for both of its
		// formats rather than Video | Event.
		mediaStreamInfoN1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.All;
		host.RegisterMediaStreamInfo(mediaStreamInfoN1);

		var mediaStreamInfoN2 = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(ASeriesModelGuid), StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.None };
		mediaStreamInfoN2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.All;
		host.RegisterMediaStreamInfo(mediaStreamInfoN2);

	}

		
	private void Init_BSeriesType(IPluginHost host)
	{
		var devRegInfo = new DevType_RegInfo { DeviceTypeGuid = new Guid(BSeriesModelGuid) };
		devRegInfo.DevTypeModelName = ModelNames[devRegInfo.DeviceTypeGuid];
		devRegInfo.DevTypeBrandName = BrandName;
		// The B series discovers devices through one dedicated finder, given to
		// SingleFinderDiscoveryKit along with the same default credential.
		devRegInfo.GetDiscoveryKit = () => new SingleFinderDiscoveryKit(new GnsBSeriesDeviceFinder(), new NetworkCredential("admin", "admin"));
		devRegInfo.Capabilities = DevType_Capabilities.Archive
								| DevType_Capabilities.MotionDetection
								| DevType_Capabilities.GetCameraParamsMethodImplemented
								| DevType_Capabilities.None;

		// The second port descriptor here is a control port taken from another plugin class, not
		// the detection port used by the A series.
		devRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>{ NetworkPortCatalog.DefaultPortDescriptor, MacroscopPlugin26.J2000ControlPort};
		devRegInfo.GetCameraService = (con, subs) => 
		{
			var cameraService = new CameraService(con, subs);

			// BSeriesEventSource is an alias of AlarmOutputController. The C1201L and C3203LE
			// types use DigitalOutputController5 instead.
			cameraService.DigitalOutputs = new BSeriesEventSource(con);

			// The IO and MdStream channels are both served by the same alarm substream class, so
			// alarms and motion events come from one handler type.
			cameraService.StreamClasses[ChannelStreamTypes.IO] = typeof(GNS_B_Series_AlarmSubStream);
			cameraService.StreamClasses[ChannelStreamTypes.MdStream] = typeof(GNS_B_Series_AlarmSubStream);

			cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(BSeriesVideoSubStream);
			cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(BSeriesVideoSubStream);

			if (subs.Length == 2)
			{
				cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(BSeriesVideoSubStream);
				cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(BSeriesVideoSubStream);
			}

			return cameraService;
		};

		host.RegisterDevType(devRegInfo);

		var mediaStreamInfoN1 = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(BSeriesModelGuid), StreamFormat = Gardalor.Config.VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.None };
		// Only Video and Event stream types are advertised, once for H264 and once for MJPEG.
		// H264_AnyResolution is not registered for this type.
		mediaStreamInfoN1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video | ChannelStreamTypes.Event;
		host.RegisterMediaStreamInfo(mediaStreamInfoN1);

		var mediaStreamInfoN2 = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(BSeriesModelGuid), StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.None };
		mediaStreamInfoN2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video | ChannelStreamTypes.Event;
		host.RegisterMediaStreamInfo(mediaStreamInfoN2);

	}

	private void Init_C1201LType(IPluginHost host)
	{
		var devRegInfo = new DevType_RegInfo 
		{ 
			DeviceTypeGuid = new Guid(C1201LModelGuid),
			GetDiscoveryKit = DevType_C1201L_GetDiscoveryKit
		};

		devRegInfo.DevTypeModelName = ModelNames[devRegInfo.DeviceTypeGuid];
		devRegInfo.DevTypeBrandName = BrandName;
		devRegInfo.Capabilities = DevType_Capabilities.GetCameraParamsMethodImplemented
								| DevType_Capabilities.Ptz
								| DevType_Capabilities.None;

		devRegInfo.SupportedOutputSoundCodec = new G711UOutputSoundCodec(1280);

		devRegInfo.GetCameraService = (cp, subs) =>
		{
			var cameraService = new CameraService(cp, subs);

			cameraService.DigitalOutputs = new C1201LEventSource(cp);
			cameraService.StreamClasses[ChannelStreamTypes.IO] = typeof(GNS_C1201L_AlarmSubStream); //General alarm stream
			cameraService.StreamClasses[ChannelStreamTypes.MdStream] = typeof(VideoFormatStreamProvider);
			cameraService.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(C1201LPtzSubStream);

			// The Primary mapping depends on the format of the first substream, so subs must hold
			// at least one element, or indexing throws. A format other than the three listed
			// leaves Primary and PrimarySecondary unmapped. All three branches currently assign
			// the same classes.
			if (subs[0].StreamFormat == VideoStreamFormats.H264)
			{
				cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(VideoFormatStreamProvider);
				cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(AudioStreamProvider5);
			}
			else if (subs[0].StreamFormat == VideoStreamFormats.H264_AnyResolution)
			{
				cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(VideoFormatStreamProvider);
				cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(AudioStreamProvider5);
			}
			else if (subs[0].StreamFormat == VideoStreamFormats.MJPEG)
			{
				cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(VideoFormatStreamProvider);
				cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(AudioStreamProvider5);
			}

			// The same format check is applied to the second substream, but only when exactly two
			// substreams exist.
			if (subs.Length == 2)
			{
				if (subs[1].StreamFormat == VideoStreamFormats.H264)
				{
					cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(VideoFormatStreamProvider);
					cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(AudioStreamProvider5);
				}
				else if (subs[1].StreamFormat == VideoStreamFormats.H264_AnyResolution)
				{
					cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(VideoFormatStreamProvider);
					cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(AudioStreamProvider5);
				}
				else if (subs[1].StreamFormat == VideoStreamFormats.MJPEG)
				{
					cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(VideoFormatStreamProvider);
					cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(AudioStreamProvider5);
				}
			}
			return cameraService;
		};

		host.RegisterDevType(devRegInfo);

		var mediaStreamInfoN1 = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(C1201LModelGuid), StreamFormat = Gardalor.Config.VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.None };
		// The sound output stream (AudioDirect) is listed for all three formats, to match its handler
		// mapped in the camera service.
		mediaStreamInfoN1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video | ChannelStreamTypes.Event | ChannelStreamTypes.AudioDirect;
		host.RegisterMediaStreamInfo(mediaStreamInfoN1);

		var mediaStreamInfoN3 = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(C1201LModelGuid), StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.None };
		mediaStreamInfoN3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video | ChannelStreamTypes.Event | ChannelStreamTypes.AudioDirect;
		host.RegisterMediaStreamInfo(mediaStreamInfoN3);

		// This type registers three formats, H264, MJPEG and H264_AnyResolution, which are the
		// same three checked in the camera-service factory.
		var mediaStreamInfoN2 = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(C1201LModelGuid), StreamFormat = Gardalor.Config.VideoStreamFormats.H264_AnyResolution, ConnectionType = NetworkConnectionTypes.None };
		mediaStreamInfoN2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video | ChannelStreamTypes.Event | ChannelStreamTypes.AudioDirect;
		host.RegisterMediaStreamInfo(mediaStreamInfoN2);
	}

	/// <summary>
	/// Allows any whitespace and non-word characters between the brand and the model. For example,
	/// "GNS-C3203LE", "gns C3203LE" and "GNSC3203LE" all match because of IgnoreCase. These
	/// instance regexes are shared by every discovery kit this plugin builds.
	/// </summary>
	private Regex C3203LE_MachineExp = new Regex(@"GNS\s*\W*\s*C3203LE", RegexOptions.IgnoreCase);
	private Regex C1201L_MachineExp = new Regex(@"GNS\s*\W*\s*C1201L", RegexOptions.IgnoreCase);
	private DiscoveryKit DevType_GNS_CArmor_GetDiscoveryKit()
	{
		// The first tool pair uses the dedicated finder. Its response is checked by matching
		// C3203LE_MachineExp against the value stored under "GnsDiscoveryResponseKey", together
		// with a priority value from Gns_C_Series_Priority.
		var gnsKit = new SingleFinderDiscoveryKit(new GnsDeviceFinder(), new KeyedRegexVerificator(C3203LE_MachineExp, "GnsDiscoveryResponseKey", Gns_C_Series_Priority.C3203LE_1), new NetworkCredential("admin", "admin"));
		// A UPnP finder is added as a second route. Its model pattern is a literal, case-sensitive
		// "GNS-C3203LE", which is narrower than C3203LE_MachineExp. For example, "gns C3203LE"
		// passes the first route but not this one.
		gnsKit.AddTools(new UpnpFinder(), new RegexVerificator(new Regex(String.Empty), new Regex(@"GNS-C3203LE"), RegexVerificationFlags.None));

		return gnsKit;
	}

	private DiscoveryKit DevType_C1201L_GetDiscoveryKit()
	{
		// The kit is built empty here and both tool pairs are added through AddTools, whereas the
		// C3203LE kit passes its first pair to the SingleFinderDiscoveryKit constructor.
		var discoveryKit = new DiscoveryKit { AuthInformation = new NetworkCredential("admin", "admin") };

		discoveryKit.AddTools(new GnsDeviceFinder(), new KeyedRegexVerificator(C1201L_MachineExp, "GnsDiscoveryResponseKey", Gns_C_Series_Priority.C1201L_0));
		// BrandName itself is used as a case-insensitive regex pattern, and C1201L_MachineExp is
		// reused as the model pattern for UPnP results.
		discoveryKit.AddTools(new UpnpFinder(), new RegexVerificator(new Regex(BrandName, RegexOptions.IgnoreCase), C1201L_MachineExp, RegexVerificationFlags.None));

		return discoveryKit;
	}

	private void Init_C3203LEType(IPluginHost host)
	{
		var devRegInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(C3203LEModelGuid),
			GetDiscoveryKit = DevType_GNS_CArmor_GetDiscoveryKit,
		};

		devRegInfo.DevTypeModelName = ModelNames[devRegInfo.DeviceTypeGuid];
		devRegInfo.DevTypeBrandName = BrandName;
		devRegInfo.Capabilities = DevType_Capabilities.GetCameraParamsMethodImplemented
								| DevType_Capabilities.Ptz
								| DevType_Capabilities.None;

		devRegInfo.GetCameraService = (cp, subs) =>
		{
			var cameraService = new CameraService(cp, subs);

			cameraService.DigitalOutputs = new C3203LeEventSource(cp);

			cameraService.StreamClasses[ChannelStreamTypes.IO] = typeof(GNS_C3203LE_AlarmSubStream);
			// GNS_C3203LE_DetectionSubStream is an alias of VideoFormatStreamProvider, the same
			// class behind C3203LeVideoSubStream, so detection and video share one handler class.
			cameraService.StreamClasses[ChannelStreamTypes.MdStream] = typeof(GNS_C3203LE_DetectionSubStream); 

			// Every format branch maps the same class. The effect of the check is that a substream
			// format outside these three leaves the primary streams unmapped.
			if (subs[0].StreamFormat == VideoStreamFormats.H264)
			{
				cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(C3203LeVideoSubStream);
				cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(C3203LeVideoSubStream);
			}
			else if (subs[0].StreamFormat == VideoStreamFormats.H264_AnyResolution)
			{
				cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(C3203LeVideoSubStream);
				cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(C3203LeVideoSubStream);
			}
			else if (subs[0].StreamFormat == VideoStreamFormats.MJPEG)
			{
				cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(C3203LeVideoSubStream);
				cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(C3203LeVideoSubStream);
			}

			if (subs.Length == 2)
			{
				if (subs[1].StreamFormat == VideoStreamFormats.H264)
				{
					cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(C3203LeVideoSubStream);
					cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(C3203LeVideoSubStream);
				}
				else if (subs[1].StreamFormat == VideoStreamFormats.H264_AnyResolution)
				{
					cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(C3203LeVideoSubStream);
					cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(C3203LeVideoSubStream);
				}
				else if (subs[1].StreamFormat == VideoStreamFormats.MJPEG)
				{
					cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(C3203LeVideoSubStream);
					cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(C3203LeVideoSubStream);
				}
			}
				
			return cameraService;
		};

		host.RegisterDevType(devRegInfo);

		var mediaStreamInfoN1 = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(C3203LEModelGuid), StreamFormat = Gardalor.Config.VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.None };
		mediaStreamInfoN1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video | ChannelStreamTypes.Event;
		host.RegisterMediaStreamInfo(mediaStreamInfoN1);

		var mediaStreamInfoN2 = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(C3203LEModelGuid), StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.None };
		mediaStreamInfoN2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video | ChannelStreamTypes.Event;
		host.RegisterMediaStreamInfo(mediaStreamInfoN2);

		var mediaStreamInfoN3 = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(C3203LEModelGuid), StreamFormat = Gardalor.Config.VideoStreamFormats.H264_AnyResolution, ConnectionType = NetworkConnectionTypes.None };
		mediaStreamInfoN3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video | ChannelStreamTypes.Event;
		host.RegisterMediaStreamInfo(mediaStreamInfoN3);
	}

	/// <summary>
	/// DetectionPort is passed as both the first and the second port argument. The descriptor is
	/// declared as TCP with NetworkPortType.Detection. This static initializer runs before the
	/// static constructor body.
	/// </summary>
	public static ExternalNetworkPortDescriptor DetectionPortDescriptor = new ExternalNetworkPortDescriptor(
		GNS_A_Series_DetectionSubStream.DetectionPort, 
		GNS_A_Series_DetectionSubStream.DetectionPort, 
		"DetectionPortName", 
		"DetectionPortComment", 
		NetworkPortType.Detection, 
		ProtocolType.Tcp);
	
	/// <summary>
	/// The dictionary is created by its field initializer before the static constructor runs, so
	/// the Add calls below always find it ready.
	/// </summary>
	public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();

	static GnsPlugin()
	{
		// Dictionary.Add throws on a duplicate key, so the four model GUID constants must stay
		// distinct.
		ModelNames.Add(new Guid(C1201LModelGuid), "C1201L");
		ModelNames.Add(new Guid(C3203LEModelGuid), "C3203LE");
		ModelNames.Add(new Guid(BSeriesModelGuid), "B series");
		ModelNames.Add(new Guid(ASeriesModelGuid), "A series");

		// Each model GUID is registered with DeviceTypeRegistry under the same display name that
		// the Init_ methods later assign as DevTypeModelName.
		foreach (Guid key in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
		}
	}

	public const string BrandName = "GNS";
	/// <summary>
	/// Name returns BrandName, which is also set as DevTypeBrandName on every device type.
	/// </summary>
	public string Name { get { return BrandName; } }

	/// <summary>
	/// VendorName is a separate fixed string and is not the same as BrandName.
	/// </summary>
	public string VendorName { get { return "Macroscop"; } }
	public void Initialize(IPluginHost host)
	{
		// The log manager is assigned first, so it is already in place before any device type or
		// media stream is registered.
		LogFacade.LogManager = host.GetCamerasLogManager();

		// Each Init_ call registers its device type and then that type's media stream infos. The
		// four types are independent of each other apart from the shared static fields.
		Init_C1201LType(host);

		Init_C3203LEType(host);

		Init_BSeriesType(host);

		Init_ASeriesType(host);
	}
}
