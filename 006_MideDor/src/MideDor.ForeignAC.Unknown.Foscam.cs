/*
 * Registers one MJPEG camera model with the host. The static constructor fills ModelNames and
 * DeviceTypeRegistry. Initialize registers a device type whose CameraService factory assigns
 * FosCam9804wDriver to the primary substream, then registers a primary-only MJPEG stream
 * description. FosCam9804wDriver reuses MjpegStream6 and only supplies the media path.
 */
using System;
using System.Collections.Generic;
using Basic;
using Gardalor;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor.Config;

public class FoscamPlugin : IPlugin {
	public const string ModelGuid = "F6CBC668-8411-41AC-817B-A063CAA79027";
	public const string BrandName = "Foscam";

	public static Dictionary<Guid, String> ModelNames;
	static FoscamPlugin() {
		ModelNames = new Dictionary<Guid, String>();
		ModelNames.Add(new Guid(ModelGuid), "FI-8909W");

		foreach (var id in ModelNames.Keys) {
			DeviceTypeRegistry.RegisterModel(id, ModelNames[id]);
		}
	}

	#region IPlugin Members

	/// <summary>
	/// A new Guid is parsed on each get, but always from the same literal, so the id compares equal
	/// every time.
	/// </summary>
	public Guid Id {
		get { return new Guid("801BC10F-667A-4F38-B389-C4B37259C625"); }
	}

	public string Name {
		get { return BrandName; }
	}

	public string Description {
		get { return "Macroscop"; }
	}

	public void Initialize(IPluginHost host) {
		LogFacade.LogManager = host.GetCamerasLogManager();

		InitDeviceRegistrationInfo(host);
	}

	#endregion

	public void InitDeviceRegistrationInfo(IPluginHost host) {
		do {

			#region Device type registration

			var devTypeRegInfo = new DevType_RegInfo();
			devTypeRegInfo.DeviceTypeGuid = new Guid(ModelGuid);
			// Looked up by the guid just assigned. The static constructor already filled
			// ModelNames, so the key is present.
			devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
			devTypeRegInfo.DevTypeBrandName = BrandName;
			devTypeRegInfo.Capabilities = DevType_Capabilities.HasNormalJpgStream;
			devTypeRegInfo.GetCameraService = new GetCameraServiceDelegate((conParam, subParams) => {
				var service = new CameraService(conParam, subParams);

				// Requires at least one substream. Only an MJPEG primary gets the driver, and no
				// secondary is ever assigned, which matches the primary-only stream registration
				// below.
				if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
					service.StreamClasses[ChannelStreamTypes.Primary] = typeof(FosCam9804wDriver);

				return service;
			});

			host.RegisterDevType(devTypeRegInfo);

			#endregion
			#region Stream registration

			var streamInfo1 = new MediaStream_RegInfo();
			streamInfo1.DeviceTypeGuid = new Guid(ModelGuid);
			streamInfo1.StreamFormat = VideoStreamFormats.MJPEG;
			streamInfo1.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
			streamInfo1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
			// Both parameter lists are two-element arrays holding default entries.
			streamInfo1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
			streamInfo1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

			host.RegisterMediaStreamInfo(streamInfo1);

			#endregion

		} while (false);
	}
}

public class FosCam9804wDriver : MjpegStream6 {
	public FosCam9804wDriver(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {
	}

	/// <summary>
	/// Supplies the media path to the MjpegStream6 base through this override.
	/// </summary>
	protected override string GetMediaPath() {
		return "/videostream.cgi";
	}
}
