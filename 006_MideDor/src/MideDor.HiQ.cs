/*
 * Registers one camera model line with the host and adds ONVIF discovery. The static constructor
 * records the model guid and name in its own ModelNames, in UnknownDevicePlugin.ModelNames and in
 * DeviceTypeRegistry. Initialize registers a device type that carries three things: a discovery
 * kit factory, the default external network port, and a CameraService factory that assigns
 * TCAM2mjpegFixedDriver to JPEG substreams. It then registers a JPEG stream description for
 * primary and secondary streams.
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
using System.Text.RegularExpressions;
using Gardalor.Config;

public class HiQPlugin : IPlugin {
	public HiQPlugin() : base() { }

	public const string ModelGuid = "4E58E271-D1A0-4530-809E-3AC7315F4DBE";
	public const string BrandName = "HiQ";

	public static Dictionary<Guid, String> ModelNames;

	static HiQPlugin() {
		ModelNames = new Dictionary<Guid, String>();
		ModelNames.Add(new Guid(ModelGuid), "Series-xx10, xx13, xx20");

		// Adds the same guid and name to UnknownDevicePlugin's table as well. Because this runs in
		// the type initializer, an exception here surfaces as a TypeInitializationException on
		// first use of HiQPlugin.
		UnknownDevicePlugin.ModelNames.Add(new Guid(ModelGuid), "Series-xx10, xx13, xx20");

		foreach (var id in ModelNames.Keys) {
			DeviceTypeRegistry.RegisterModel(id, ModelNames[id]);
		}
	}

	#region IPlugin Members

	public Guid Id {
		get { return new Guid("0F341E49-3A1C-4656-9E05-2DB9FCC055D4"); }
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

	#region Реализация поиска

	private void InitDeviceRegistrationInfo(IPluginHost host) {
		do {

			#region Device type registration

			var devTypeRegInfo = new DevType_RegInfo();

			// Each call builds a new OnvifDiscoveryKit whose case-insensitive regex is the brand
			// name itself. The two other pattern arguments are null, and no verification flags are
			// set.
			devTypeRegInfo.GetDiscoveryKit = new GetDiscoveryKitDelegate(
				() => { return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None); });

			devTypeRegInfo.DeviceTypeGuid = new Guid(ModelGuid);
			devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
			devTypeRegInfo.DevTypeBrandName = BrandName;
			// ExternalNetworkPorts goes with the descriptor list set next, which holds only the
			// catalog's default port descriptor.
			devTypeRegInfo.Capabilities = DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.HttpAddressable |
											DevType_Capabilities.HasNormalJpgStream;
			devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
			devTypeRegInfo.GetCameraService = new GetCameraServiceDelegate((conParam, subParams) => {
				var service = new CameraService(conParam, subParams);

				// subParams must have at least one entry. The secondary slot is filled only when
				// there are exactly two substreams and the second is JPEG.
				if (subParams[0].StreamFormat == VideoStreamFormats.JPEG)
					service.StreamClasses[ChannelStreamTypes.Primary] = typeof(TCAM2mjpegFixedDriver);

				if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.JPEG)
					service.StreamClasses[ChannelStreamTypes.Secondary] = typeof(TCAM2mjpegFixedDriver);

				return service;
			});

			host.RegisterDevType(devTypeRegInfo);

			#endregion

			#region Stream registration

			var streamInfo1 = new MediaStream_RegInfo();
			streamInfo1.DeviceTypeGuid = new Guid(ModelGuid);
			streamInfo1.StreamFormat = VideoStreamFormats.JPEG;
			streamInfo1.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
			// Primary and secondary are both advertised, and each parameter array has two default
			// entries.
			streamInfo1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary;
			streamInfo1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
			streamInfo1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

			host.RegisterMediaStreamInfo(streamInfo1);

			#endregion

		} while (false);
	}

	#endregion
}
