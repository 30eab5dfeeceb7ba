/*
 * Registers one camera model with the host and chooses the stream class for each configured stream
 * by its format. The static constructor adds the model name to ModelNames and to the device type
 * registry, once, on first use of the type. Initialize then sets the log manager and registers the
 * device type with its service factory, its parameter setter, and two media stream descriptions,
 * one for MJPEG and one for H.264.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.Frames;
using Basic;
using Basic.Diagnostics;
using Basic.Utils.Memory;
using Basic.Utils.Network;
using Basic.Utils.Time;

public class RombPlugin: IPlugin
{
	public const string DeviceGuidString = "D9E37DD2-C965-4DB3-B7A4-A3E45FD27BE5";
	public const string PluginName = "Romb";

	public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();
	static RombPlugin()
	{
		ModelNames.Add(new Guid(DeviceGuidString), "0712");

        foreach (var key in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
        }
	}
	public Guid Id
	{
		get
		{
			// A new Guid is built on each read, but always with the same value.
			return new Guid("3EB06399-01C7-4596-B3BB-47ECC339F889");
		}
	}
	public string Name
	{
		get
		{
			return PluginName;
		}
	}
	public string Vendor
	{
		get
		{
			return "Macroscop";
		}
	}
	public void Initialize(IPluginHost host)
	{
		LogFacade.LogManager = host.GetCamerasLogManager();

		RegisterMacroscop0712Plugin(host);
	}
	private void RegisterMacroscop0712Plugin(IPluginHost host)
	{
		DevType_RegInfo devTypeInfo = new DevType_RegInfo();
		devTypeInfo.DeviceTypeGuid = new Guid(DeviceGuidString);
		// The lookup relies on the static constructor having added this GUID; a missing key would
		// throw.
		devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
		devTypeInfo.DevTypeBrandName = PluginName;

        devTypeInfo.Capabilities = (DevType_Capabilities)5;

		// The first sub-stream decides the primary class; an empty array throws on subParams[0],
		// and a format other than MJPEG or H.264 leaves the primary slot unset.
		devTypeInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService cam = new CameraService(conParam, subParams);
				
		    if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
		    {
		        cam.StreamClasses[ChannelStreamTypes.Primary] = typeof(MjpegStream4);
		    }
		    else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
		    {
		        cam.StreamClasses[ChannelStreamTypes.Primary] = typeof(CameraFrameProvider);
		    }
		    // An extra stream class is assigned only when exactly two sub-streams are given; with
		    // three or more, none is assigned.
		    if (subParams.Length == 2)
		    {
		        if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
		        {
		            cam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegStream4);
		        }
		        else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
		        {
		            cam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(CameraFrameProvider);
		        }
		    }
			return cam;
		};
		
		devTypeInfo.SetDeviceParameters = delegate(ConnectionParameters conParams, SubStreamParameters subParams)
		{
			if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
			{
			    MjpegStream4.SetCameraSettings(conParams, subParams);
			}
		    else if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
		    {
				CameraFrameProvider.SetCameraSettings(conParams, subParams);
		    }	
			// Returns true whatever the format, including formats with no settings call.
			return true;
		};
		host.RegisterDevType(devTypeInfo);
		
		// Both stream descriptions use TCP and allow primary and extra streams; their parameter
		// arrays have two elements left at default values.
		MediaStream_RegInfo checkQ = new MediaStream_RegInfo();
		checkQ.DeviceTypeGuid = new Guid(DeviceGuidString);
		checkQ.StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG;
        checkQ.ConnectionType = NetworkConnectionTypes.Tcp;
		checkQ.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
		checkQ.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		checkQ.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        
        host.RegisterMediaStreamInfo(checkQ);

		MediaStream_RegInfo checkW = new MediaStream_RegInfo();
		checkW.DeviceTypeGuid = new Guid(DeviceGuidString);
		checkW.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
		checkW.ConnectionType = NetworkConnectionTypes.Tcp;
		checkW.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
		checkW.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        checkW.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        host.RegisterMediaStreamInfo(checkW);
	}
}
