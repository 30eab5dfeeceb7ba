/*
 * Registers one device type named "Alert" with the plugin host. Its discovery kit only carries a
 * preset credential, with no finder, and its camera service maps the primary and extra stream
 * types to DefaultSubStream and the MdStream type to Caldabex_6xxx_DetectionSubStream. The static
 * constructor prepares ModelNames and CaldabexPortDescriptor before any instance exists, so both
 * are ready when Initialize calls RegisterDeviceTypes.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;



public class CaldabexAlertPlugin : IPlugin
{
	public const string AlertDeviceTypeId = "AD42B1E2-346E-45FF-96CF-312857F679CF";

	public const string PluginName = "Alert";

	public static Dictionary<System.Guid, string> ModelNames;

	public static ExternalNetworkPortDescriptor CaldabexPortDescriptor;

	public System.Guid Id => new System.Guid("134EAD42-3EE3-49D9-8F16-C0F1FC661F89");

	public string Name => "Alert";

	public string VendorName => "Northgate Video";

	public void Initialize(IPluginHost host)
	{
		LogFacade.LogManager = host.GetCamerasLogManager();
		RegisterDeviceTypes(host);
	}

	private void RegisterDeviceTypes(IPluginHost host)
	{
		DevType_RegInfo devType_RegInfo = new DevType_RegInfo
		{
			DeviceTypeGuid = new System.Guid("AD42B1E2-346E-45FF-96CF-312857F679CF"),
			GetDiscoveryKit = delegate
			{
				// Each call returns a new kit holding only credentials with user name "admin".
				return new DiscoveryKit
				{
					AuthInformation = new NetworkCredential("admin", "")
				};
			}
		};
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = "Alert";
		devType_RegInfo.Capabilities = (DevType_Capabilities)65549L;
		// Besides the default port, lists the extra TCP port created in the static constructor.
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		{
			NetworkPortCatalog.DefaultPortDescriptor,
			CaldabexPortDescriptor
		};
		// Stream classes do not depend on the sub-streams' formats and subParams is never indexed,
		// so an empty array still yields a service with Primary, PrimarySecondary and MdStream
		// set.
		devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			CameraService obj = new CameraService(conParam, subParams);
			obj.StreamClasses[ChannelStreamTypes.MdStream] = typeof(Caldabex_6xxx_DetectionSubStream);
			obj.StreamClasses[ChannelStreamTypes.Primary] = typeof(DefaultSubStream);
			obj.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(DefaultSubStream);
			// Extra and archive classes are added only when exactly two sub-stream entries are
			// given.
			if (subParams.Length == 2)
			{
				obj.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(DefaultSubStream);
				obj.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(DefaultSubStream);
			}
			return obj;
		};
		host.RegisterDevType(devType_RegInfo);
		MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new System.Guid("AD42B1E2-346E-45FF-96CF-312857F679CF"),
			StreamFormat = VideoStreamFormats.H264,
			ConnectionType = NetworkConnectionTypes.RTSP_over_TCP,
			Capabilities = 
			{
				SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream
			}
		};
		host.RegisterMediaStreamInfo(mediaStream_RegInfo);
	}

	static CaldabexAlertPlugin()
	{
		ModelNames = new Dictionary<System.Guid, string>();
		// Built in the static constructor so it is set before any RegisterDeviceTypes puts it into
		// the port list; the same port number is passed as both of its first two arguments.
		CaldabexPortDescriptor = new ExternalNetworkPortDescriptor(34567, 34567, "Caldabex6xxxDetectionPortName", "Caldabex6xxxDetection", NetworkPortType.Tcp, ProtocolType.Tcp);
		ModelNames.Add(new System.Guid("AD42B1E2-346E-45FF-96CF-312857F679CF"), "APD-xxxx IPC");
		foreach (System.Guid key in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
		}
	}
}
