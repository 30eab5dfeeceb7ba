/*
 * Registers one camera device type with the plugin host: how it is discovered, which stream
 * classes serve each sub-stream, and which formats it offers. The static constructor fills
 * ModelNames before any instance exists, so RegisterDeviceTypes can look up the model name;
 * Initialize sets the log manager and then registers. The camera-service delegate runs later, once
 * per connection, and picks ArecontJpegStream or ArecontRtspStream by each sub-stream's format.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Codecs.VideoStreamTypes.H26x;
using Gardalor.IpDevices.Codecs.VideoStreamTypes.Mjpeg;
using Gardalor.IpDevices.Codecs.VideoStreamTypes.Mpeg;
using Gardalor.IpDevices.Detection;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.FormatProcessing;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using MideDor.DevCon.Arecont.Detection;
using System;
using System.Collections.Generic;
using Arecont_DetectionSubStream = CameraStreaming.ArecontAlarmSubStream;



public class ArecontVisionPlugin : IPlugin
{
	public const string ArecontDeviceTypeId = "F840AC4C-F23B-4fc6-8857-BF0C7332FB31";
	public const string BrandName = "Arecont Vision";
	public static Dictionary<Guid, string> ModelNames;
	public Guid Id => new Guid("6C2CA37A-70D1-4e03-9E59-73AD9FEF9CA5");

	public string Name => BrandName;

	public string VendorName => "Northgate Video";

	private void RegisterDeviceTypes(IPluginHost host)
	{
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid("F840AC4C-F23B-4fc6-8857-BF0C7332FB31")
		};
		Guid item = Guid.Parse("301F3A90-9E7B-41E4-9F51-EA6B446217F7");
		// Lists one alternative identifier next to the main one.
		devType_RegInfo.DeviceAlternativeGuids = new Guid[]
		{
			item
		};
		// Each call builds a new finder wrapped in a single-finder kit.
		devType_RegInfo.GetDiscoveryKit = delegate
		{
			IDeviceFinder finder = new ArecontDeviceFinder();
			return new SingleFinderDiscoveryKit(finder, null);
		};
		// Reads the entry the static constructor added, so the lookup gives "AVxxxx".
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;
		devType_RegInfo.Capabilities = (DevType_Capabilities)69773L;
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor
		};
		devType_RegInfo.PanoramicModes = new PanoramicMode[]
		{
			new PanoramicModeAreaNumber(1)
		};
		// The first sub-stream picks the Primary class; a format other than Mjpeg or H264 leaves
		// Primary unset. The detection stream class is set in every case, and an empty array
		// throws on subParams[0].
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService obj = new CameraService(conParam, subParams);
			obj.StreamClasses[ChannelStreamTypes.MdStream] = typeof(Arecont_DetectionSubStream);
			if (subParams[0].StreamFormat == VideoStreamFormats.Mjpeg)
			{
				obj.StreamClasses[ChannelStreamTypes.Primary] = typeof(ArecontJpegStream);
			}
			else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
			{
				obj.StreamClasses[ChannelStreamTypes.Primary] = typeof(ArecontRtspStream);
				obj.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(ArecontRtspStream);
			}
			// A second sub-stream is mapped only when there are exactly two; [H264, Mjpeg] gives
			// ArecontRtspStream for Primary and PrimarySecondary and ArecontJpegStream for
			// ExtraStream.
			if (subParams.Length == 2)
			{
				if (subParams[1].StreamFormat == VideoStreamFormats.Mjpeg)
				{
					obj.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(ArecontJpegStream);
				}
				else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
				{
					obj.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(ArecontRtspStream);
					obj.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(ArecontRtspStream);
				}
			}
			return obj;
		};
		host.RegisterDevType(devType_RegInfo);
		// One media stream entry per format; the H264 entry also lists the secondary and archive
		// stream types that the delegate maps to ArecontRtspStream.
		host.RegisterMediaStreamInfo(new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("F840AC4C-F23B-4fc6-8857-BF0C7332FB31"),
			StreamFormat = VideoStreamFormats.Mjpeg,
			ConnectionType = NetworkConnectionTypes.Rtsp,
			Capabilities = 
			{
				SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream,
				SupportedExtraParameters = new DeviceParameters[]
				{
					DeviceParameters.CodecParameters,
					DeviceParameters.CodecParameters
				}
			}
		});
		host.RegisterMediaStreamInfo(new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid("F840AC4C-F23B-4fc6-8857-BF0C7332FB31"),
			StreamFormat = VideoStreamFormats.H264,
			ConnectionType = NetworkConnectionTypes.RTSP_over_TCP,
			Capabilities = 
			{
				SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream,
				SupportedExtraParameters = new DeviceParameters[]
				{
					DeviceParameters.CodecParameters,
					DeviceParameters.CodecParameters
				}
			}
		});
	}

	static ArecontVisionPlugin()
	{
		ModelNames = new Dictionary<Guid, string>();
		ModelNames.Add(new Guid("F840AC4C-F23B-4fc6-8857-BF0C7332FB31"), "AVxxxx");
		// The same key also goes into ArecontCompatPlugin's dictionary; Dictionary.Add throws if
		// that key is already there, which would fail this type's initialization.
		ArecontCompatPlugin.ModelNames.Add(new Guid("F840AC4C-F23B-4fc6-8857-BF0C7332FB31"), "AVxxxx");
		foreach (Guid key in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
		}
	}

	public void Initialize(IPluginHost host)
	{
		LogFacade.LogManager = host.GetCamerasLogManager();
		RegisterDeviceTypes(host);
	}
}
