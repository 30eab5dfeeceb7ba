/*
 * Registers four camera device types with the plugin host, along with the video formats each type
 * accepts. The static constructor fills ModelNames and records each model GUID in
 * DeviceTypeRegistry once, before any instance exists. Initialize then calls the four Register
 * methods. Each Register method builds a DevType_RegInfo and registers it, then registers one
 * MediaStream_RegInfo per supported format under the same GUID. Each DevType_RegInfo carries three
 * delegates: one that builds a discovery kit, one that builds a CameraService mapping each stream
 * type to a provider class chosen by the configured formats, and, for three of the four types, one
 * that pushes settings to the device.
 */
using System;
using Gardalor.IpDevices.Registration;
public class MacroscopPlugin42 : Gardalor.IPlugin
{
	/// <summary>
	/// Each GUID constant is parsed once in the static constructor as a ModelNames key and again in
	/// every registration for its model. The same constant text therefore yields equal Guid values
	/// and the dictionary lookups succeed.
	/// </summary>
	public const string AModelGuid = "819B3EC2-3B4B-4AF7-9984-D6E02099F492";
	public const string GModelGuid = "6FA70BA2-7BD7-432E-A627-288ECE51797D";
	public const string GModelNvsGuid = "67631506-6EDE-4000-9A8F-8646E79B436D";
	public const string Ldc3050Guid = "3FEE53C7-1E80-489D-825A-21F158460E2A";
	/// <summary>
	/// Serves as the plugin Name and as every DevTypeBrandName. It is also passed as a regex
	/// pattern, always case-insensitive, to every discovery kit, so any regex metacharacters added
	/// to it would change what matches.
	/// </summary>
	public const string BrandName = "CNB";
	/// <summary>
	/// Filled only by the static constructor. Each Register method reads it with the indexer, which
	/// throws KeyNotFoundException if a model GUID was never added.
	/// </summary>
	public static System.Collections.Generic.Dictionary<System.Guid, string> ModelNames;
	
