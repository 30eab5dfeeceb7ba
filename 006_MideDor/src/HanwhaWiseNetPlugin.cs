/*
 * Registers one camera model with the host. The static constructor records the model id and name
 * in DeviceTypeRegistry. Initialize hands the host's camera log manager to LogFacade, then
 * registers the device type and its media streams. The device type's delegate builds a
 * CameraService per camera, wiring in the capabilities provider, the PTZ controller,
 * WiseNetStreamSource for the primary and I-frame-only streams, and a detection stream class. The
 * extra and sub I-frame streams are added only when exactly two sub-stream parameter sets are
 * given. Three RTSP stream entries are registered, for JPEG, H.264 and H.265.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.SharedDeviceConnections;
using Gardalor.IpDevices.Util.RtspClient.TimeLimited;
using Gardalor.IpDevices.VideoRecordersAndNVR.NVRs;
using Gardalor.IpDevices.VideoRecordersAndNVR.VideoEncoders;

class HanwhaWiseNetPlugin : IPlugin
{
	private const string _brandName = "Hanwha";

	/// <summary>
	/// This one model id is the DeviceTypeGuid of the device type and of every media stream entry.
	/// </summary>
	private static readonly Guid _idWiseNet = new Guid("C414E4C0-1DA6-49CE-BF16-0EE7D0C84394");

	private static readonly Dictionary<Guid, string> _listIdModel;
	
	#region Static Constructor
	/// <summary>
	/// The runtime runs this once, before the type's first use, so the model is in
	/// DeviceTypeRegistry before Initialize registers anything with the host.
	/// </summary>
	static HanwhaWiseNetPlugin()
	{
		_listIdModel = new Dictionary<Guid, string>();
		_listIdModel.Add(_idWiseNet, "WiseNet");

		foreach (Guid id in _listIdModel.Keys)
			DeviceTypeRegistry.RegisterModel(id, _listIdModel[id]);
	}
	#endregion


	#region Id
	public Guid Id
	{
		// A new Guid is built on each read, but always with the same value, so the plugin id stays
		// stable.
		get { return new Guid("0820E8F3-1F42-42BF-8C13-0D1DA96D859E"); }
	}
	#endregion

	#region Name
	public string Name
	{
		get { return _brandName; }
	}
	#endregion

	#region Description
	public string Description
	{
		get { return string.Empty; }
	}
	#endregion


	#region Initialize
	public void Initialize(IPluginHost host)
	{
		// The log manager is set before any registration.
		LogFacade.LogManager = host.GetCamerasLogManager();

		RegisterWiseNet(host);
	}
	#endregion


	#region RegisterWiseNet
	void RegisterWiseNet(IPluginHost host)
	{
		Guid model = _idWiseNet;

		#region dev type
		DevType_RegInfo devTypeInfo = new DevType_RegInfo()
		{
			DeviceTypeGuid = model,
			DevTypeBrandName = _brandName,
			DevTypeModelName = _listIdModel[model],
		};

		// Repeating a flag in this OR, as DeviceParamsSupport is, leaves the combined value
		// unchanged.
		devTypeInfo.Capabilities = DevType_Capabilities.Ptz | DevType_Capabilities.MultiformatStreamSupport
								 | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.DeviceParamsSupport
								 | DevType_Capabilities.HasNormalJpgStream | DevType_Capabilities.None
								 | DevType_Capabilities.PresetsSupport | DevType_Capabilities.Audio | DevType_Capabilities.OutputSound
								 | DevType_Capabilities.MotionDetection;

		devTypeInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};

		// The host calls this with one camera's connection parameters and its sub-stream parameter
		// sets. The array length decides which stream types get a source class.
		devTypeInfo.GetCameraService =
			delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
					 Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
			{
				CameraService cameraService = new CameraService(conParams, subParams);

				cameraService.CapabilitiesSource = new WiseNetCapabilitiesProvider(conParams);
				cameraService.PtzController = new WiseNetPtzController(conParams);

				cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(WiseNetStreamSource);
				cameraService.StreamClasses[ChannelStreamTypes.MainStreamIframeOnly] = typeof(WiseNetStreamSource);

				cameraService.StreamClasses[ChannelStreamTypes.MdStream] = typeof(MideDor.DevCon.Hanwha.Models.WiseNet.Detection.Hanwha_WiseNet_DetectionSubStream);

				// With any count other than two, only the primary, main I-frame and detection
				// streams have classes.
				if (subParams.Length == 2)
				{
					cameraService.StreamClasses[ChannelStreamTypes.ExtraStream]	= typeof(WiseNetStreamSource);
					cameraService.StreamClasses[ChannelStreamTypes.SubStreamIframeOnly] = typeof(WiseNetStreamSource);
				}

				return cameraService;
			};

		host.RegisterDevType(devTypeInfo);
		#endregion
		#region MediaStreams
		// The three entries below are identical except for StreamFormat.
		var info = new MediaStream_RegInfo()
		{
			DeviceTypeGuid = model,
			
			StreamFormat = VideoStreamFormats.Jpeg,
			ConnectionType = NetworkConnectionTypes.Rtsp,

			Capabilities =
			{
				SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
									 | ChannelStreamTypes.MainStreamIframeOnly | ChannelStreamTypes.SubStreamIframeOnly
									 | ChannelStreamTypes.MdStream,
				SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.Mode, DeviceParameters.Mode }
			}
		};

		host.RegisterMediaStreamInfo(info);

		info = new MediaStream_RegInfo()
		{
			DeviceTypeGuid = model,

			StreamFormat = VideoStreamFormats.H264,
			ConnectionType = NetworkConnectionTypes.Rtsp,

			Capabilities =
			{
				SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
									 | ChannelStreamTypes.MainStreamIframeOnly | ChannelStreamTypes.SubStreamIframeOnly
									 | ChannelStreamTypes.MdStream,
				SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.Mode, DeviceParameters.Mode }
			}
		};

		host.RegisterMediaStreamInfo(info);

		
		info = new MediaStream_RegInfo()
		{
			DeviceTypeGuid = model,

			StreamFormat = VideoStreamFormats.H265,
			ConnectionType = NetworkConnectionTypes.Rtsp,

			Capabilities =
			{
				SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
									 | ChannelStreamTypes.MainStreamIframeOnly | ChannelStreamTypes.SubStreamIframeOnly
									 | ChannelStreamTypes.MdStream,
				SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.Mode, DeviceParameters.Mode }
			}
		};

		// Unlike the JPEG and H.264 entries, the H.265 entry goes through
		// MediaStreamRegistrar.RegisterIfKnownFormat rather than straight to the host.
		MediaStreamRegistrar.RegisterIfKnownFormat(host, info);
		#endregion
	}
	#endregion
}
