/*
 * Registers six camera models of one brand with the plugin host. For each model it registers a
 * device type, then one or more media stream records that point back to it through the same Guid.
 * The device type holds the model name, capabilities, an optional discovery kit, port descriptors
 * and a factory delegate that builds a CameraService. The static constructor runs first and maps
 * each model Guid to its model name, both in deviceTypeModelNames and in DeviceTypeRegistry. Every
 * Register method reads its name back from that dictionary, so a new model needs an entry there.
 * Initialize is the single entry point and calls the six Register methods in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.Brinevan.IO;
using MBK_DetectionSubStream = MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream;
using CoProDigitalOutputController = IpCardDigitalOutputs;
using CgiPtzController4 = MideDor.CgiPtzController4;
using TcpMotionProvider = MideDor.TcpMotionProvider;
using JpegFrameProvider = MideDor.JpegFrameProvider;
using H264FrameProvider5 = MideDor.H264FrameProvider5;

using Basic;
using MideDor.DevCon.BSP.PTZ20_02.Detection;

/// <summary>
/// Описатель плагина. Взаимодействует с платформой
/// </summary>
public class MacroscopPlugin20 : IPlugin {

	#region IPlugin
	
	/// <summary>
	/// Parses the same fixed string on every read, so every access yields an equal Guid value.
	/// </summary>
	public Guid Id {
		get { return new Guid("F95CDBCD-03C6-4B42-B71B-C1941160793F"); }
	}
	
	/// <summary>
	/// Returns the brand constant, so the plugin name and the brand set on every registered device
	/// type are the same text.
	/// </summary>
	public string Name {
		get { return BrandName; }
	}
	
	public string VendorName {
		get { return "Macroscop"; }
	}
	
	/// <summary>
	/// Each call registers one model, and the calls do not depend on each other. All of them read
	/// deviceTypeModelNames, which the static constructor has already filled, because it runs
	/// before any instance exists. Calling Initialize again repeats every registration.
	/// </summary>
	public void Initialize(IPluginHost host) {
		RegisterCo(host);
		RegisterCoPro(host);
		RegisterCoProI20zs20x(host);
		RegisterCoPtzxx(host);
		RegisterCoLPtz(host);
		RegisterCoL(host);
	}

	#endregion

	/// <summary>
	/// One verificator instance built from two case-insensitive patterns and no extra flags. Both
	/// finders of every kit that GetPtzxxDiscoveryKit returns share it, so the same object checks
	/// devices found by either finder.
	/// </summary>
	private readonly Basic.Device.Discovery.Comparers.RegexLength.IRegexLengthVerificator ptzDomeVerificator = new RegexVerificator(new Regex("AI", RegexOptions.IgnoreCase), new Regex("PTDome-3210M", RegexOptions.IgnoreCase), Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.None);

	/// <summary>
	/// Builds a fresh kit on each call with two finders, each paired with ptzDomeVerificator. This
	/// method serves as the CO-PTZxx discovery delegate.
	/// </summary>
	private DiscoveryKit GetPtzxxDiscoveryKit() {
		var ret = new DiscoveryKit();
		// Each AddTools call pairs one finder with the verificator; the casts pin the arguments to
		// the finder and verificator interfaces that AddTools takes.
		ret.AddTools((IDeviceFinder)new UpnpFinder(), (Gardalor.IpDevices.Discovery.IDeviceVerificator)ptzDomeVerificator);
		ret.AddTools((IDeviceFinder)new BonjourFinder(), (Gardalor.IpDevices.Discovery.IDeviceVerificator)ptzDomeVerificator);
		return ret;
	}

	/// <summary>
	/// One device type identifier per model. Each string is parsed into a Guid in the static
	/// constructor and again in its Register method. Both parses must agree, because the Guid is
	/// the dictionary key and the link between a device type and its media stream records.
	/// </summary>
	public const string
		CoDeviceTypeId = "668B03F5-A440-4448-82BB-D68DAB0A065C",
		CoProDeviceTypeId = "82EC9949-1820-4574-BF20-80595DDF3052",
		CoLPtzDeviceTypeId = "6C2249A3-9FB2-4645-BE96-EC85EC5571BF",
		CoPtzxxDeviceTypeId = "5F089A86-0A76-4B17-A446-96E01624EF46",
		CoProI20zs20xDeviceTypeId = "26B4906F-6FB0-4E10-9821-73DD7128437F",
		CoLDeviceTypeId = "D970EFA2-A745-4A3E-A92B-1C7425564F9C";

	/// <summary>
	/// Shown as the plugin name and set as the brand of every device type registered below.
	/// </summary>
	public const string BrandName = "SyleBex";

	/// <summary>
	/// Built once in the static constructor. Only CO-L lists it among its external ports, next to
	/// the default port descriptor.
	/// </summary>
	private static readonly ExternalNetworkPortDescriptor caldabexDetectionPortDescriptor;

	/// <summary>
	/// Filled once by the static constructor and read by each Register method through the indexer.
	/// The indexer throws KeyNotFoundException for a Guid that was never added.
	/// </summary>
	public static Dictionary<System.Guid, string> deviceTypeModelNames;
	/// <summary>
	/// Runs once, before the first instance is created or any static member is used. So the name
	/// table and the detection descriptor exist before Initialize can call any Register method.
	/// </summary>
	static MacroscopPlugin20() {
		// ExternalPortProvider.DetectionPort is passed as both of the first two arguments, and the
		// port is declared as TCP with the detection port type.
		caldabexDetectionPortDescriptor = new ExternalNetworkPortDescriptor(ExternalPortProvider.DetectionPort, ExternalPortProvider.DetectionPort, "Caldabex6xxxDetectionPortName", "Caldabex6xxxDetection", NetworkPortType.Detection, ProtocolType.Tcp);
		
		// Dictionary.Add throws ArgumentException on a repeated key. If two models shared a Guid
		// string, this constructor would fail and every later use of the class would throw
		// TypeInitializationException.
		deviceTypeModelNames = new Dictionary<Guid, string>();
		deviceTypeModelNames.Add(new System.Guid(CoDeviceTypeId), "CO");
		deviceTypeModelNames.Add(new System.Guid(CoProDeviceTypeId), "CO-PRO");
		deviceTypeModelNames.Add(new System.Guid(CoProI20zs20xDeviceTypeId), "CO-PRO-i20ZS20X-0012");
		deviceTypeModelNames.Add(new System.Guid(CoPtzxxDeviceTypeId), "CO-PTZxx");
		deviceTypeModelNames.Add(new System.Guid(CoLPtzDeviceTypeId), "CO-L PTZ");
		deviceTypeModelNames.Add(new System.Guid(CoLDeviceTypeId), "CO-L");

		// Publishes each model name to DeviceTypeRegistry, so the registry receives the same six
		// pairs the dictionary holds. The loop only reads, so the dictionary is not modified while
		// it is enumerated.
		foreach (var key in deviceTypeModelNames.Keys) {
			DeviceTypeRegistry.RegisterModel(key, deviceTypeModelNames[key]);
		}
	}

	/// <summary>
	/// Регистрация модели устройства CO
	/// </summary>
	/// <param name="host">Хост платформы</param>
	private void RegisterCo(IPluginHost host) {

		// Only the Guid is set in the initializer. CO gets no discovery kit and no external port
		// descriptors.
		var devType = new DevType_RegInfo {
			DeviceTypeGuid = new Guid(CoDeviceTypeId)
		};

		// The name is looked up by the Guid just assigned, so it matches what DeviceTypeRegistry
		// received for this model.
		devType.DevTypeModelName = deviceTypeModelNames[devType.DeviceTypeGuid];

		devType.DevTypeBrandName = BrandName;
		// OutputSound is declared together with the output codec set on the next line. CO and
		// CO-PRO are the only models here that set both.
		devType.Capabilities = DevType_Capabilities.AudioIn | DevType_Capabilities.EventStreamSupported
							   | DevType_Capabilities.OutputSound;
		devType.SupportedOutputSoundCodec = new G711UOutputSoundCodec(8000, 1280);

		// Each call builds a new CameraService from the connection and sub stream parameters and
		// fills its provider table by channel stream type. Several stream types share one provider
		// type; for example, Primary and MdStream both map to VideoFormatStreamProvider.
		devType.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
			var cameraService = new CameraService(conParam, subParams);
			// CO gets a digital output controller built from the connection parameters, but no PTZ
			// controller.
			cameraService.DigitalOutputsController = new DigitalOutputController5(conParam);

			cameraService.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(Brinevan_AlarmSubStream);
			cameraService.StreamProviderTypes[ChannelStreamTypes.AudioDirect] = typeof(VdgFrameProvider);
			cameraService.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(VideoFormatStreamProvider);
			cameraService.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(AudioStreamProvider5);
			cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(VideoFormatStreamProvider);

			// Extra and extra-archive providers are added only when exactly two sub stream
			// parameter sets arrive. With one set, or three, this factory gives those two stream
			// types no provider entry.
			if (subParams.Length == 2)
			{
				cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(VideoFormatStreamProvider);
				cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(AudioStreamProvider5);
			}
			return cameraService;
		};

		// The device type is registered before the media stream records, which refer to it by
		// DeviceTypeGuid.
		host.RegisterDevType(devType);

		// поток по-умолчанию
		var mediaStreamInfoMJPEG = new MediaStream_RegInfo {
			DeviceTypeGuid = new System.Guid(CoDeviceTypeId),
			StreamFormat = VideoStreamFormats.MJpeg,
			ConnectionType = NetworkConnectionTypes.Tcp,
		};
		// Declares all seven channel stream types. These match the seven entries the CO factory
		// puts in its provider table when two sub streams are given.
		mediaStreamInfoMJPEG.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
																 | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream
																 | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		// A two-element array whose elements stay at their default value; every record here that
		// sets these arrays uses the same shape.
		mediaStreamInfoMJPEG.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamInfoMJPEG.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(mediaStreamInfoMJPEG);

		// Identical to the MJPEG record apart from StreamFormat.
		var mediaStreamInfoMP4 = new MediaStream_RegInfo {
			DeviceTypeGuid = new System.Guid(CoDeviceTypeId),
			StreamFormat = VideoStreamFormats.MP4,
			ConnectionType = NetworkConnectionTypes.Tcp,
		};
		mediaStreamInfoMP4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
															   | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream
															   | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		mediaStreamInfoMP4.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamInfoMP4.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(mediaStreamInfoMP4);

		// Again differs only in StreamFormat, so CO offers three formats, all over TCP.
		var mediaStreamInfoH264 = new MediaStream_RegInfo {
			DeviceTypeGuid = new System.Guid(CoDeviceTypeId),
			StreamFormat = VideoStreamFormats.H264,
			ConnectionType = NetworkConnectionTypes.Tcp,
		};
		mediaStreamInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
																| ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream
																| ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		mediaStreamInfoH264.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamInfoH264.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(mediaStreamInfoH264);
	}

	/// <summary>
	/// Регистрация модели устройства CO-PRO
	/// </summary>
	/// <param name="host">Хост платформы</param>
	private void RegisterCoPro(IPluginHost host) {

		// The anonymous discovery delegate builds a new kit with new Regex objects on each
		// invocation.
		var devType = new DevType_RegInfo {
			DeviceTypeGuid = new Guid(CoProDeviceTypeId),
			GetDiscoveryKit = delegate() {
				// The first pattern is case-sensitive and accepts either alternative anywhere in
				// the text. The second is case-insensitive and unanchored, so "co-pro-05" matches,
				// as does a longer string containing "CO-PRO-07". "CO-PRO-12" does not match,
				// because the character after "CO-PRO-" must be 0. Fixed credentials are handed to
				// the kit.
				return new OnvifDiscoveryKit(new Regex("IPCAM|SYLEBEX"), new Regex("CO-PRO-0\\d", RegexOptions.IgnoreCase), new NetworkCredential("admin", "admin"), Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.None);
			}
		};

		devType.DevTypeModelName = deviceTypeModelNames[devType.DeviceTypeGuid];

		devType.DevTypeBrandName = BrandName;
		devType.SupportedOutputSoundCodec = new IMAOutputSoundCodec(504, GBitOrder.Normal);
		devType.Capabilities = DevType_Capabilities.AudioIn | DevType_Capabilities.EventStreamSupported
							   | DevType_Capabilities.OutputSound;

		// Same factory shape as CO, but with a different digital output controller and different
		// provider types.
		devType.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
			var cameraService = new CameraService(conParam, subParams);
			// CoProDigitalOutputController is the using alias for IpCardDigitalOutputs declared at
			// the top of the file.
			cameraService.DigitalOutputsController = new CoProDigitalOutputController(conParam);

			// Apart from output sound, every CO-PRO stream type is served by
			// SyleBexStreamProvider.
			cameraService.StreamProviderTypes[ChannelStreamTypes.AudioDirect] = typeof(SoundStreamSender);
			cameraService.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(SyleBexStreamProvider);
			cameraService.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(SyleBexStreamProvider);
			cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(SyleBexStreamProvider);
			cameraService.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(SyleBexStreamProvider);

			if (subParams.Length == 2)
			{
				cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(SyleBexStreamProvider);
				cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(SyleBexStreamProvider);
			}
			return cameraService;
		};

		host.RegisterDevType(devType);

		// поток по-умолчанию
		var mediaStreamInfoMJPEG = new MediaStream_RegInfo {
			DeviceTypeGuid = new System.Guid(CoProDeviceTypeId),
			StreamFormat = VideoStreamFormats.MJpeg,
			ConnectionType = NetworkConnectionTypes.Tcp,
		};
		// CO-PRO declares the same seven stream types and the same three formats as CO, so both
		// models present identical stream capabilities.
		mediaStreamInfoMJPEG.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
																 | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream
																 | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		mediaStreamInfoMJPEG.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamInfoMJPEG.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(mediaStreamInfoMJPEG);

		var mediaStreamInfoMP4 = new MediaStream_RegInfo {
			DeviceTypeGuid = new System.Guid(CoProDeviceTypeId),
			StreamFormat = VideoStreamFormats.MP4,
			ConnectionType = NetworkConnectionTypes.Tcp,
		};
		mediaStreamInfoMP4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
															   | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream
															   | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		mediaStreamInfoMP4.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamInfoMP4.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(mediaStreamInfoMP4);

		var mediaStreamInfoH264 = new MediaStream_RegInfo {
			DeviceTypeGuid = new System.Guid(CoProDeviceTypeId),
			StreamFormat = VideoStreamFormats.H264,
			ConnectionType = NetworkConnectionTypes.Tcp,
		};
		mediaStreamInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
																| ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream
																| ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		mediaStreamInfoH264.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamInfoH264.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(mediaStreamInfoH264);
	}

	/// <summary>
	/// Регистрация модели устройства CO-PRO-i20ZS20X-0012
	/// </summary>
	/// <param name="host">Хост платформы</param>
	private void RegisterCoProI20zs20x(IPluginHost host) {

		// Set up by assignments after construction instead of an initializer; the resulting
		// registration is built the same way.
		var devType = new DevType_RegInfo();
		devType.GetDiscoveryKit = delegate() {
			// Both patterns are case-insensitive, and the model pattern is one literal model name.
			// Null is passed where CO-PRO passes credentials.
			return new OnvifDiscoveryKit(new Regex("IPCAM", RegexOptions.IgnoreCase), new Regex("CO-PRO-i20ZS20X-0012", RegexOptions.IgnoreCase), null, Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.None);
		};
		devType.DeviceTypeGuid = new Guid(CoProI20zs20xDeviceTypeId);

		devType.DevTypeModelName = deviceTypeModelNames[devType.DeviceTypeGuid];

		devType.DevTypeBrandName = BrandName;
		devType.Capabilities = DevType_Capabilities.AudioIn | DevType_Capabilities.EventStreamSupported
							   | DevType_Capabilities.PresetsSupport | DevType_Capabilities.Ptz;
		// Only the default port descriptor is listed; the detection descriptor is left to CO-L.
		devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };

		// Unlike the other factories, this one chooses providers from the format of each sub
		// stream rather than fixing them per model.
		devType.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
			var cameraService = new CameraService(conParam, subParams);
			// Address, login and password are passed separately, while the other PTZ models hand
			// over the whole ConnectionParameters object.
			cameraService.PtzController = new CgiPtzController4(conParam.Address, conParam.Login, conParam.Password);

			// The motion provider is set regardless of format or sub stream count.
			cameraService.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(TcpMotionProvider);

			// subParams[0] is read without a length check, so the factory needs at least one sub
			// stream, and an empty array throws IndexOutOfRangeException. A format other than
			// MJPEG or H264 leaves Primary and PrimarySecondary without a provider.
			if (subParams[0].StreamFormat == VideoStreamFormats.MJpeg) {
				cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(JpegFrameProvider);
				cameraService.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(JpegFrameProvider);
			} else if (subParams[0].StreamFormat == VideoStreamFormats.H264) {
				cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(H264FrameProvider5);
				cameraService.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(H264FrameProvider5);
			}

			// The second sub stream is handled the same way. For example, an H264 primary with an
			// MJPEG second stream yields H264FrameProvider5 for Primary and PrimarySecondary, and
			// JpegFrameProvider for ExtraStream and ExtraArchiveStream.
			if (subParams.Length == 2)
			{
				if (subParams[1].StreamFormat == VideoStreamFormats.MJpeg) {
					cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(JpegFrameProvider);
					cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(JpegFrameProvider);
				} else if (subParams[1].StreamFormat == VideoStreamFormats.H264) {
					cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(H264FrameProvider5);
					cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(H264FrameProvider5);
				}
			}
			return cameraService;
		};

		host.RegisterDevType(devType);

		// поток по-умолчанию
		var mediaStreamInfoMJPEG = new MediaStream_RegInfo {
			DeviceTypeGuid = new System.Guid(CoProI20zs20xDeviceTypeId),
			StreamFormat = VideoStreamFormats.MJpeg,
			ConnectionType = NetworkConnectionTypes.Tcp,
		};
		// Neither AudioDirect nor IO is declared, leaving five stream types. Only MJPEG and H264
		// are registered, the two formats the factory handles.
		mediaStreamInfoMJPEG.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
																 | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream
																 | ChannelStreamTypes.MdStream;
		mediaStreamInfoMJPEG.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamInfoMJPEG.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(mediaStreamInfoMJPEG);

		var mediaStreamInfoH264 = new MediaStream_RegInfo {
			DeviceTypeGuid = new System.Guid(CoProI20zs20xDeviceTypeId),
			StreamFormat = VideoStreamFormats.H264,
			ConnectionType = NetworkConnectionTypes.Tcp,
		};
		mediaStreamInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
																| ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream
																| ChannelStreamTypes.MdStream;
		mediaStreamInfoH264.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamInfoH264.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(mediaStreamInfoH264);
	}

	/// <summary>
	/// Регистрация модели устройства CO-L
	/// </summary>
	/// <param name="host">Хост платформы</param>
	private void RegisterCoL(IPluginHost host) {

		// CO-L gets no discovery kit, no PTZ controller and no digital output controller.
		var devType = new DevType_RegInfo {
			DeviceTypeGuid = new Guid(CoLDeviceTypeId)
		};

		devType.DevTypeModelName = deviceTypeModelNames[devType.DeviceTypeGuid];

		devType.DevTypeBrandName = BrandName;
		devType.Capabilities = DevType_Capabilities.AudioIn | DevType_Capabilities.EventStreamSupported
							   | DevType_Capabilities.PresetsSupport;
		// The static detection descriptor appears here and in no other model, alongside the
		// default descriptor.
		devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> {
			NetworkPortCatalog.DefaultPortDescriptor,
			caldabexDetectionPortDescriptor
		};

		devType.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
			var cameraService = new CameraService(conParam, subParams);

			// One provider type serves live video for all four primary and extra stream types.
			cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(StanderLiveStream);
			cameraService.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(StanderLiveStream);
			// MBK_DetectionSubStream is the using alias for Caldabex_6xxx_DetectionSubStream
			// declared at the top of the file.
			cameraService.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(MBK_DetectionSubStream);

			// As in the other factories, the two extra entries depend on exactly two sub streams.
			if (subParams.Length == 2)
			{
				cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(StanderLiveStream);
				cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(StanderLiveStream);
			}
			return cameraService;
		};

		host.RegisterDevType(devType);

		// поток по-умолчанию
		var mediaStreamInfo = new MediaStream_RegInfo {
			DeviceTypeGuid = new System.Guid(CoLDeviceTypeId),
			StreamFormat = VideoStreamFormats.H264,
			ConnectionType = NetworkConnectionTypes.Tcp,
		}
		;
		// Only H264 is registered for CO-L. The extra and device parameter arrays are left as
		// MediaStream_RegInfo creates them, unlike the records that assign two-element arrays.
		mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
															| ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream
															| ChannelStreamTypes.MdStream;

		host.RegisterMediaStreamInfo(mediaStreamInfo);
	}


	/// <summary>
	/// Регистрация модели устройства CO-L PTZ
	/// </summary>
	/// <param name="host">Хост платформы</param>
	private void RegisterCoLPtz(IPluginHost host) {

		var devType = new DevType_RegInfo {
			DeviceTypeGuid = new Guid(CoLPtzDeviceTypeId)
		};

		devType.DevTypeModelName = deviceTypeModelNames[devType.DeviceTypeGuid];

		devType.DevTypeBrandName = BrandName;
		// Declares both PresetsSupport and Ptz, backed by the PTZ controller that the factory
		// sets.
		devType.Capabilities = DevType_Capabilities.AudioIn | DevType_Capabilities.EventStreamSupported |
							   DevType_Capabilities.PresetsSupport | DevType_Capabilities.Ptz;
		devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };


		devType.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
			var cameraService = new CameraService(conParam, subParams);
			// Built from the whole connection parameter set.
			cameraService.PtzController =
				new PtzConfigSource(conParam);

			// Motion comes from the detection sub-stream type imported from the PTZ20_02 detection
			// namespace.
			cameraService.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(PTZ20_02_DetectionSubStream);

			// One provider type covers all four video stream types, with the extra pair added only
			// for two sub streams.
			cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(VideoSubStreamSource);
			cameraService.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(VideoSubStreamSource);

			if (subParams.Length == 2)
			{
				cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(VideoSubStreamSource);
				cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(VideoSubStreamSource);
			}

			return cameraService;
		};

		host.RegisterDevType(devType);

		// поток по-умолчанию
		var mediaStreamInfo = new MediaStream_RegInfo {
			DeviceTypeGuid = new System.Guid(CoLPtzDeviceTypeId),
			StreamFormat = VideoStreamFormats.H264,
			ConnectionType = NetworkConnectionTypes.Tcp,
		}
		;
		// The H264 record declares the same five stream types as CO-L.
		mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
															| ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream
															| ChannelStreamTypes.MdStream;

		host.RegisterMediaStreamInfo(mediaStreamInfo);
		#region MJPEG

		// A second record for the same device type adds MJPEG, limited to the stream types set on
		// the next line.
		var mediaStreamInfoMJPEG = new MediaStream_RegInfo {
			DeviceTypeGuid = new System.Guid(CoLPtzDeviceTypeId),
			StreamFormat = VideoStreamFormats.MJpeg,
			ConnectionType = NetworkConnectionTypes.Tcp,
		}
		;
		// MJPEG is declared only for ExtraStream and MdStream, so CO-L PTZ does not offer MJPEG
		// for a primary stream.
		mediaStreamInfoMJPEG.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream
																 | ChannelStreamTypes.MdStream;

		host.RegisterMediaStreamInfo(mediaStreamInfoMJPEG);
		#endregion

	}

	/// <summary>
	/// Регистрация модели устройства CO-PTZxx
	/// </summary>
	/// <param name="host">Хост платформы</param>
	private void RegisterCoPtzxx(IPluginHost host) {
		var devType = new DevType_RegInfo {
			DeviceTypeGuid = new Guid(CoPtzxxDeviceTypeId),
		};
		devType.DevTypeModelName = deviceTypeModelNames[devType.DeviceTypeGuid];


		devType.DevTypeBrandName = BrandName;
		devType.Capabilities = DevType_Capabilities.AudioIn | DevType_Capabilities.EventStreamSupported
							   | DevType_Capabilities.PresetsSupport | DevType_Capabilities.Ptz;

		// A method group is assigned, so each invocation runs GetPtzxxDiscoveryKit and returns a
		// new kit that shares ptzDomeVerificator.
		devType.GetDiscoveryKit = GetPtzxxDiscoveryKit;

		devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };

		devType.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
			var cameraService = new CameraService(conParam, subParams);
			// The provider table gets no MdStream entry, which matches the stream records below;
			// none of them declare MdStream.
			cameraService.PtzController = new PtzController11(conParam);
			// MotionDetectingStream serves every video stream type this model uses.
			cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(MotionDetectingStream);
			cameraService.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(MotionDetectingStream);

			if (subParams.Length == 2)
			{
				cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(MotionDetectingStream);
				cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(MotionDetectingStream);
			}
			return cameraService;
		};

		host.RegisterDevType(devType);

		// поток по-умолчанию
		var mediaStreamInfoMJPEG = new MediaStream_RegInfo {
			DeviceTypeGuid = new System.Guid(CoPtzxxDeviceTypeId),
			StreamFormat = VideoStreamFormats.MJpeg,
			ConnectionType = NetworkConnectionTypes.Tcp,
		}
		;
		// The same four stream types are declared for each of the three formats. They are the four
		// the factory can fill when two sub streams are given.
		mediaStreamInfoMJPEG.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
																 | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;

		mediaStreamInfoMJPEG.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamInfoMJPEG.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(mediaStreamInfoMJPEG);
		#region H264

		// Otherwise identical to the MJPEG record.
		var mediaStreamInfoH264 = new MediaStream_RegInfo {
			DeviceTypeGuid = new System.Guid(CoPtzxxDeviceTypeId),
			StreamFormat = VideoStreamFormats.H264,
			ConnectionType = NetworkConnectionTypes.Tcp,
		}
		;
		mediaStreamInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
																| ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;

		mediaStreamInfoH264.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamInfoH264.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(mediaStreamInfoH264);
		#endregion

		#region MP4

		// CO-PTZxx ends up with the same three formats as CO and CO-PRO, but without MdStream,
		// AudioDirect or IO.
		var mediaStreamInfoMP4 = new MediaStream_RegInfo {
			DeviceTypeGuid = new System.Guid(CoPtzxxDeviceTypeId),
			StreamFormat = VideoStreamFormats.MP4,
			ConnectionType = NetworkConnectionTypes.Tcp,
		}
		;
		mediaStreamInfoMP4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
															   | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;

		mediaStreamInfoMP4.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		mediaStreamInfoMP4.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

		host.RegisterMediaStreamInfo(mediaStreamInfoMP4);
		#endregion

	}
}
