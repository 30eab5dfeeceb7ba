/*
 * Plugs one camera model into the host. The static constructor records the model guid and name and
 * registers them with DeviceTypeRegistry. Initialize then registers a device type and a JPEG
 * stream description with the plugin host. The device type carries a factory that builds a
 * CameraService per connection and assigns TimeoutFrameProvider to each JPEG substream. That
 * provider reads frames over HTTP from the camera's /mjpeg path.
 */
using System;
using System.Collections.Generic;
using Basic;
using Gardalor;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices;
using Gardalor.Diagnostics;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Threading;
using Gardalor.Config;

public class TimeoutFrameProvider : JpegStreamProviderBase {
	public TimeoutFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

	protected override bool OpenStream(CancellationToken ctkn) {
		base.SetServerAndPort(80);
		ContentBase = string.Format("http://{0}:{1}{2}", host, port, "/mjpeg");
		return base.OpenStream(ctkn);
	}
}

public class ItCamPlugin : IPlugin {
	public const string ModelGuid = "4AB0834E-BC42-45E8-B337-5F4350A8CABF";
	public const string BrandName = "ITCam";

	public static Dictionary<Guid, String> ModelNames;
	/// <summary>
	/// Runs once, before the class is first used. Dictionary.Add throws on a duplicate key, so each
	/// guid may appear only once.
	/// </summary>
	static ItCamPlugin() {
		ModelNames = new Dictionary<Guid, String>();
		ModelNames.Add(new Guid(ModelGuid), "AC-IPC1T2A");

		foreach (var id in ModelNames.Keys) {
			DeviceTypeRegistry.RegisterModel(id, ModelNames[id]);
		}
	}

	#region IPlugin Members

	public Guid Id {
		get { return new Guid("8C4F5CF8-A6BB-445D-8AF5-1C42B006F825"); }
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

	private void InitDeviceRegistrationInfo(IPluginHost host) {
		do {

			#region Device type registration

			var devTypeRegInfo = new DevType_RegInfo() {
				DeviceTypeGuid = new Guid(ModelGuid),
				DevTypeModelName = ModelNames[new Guid(ModelGuid)],
				DevTypeBrandName = BrandName,
				Capabilities = DevType_Capabilities.HasNormalJpgStream | DevType_Capabilities.HttpAddressable,
				GetCameraService = new GetCameraServiceDelegate((conParam, subParams) => {
					// subParams[0] is read without a length check, so at least one substream is
					// required. A secondary provider is set only when exactly two are passed, and
					// a non-JPEG format leaves its slot unassigned here.
					var service = new CameraService(conParam, subParams);

					if (subParams[0].StreamFormat == VideoStreamFormats.JPEG)
						service.StreamClasses[ChannelStreamTypes.Primary] = typeof(TimeoutFrameProvider);

					if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.JPEG)
						service.StreamClasses[ChannelStreamTypes.Secondary] = typeof(TimeoutFrameProvider);

					return service;
				})
			};

			host.RegisterDevType(devTypeRegInfo);

			#endregion
			#region Stream registration

			var streamInfo1 = new MediaStream_RegInfo() {
				DeviceTypeGuid = new Guid(ModelGuid),
				StreamFormat = VideoStreamFormats.JPEG,
				ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp
			};

			// Both stream types are advertised, matching the two slots the factory can fill.
			streamInfo1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary;

			host.RegisterMediaStreamInfo(streamInfo1);

			#endregion
		} while(false);
	}
}
