/*
 * Registers five camera device types with the plugin host. The static constructor fills ModelNames
 * from the type-id constants and sends each model to DeviceTypeRegistry. Initialize then calls one
 * Register method per type. Each method fills a DevType_RegInfo with the model name looked up by
 * Guid, the brand, capability flags, port descriptors and factory delegates, then adds one or two
 * MediaStream_RegInfo entries. The delegates run later, on each call the host makes, and pick a
 * handler class for each stream type from the SubStreamParameters they receive.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Beward.Models.B_Series.IO;
using MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.Discovery;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO;
using BelravioDeviceFinder = DHDiscovery3;
using PriorityVerificator = EnumPriorityVerificator;
using GenericSubStream = GarvolixAudioStream;
using Beward_BSeries_AlarmSubStream = CameraStreaming.InputAlarmSubStream;

/// <summary>
/// Stateless apart from the static fields. Every Register method reads ModelNames, so each type id
/// used here needs a matching entry added in the static constructor.
/// </summary>
public class CameraDevicePlugin : IPlugin
{
	/// <summary>
	/// Assigned once in the static constructor. Only RegisterCiDv2 lists it among a type's external
	/// ports.
	/// </summary>
	private static readonly ExternalNetworkPortDescriptor MelnonexTcpPortDescriptor;

	/// <summary>
	/// These strings are parsed into Guids wherever they are used. Guid equality compares values,
	/// so every fresh parse matches the ModelNames key added for the same constant.
	/// </summary>
	public const string CiHSeriesTypeId = "445D8390-AB18-4342-B104-27EC469AC293";

	public const string DvrDxxTypeId = "2478A0B0-F476-4236-8F43-781936FE84B5";

	public const string CiDSeriesTypeId = "9887BFBC-B44A-4B2F-B986-FE288444B7A8";

	public const string CiDv2TypeId = "115B33A9-2BF6-4FD0-A576-A450CF62775C";

	public const string ErdTypeId = "A8BDE133-0623-4CFA-8799-055FC4242E9C";

	public const string BrandName = "BELRAVIO";

	/// <summary>
	/// Maps each parsed type id to its display model name. A lookup with a Guid that was never
	/// added throws KeyNotFoundException inside the Register method.
	/// </summary>
	public static Dictionary<Guid, string> ModelNames;

	/// <summary>
	/// Registers a type with no discovery kit. It has IO and Primary streams over IP or an external
	/// port, and lists a single port descriptor.
	/// </summary>
	private void RegisterErd(IPluginHost host)
	{
		Guid deviceTypeGuid = new Guid(ErdTypeId);
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo();
		devType_RegInfo.DeviceTypeGuid = deviceTypeGuid;
		devType_RegInfo.DevTypeModelName = ModelNames[deviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;
		// Discovery is absent from these flags, which matches the lack of a GetDiscoveryKit
		// delegate for this type.
		devType_RegInfo.Capabilities = (DevType_Capabilities.HasMediaStreams | DevType_Capabilities.ControlableViaDevCon | DevType_Capabilities.DigitalInputs);
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			SnmpPortDefinitions.AuthPortDescriptor
		};
		// A new CameraService is built on every call. IO and Primary map to the same alarm handler
		// class, and these are the only two stream types the media entry below declares.
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			service.StreamClasses[ChannelStreamTypes.IO] = typeof(BelravioErdAlarmSubStream);
			service.StreamClasses[ChannelStreamTypes.Primary] = typeof(BelravioErdAlarmSubStream);
			return service;
		};
		host.RegisterDevType(devType_RegInfo);
		// The media entry reuses deviceTypeGuid, so it refers to the same type as the
		// DevType_RegInfo registered just above.
		MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo
		{
			DeviceTypeGuid = deviceTypeGuid,
			StreamFormat = VideoStreamFormats.Onvif,
			ConnectionType = (NetworkConnectionTypes.IP | NetworkConnectionTypes.ExternalPort)
		};
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes.IO | ChannelStreamTypes.Primary);
		MediaStream_RegInfo mediaStream_RegInfo2 = mediaStream_RegInfo;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo2);
	}

	/// <summary>
	/// This is the only type that has an alternative Guid, a sound output codec and a handler for
	/// the AudioDirect stream. It registers two media entries that differ only in format and
	/// connection type.
	/// </summary>
	private void RegisterCiDv2(IPluginHost host)
	{
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo();
		devType_RegInfo.DeviceTypeGuid = new Guid(CiDv2TypeId);
		// The host can use this extra Guid to identify the same type. It is not added to
		// ModelNames, so it gets no model name of its own there.
		devType_RegInfo.DeviceAlternativeGuids = new Guid[]
		{
			Guid.Parse("0962E10B-3497-456B-B5DE-FFF325E0E039")
		};
		// Each call builds a new finder, verificator and credential, so no discovery state is
		// shared between calls.
		devType_RegInfo.GetDiscoveryKit = delegate()
		{
			BelravioPriority priority = BelravioPriority.Belravio;
			// Discovery for this type uses the BELRAVIO device finder with an BELRAVIO priority check, and
			// tries the fixed credential pair shown here.
			return new SingleFinderDiscoveryKit(new BelravioDeviceFinder(), new PriorityVerificator(priority), new System.Net.NetworkCredential("admin", "admin"));
		};
		DevType_RegInfo regInfo = devType_RegInfo;
		regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;
		devType_RegInfo.Capabilities = (DevType_Capabilities.Discovery | DevType_Capabilities.HasMediaStreams | DevType_Capabilities.OutputSound | DevType_Capabilities.ControlableViaDevCon | DevType_Capabilities.DigitalInputs | DevType_Capabilities.ExtendedParameters);
		// The shared default descriptor is listed first, followed by the static TCP descriptor
		// built in the static constructor.
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor,
			MelnonexTcpPortDescriptor
		};
		devType_RegInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(640);
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			service.StreamClasses[ChannelStreamTypes.Event] = typeof(BELRAVIO_DD3_AlarmSubStream);
			service.StreamClasses[ChannelStreamTypes.IO] = typeof(BELRAVIO_DD3_AlarmSubStream);
			service.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(GenericSubStream);
			// This loop runs after the fixed Event, IO and AudioDirect entries are set. If a sub
			// stream's mapped type is one of those, the loop's assignment is the last one made. An
			// empty subParams adds no video handlers.
			foreach (SubStreamParameters subStreamParameters in subParams)
			{
				// Each sub stream sets two entries, its primary and its secondary channel type,
				// both to the same MJPEG provider class. Two sub streams of the same type simply
				// write the same entries twice.
				ChannelStreamTypes primaryType = StreamTypeExtensions.ToPrimaryChannelType(subStreamParameters.StreamType);
				ChannelStreamTypes secondaryType = StreamTypeExtensions.ToSecondaryChannelType(subStreamParameters.StreamType);
				service.StreamClasses[primaryType] = typeof(BersanMjpegStreamProvider);
				service.StreamClasses[secondaryType] = typeof(BersanMjpegStreamProvider);
			}
			return service;
		};
		host.RegisterDevType(devType_RegInfo);
		MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(CiDv2TypeId),
			StreamFormat = VideoStreamFormats.Veldedor,
			ConnectionType = (NetworkConnectionTypes.IP | NetworkConnectionTypes.CellularInternetAccess)
		};
		// The Veldedor-format entry covers local and cellular connections. The Onvif entry below
		// covers only local-external connections, with the same set of stream types.
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO | ChannelStreamTypes.Event | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3ArchiveStream);
		MediaStream_RegInfo mediaStream_RegInfo2 = mediaStream_RegInfo;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo2);
		MediaStream_RegInfo mediaStream_RegInfo3 = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(CiDv2TypeId),
			StreamFormat = VideoStreamFormats.Onvif,
			ConnectionType = NetworkConnectionTypes.ExternalPort
		};
		// The stream-type mask is identical to the one on the Veldedor entry above. A change to
		// one should be matched in the other.
		mediaStream_RegInfo3.Capabilities.SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO | ChannelStreamTypes.Event | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3ArchiveStream);
		MediaStream_RegInfo mediaStream_RegInfo4 = mediaStream_RegInfo3;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo4);
	}

	/// <summary>
	/// The static constructor runs before Initialize, so ModelNames and MelnonexTcpPortDescriptor are
	/// set before any Register method reads them. Dictionary.Add throws on a duplicate key, so two
	/// type ids with the same Guid make the class fail to load.
	/// </summary>
	static CameraDevicePlugin()
	{
		MelnonexTcpPortDescriptor = new ExternalNetworkPortDescriptor(37777, 37777, "MelnonexTcpPortName", "MelnonexTcpPortComment", NetworkPortType.Media, System.Net.Sockets.ProtocolType.Tcp);
		ModelNames = new Dictionary<Guid, string>();
		ModelNames.Add(new Guid(CiHSeriesTypeId), "CI-H Series");
		ModelNames.Add(new Guid(DvrDxxTypeId), "DVR-Dxx");
		ModelNames.Add(new Guid(CiDSeriesTypeId), "CI-D(B,P,S,W)xx Series");
		ModelNames.Add(new Guid(CiDv2TypeId), "CI-D(B,P,S,W,D)xx v2.103");
		ModelNames.Add(new Guid(ErdTypeId), "ERD");
		// Each of the five entries added above is passed to DeviceTypeRegistry.RegisterModel once,
		// with its Guid and name. A model added after this loop would not be registered.
		foreach (Guid tDeviceTypeGuid in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(tDeviceTypeGuid, ModelNames[tDeviceTypeGuid]);
		}
	}

	/// <summary>
	/// A new Guid is parsed on every access, but all of them are equal. IPlugin.Id returns this
	/// same value.
	/// </summary>
	public Guid PluginId => new Guid("D77FDBF1-F4CC-4DCF-943D-B58935C15B98");

	Guid IPlugin.Id => PluginId;

	public string Name => "BELRAVIO";

	public string Description => string.Empty;

	/// <summary>
	/// Registration runs in a fixed order, with the log manager set first. If one Register method
	/// throws, the types after it are not registered.
	/// </summary>
	public void Initialize(IPluginHost host)
	{
	    // This writes process-wide state in LogFacade rather than an instance field.
	    LogFacade.LogManager = host.GetCamerasLogManager();
	    RegisterCiHSeries(host);
		RegisterDvrDxx(host);
		RegisterCiDSeries(host);
		RegisterCiDv2(host);
		RegisterErd(host);
	}

    /// <summary>
    /// Registers an ONVIF-discoverable type with Veldedor and Onvif media entries over an external
    /// port. The two entries are the same apart from their format.
    /// </summary>
    private void RegisterCiHSeries(IPluginHost host)
	{
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(CiHSeriesTypeId)
		};
		devType_RegInfo.GetDiscoveryKit = delegate()
		{
			// The discovery cross-check uses a case-insensitive match on "Belravio". Any device whose
			// checked text contains "belravio", "BELRAVIO" and so on passes.
			System.Text.RegularExpressions.Regex crossCheckRegex = new System.Text.RegularExpressions.Regex("Belravio", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			return new OnvifDiscoveryKit(crossCheckRegex, null, null, Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.None);
		};
		DevType_RegInfo regInfo = devType_RegInfo;
		regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;
		devType_RegInfo.Capabilities = (DevType_Capabilities.Discovery | DevType_Capabilities.HasMediaStreams | DevType_Capabilities.ExtendedParameters);
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			service.StreamClasses[ChannelStreamTypes.IO] = typeof(Beward_BSeries_AlarmSubStream);
			service.StreamClasses[ChannelStreamTypes.Primary] = typeof(StandardSubStreamProvider);
			service.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(StandardSubStreamProvider);
			// Extra-stream handlers depend only on the count, not the formats. For example, two
			// sub streams give five entries: IO, Primary, PrimarySecondary, ExtraStream and
			// ExtraArchiveStream. One or three sub streams give only the first three.
			if (subParams.Length == 2)
			{
				service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(StandardSubStreamProvider);
				service.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(StandardSubStreamProvider);
			}
			return service;
		};
		host.RegisterDevType(devType_RegInfo);
		MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo();
		mediaStream_RegInfo.DeviceTypeGuid = new Guid(CiHSeriesTypeId);
		mediaStream_RegInfo.StreamFormat = VideoStreamFormats.Veldedor;
		mediaStream_RegInfo.ConnectionType = NetworkConnectionTypes.ExternalPort;
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes.IO | ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream);
		// Both the Veldedor and Onvif entries give two slots for extra parameters and two for
		// device parameters. Only the array lengths are set here; the elements are left at their
		// defaults.
		mediaStream_RegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStream_RegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		MediaStream_RegInfo mediaStream_RegInfo2 = mediaStream_RegInfo;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo2);
		MediaStream_RegInfo mediaStream_RegInfo3 = new MediaStream_RegInfo();
		mediaStream_RegInfo3.DeviceTypeGuid = new Guid(CiHSeriesTypeId);
		mediaStream_RegInfo3.StreamFormat = VideoStreamFormats.Onvif;
		mediaStream_RegInfo3.ConnectionType = NetworkConnectionTypes.ExternalPort;
		mediaStream_RegInfo3.Capabilities.SupportedStreamTypes = (ChannelStreamTypes.IO | ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream);
		mediaStream_RegInfo3.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStream_RegInfo3.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		MediaStream_RegInfo mediaStream_RegInfo4 = mediaStream_RegInfo3;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo4);
	}

	/// <summary>
	/// Uses the same case-insensitive ONVIF discovery check as RegisterCiHSeries. Unlike the other
	/// types, it also registers a SetDeviceParameters delegate.
	/// </summary>
	private void RegisterCiDSeries(IPluginHost host)
	{
	    DevType_RegInfo devType_RegInfo = new DevType_RegInfo();
		devType_RegInfo.GetDiscoveryKit = delegate()
		{
			System.Text.RegularExpressions.Regex crossCheckRegex = new System.Text.RegularExpressions.Regex("Belravio", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			return new OnvifDiscoveryKit(crossCheckRegex, null, null, Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.None);
		};
		devType_RegInfo.DeviceTypeGuid = new Guid(CiDSeriesTypeId);
		DevType_RegInfo regInfo = devType_RegInfo;
		regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;
		devType_RegInfo.Capabilities = (DevType_Capabilities.Discovery | DevType_Capabilities.HasMediaStreams);
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			
		    // Every service for this type gets a BersanDeviceClient built from the same connection
		    // parameters, whatever the stream format.
		    service.DeviceClient = new BersanDeviceClient(conParam);
		    // Only subParams[0] decides the handler type. An empty array throws
		    // IndexOutOfRangeException. A format other than OnvifPlusVeldedor or Veldedor leaves
		    // Main and ExtraISM1 without handlers.
		    if (subParams[0].StreamFormat == VideoStreamFormats.OnvifPlusVeldedor)
		    {
		        service.StreamClasses[ChannelStreamTypes.Primary] = typeof(CameraStreamV3);
		        service.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(CameraStreamV3);
		    }
		    else if (subParams[0].StreamFormat == VideoStreamFormats.Veldedor)
		    {
		        service.StreamClasses[ChannelStreamTypes.Primary] = typeof(CameraStreamV3);
		        service.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(CameraStreamV3);
		    }
			return service;
		};
		// Only the given sub stream's format decides whether CameraStreamV3.SetCameraSettings
		// runs. Both recognised formats lead to the same call.
		devType_RegInfo.SetDeviceParameters = delegate(ConnectionParameters conParams, SubStreamParameters subParams)
		{
			if (subParams.StreamFormat == VideoStreamFormats.OnvifPlusVeldedor)
			{
				CameraStreamV3.SetCameraSettings(conParams, subParams);
			}
			else if (subParams.StreamFormat == VideoStreamFormats.Veldedor)
			{
				CameraStreamV3.SetCameraSettings(conParams, subParams);
			}
			// Returns true for every format, including formats for which no settings call is made.
			return true;
		};
		host.RegisterDevType(devType_RegInfo);
		MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo();
		mediaStream_RegInfo.DeviceTypeGuid = new Guid(CiDSeriesTypeId);
		mediaStream_RegInfo.StreamFormat = VideoStreamFormats.OnvifPlusVeldedor;
		mediaStream_RegInfo.ConnectionType = NetworkConnectionTypes.ExternalPort;
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary);
		mediaStream_RegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		// One device-parameter slot here, where the CI-H entries have two. The two extra-parameter
		// slots stay the same.
		mediaStream_RegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[1];
		MediaStream_RegInfo mediaStream_RegInfo2 = mediaStream_RegInfo;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo2);
		MediaStream_RegInfo mediaStream_RegInfo3 = new MediaStream_RegInfo();
		mediaStream_RegInfo3.DeviceTypeGuid = new Guid(CiDSeriesTypeId);
		mediaStream_RegInfo3.StreamFormat = VideoStreamFormats.Veldedor;
		mediaStream_RegInfo3.ConnectionType = NetworkConnectionTypes.ExternalPort;
		mediaStream_RegInfo3.Capabilities.SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary);
		mediaStream_RegInfo3.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStream_RegInfo3.Capabilities.SupportedDeviceParameters = new DeviceParameters[1];
		MediaStream_RegInfo mediaStream_RegInfo4 = mediaStream_RegInfo3;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo4);
	}

	/// <summary>
	/// Registers a multi-channel type with one Veldedor media entry over an external port.
	/// Capabilities include ExternalNetworkPorts, but no port descriptor list is set here.
	/// </summary>
	private void RegisterDvrDxx(IPluginHost host)
	{
	    DevType_RegInfo devType_RegInfo = new DevType_RegInfo();
		devType_RegInfo.DeviceTypeGuid = new Guid(DvrDxxTypeId);
		DevType_RegInfo regInfo = devType_RegInfo;
		regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;
		devType_RegInfo.Capabilities = (DevType_Capabilities.Discovery | DevType_Capabilities.DevType_DoHaveMultipleChannels | DevType_Capabilities.ExtendedParameters | DevType_Capabilities.ExternalNetworkPorts);
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService service = new CameraService(conParam, subParams);
			service.DeviceClient = new BersanDeviceClient(conParam);
			// Main and ExtraISM1 get handlers only when the first sub stream uses the Veldedor
			// format. An empty subParams throws here.
			if (subParams[0].StreamFormat == VideoStreamFormats.Veldedor)
			{
				service.StreamClasses[ChannelStreamTypes.Primary] = typeof(StandardSubStreamProvider);
				service.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(StandardSubStreamProvider);
			}
			// The length check comes first, so a single sub stream never reads subParams[1]. For
			// example, sub streams of Veldedor then Onvif set only Primary and PrimarySecondary.
			// Onvif then Veldedor sets only ExtraStream and ExtraArchiveStream.
			if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.Veldedor)
			{
				service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(StandardSubStreamProvider);
				service.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(StandardSubStreamProvider);
			}
			return service;
		};
		host.RegisterDevType(devType_RegInfo);
		MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo();
		mediaStream_RegInfo.DeviceTypeGuid = new Guid(DvrDxxTypeId);
		mediaStream_RegInfo.StreamFormat = VideoStreamFormats.Veldedor;
		mediaStream_RegInfo.ConnectionType = NetworkConnectionTypes.ExternalPort;
		// The mask covers all four handler keys the factory above can set. Which of them get a
		// handler at run time depends on the sub stream formats.
		mediaStream_RegInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream);
		mediaStream_RegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStream_RegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[1];
		MediaStream_RegInfo mediaStream_RegInfo2 = mediaStream_RegInfo;
		host.RegisterMediaStreamInfo(mediaStream_RegInfo2);
	}
}
