/*
 * Registers one camera model with the plugin host. The static constructor records the model's GUID
 * and name. Initialize then installs the host's log manager and registers the device type and two
 * stream descriptions. The device type registration hands the host callbacks to call later: one
 * builds a CameraService whose primary stream class depends on the first sub-stream's format, and
 * one applies settings by format. The stream descriptions declare JPEG over HTTP and H264 over
 * RTSP, and each offers only the primary stream.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Basic;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using System.Text.RegularExpressions;
using Basic.Device.Discovery.Verificators.RegularExpression;

public class MacroscopPlugin21 : IPlugin
{
	public static Dictionary<Guid, String> modelNames;

	public const string DeviceTypeGuidText = "361FFC25-8AC2-493c-BB26-45407FA3FB97";

	public const string BrandName = "Y-Cam";

	/// <summary>
	/// Runs once, before the class is first used, so modelNames is already filled and registered
	/// with DeviceTypeRegistry when RegisterDeviceTypes looks a name up by GUID.
	/// </summary>
	static MacroscopPlugin21()
	{
		modelNames = new Dictionary<Guid, String>();

		modelNames.Add(new Guid(DeviceTypeGuidText), "Camera");

		foreach (Guid guid in modelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(guid, modelNames[guid]);
		}
	}

	public Guid Id
	{
		get { return new Guid("3CC74EDE-E561-4f8a-A70A-4DA580D4EBF8"); }
	}

	public String Name
	{
		get { return MacroscopPlugin21.BrandName; }
	}

	public string Vendor
	{
		get { return "Macroscop"; }
	}

	public void Initialize(IPluginHost host)
	{
		// The log manager is set first, before any device type or stream description is
		// registered.
		LogFacade.LogManager = host.GetCamerasLogManager();

		RegisterDeviceTypes(host);
	}

	private void RegisterDeviceTypes(IPluginHost pluginHost)
	{
		var regInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo();

		// Discovery matches names such as "Y-Cam", "ZalraRex" or "y - cam", ignoring case and spaces
		// around the hyphen.
		regInfo.GetDiscoveryKit = () =>
		{
			return new OnvifDiscoveryKit(new Regex("Y\\s*-?\\s*Cam", RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);
		};

		regInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);

		// This indexer throws KeyNotFoundException if the static constructor did not add this
		// GUID.
		regInfo.DevTypeModelName = modelNames[regInfo.DeviceTypeGuid];

		regInfo.DevTypeBrandName = BrandName;

		regInfo.Capabilities = DevType_Capabilities.ForceEnablingOfRebootPowerOffDeviceFunctions;

		regInfo.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		{
			var cameraService = new CameraService(conParam, subParams);

			// Only subParams[0] decides the class, so the array must have at least one element.
			// JPEG maps to the HTTP MJPEG class and H264 to the RTSP class. Any other format
			// leaves the primary entry as CameraService set it.
			if (subParams[0].StreamFormat == VideoStreamFormats.Jpeg)
				cameraService.StreamTypes[ChannelStreamTypes.Primary] = typeof(HttpMjpegSubStream);
			else if(subParams[0].StreamFormat == VideoStreamFormats.H264)
				cameraService.StreamTypes[ChannelStreamTypes.Primary] = typeof(LiveMpeg4SdpSubStream);

			return cameraService;
		};

		regInfo.SetDeviceParameters = (ConnectionParameters conParams, SubStreamParameters subParams) =>
		{
			if(subParams.StreamFormat == VideoStreamFormats.Jpeg)
				HttpMjpegSubStream.SetCameraSettings(conParams, subParams);
			else if (subParams.StreamFormat == VideoStreamFormats.H264)
				LiveMpeg4SdpSubStream.SetCameraSettings(conParams, subParams);

			// Returns true for every format, including formats that neither branch handles.
			return true;
		};

		// The device type is registered before the two stream descriptions that refer to its GUID.
		pluginHost.RegisterDevType(regInfo);

		//Регистрация информации о MJPEG транслируемым Y-Cam.

		var mjpegStreamInfo = new MediaStream_RegInfo();

		mjpegStreamInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);

		mjpegStreamInfo.StreamFormat = VideoStreamFormats.Jpeg;

		mjpegStreamInfo.ConnectionType = NetworkConnectionTypes.Http;

		mjpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
		mjpegStreamInfo.Capabilities.SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
		mjpegStreamInfo.Capabilities.SupportedDeviceParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];

		pluginHost.RegisterMediaStreamInfo(mjpegStreamInfo);

		//Регистрация информации о H264 mono транслируемым Y-Cam.

		var h264StreamInfo = new MediaStream_RegInfo();

		h264StreamInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);

		h264StreamInfo.StreamFormat = VideoStreamFormats.H264;

		h264StreamInfo.ConnectionType = NetworkConnectionTypes.RTSP;

		h264StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
		h264StreamInfo.Capabilities.SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
		h264StreamInfo.Capabilities.SupportedDeviceParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];

		pluginHost.RegisterMediaStreamInfo(h264StreamInfo);
	}
}