	/// <summary>
	/// Registers the type whose discovery uses an instance-built kit rather than OnvifDiscoveryKit.
	/// It installs no SetDeviceParameters delegate, and its camera service maps stream types
	/// without looking at the stream formats.
	/// </summary>
	void RegisterLdc3050 (Gardalor.IPluginHost host)
	{															
		Gardalor.IpDevices.Registration.DevType_RegInfo devType = new Gardalor.IpDevices.Registration.DevType_RegInfo {
			DeviceTypeGuid = new Guid (Ldc3050Guid),
			GetDiscoveryKit = CreateLdc3050DiscoveryKit
		};
		devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;
		// This type alone gets DualMediaStream. The other three types get MultiStream.
		devType.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities.DualMediaStream | Gardalor.IpDevices.Registration.DevType_Capabilities.HasNormalJpgStream | Gardalor.IpDevices.Registration.DevType_Capabilities.EventStreamSupported);
		devType.ExternalNetworkPortDescriptors = new System.Collections.Generic.List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> {
			NetworkPortCatalog.DefaultPortDescriptor
		};
		// Every mapped stream type gets DetectionRtspProvider whatever the format, which is why
		// both format registrations below list identical stream types. subParams must not be null,
		// since its Length is read.
		devType.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams) {
			CameraService service = new CameraService (conParam, subParams);
			service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(DetectionRtspProvider);
			service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(DetectionRtspProvider);
			service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(DetectionRtspProvider);
			// The test is exact equality. With one substream, or with three or more, the extra and
			// extra-archive types get no provider.
			if (subParams.Length == 2) {
				service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(DetectionRtspProvider);
				service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(DetectionRtspProvider);
			}
			return service;
		};
		// The device type is registered before its media stream infos, which refer back to it
		// through DeviceTypeGuid.
		host.RegisterDevType (devType);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mjpegStream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo {
			DeviceTypeGuid = new Guid (Ldc3050Guid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.Mjpeg,
			ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Unicast,
		};
		// The MJPEG and H.264 registrations list the same five stream types because the camera
		// service above does not branch on format.
		mjpegStream.Capabilities.SupportedStreamTypes = (
			Gardalor.IpDevices.ChannelStreamTypes.Primary |
			Gardalor.IpDevices.ChannelStreamTypes.ExtraStream |
			Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary |
			Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream |
			Gardalor.IpDevices.ChannelStreamTypes.MdStream);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mjpegInfo = mjpegStream;
		host.RegisterMediaStreamInfo (mjpegInfo);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo h264Stream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo {
			DeviceTypeGuid = new Guid (Ldc3050Guid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
			ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Unicast,
		};
		h264Stream.Capabilities.SupportedStreamTypes = (
			Gardalor.IpDevices.ChannelStreamTypes.Primary |
			Gardalor.IpDevices.ChannelStreamTypes.ExtraStream |
			Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary |
			Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream |
			Gardalor.IpDevices.ChannelStreamTypes.MdStream);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo h264Info = h264Stream;
		host.RegisterMediaStreamInfo (h264Info);
	}
	
	/// <summary>
	/// Registers a type whose main stream is mapped only for H.264. MJPEG is accepted here only in
	/// the extra/IO slots, matching its stream registration.
	/// </summary>
	void RegisterAModel (Gardalor.IPluginHost host)
	{
		Gardalor.IpDevices.Registration.DevType_RegInfo devType = new Gardalor.IpDevices.Registration.DevType_RegInfo();
		devType.GetDiscoveryKit = delegate {
			// The first regex matches the brand and the second matches the model, both ignoring
			// case. In the model pattern, \w matches one word character and each \w? matches zero
			// or one, so IVC5050 matches with up to two suffix characters appended. I[DV]P5030
			// accepts either D or V in the second position.
			return new OnvifDiscoveryKit(new System.Text.RegularExpressions.Regex(BrandName, System.Text.RegularExpressions.RegexOptions.IgnoreCase), new System.Text.RegularExpressions.Regex(@"((IG\w2050F)|(IDC4050\w?\w?)|(IXC2050IR)|(IVC5050\w?\w?)|(I[DV]P5030\w?\w?)|(IXP3055VR))", System.Text.RegularExpressions.RegexOptions.IgnoreCase), null, Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.None);
		};
		devType.DeviceTypeGuid = new Guid (AModelGuid);
		devType.DevTypeModelName = ModelNames [devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;
		devType.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities.HasNormalJpgStream | Gardalor.IpDevices.Registration.DevType_Capabilities.EventStreamSupported | Gardalor.IpDevices.Registration.DevType_Capabilities.MultiStream);
		devType.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams) {
			CameraService service = new CameraService (conParam, subParams);
			// Digital outputs are controlled through the connection parameters, independently of
			// which stream formats are chosen.
			service.DigitalOutputs = new AlarmOutputController4 (conParam);
			service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.IO] = typeof(EventSubStream);
			// subParams[0] is read unconditionally, so an empty array throws
			// IndexOutOfRangeException. When the main format is not H.264, this delegate maps no
			// Primary or PrimarySecondary provider.
			if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264) //h264 main
			{
				service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(RtspCameraProvider);
				service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(RtspCameraProvider);
			}
			// The sub stream picks its provider by format: MJPEG goes to SubStreamRtspProvider and
			// H.264 goes to RtspCameraProvider. Any other format leaves the extra types unmapped.
			if (subParams.Length == 2) {
				if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.Mjpeg) //mjpeg sub
				{
					service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(SubStreamRtspProvider);
					service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(SubStreamRtspProvider);
				} else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H264) { //h264 sub
					service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(RtspCameraProvider);
					service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspCameraProvider);
				}
			}
			return service;
		};
		// Dispatches on a single substream's format to the static settings method of the provider
		// class that handles that format. The pairing matches the camera service: MJPEG uses
		// SubStreamRtspProvider and H.264 uses RtspCameraProvider.
		devType.SetDeviceParameters = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) {
			if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.Mjpeg) {
				SubStreamRtspProvider.SetCameraSettings (conParams, subParams);
			} else if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264) {
				RtspCameraProvider.SetCameraSettings (conParams, subParams);
			}
			// Returns true for every input, including formats that matched no branch and so
			// changed nothing.
			return true;
		};
		host.RegisterDevType (devType);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mjpegInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		mjpegInfo.DeviceTypeGuid = new Guid (AModelGuid);
		mjpegInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.Mjpeg;
		mjpegInfo.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Unicast;
		// MJPEG omits Primary and PrimarySecondary, consistent with the camera service mapping
		// MJPEG only in the sub stream slot.
		mjpegInfo.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream | Gardalor.IpDevices.ChannelStreamTypes.IO | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream);
		// new DeviceParameters[2] yields two entries, both default(DeviceParameters).
		mjpegInfo.Capabilities.SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
		mjpegInfo.Capabilities.SupportedDeviceParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
		host.RegisterMediaStreamInfo (mjpegInfo);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo h264Stream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo {
			DeviceTypeGuid = new Guid (AModelGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
			ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Unicast,
		};
		h264Stream.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary | Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream | Gardalor.IpDevices.ChannelStreamTypes.IO | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream);
		h264Stream.Capabilities.SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
		// Sound is listed only in the first entry and only for H.264; the second entry stays
		// default.
		h264Stream.Capabilities.SupportedDeviceParameters = new Gardalor.IpDevices.Registration.DeviceParameters[]{Gardalor.IpDevices.Registration.DeviceParameters.Sound, default(Gardalor.IpDevices.Registration.DeviceParameters)};
		Gardalor.IpDevices.Registration.MediaStream_RegInfo h264Info = h264Stream;
		host.RegisterMediaStreamInfo (h264Info);
	}

	/// <summary>
	/// Registers a type whose main stream can be H.264, MJPEG or MPEG-4. MJPEG is the only format
	/// mapped for the sub stream, and motion detection and event streams are mapped regardless of
	/// format.
	/// </summary>
	void RegisterGModel (Gardalor.IPluginHost host)
	{
		Gardalor.IpDevices.Registration.DevType_RegInfo devType = new Gardalor.IpDevices.Registration.DevType_RegInfo();
		devType.GetDiscoveryKit = delegate {
			return new OnvifDiscoveryKit(new System.Text.RegularExpressions.Regex(BrandName, System.Text.RegularExpressions.RegexOptions.IgnoreCase), new System.Text.RegularExpressions.Regex(@"\s*((IG\w10\d\d)|(I\wP40\d\d)|(I\wP4000\w\w))", System.Text.RegularExpressions.RegexOptions.IgnoreCase), null, Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.None);
		};
		devType.DeviceTypeGuid = new Guid (GModelGuid);
		devType.DevTypeModelName = ModelNames [devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;
		devType.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities.HasNormalJpgStream | Gardalor.IpDevices.Registration.DevType_Capabilities.EventStreamSupported | Gardalor.IpDevices.Registration.DevType_Capabilities.MultiStream);
		
		devType.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams) {
			
			CameraService service = new CameraService (conParam, subParams);
			service.DigitalOutputs = new AlarmOutputController4 (conParam);
			// MdStream and Event both use MotionDetectionSubStream before any format check, so
			// they are mapped even when no format branch below matches.
			service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(MotionDetectionSubStream);
			service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.Event] = typeof(MotionDetectionSubStream); //jpeg meta
			// Main format decides the provider: H.264 maps to RtspCameraProvider, MJPEG to
			// MjpegCameraStream6 and MPEG-4 to Mpeg4CameraStream2. For example, subParams =
			// [MPEG-4, MJPEG] maps Primary to Mpeg4CameraStream2 and ExtraStream to
			// MjpegCameraStream6.
			if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264) //h264 main
			{
				service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(RtspCameraProvider);
				service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(RtspCameraProvider);
			} else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.Mjpeg) //mjpeg main
			{
				service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(MjpegCameraStream6);
				service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(MjpegCameraStream6);
			} else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.Mpeg4) {
				service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(Mpeg4CameraStream2);
				service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(Mpeg4CameraStream2);
			}
			// A second substream is mapped only when it is MJPEG. An H.264 or MPEG-4 sub leaves
			// ExtraStream and ExtraArchiveStream without a provider.
			if (subParams.Length == 2) {
				if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.Mjpeg) //mjpeg sub
				{
					service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(MjpegCameraStream6);
					service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(MjpegCameraStream6);
				}

			}
			return service;
		};
		// Same format-to-provider pairing as the main-stream branches above. Like the A-model
		// delegate, it returns true whether or not a branch ran.
		devType.SetDeviceParameters = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) {
			if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.Mjpeg) {
				MjpegCameraStream6.SetCameraSettings (conParams, subParams);
			} else if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264) {
				RtspCameraProvider.SetCameraSettings (conParams, subParams);
			} else if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.Mpeg4) {
				Mpeg4CameraStream2.SetCameraSettings (conParams, subParams);
			}
			return true;
		};
		host.RegisterDevType (devType);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mjpegInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		mjpegInfo.DeviceTypeGuid = new Guid (GModelGuid);
		mjpegInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.Mjpeg;
		mjpegInfo.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Unicast;
		// Only the MJPEG registration includes ExtraStream and ExtraArchiveStream. The MPEG-4 and
		// H.264 registrations below omit them, matching the camera service, which maps the sub
		// stream only for MJPEG.
		mjpegInfo.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream | Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary | Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream | Gardalor.IpDevices.ChannelStreamTypes.MdStream | Gardalor.IpDevices.ChannelStreamTypes.Event);
		mjpegInfo.Capabilities.SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
		// CodecParameters fills both entries here. The MPEG-4 and H.264 registrations set only the
		// first entry and leave the second at default.
		mjpegInfo.Capabilities.SupportedDeviceParameters = new Gardalor.IpDevices.Registration.DeviceParameters[]{Gardalor.IpDevices.Registration.DeviceParameters.CodecParameters, Gardalor.IpDevices.Registration.DeviceParameters.CodecParameters};
		host.RegisterMediaStreamInfo (mjpegInfo);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mpeg4Stream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo {
			DeviceTypeGuid = new Guid (GModelGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.Mpeg4,
			ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Unicast,
		};
		mpeg4Stream.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.MdStream | Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary | Gardalor.IpDevices.ChannelStreamTypes.Event | Gardalor.IpDevices.ChannelStreamTypes.Primary);
		mpeg4Stream.Capabilities.SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
		mpeg4Stream.Capabilities.SupportedDeviceParameters = new Gardalor.IpDevices.Registration.DeviceParameters[]{Gardalor.IpDevices.Registration.DeviceParameters.CodecParameters, default(Gardalor.IpDevices.Registration.DeviceParameters)};
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mpeg4Info = mpeg4Stream;
		host.RegisterMediaStreamInfo (mpeg4Info);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo h264Stream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo {
			DeviceTypeGuid = new Guid (GModelGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
			ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Unicast,
		};
		h264Stream.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.MdStream | Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary | Gardalor.IpDevices.ChannelStreamTypes.Event | Gardalor.IpDevices.ChannelStreamTypes.Primary);
		h264Stream.Capabilities.SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
		h264Stream.Capabilities.SupportedDeviceParameters = new Gardalor.IpDevices.Registration.DeviceParameters[]{Gardalor.IpDevices.Registration.DeviceParameters.CodecParameters, default(Gardalor.IpDevices.Registration.DeviceParameters)};
		Gardalor.IpDevices.Registration.MediaStream_RegInfo h264Info = h264Stream;
		host.RegisterMediaStreamInfo (h264Info);
	}


	/// <summary>
	/// Mirrors RegisterGModel in its stream mapping and format registrations. It adds a PTZ
	/// controller and the multiple-channels capability, and pushes settings through the
	/// SetNVSSettings methods instead of SetCameraSettings.
	/// </summary>
	void RegisterGModelNvs (Gardalor.IPluginHost host)
	{
		Gardalor.IpDevices.Registration.DevType_RegInfo devType = new Gardalor.IpDevices.Registration.DevType_RegInfo();
		devType.GetDiscoveryKit = delegate {
			// IB\d\d\d\d requires IB followed by exactly four digits, case-insensitive.
			return new OnvifDiscoveryKit(new System.Text.RegularExpressions.Regex(BrandName, System.Text.RegularExpressions.RegexOptions.IgnoreCase), new System.Text.RegularExpressions.Regex(@"((INS2000)|(IB\d\d\d\d))", System.Text.RegularExpressions.RegexOptions.IgnoreCase), null, Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.None);
		};
		devType.DeviceTypeGuid = new Guid (GModelNvsGuid);
		devType.DevTypeModelName = ModelNames [devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;
		// DevType_DoHaveMultipleChannels is set only for this type.
		devType.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities.HasNormalJpgStream | Gardalor.IpDevices.Registration.DevType_Capabilities.EventStreamSupported | Gardalor.IpDevices.Registration.DevType_Capabilities.DevType_DoHaveMultipleChannels | Gardalor.IpDevices.Registration.DevType_Capabilities.MultiStream);
		
		devType.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams) {
			
			CameraService service = new CameraService (conParam, subParams);
			// The PTZ controller receives address and credentials as separate values taken from
			// the connection parameters, while the output controller receives the whole parameter
			// object.
			service.PtzController = new PtzController14 (conParam.Address, conParam.Login, conParam.Password);
			service.DigitalOutputs = new AlarmOutputController4 (conParam);
			service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(MotionDetectionSubStream);
			service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.Event] = typeof(MotionDetectionSubStream); //jpeg meta
			if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264) //h264 main
			{
				service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(RtspCameraProvider);
				service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(RtspCameraProvider);
			} else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.Mjpeg) //mjpeg main
			{
				service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(MjpegCameraStream6);
				service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(MjpegCameraStream6);
			} else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.Mpeg4) {
				service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(Mpeg4CameraStream2);
				service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(Mpeg4CameraStream2);
			}
			if (subParams.Length == 2) {
				if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.Mjpeg) //mjpeg sub
				{
					service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(MjpegCameraStream6);
					service.StreamProviderTypes [Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(MjpegCameraStream6);
				}

			}
			return service;
		};
		// Same format dispatch as the G model, but each provider class is called through its
		// NVS-specific settings method. Returns true for every input.
		devType.SetDeviceParameters = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) {
			if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.Mjpeg) {
				MjpegCameraStream6.SetNVSSettings (conParams, subParams);
			} else if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264) {
				RtspCameraProvider.SetNVSSettings (conParams, subParams);
			} else if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.Mpeg4) {
				Mpeg4CameraStream2.SetNVSSettings (conParams, subParams);
			}
			return true;
		};
		host.RegisterDevType (devType);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mjpegInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		mjpegInfo.DeviceTypeGuid = new Guid (GModelNvsGuid);
		mjpegInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.Mjpeg;
		mjpegInfo.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Unicast;
		mjpegInfo.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream | Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary | Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream | Gardalor.IpDevices.ChannelStreamTypes.MdStream | Gardalor.IpDevices.ChannelStreamTypes.Event);
		mjpegInfo.Capabilities.SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
		mjpegInfo.Capabilities.SupportedDeviceParameters = new Gardalor.IpDevices.Registration.DeviceParameters[]{Gardalor.IpDevices.Registration.DeviceParameters.CodecParameters, Gardalor.IpDevices.Registration.DeviceParameters.CodecParameters};
		host.RegisterMediaStreamInfo (mjpegInfo);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mpeg4Stream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo {
			DeviceTypeGuid = new Guid (GModelNvsGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.Mpeg4,
			ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Unicast,
		};
		mpeg4Stream.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.MdStream | Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary | Gardalor.IpDevices.ChannelStreamTypes.Event | Gardalor.IpDevices.ChannelStreamTypes.Primary);
		mpeg4Stream.Capabilities.SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
		mpeg4Stream.Capabilities.SupportedDeviceParameters = new Gardalor.IpDevices.Registration.DeviceParameters[]{Gardalor.IpDevices.Registration.DeviceParameters.CodecParameters, default(Gardalor.IpDevices.Registration.DeviceParameters)};
		Gardalor.IpDevices.Registration.MediaStream_RegInfo mpeg4Info = mpeg4Stream;
		host.RegisterMediaStreamInfo (mpeg4Info);
		Gardalor.IpDevices.Registration.MediaStream_RegInfo h264Stream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo {
			DeviceTypeGuid = new Guid (GModelNvsGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
			ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Unicast,
		};
		h264Stream.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.MdStream | Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary | Gardalor.IpDevices.ChannelStreamTypes.Event | Gardalor.IpDevices.ChannelStreamTypes.Primary);
		h264Stream.Capabilities.SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
		h264Stream.Capabilities.SupportedDeviceParameters = new Gardalor.IpDevices.Registration.DeviceParameters[]{Gardalor.IpDevices.Registration.DeviceParameters.CodecParameters, default(Gardalor.IpDevices.Registration.DeviceParameters)};
		Gardalor.IpDevices.Registration.MediaStream_RegInfo h264Info = h264Stream;
		host.RegisterMediaStreamInfo (h264Info);
	}
	
	/// <summary>
	/// Runs once, before the first instance is created or any static member is accessed. ModelNames
	/// is therefore populated before Initialize runs any Register method.
	/// </summary>
	static MacroscopPlugin42 ()
	{
		ModelNames = new System.Collections.Generic.Dictionary<Guid, string> ();
	
		// Dictionary.Add throws ArgumentException on a duplicate key, so two constants parsing to
		// the same Guid would make the type fail to initialize.
		ModelNames.Add (new Guid (AModelGuid), "A-Model");
		ModelNames.Add (new Guid (GModelGuid), "G-Model");
		ModelNames.Add (new Guid (GModelNvsGuid), "G-Model-NVS");
		ModelNames.Add (new Guid (Ldc3050Guid), "LDC3050");
		// Each model name is registered globally under its GUID. This happens here rather than in
		// Initialize, so it is not repeated for every plugin instance.
		foreach (Guid dId in ModelNames.Keys) {
			DeviceTypeRegistry.RegisterModel (dId, ModelNames [dId]);
		}
	}
	
	/// <summary>
	/// Parses the same literal on every get, so callers receive equal Guid values even though each
	/// call creates a new one.
	/// </summary>
	public Guid Id {
		get {
			return new Guid ("{746B040A-9605-4C40-BD63-BC4447CFC7E3}");
		}
	}

	/// <summary>
	/// Returns the brand constant, so the plugin name and every device type's brand name stay
	/// identical.
	/// </summary>
	public string Name {
		get {
			return BrandName;
		}
	}

	/// <summary>
	/// Returns a fixed vendor string, separate from the brand name.
	/// </summary>
	public string Vendor {
		get {
			return "Macroscop";
		}
	}
	
	/// <summary>
	/// The log manager is assigned first, so anything logged through LogFacade during registration
	/// uses the host's camera log manager. Device types are then registered in a fixed order.
	/// </summary>
	public void Initialize (Gardalor.IPluginHost host)
	{
		LogFacade.LogManager = host.GetCamerasLogManager ();
		RegisterAModel (host);
		RegisterGModel (host);
		RegisterGModelNvs (host);
		RegisterLdc3050 (host); //CNB_LDC3050
	}

	/// <summary>
	/// Built once per plugin instance and reused by every LDC discovery kit. CultureInvariant keeps
	/// case-insensitive matching independent of the current culture, an option the
	/// OnvifDiscoveryKit regexes above do not set.
	/// </summary>
	readonly System.Text.RegularExpressions.Regex brandRegex = new System.Text.RegularExpressions.Regex (BrandName, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
	/// <summary>
	/// Matches LDC followed by exactly four digits in any case, for example ldc3050. The pattern
	/// has no anchors.
	/// </summary>
	readonly System.Text.RegularExpressions.Regex ldcModelRegex = new System.Text.RegularExpressions.Regex (@"LDC\d{4}", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);

	/// <summary>
	/// Returns a new kit on each call, pairing an ONVIF finder with a verificator that checks the
	/// brand and model regexes using the ModelName flag. The regex objects themselves are shared
	/// across calls.
	/// </summary>
	Gardalor.IpDevices.Discovery.DiscoveryKit CreateLdc3050DiscoveryKit ()
	{
		Gardalor.IpDevices.Discovery.DiscoveryKit discoveryKit = new Gardalor.IpDevices.Discovery.DiscoveryKit ();
		discoveryKit.AddTools (new OnvifDeviceFinder (), new RegexVerificator (brandRegex, ldcModelRegex, Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.ModelName));

		return discoveryKit;
	}
}
