/*
 * Plugs the Mobotix device type into the host. The static constructor fills ModelNames with a
 * single GUID-to-name entry and registers it with DeviceTypeRegistry. Initialize then installs the
 * host's camera log manager and registers the vendor. Registration describes the device type
 * (regex discovery, video and audio, a factory that picks sub-stream classes, a settings hook) and
 * one MPEG-4 over TCP media stream.
 */
using System;
using Gardalor;
using Gardalor.IpDevices;
using DeviceTypeNames = System.Collections.Generic.Dictionary<System.Guid, string>;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using DeviceFactory = Gardalor.IpDevices.Registration.CameraService;

public class MobotixPlugin : IPlugin
{
	public const string DeviceTypeGuidText = "AED2A65E-70E2-4e88-8F42-7E95BF8A4298";
	public const string BrandName = "Mobotix";

	public static DeviceTypeNames ModelNames;

	/// <summary>
	/// Runs once before the type is first used, so ModelNames is filled before RegisterVendor reads
	/// it.
	/// </summary>
	static MobotixPlugin()
	{
		ModelNames = new DeviceTypeNames();
		ModelNames.Add(new Guid(DeviceTypeGuidText), BrandName);
		foreach (Guid key in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
		}
	}

	#region IPlugin Members

	public Guid Id
	{
		get { return new Guid("64FAB448-620A-4d60-B3F6-23BEE7C6CED3"); }
	}

	public string Name
	{
		get { return BrandName; }
	}

	public string ModelName
	{
		get { return "LtvGorizont"; }
	}

	public void Initialize(IPluginHost host)
	{
		LogFacade.LogManager = host.GetCamerasLogManager();
		RegisterVendor(host);
	}

	#endregion

	/// <summary>
	/// Регистрация производителя. Включает в себя регистрацию типов устройств и регистрацию кодеров для каждого типа.
	/// </summary>
	/// <param name="host"></param>
	private void RegisterVendor(IPluginHost host)
	{
		DevType_RegInfo devType = new DevType_RegInfo()
		{
			GetDiscoveryKit = () =>
			{
				// Matches "Mobotix" regardless of case.
				return new RegexDiscoveryKit(new Regex("Mobotix", RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.QueryAll_Request);
			},

			DeviceTypeGuid = new Guid(DeviceTypeGuidText),
		};

		devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;

		devType.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.Audio;

		// The factory reads subParams[0], so it expects at least one element. An MPEG4 first
		// sub-stream maps Primary to the MJPEG class and PrimarySecondary to the MxPEG class. Only
		// when there are exactly two sub-streams is the second checked, and an MPEG4 second
		// sub-stream maps the extra streams the same way. Other formats leave the map as the
		// factory built it.
		devType.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
		{
			var r_prvdr = new DeviceFactory(conParam, subParams);

			if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
			{
				r_prvdr.StreamTypeMap[ChannelStreamTypes.Primary] = typeof(MobotixMjpegSubStream);
				r_prvdr.StreamTypeMap[ChannelStreamTypes.PrimarySecondary] = typeof(MobotixMxpegSubStream);
			}

			if (subParams.Length == 2)
			{
				if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
				{
					r_prvdr.StreamTypeMap[ChannelStreamTypes.ExtraStream] = typeof(MobotixMjpegSubStream);
					r_prvdr.StreamTypeMap[ChannelStreamTypes.ExtraArchiveStream] = typeof(MobotixMxpegSubStream);
				}
			}

			return r_prvdr;
		};

		// Camera settings are pushed only for MPEG4 sub-streams, and the hook returns true
		// whenever SetCameraSettings returns.
		devType.SetDeviceParameters = (ConnectionParameters conParams, SubStreamParameters subParams) =>
		{
			if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
			{
				MobotixMjpegSubStream.SetCameraSettings(conParams, subParams);
			}

			return true;
		};

		host.RegisterDevType(devType);

		MediaStream_RegInfo mediaInfo;

		mediaInfo = new MediaStream_RegInfo() 
		{ 
			DeviceTypeGuid = new Guid(DeviceTypeGuidText), 
			StreamFormat = VideoStreamFormats.MPEG4, 
			ConnectionType = NetworkConnectionTypes.TCP 
		};

		// All four channel stream types mapped by the factory above are declared supported.
		mediaInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary|ChannelStreamTypes.ExtraArchiveStream|ChannelStreamTypes.ExtraStream|ChannelStreamTypes.PrimarySecondary;
		mediaInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.MacroscopMpeg4_CompressionRate, DeviceParameters.MacroscopMpeg4_CompressionRate };
		mediaInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.MacroscopMpeg4_FrameRate |DeviceParameters.MacroscopMpeg4_Resolution|DeviceParameters.MacroscopMpeg4_CompressionRate, DeviceParameters.MacroscopMpeg4_FrameRate | DeviceParameters.MacroscopMpeg4_Resolution | DeviceParameters.MacroscopMpeg4_CompressionRate };

		host.RegisterMediaStreamInfo(mediaInfo);
	}
}
