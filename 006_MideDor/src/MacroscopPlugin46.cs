/*
 * Registers one camera device type with the plugin host. A static constructor records the type's
 * GUID and model name in the shared registry. Initialize then hands the host's log manager to
 * LogFacade and calls Init, which registers discovery, a camera-service factory, a parameter
 * setter and three stream-format descriptions, all keyed by the same device-type GUID. The factory
 * picks frame-provider classes per stream slot from the configured stream formats, so it has to
 * stay in step with the slots declared as supported in the MediaStream_RegInfo entries.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;

public class MacroscopPlugin46 : IPlugin
{
	public const string DeviceTypeGuidString = "588899BB-FD10-4859-8740-A3C2E7A19B8B";
	public const string BrandRegEx = "Compro";
	/// <summary>
	/// Filled once in the static constructor. Init looks the model name up by GUID, so any GUID
	/// used there must be a key here or the lookup throws KeyNotFoundException.
	/// </summary>
	public static Dictionary<Guid, string> ModelNames;
	
	static MacroscopPlugin46()
	{
		ModelNames = new Dictionary<Guid, string>
			{
				{new Guid(DeviceTypeGuidString), "IP-xx(W), 5xx(W,P)"}
			};
		// Runs once per process, because a static constructor runs only once, so each model is
		// registered a single time.
		foreach(Guid id in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(id, ModelNames[id]);
		}
	}

	private void Init(IPluginHost host)
	{
		var regFull = new DevType_RegInfo();
		// The kit is built on each call. BrandRegEx serves both as the displayed brand name and as
		// the case-insensitive pattern handed to the discovery kit, so editing it changes both.
		regFull.GetDiscoveryKit = () =>
		                      	{
		                      		var re = new Regex(BrandRegEx, RegexOptions.IgnoreCase);
		                      		return new OnvifDiscoveryKit(re, null, null,
		                      		                                                             RegexVerificationFlags.None);
		                      	};
		regFull.DeviceTypeGuid = new Guid(DeviceTypeGuidString);
		regFull.DevTypeModelName = ModelNames[regFull.DeviceTypeGuid];
		regFull.DevTypeBrandName = BrandRegEx;
		regFull.Capabilities = DevType_Capabilities.MJPEG | DevType_Capabilities.HasMediaStreams | DevType_Capabilities.ExtendedParameters |
		                       DevType_Capabilities.DeviceParamsSupport;
		// Builds one camera service per connection. The PTZ and relay controllers get the same
		// address and credentials, the motion and IO slots get fixed event streams, and the video
		// slots are filled from the configured formats.
		regFull.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		                           	{
		                           		var nack = new CameraService(conParam, subParams);

		                           		nack.PtzController = new PtzController9(conParam.Address,
		                           		                             conParam.Login,
		                           		                             conParam.Password);
		                           		
		                           		nack.DigitalOutputsController = new DigitalOutputController3(conParam);

		                           		nack.StreamClasses[ChannelStreamTypes.MdStream] =
		                           			typeof(EventImageStream);
		                           		nack.StreamClasses[ChannelStreamTypes.IO] =
		                           			typeof(EventViewerStream);

		                           		// Доступ к видеоресурсу основного потока.
		                           		if(subParams[0].StreamFormat == VideoStreamFormats.Mpeg4)
		                           		{
		                           			// subParams must hold at least one entry, or this
		                           			// indexing throws. Mpeg4 and H264 use one class for
		                           			// both the live and archive slots. Any other primary
		                           			// format, such as MJPEG, leaves both slots unset,
		                           			// which matches the MJPEG registration below that
		                           			// lists neither Primary nor MainArchiveStream.
		                           			nack.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspPortProbeCameraC);
		                           			nack.StreamClasses[ChannelStreamTypes.MainArchiveStream] = typeof(RtspPortProbeCameraC);
		                           		}
		                           		else if(subParams[0].StreamFormat == VideoStreamFormats.H264)
		                           		{
		                           			nack.StreamClasses[ChannelStreamTypes.Primary] = typeof(H267);
		                           			nack.StreamClasses[ChannelStreamTypes.MainArchiveStream] = typeof(H267);
		                           		}
		                           		// Доступ к видеоресурсу дополнительного потока (если есть).
		                           		if(subParams.Length == 2)
		                           		{
		                           			// Extra slots are filled only when exactly two
		                           			// sub-streams are given. With one entry, or with three
		                           			// or more, ExtraStream and Extra2Stream stay unset.
		                           			// Both extra slots always get the same class.
		                           			if(subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
		                           			{
		                           				nack.StreamClasses[ChannelStreamTypes.ExtraStream] =
		                           					typeof(RtspPortProbeCameraB);
		                           				nack.StreamClasses[ChannelStreamTypes.Extra2Stream] =
		                           					typeof(RtspPortProbeCameraB);
		                           			}
		                           			else if(subParams[1].StreamFormat == VideoStreamFormats.Mpeg4)
		                           			{
		                           				nack.StreamClasses[ChannelStreamTypes.ExtraStream] =
		                           					typeof(RtspPortProbeCameraC);
		                           				nack.StreamClasses[ChannelStreamTypes.Extra2Stream] =
		                           					typeof(RtspPortProbeCameraC);
		                           			}
		                           			else if(subParams[1].StreamFormat == VideoStreamFormats.H264)
		                           			{
		                           				nack.StreamClasses[ChannelStreamTypes.ExtraStream] =
		                           					typeof(H267);
		                           				nack.StreamClasses[ChannelStreamTypes.Extra2Stream] =
		                           					typeof(H267);
		                           			}
		                           		}
		                           		return nack;
		                           	};
		// Only Mpeg4 and H264 push settings to the camera. For MJPEG nothing is sent, and the
		// result is true in every case.
		regFull.SetDeviceParameters = (ConnectionParameters conParams, SubStreamParameters subParams) =>
		                              	{
		                              		if(subParams.StreamFormat == VideoStreamFormats.Mpeg4)
		                              		{
		                              			RtspPortProbeCameraC.SetCameraSettings(conParams, subParams);
		                              		}
		                              		else if(subParams.StreamFormat == VideoStreamFormats.H264)
		                              		{
		                              			H267.SetCameraSettings(conParams, subParams);
		                              		}

		                              		return true;
		                              	};
		host.RegisterDevType(regFull);

		// MJPEG is accepted only in the extra, motion and IO slots, never in Primary or
		// MainArchiveStream.
		var reg = new MediaStream_RegInfo();
		reg.DeviceTypeGuid = new Guid(DeviceTypeGuidString);
		reg.StreamFormat = VideoStreamFormats.MJPEG;
		reg.ConnectionType = NetworkConnectionTypes.Rtsp;
		reg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		reg.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		reg.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(reg);

		var reg2 = new MediaStream_RegInfo();
		reg2.DeviceTypeGuid = new Guid(DeviceTypeGuidString);
		// Mpeg4 and H264 (next block) declare identical capabilities, covering all six slots that
		// the factory can fill.
		reg2.StreamFormat = VideoStreamFormats.Mpeg4;
		reg2.ConnectionType = NetworkConnectionTypes.Rtsp;
		reg2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		reg2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		reg2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(reg2);

		var reg3 = new MediaStream_RegInfo();
		reg3.DeviceTypeGuid = new Guid(DeviceTypeGuidString);
		reg3.StreamFormat = VideoStreamFormats.H264;
		reg3.ConnectionType = NetworkConnectionTypes.Rtsp;
		reg3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
		reg3.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		reg3.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(reg3);
	}

	#region IPlugin Members

	public Guid Id
	{
		// A new Guid is parsed on each get, but its value never changes, so the host always sees
		// the same plugin id.
		get { return new Guid("5F5B982A-2948-4C2F-9B49-53024A1E137C"); }
	}

	public string Name
	{
		get { return BrandRegEx; }
	}

	public string Vendor
	{
		get { return "Macroscop"; }
	}

	public void Initialize(IPluginHost host)
	{
		// LogFacade gets the host's camera log manager before any registration in Init runs.
		LogFacade.LogManager = host.GetCamerasLogManager();
		Init(host);
	}

	#endregion
}
