/*
 * Registers three camera models of one brand with a plugin host. The static constructor fills
 * ModelNames with the three model GUIDs and names and registers each with DeviceTypeRegistry
 * before any instance member runs. Initialize then calls one registration method per model. Each
 * builds a DevType_RegInfo with discovery, capability, audio and resolution data plus a
 * camera-service factory delegate, registers it, and then registers one MediaStream_RegInfo per
 * supported video format over RTSP. The factory delegates run later, when the host asks for a
 * camera, and pick stream provider classes from the formats of the requested sub-streams.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

using System.ServiceModel;

using Gardalor.RealTimeFrameProviding ;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration ;
using Gardalor.IpDevices.Util;

using Basic;
using Basic.Device.Discovery.Verificators.RegularExpression;

/// <summary>
/// Plugin entry point for the three models; the host reads Id, Name and Vendor and calls Initialize
/// once to receive every device type and media stream registration.
/// </summary>
public class QborCameraPlugin : Gardalor.IPlugin
{      

	#region Const

	/// <summary>
	/// Each register method turns these strings into a Guid both for DeviceTypeGuid and for the
	/// ModelNames lookup, so a changed string stays consistent across both uses but must remain
	/// distinct from the other two.
	/// </summary>
	public const string Wf2DeviceGuid = "6F945EAB-3DA2-49B1-ACBC-A4C2F9045EEE";
	public const string E5DeviceGuid = "EA11CA95-FB07-4117-9DAA-2CC6F59CD06C";
	public const string E2DeviceGuid = "2278F9D1-EDE5-4089-A379-D86E5CA7A4ED";

	public const string BrandName = "QBOR";

	/// <summary>
	/// Filled only by the static constructor and read by each register method; a device GUID that
	/// is not a key here makes the lookup throw KeyNotFoundException during Initialize.
	/// </summary>
	public static Dictionary<Guid, string> ModelNames;

	#endregion Const

	#region Plugin Registration

	public Guid Id
    {
        // A new Guid is parsed from the same literal on every get, so every call returns an equal
        // value.
        get { return new Guid("EE44C076-7758-4FBE-B2CC-F975CB542971"); }
    }
    public string Name {
        get { return BrandName; }
     }
     public string Vendor {
         get { return "Macroscop"; }
     }
    public void Initialize(Gardalor.IPluginHost host)
    {

		// The host's log manager is assigned first, before any of the three models is registered.
		LogFacade.LogManager = host.GetCamerasLogManager();

		// The models are registered in a fixed order: WF2, then E5, then E2.
		RegisterWf2(host);
		RegisterE5(host);
		RegisterE2(host);
    }

	#region Unit registration
	
	/// <summary>
	/// Runs once, before the first access to any static or instance member, so ModelNames is
	/// complete before Initialize indexes it. Dictionary.Add throws ArgumentException on a repeated
	/// key, so the three GUID constants must stay distinct.
	/// </summary>
	static QborCameraPlugin()
	{
		ModelNames = new Dictionary<Guid, string>();

		ModelNames.Add(new Guid(Wf2DeviceGuid), "WF2");
		ModelNames.Add(new Guid(E5DeviceGuid), "E5");
		ModelNames.Add(new Guid(E2DeviceGuid), "E2");

		// Reads each value back by its key; the dictionary is not modified inside the loop, so the
		// enumeration stays valid.
		foreach (var i_Key in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(i_Key, ModelNames[i_Key]);
		}
	}	

	private void RegisterWf2(Gardalor.IPluginHost host)
	{
		var l_DevReg = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(Wf2DeviceGuid),
		};
        // The model name comes from ModelNames rather than a literal, so renaming a model in the
        // static constructor renames it here too.
        l_DevReg.DevTypeModelName = ModelNames[l_DevReg.DeviceTypeGuid];
        l_DevReg.DevTypeBrandName = BrandName;
        l_DevReg.AvailableResolutions = GetWf2Resolutions();


		// The delegate builds a fresh discovery kit on every call, with two case-insensitive
		// patterns, one fixed credential pair and no extra verification flags.
		l_DevReg.GetDiscoveryKit = delegate() { return new OnvifDiscoveryKit( new Regex("Airlive", RegexOptions.IgnoreCase), new Regex("AirCam WN-200HD", RegexOptions.IgnoreCase), new NetworkCredential("admin", "airlive"),  RegexVerificationFlags.None); };
		// The flags are OR-combined; WF2 has no DigitalInputs, which matches the absence of an IO
		// stream type in its factory and media stream entries.
		l_DevReg.Capabilities = DevType_Capabilities.DigitalOutputs | DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.OutputAudio ;

		// A single-entry list holding only the catalog's default port descriptor.
		l_DevReg.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() {
			NetworkPortCatalog.DefaultPortDescriptor 
		};

		// Audio output uses the dynamic codec, and the actual codec is resolved through
		// CameraHelper.GetOutputCodec on the next line.
		l_DevReg.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
		l_DevReg.GetOutputSoundCodec = new GetOutputSoundCodec(CameraHelper.GetOutputCodec);
		// Runs each time the host creates a WF2 camera. subParams must hold at least one element,
		// because subParams[0] is read unconditionally and an empty array throws
		// IndexOutOfRangeException.
		l_DevReg.GetCameraService = delegate( Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			var l_Camera = new CameraService( conParam, subParams);

			l_Camera.StreamProviderTypes[ChannelStreamTypes.Audio] = typeof(AudioUplinkStream);
			l_Camera.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(MotionDetectionProvider);

			// The first sub-stream's format picks one provider class for both Primary and
			// PrimarySecondary. A format other than H264 or MJPEG leaves both keys unassigned.
			if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
			{
				l_Camera.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(H264StreamProvider9);
				l_Camera.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(H264StreamProvider9);
			}
			else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
			{
				l_Camera.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(MjpegStreamProvider10);
				l_Camera.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(MjpegStreamProvider10);
			}

			// An extra stream is mapped only when exactly two sub-streams are given; with one, or
			// more than two, the Extra keys stay unset. Example: [H264, MJPEG] gives
			// H264StreamProvider9 for Primary and PrimarySecondary and MjpegStreamProvider10 for
			// ExtraStream and ExtraArchiveStream.
			if (subParams.Length == 2)
			{
				if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
				{
					l_Camera.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(MjpegStreamProvider10);
					l_Camera.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(MjpegStreamProvider10);
				}
				else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
				{
					l_Camera.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(H264StreamProvider9);
					l_Camera.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(H264StreamProvider9);
				}
			}

			return l_Camera;
		};

		// The device type is registered before the media stream entries that carry the same
		// DeviceTypeGuid.
		host.RegisterDevType( l_DevReg );



		// WF2 registers two formats, H264 here and MJPEG below. These are exactly the two formats
		// its factory delegate maps to providers.
		var l_MSInfoH264 = new MediaStream_RegInfo()
		{
			DeviceTypeGuid = new Guid(Wf2DeviceGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
			ConnectionType = NetworkConnectionTypes.Rtsp,

		};
		// Same stream-type flag set as the MJPEG entry; IO is not included for this model.
		l_MSInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Audio | ChannelStreamTypes.MdStream | ChannelStreamTypes.PrimarySecondary ;

        l_MSInfoH264.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        l_MSInfoH264.Capabilities.SupportedExtraParameters[0] = DeviceParameters.FlipH;
        l_MSInfoH264.Capabilities.SupportedExtraParameters[1] = DeviceParameters.FlipH;

		host.RegisterMediaStreamInfo( l_MSInfoH264 );

		// The second WF2 entry differs from the first only in StreamFormat.
		var l_MSInfoMJPEG = new MediaStream_RegInfo()
		{
			DeviceTypeGuid = new Guid(Wf2DeviceGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG ,
			ConnectionType = NetworkConnectionTypes.Rtsp,

		};
		l_MSInfoMJPEG.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Audio | ChannelStreamTypes.MdStream | ChannelStreamTypes.PrimarySecondary ;

        l_MSInfoMJPEG.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        l_MSInfoMJPEG.Capabilities.SupportedExtraParameters[0] = DeviceParameters.FlipH;
        l_MSInfoMJPEG.Capabilities.SupportedExtraParameters[1] = DeviceParameters.FlipH;

        host.RegisterMediaStreamInfo( l_MSInfoMJPEG );
	}

	/// <summary>
	/// Follows the same pattern as RegisterWf2, but adds digital inputs, a relay output controller
	/// and a third format, MPEG4.
	/// </summary>
	private void RegisterE2(Gardalor.IPluginHost host)
	{

		var l_DevReg = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(E2DeviceGuid),
		};
        l_DevReg.DevTypeModelName = ModelNames[l_DevReg.DeviceTypeGuid];
        l_DevReg.DevTypeBrandName = BrandName;
        l_DevReg.AvailableResolutions = GetE2Resolutions();


		// Same kit construction as WF2, differing only in the model pattern.
		l_DevReg.GetDiscoveryKit = delegate() { return new OnvifDiscoveryKit( new Regex("Airlive", RegexOptions.IgnoreCase), new Regex("AirCam OD-2025HD", RegexOptions.IgnoreCase), new NetworkCredential("admin", "airlive"),  RegexVerificationFlags.None); };
		// Adds DigitalInputs to the WF2 flag set, which pairs with the IO stream provider mapped
		// in the factory.
		l_DevReg.Capabilities = DevType_Capabilities.DigitalOutputs | DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.OutputAudio | DevType_Capabilities.DigitalInputs ;

		l_DevReg.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() {
			NetworkPortCatalog.DefaultPortDescriptor 
		};

		l_DevReg.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
		l_DevReg.GetOutputSoundCodec = new GetOutputSoundCodec(CameraHelper.GetOutputCodec);
		l_DevReg.GetCameraService = delegate( Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			var l_Camera = new CameraService( conParam, subParams);
			// Digital outputs on this model go through RelayOutputController, built from the same
			// connection parameters as the service.
			l_Camera.DigitalOutputs = new RelayOutputController( conParam);

			l_Camera.StreamProviderTypes[ChannelStreamTypes.Audio] = typeof(AudioUploadProvider2);
			l_Camera.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(MotionDetectionProvider);
			// The IO key is mapped only for E2 and E5, matching the IO bit in their media stream
			// entries.
			l_Camera.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(CameraStreaming.DigitalInputStatusSubStream);

			if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
			{
				l_Camera.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(H264StreamProvider9);
				l_Camera.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(H264StreamProvider9);
			}
			else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
			{
				l_Camera.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(MjpegStreamProvider10);
				l_Camera.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(MjpegStreamProvider10);
			}
			else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
			{
				l_Camera.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(Mpeg4StreamProvider5);
				l_Camera.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(Mpeg4StreamProvider5);
			}

			// The second sub-stream follows the same three-way format choice, again only when
			// exactly two sub-streams are given.
			if (subParams.Length == 2)
			{
				if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
				{
					l_Camera.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(MjpegStreamProvider10);
					l_Camera.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(MjpegStreamProvider10);
				}
				else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
				{
					l_Camera.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(H264StreamProvider9);
					l_Camera.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(H264StreamProvider9);
				}
				else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
				{
					l_Camera.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(Mpeg4StreamProvider5);
					l_Camera.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(Mpeg4StreamProvider5);
				}
			}

			return l_Camera;
		};

		host.RegisterDevType( l_DevReg );



		// E2 registers three formats, H264, MPEG4 and MJPEG, each with the same stream-type set
		// that includes IO.
		var l_MSInfoH264 = new MediaStream_RegInfo()
		{
			DeviceTypeGuid = new Guid(E2DeviceGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.H264 ,
			ConnectionType = NetworkConnectionTypes.Rtsp,

		};
		l_MSInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Audio | ChannelStreamTypes.MdStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.IO ;

        l_MSInfoH264.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        l_MSInfoH264.Capabilities.SupportedExtraParameters[0] = DeviceParameters.FlipH;
        l_MSInfoH264.Capabilities.SupportedExtraParameters[1] = DeviceParameters.FlipH;

		host.RegisterMediaStreamInfo( l_MSInfoH264 );

		// This entry carries the MPEG4 format despite its variable name.
		var l_MSInfoMJPEG = new MediaStream_RegInfo()
		{
			DeviceTypeGuid = new Guid(E2DeviceGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4 ,
			ConnectionType = NetworkConnectionTypes.Rtsp,

		};
		l_MSInfoMJPEG.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Audio | ChannelStreamTypes.MdStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.IO ;

        l_MSInfoMJPEG.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        l_MSInfoMJPEG.Capabilities.SupportedExtraParameters[0] = DeviceParameters.FlipH;
        l_MSInfoMJPEG.Capabilities.SupportedExtraParameters[1] = DeviceParameters.FlipH;

        host.RegisterMediaStreamInfo( l_MSInfoMJPEG );

		// The MJPEG entry completes the three formats the E2 factory can map.
		var l_MSInfoJMPEG = new MediaStream_RegInfo()
		{
			DeviceTypeGuid = new Guid(E2DeviceGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG ,
			ConnectionType = NetworkConnectionTypes.Rtsp,

		};
		l_MSInfoJMPEG.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Audio | ChannelStreamTypes.MdStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.IO ;

        l_MSInfoJMPEG.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        l_MSInfoJMPEG.Capabilities.SupportedExtraParameters[0] = DeviceParameters.FlipH;
        l_MSInfoJMPEG.Capabilities.SupportedExtraParameters[1] = DeviceParameters.FlipH;

        host.RegisterMediaStreamInfo( l_MSInfoJMPEG );
	}

	/// <summary>
	/// Registers the E5 model, using a GPO output controller, its own detection and alarm
	/// sub-streams, and the provider classes with suffix 3.
	/// </summary>
	private void RegisterE5(Gardalor.IPluginHost host)
	{
		var l_DevReg = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(E5DeviceGuid),
		};
        l_DevReg.DevTypeModelName = ModelNames[l_DevReg.DeviceTypeGuid];
        l_DevReg.DevTypeBrandName = BrandName;


		// Same discovery kit shape as the other models, with its own model pattern.
		l_DevReg.GetDiscoveryKit = delegate() { return new OnvifDiscoveryKit( new Regex("Airlive", RegexOptions.IgnoreCase), new Regex("POE-5010HD", RegexOptions.IgnoreCase), new NetworkCredential("admin", "airlive"),  RegexVerificationFlags.None); };
		l_DevReg.Capabilities = DevType_Capabilities.DigitalOutputs | DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.OutputAudio | DevType_Capabilities.DigitalInputs ;

		l_DevReg.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() {
			NetworkPortCatalog.DefaultPortDescriptor
		};

		// E5 uses a fixed G711UOutputSoundCodec instance instead of the dynamic codec used by WF2
		// and E2.
		l_DevReg.SupportedOutputSoundCodec = new G711UOutputSoundCodec();
		l_DevReg.GetCameraService = delegate( Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			var l_Camera = new CameraService( conParam, subParams);
			// Digital outputs for E5 go through GpoOutputController instead of the relay
			// controller used by E2.
			l_Camera.DigitalOutputs = new GpoOutputController( conParam);

			// The audio, motion-detection and IO keys are mapped to E5-specific classes whatever
			// the video formats are.
			l_Camera.StreamProviderTypes[ChannelStreamTypes.Audio] = typeof(UdpAudioUplink);
			l_Camera.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(MideDor.DevCon.QBOR.Models.E5.Detection.QBOR_E5_DetectionSubStream);
			l_Camera.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.SeeCom.Models.SNP.Alarm.SeeComSnpAfAlarmSubStream);

			// The first sub-stream picks a provider among the suffix-3 classes. Any unmatched
			// format leaves Primary and PrimarySecondary unset, as in the other models.
			if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
			{
				l_Camera.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(H264StreamProvider3);
				l_Camera.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(H264StreamProvider3);
			}
			else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
			{
				l_Camera.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(Mpeg4StreamProvider3);
				l_Camera.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(Mpeg4StreamProvider3);
			}
			else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
			{
				l_Camera.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(MjpegStreamProvider3);
				l_Camera.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(MjpegStreamProvider3);
			}

			// Example: [H264, MPEG4] maps H264StreamProvider3 to Primary and PrimarySecondary and
			// Mpeg4StreamProvider3 to ExtraStream and ExtraArchiveStream.
			if (subParams.Length == 2)
			{
				if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
				{
					l_Camera.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(Mpeg4StreamProvider3);
					l_Camera.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(Mpeg4StreamProvider3);
				}
				else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
				{
					l_Camera.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(H264StreamProvider3);
					l_Camera.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(H264StreamProvider3);
				}
				else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
				{
					l_Camera.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(MjpegStreamProvider3);
					l_Camera.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(MjpegStreamProvider3);
				}
			}

			return l_Camera;
		};

		host.RegisterDevType( l_DevReg );

		// E5 registers the same three formats as E2 over RTSP, setting only the stream-type flags
		// on each entry.
		var l_MSInfoH264 = new MediaStream_RegInfo()
		{
			DeviceTypeGuid = new Guid(E5DeviceGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.H264 ,
			ConnectionType = NetworkConnectionTypes.Rtsp,

		};
		l_MSInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Audio | ChannelStreamTypes.MdStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.IO ;

        host.RegisterMediaStreamInfo( l_MSInfoH264 );

		// This entry carries MPEG4 despite its variable name.
		var l_MSInfoMJPEG = new MediaStream_RegInfo()
		{
			DeviceTypeGuid = new Guid(E5DeviceGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4 ,
			ConnectionType = NetworkConnectionTypes.Rtsp,

		};
		l_MSInfoMJPEG.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Audio | ChannelStreamTypes.MdStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.IO ;

        host.RegisterMediaStreamInfo( l_MSInfoMJPEG );

		var l_MSInfoJMPEG = new MediaStream_RegInfo()
		{
			DeviceTypeGuid = new Guid(E5DeviceGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG ,
			ConnectionType = NetworkConnectionTypes.Rtsp,

		};
		l_MSInfoJMPEG.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Audio | ChannelStreamTypes.MdStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.IO ;

        host.RegisterMediaStreamInfo( l_MSInfoJMPEG );
	}

	/// <summary>
	/// Returns a new list on each call, largest first, all at 4:3. The last three sizes halve each
	/// step: 640x480, 320x240, 160x120.
	/// </summary>
	private static List<Resolution> GetWf2Resolutions()
	{
		return new List<Resolution>(){ new Resolution(1600, 1200), new Resolution(640, 480), new Resolution(320, 240), new Resolution(160, 120) };
	}

	/// <summary>
	/// Returns a new list on each call, largest first, all at 16:9. The last three sizes halve each
	/// step: 640x360, 320x180, 160x90.
	/// </summary>
	private static List<Resolution> GetE2Resolutions()
	{
		return new List<Resolution>(){ new Resolution(1920, 1080), new Resolution(640, 360), new Resolution(320, 180), new Resolution(160, 90) };
	}
	#endregion Unit registration

	#endregion
}
