/*
 * Registers one Proto-X device type with the host. A static constructor puts its model name into
 * ModelNames and DeviceTypeRegistry when the class is first used. Initialize then hands the host
 * two registrations. The first describes the device type, its HTTP and RTSP ports, and a factory
 * that builds a DeviceFactory per connection with a table from stream type to substream class. The
 * second declares a JPEG stream over RTP/RTSP and the stream types it carries.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Gardalor;
using Gardalor.Common;

public class ProtoXPlugin : IPlugin
{
	public const string DeviceTypeGuid = "74578FD5-C363-487C-998A-0B4F2F143E01";
	public const string BrandName = "Proto-X";

	public static Dictionary<Guid, string> ModelNames;

	/// <summary>
	/// Runs once, before the type is first used, so ModelNames already holds the entry that
	/// AddDevType later looks up by the same GUID.
	/// </summary>
	static ProtoXPlugin()
	{
		ModelNames = new Dictionary<Guid, string>();
		ModelNames.Add(new Guid(DeviceTypeGuid), @"IP-(HW,H1W,TW,HD,TV,D)xxxxxx(IR)");
		foreach (Guid key in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
		}
	}

	#region IPlugin Members
	/// <summary>
	/// A new Guid is built on every read, but always from the same string, so the value never
	/// changes.
	/// </summary>
	public Guid Id { get { return new Guid("2BF970AF-0FC9-45A2-A5BC-B6E3BE72D6BD"); } }
	public string Name { get { return BrandName; } }
	public string GroupLabel { get { return "LtvGorizont"; } }
	public void Initialize(IPluginHost host)
	{
		AddDevType(host);
	}
	private void AddDevType(IPluginHost host)
	{
		Gardalor.IpDevices.Registration.DevType_RegInfo devType_RegInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo();

		devType_RegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuid);
		// The lookup only succeeds because the static constructor added this exact GUID as a key.
		devType_RegInfo.DevTypeModelName = ModelNames[devType_RegInfo.DeviceTypeGuid];
		devType_RegInfo.DevTypeBrandName = BrandName;

		devType_RegInfo.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.Absent | Gardalor.IpDevices.Registration.DevType_Capabilities.Js | Gardalor.IpDevices.Registration.DevType_Capabilities.UseCPBoost | Gardalor.IpDevices.Registration.DevType_Capabilities.UseDebounce;
		devType_RegInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> {
			HttpPortDescriptor.HttpDescriptor, RtspPortDescriptor.RTspDescriptor };

		// The host calls this for each connection. The Additional and PrimaryMJPEG entries are
		// added only when subParams has exactly two elements; with any other length, only the
		// detection, primary and Json types get a class.
		devType_RegInfo.GetCameraService = ((con, subParams) =>
		{
			var camService = new DeviceFactory(con, subParams);
			camService.ChannelTypesDic[Gardalor.IpDevices.ChannelStreamTypes.TelemetricaDetection] = typeof(MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream);
			camService.ChannelTypesDic[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(GenericSubStream);
			camService.ChannelTypesDic[Gardalor.IpDevices.ChannelStreamTypes.Json] = typeof(GenericSubStream);
			if (subParams.Length == 2)
			{
				camService.ChannelTypesDic[Gardalor.IpDevices.ChannelStreamTypes.Additional] = typeof(GenericSubStream);
				camService.ChannelTypesDic[Gardalor.IpDevices.ChannelStreamTypes.PrimaryMJPEG] = typeof(GenericSubStream);
			}
			return camService;
		});

		host.RegisterDevType(devType_RegInfo);

		var devStreamInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(DeviceTypeGuid),
			StreamFormat = Gardalor.Config.VideoStreamFormats.JPEG,
			ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.RTP_RTSP,
		};
		// These are the same five stream types to which the camera service factory above can map a
		// substream class.
		devStreamInfo.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.Additional | Gardalor.IpDevices.ChannelStreamTypes.TelemetricaDetection
			| Gardalor.IpDevices.ChannelStreamTypes.PrimaryMJPEG | Gardalor.IpDevices.ChannelStreamTypes.Json;

		host.RegisterMediaStreamInfo(devStreamInfo);
	}
	#endregion
}
