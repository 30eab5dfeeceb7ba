/*
 * Registers six camera device types with the plugin host, each keyed by a fixed Guid whose display
 * name comes from ModelNames. Four registrations build a camera service factory that maps channel
 * stream types to provider types and declare which video formats and connection types serve which
 * streams. Two others attach discovery kits that pair HTTP and ONVIF finders with regex verifiers,
 * and two of the four also attach kits that carry only a credential. The static constructor fills
 * ModelNames before Initialize runs, so every registration method can index it.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device;
using Basic.Device.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.Discovery;
using System.Net;
using System.Text.RegularExpressions;
using HttpDeviceFinder = DHDiscovery3;
using DefaultVideoStream = MjpegStream6;

public class MacroscopPlugin40: IPlugin
{
	/// <summary>
	/// Matched case-insensitively and unanchored, so any text containing H, at least one character,
	/// then G is accepted, and the optional digit never changes the outcome. Example: 'HXG1'
	/// matches, 'HG' does not.
	/// </summary>
	private static readonly Regex EquipModelRegex;

	/// <summary>
	/// Case-insensitive brand pattern, passed to both ONVIF verifiers together with a model
	/// pattern.
	/// </summary>
	private static readonly Regex BrandRegex;

	/// <summary>
	/// Needs H, at least one character, P, then at least one more character anywhere in the text,
	/// ignoring case. Example: 'HxPy' matches, while 'HP1' and 'HxP' do not.
	/// </summary>
	private static readonly Regex PerformanceModelRegex;

	/// <summary>
	/// Builds a new Guid from the same literal on each read, so all reads compare equal.
	/// </summary>
	public Guid Id
	{
		get
		{
			return new Guid("3201141B-C5B9-4880-8D8F-FE13D1FCE1BE");
		}
	}

	public string Name
	{
		get
		{
			return BrandName;
		}
	}

	public string Vendor
	{
		get
		{
			return "Macroscop";
		}
	}

	private const string Caipsd334TGuid = "EA6BA82F-FBC1-4E8F-8CCA-05B92F79E83B";

	private const string Hisd2201Guid = "8CD0D73B-9F5D-41FB-9011-21D78247F1FE";

	private const string H4D8Gr1Guid = "CF0FD735-1A7D-4741-85E2-D734F31BBE39";

	private const string EquipSeriesGuid = "DFD5FC08-C8E7-48F8-BF14-4FDBAD06129F";

	private const string PerformanceSeriesGuid = "673E919C-E7A8-4B82-992C-B6B24AF13D6E";

	private const string Equip20Guid = "3921D925-90BF-4DC0-AE5B-869799943088";

	/// <summary>
	/// Brand name set on every registered model and returned by Name.
	/// </summary>
	private const string BrandName = "Honeywell";

	/// <summary>
	/// Filled only by the static constructor, and every registration method looks up its display
	/// name here, so a Guid missing from it would throw KeyNotFoundException.
	/// </summary>
	private static readonly Dictionary<Guid, string> ModelNames;

	public void Initialize(IPluginHost host)
	{
		// Points the shared LogFacade at the host's camera log manager before any registration
		// runs, then registers each device type in turn.
		LogFacade.LogManager = host.GetCamerasLogManager();
		RegisterCaipsd334T(host);
		RegisterHisd2201(host);
		RegisterH4D8Gr1(host);
		RegisterEquipSeries(host);
		RegisterEquip20(host);
		RegisterPerformanceSeries(host);
	}

	private static void RegisterEquip20(IPluginHost host)
	{
		// The registration object comes from CameraRegistration, and this method adds only a
		// discovery kit, with no camera service or media stream entries.
		DevType_RegInfo devType_RegInfo = CameraRegistration.CreateDevTypeRegistration(host, new Guid("3921D925-90BF-4DC0-AE5B-869799943088"), ModelNames[new Guid("3921D925-90BF-4DC0-AE5B-869799943088")], BrandName);
		// Each call builds a fresh kit: an HTTP finder checked against the equipment-model regex,
		// plus an ONVIF finder verified against the brand and equipment-model regexes with flag
		// value 0.
		devType_RegInfo.GetDiscoveryKit = delegate
		{
			DiscoveryKit discoveryKit = new DiscoveryKit();
			discoveryKit.AuthInformation = new NetworkCredential("admin", "1234");
			HttpDeviceFinder finder = new HttpDeviceFinder();
			DeviceTypeRegexVerificator verificator = new DeviceTypeRegexVerificator(EquipModelRegex, BelravioPriority.Honeywell);
			discoveryKit.AddTools(finder, verificator);
			OnvifDeviceFinder onvifFinder = new OnvifDeviceFinder();
			OnvifDeviceVerificator onvifVerificator = new OnvifDeviceVerificator(BrandRegex, EquipModelRegex, (RegexVerificationFlags)0);
			discoveryKit.AddTools(onvifFinder, onvifVerificator);
			return discoveryKit;
		};
	}

	private void RegisterH4D8Gr1(IPluginHost host)
	{
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid("CF0FD735-1A7D-4741-85E2-D734F31BBE39")
		};
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;
		devType_RegInfo.Capabilities = (DevType_Capabilities)4259845L;
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		// For every requested sub-stream, both its primary channel type and its associated MJPEG
		// channel type are served by BersanMjpegStreamProvider. Sub-streams that map to the same
		// keys just store the same type again, and an empty array adds no provider types.
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService cameraService = new CameraService(conParam, subParams);
			foreach (SubStreamParameters subStreamParameters in subParams)
			{
				ChannelStreamTypes key = StreamTypeExtensions.ToPrimaryChannelType(subStreamParameters.StreamType);
				ChannelStreamTypes companionKey = StreamTypeMapper.GetAssociatedMotionJpegStreamType(subStreamParameters.StreamType);
				cameraService.StreamProviderTypes[key] = typeof(BersanMjpegStreamProvider);
				cameraService.StreamProviderTypes[companionKey] = typeof(BersanMjpegStreamProvider);
			}
			return cameraService;
		};
		host.RegisterDevType(devType_RegInfo);
		// One call declares both MPEG4 and MJPEG over HTTP for all eight listed stream types.
		MediaStreamRegistrationExtensions.RegisterMediaStreams(host, new Guid("CF0FD735-1A7D-4741-85E2-D734F31BBE39"), new VideoStreamFormats[2]
		{
			VideoStreamFormats.MPEG4,
			VideoStreamFormats.MJPEG
		}, NetworkConnectionTypes.HTTP, new MediaStream_Capabilities
		{
			SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Mjpeg | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.ExtendedMjpeg | ChannelStreamTypes.ExtendedMjpegSecondary
		});
	}

	private static void RegisterEquipSeries(IPluginHost host)
	{
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo();
		devType_RegInfo.DeviceTypeGuid = new Guid("DFD5FC08-C8E7-48F8-BF14-4FDBAD06129F");
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;
		devType_RegInfo.Capabilities = (DevType_Capabilities)81925L;
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		// Primary, Extra2Stream, MdStream and IO always get the same provider type, and
		// ExtraStream and Extra3Stream are added only when exactly two sub-stream parameters
		// arrive. Example: 1 parameter gives 4 entries, 2 give 6, and 3 give 4 again because the
		// check is for equality.
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService cameraService = new CameraService(conParam, subParams);
			cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(HoneywellEquipStreamProvider);
			cameraService.StreamProviderTypes[ChannelStreamTypes.Extra2Stream] = typeof(HoneywellEquipStreamProvider);
			cameraService.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(HoneywellEquipStreamProvider);
			cameraService.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(HoneywellEquipStreamProvider);
			if (subParams.Length == 2)
			{
				cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(HoneywellEquipStreamProvider);
				cameraService.StreamProviderTypes[ChannelStreamTypes.Extra3Stream] = typeof(HoneywellEquipStreamProvider);
			}
			return cameraService;
		};
		host.RegisterDevType(devType_RegInfo);
		// Three RTSP entries split the streams by format: MPEG4 covers ExtraStream and
		// Extra3Stream, H264 and MJPEG cover Primary and Extra2Stream, and IO and MdStream appear
		// in all three.
		MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("DFD5FC08-C8E7-48F8-BF14-4FDBAD06129F"),
			StreamFormat = VideoStreamFormats.MPEG4,
			ConnectionType = NetworkConnectionTypes.Rtsp
		};
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.IO | ChannelStreamTypes.MdStream;
		MediaStream_RegInfo mediaStreamInfo = mediaStream_RegInfo;
		host.RegisterMediaStreamInfo(mediaStreamInfo);
		MediaStream_RegInfo mediaStream_RegInfo2 = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("DFD5FC08-C8E7-48F8-BF14-4FDBAD06129F"),
			StreamFormat = VideoStreamFormats.H264,
			ConnectionType = NetworkConnectionTypes.Rtsp
		};
		mediaStream_RegInfo2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.IO | ChannelStreamTypes.MdStream;
		MediaStream_RegInfo mediaStreamInfo2 = mediaStream_RegInfo2;
		host.RegisterMediaStreamInfo(mediaStreamInfo2);
		MediaStream_RegInfo mediaStream_RegInfo3 = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("DFD5FC08-C8E7-48F8-BF14-4FDBAD06129F"),
			StreamFormat = VideoStreamFormats.MJPEG,
			ConnectionType = NetworkConnectionTypes.Rtsp
		};
		mediaStream_RegInfo3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.IO | ChannelStreamTypes.MdStream;
		MediaStream_RegInfo mediaStreamInfo3 = mediaStream_RegInfo3;
		host.RegisterMediaStreamInfo(mediaStreamInfo3);
	}

	private static void RegisterPerformanceSeries(IPluginHost host)
	{
		// Same shape as the equipment 2.0 registration, but both verifiers use the
		// performance-model regex and the ONVIF verifier gets flag value 2 instead of 0.
		DevType_RegInfo devType_RegInfo = CameraRegistration.CreateDevTypeRegistration(host, new Guid("673E919C-E7A8-4B82-992C-B6B24AF13D6E"), ModelNames[new Guid("673E919C-E7A8-4B82-992C-B6B24AF13D6E")], BrandName);
		devType_RegInfo.GetDiscoveryKit = delegate
		{
			DiscoveryKit discoveryKit = new DiscoveryKit();
			discoveryKit.AuthInformation = new NetworkCredential("admin", "1234");
			HttpDeviceFinder finder = new HttpDeviceFinder();
			DeviceTypeRegexVerificator verificator = new DeviceTypeRegexVerificator(PerformanceModelRegex, BelravioPriority.Honeywell);
			discoveryKit.AddTools(finder, verificator);
			OnvifDeviceFinder onvifFinder = new OnvifDeviceFinder();
			OnvifDeviceVerificator onvifVerificator = new OnvifDeviceVerificator(BrandRegex, PerformanceModelRegex, (RegexVerificationFlags)2);
			discoveryKit.AddTools(onvifFinder, onvifVerificator);
			return discoveryKit;
		};
	}

	private void RegisterCaipsd334T(IPluginHost host)
	{
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid("EA6BA82F-FBC1-4E8F-8CCA-05B92F79E83B")
		};
		// This kit supplies only a credential and adds no finders or verifiers.
		devType_RegInfo.GetDiscoveryKit = delegate
		{
			DiscoveryKit discoveryKit = new DiscoveryKit();
			discoveryKit.AuthInformation = new NetworkCredential("admin", "admin");
			return discoveryKit;
		};
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;
		devType_RegInfo.Capabilities = (DevType_Capabilities)73733L;
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		// Attaches a GetRequestPtzController built from the same connection parameters, maps
		// Primary and Extra2Stream to AkSubStream, and adds ExtraStream and Extra3Stream only when
		// exactly two sub-stream parameters are given.
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService cameraService = new CameraService(conParam, subParams);
			cameraService.PtzController = new GetRequestPtzController(conParam);
			cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(AkSubStream);
			cameraService.StreamProviderTypes[ChannelStreamTypes.Extra2Stream] = typeof(AkSubStream);
			if (subParams.Length == 2)
			{
				cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(AkSubStream);
				cameraService.StreamProviderTypes[ChannelStreamTypes.Extra3Stream] = typeof(AkSubStream);
			}
			return cameraService;
		};
		host.RegisterDevType(devType_RegInfo);
		// MJPEG over HTTP is declared for all four streams, while the second entry limits MPEG4 to
		// ExtraStream and Extra3Stream, so Primary and Extra2Stream are MJPEG-only.
		MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("EA6BA82F-FBC1-4E8F-8CCA-05B92F79E83B"),
			StreamFormat = VideoStreamFormats.MJPEG,
			ConnectionType = NetworkConnectionTypes.HTTP
		};
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream;
		MediaStream_RegInfo mediaStreamInfo = mediaStream_RegInfo;
		host.RegisterMediaStreamInfo(mediaStreamInfo);
		MediaStream_RegInfo mediaStream_RegInfo2 = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("EA6BA82F-FBC1-4E8F-8CCA-05B92F79E83B"),
			StreamFormat = VideoStreamFormats.MPEG4,
			ConnectionType = NetworkConnectionTypes.HTTP
		};
		mediaStream_RegInfo2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra3Stream;
		MediaStream_RegInfo mediaStreamInfo2 = mediaStream_RegInfo2;
		host.RegisterMediaStreamInfo(mediaStreamInfo2);
	}

	private void RegisterHisd2201(IPluginHost host)
	{
		// The discovery kit is set inside the object initializer here, and like the previous
		// registration it carries only a credential.
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid("8CD0D73B-9F5D-41FB-9011-21D78247F1FE"),
			GetDiscoveryKit = delegate
			{
				DiscoveryKit discoveryKit = new DiscoveryKit
				{
					AuthInformation = new NetworkCredential("admin", "admin")
				};
				return discoveryKit;
			}
		};
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;
		devType_RegInfo.Capabilities = (DevType_Capabilities)73733L;
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		// Same stream mapping as the previous registration, but with a JsonPtzController and
		// DefaultVideoStream, which the using alias at the top resolves to MjpegStream6.
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService cameraService = new CameraService(conParam, subParams);
			cameraService.PtzController = new JsonPtzController(conParam);
			cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(DefaultVideoStream);
			cameraService.StreamProviderTypes[ChannelStreamTypes.Extra2Stream] = typeof(DefaultVideoStream);
			if (subParams.Length == 2)
			{
				cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(DefaultVideoStream);
				cameraService.StreamProviderTypes[ChannelStreamTypes.Extra3Stream] = typeof(DefaultVideoStream);
			}
			return cameraService;
		};
		host.RegisterDevType(devType_RegInfo);
		// Only one media stream entry, MJPEG over HTTP for all four channel streams, which fits
		// the MJPEG provider type mapped above.
		MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("8CD0D73B-9F5D-41FB-9011-21D78247F1FE"),
			StreamFormat = VideoStreamFormats.MJPEG,
			ConnectionType = NetworkConnectionTypes.HTTP
		};
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream;
		MediaStream_RegInfo mediaStreamInfo = mediaStream_RegInfo;
		host.RegisterMediaStreamInfo(mediaStreamInfo);
	}

	/// <summary>
	/// Runs once, before the first instance is created or any static member is used, so the regexes
	/// and ModelNames exist before Initialize calls any registration method. Each model is also
	/// registered with DeviceTypeRegistry, and a duplicate Guid added to the dictionary would throw
	/// ArgumentException, failing type initialization with TypeInitializationException.
	/// </summary>
	static MacroscopPlugin40()
	{
		EquipModelRegex = new Regex("H.+G\\d?", RegexOptions.IgnoreCase);
		BrandRegex = new Regex("Honeywell", RegexOptions.IgnoreCase);
		PerformanceModelRegex = new Regex("H.+P.+", RegexOptions.IgnoreCase);
		ModelNames = new Dictionary<Guid, string>();
		ModelNames.Add(new Guid("EA6BA82F-FBC1-4E8F-8CCA-05B92F79E83B"), "CAIPSD334T-OW");
		ModelNames.Add(new Guid("8CD0D73B-9F5D-41FB-9011-21D78247F1FE"), "HISD-2201-WE");
		ModelNames.Add(new Guid("CF0FD735-1A7D-4741-85E2-D734F31BBE39"), "H4D8GR1");
		ModelNames.Add(new Guid("DFD5FC08-C8E7-48F8-BF14-4FDBAD06129F"), "EQUIP Series");
		ModelNames.Add(new Guid("3921D925-90BF-4DC0-AE5B-869799943088"), "EQUIP 2.0");
		ModelNames.Add(new Guid("673E919C-E7A8-4B82-992C-B6B24AF13D6E"), "Performance Series");
		foreach (Guid key in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
		}
	}
}
