/*
 * Registers two device models of one brand with a plugin host. The static constructor fills a
 * Guid-to-name table and registers each model with DeviceTypeRegistry before any member of the
 * class is used, so the register methods always find their names. Initialize then registers the
 * Access Unit and then the IP Solo. Each model gets a device-type record, whose GetCameraService
 * delegate builds its camera service, and a media-stream record under the same Guid.
 */
using Gardalor;
using Gardalor.IpDevices.Registration;
using System;
using System.Collections.Generic;

internal class IpDevicePlugin2 : IPlugin
{
	private const string BrandName = "2N";
	private const string AccessUnitGuid = "FE2BC2C9-00D0-40CE-9A36-5AB97AF0CB49";
	private const string IpSoloGuid = "D9E12DF9-F871-4D54-B5B7-BC88EF7E4009";

	/// <summary>
	/// Keyed only by the two model Guids; indexing it with any other Guid throws
	/// KeyNotFoundException.
	/// </summary>
	private static readonly Dictionary<Guid, string> ModelNames;

	private static void RegisterAccessUnit(IPluginHost b)
	{
		// Access Unit registration:
		Gardalor.IpDevices.Registration.DevType_RegInfo c = new Gardalor.IpDevices.Registration.DevType_RegInfo();
		Guid e = new Guid(AccessUnitGuid);
		c.DeviceTypeGuid =  e;
		c.DevTypeModelName = ModelNames[e];
		c.DevTypeBrandName = BrandName;
		// The meaning of this flag value is not explained here; the IP Solo's value differs from
		// it by the single bit 0x10000.
		c.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)0x204001L;
		// Each call builds a new CameraService and a new SwitchDigitalOutputs from the connection
		// parameters it is given.
		c.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam,Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
			{
				CameraService m = new CameraService(conParam, subParams);
				m.DigitalOutputsController = new SwitchDigitalOutputs(conParam);
				// IO and Primary both map to the same alarm substream type, which matches the
				// Primary | IO mask registered below.
				m.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.IO] = typeof(MideDor.DevCon._2N.Models.AccessUnit.IO.AccessUnitAlarmSubStream);
				m.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(MideDor.DevCon._2N.Models.AccessUnit.IO.AccessUnitAlarmSubStream);
				return m;
			};
		b.RegisterDevType(c);

		// The media-stream record for the same Guid: MJPEG over a plain IP connection.
		Gardalor.IpDevices.Registration.MediaStream_RegInfo s = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		s.DeviceTypeGuid = e;
		s.StreamFormat = Gardalor.Config.VideoStreamFormats.Mjpeg;
		s.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.IP;
		s.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.IO;
		Gardalor.IpDevices.Registration.MediaStream_RegInfo f = s;
		b.RegisterMediaStreamInfo(f);
	}
	
	static IpDevicePlugin2()
	{
		ModelNames = new Dictionary<Guid, string>();
		// Add throws on a duplicate key, so the two Guid constants must stay distinct.
		ModelNames.Add(new Guid(AccessUnitGuid), "Access Unit");
		ModelNames.Add(new Guid(IpSoloGuid), "IP Solo");
		foreach (Guid c in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(c, ModelNames[c]);
		}
	}
	
	
	public Guid Id
	{
		get
		{
			// A new Guid is parsed on each get, but the value is always the same.
			return new Guid("C835975B-2910-4A61-AF87-6040825A78B4");
		}
	}
	
	public string Name
	{
		get
		{
			return BrandName;
		}
	}
	
	public string Description
	{
		get
		{
			return string.Empty;
		}
	}
	
	/// <summary>
	/// ModelNames is already filled at this point, because the static constructor runs before any
	/// instance can exist.
	/// </summary>
	public void Initialize(IPluginHost host)
	{
		RegisterAccessUnit(host);
		RegisterIpSolo(host);
	}
	
	private static void RegisterIpSolo(IPluginHost b)
	{
		// IP Solo registration:
		Gardalor.IpDevices.Registration.DevType_RegInfo c = new Gardalor.IpDevices.Registration.DevType_RegInfo();
		Guid e = new Guid(IpSoloGuid);
		c.DeviceTypeGuid = e;
		c.DevTypeModelName = ModelNames[e];
		c.DevTypeBrandName = BrandName;
		c.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)0x214001L;
		// Unlike the Access Unit, the IP Solo declares one external network port, which is the
		// catalog's default descriptor.
		c.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };
		c.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam,Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
			{
				CameraService m = new CameraService(conParam, subParams);
				m.DigitalOutputsController = new SwitchDigitalOutputs(conParam);
				// Primary and PrimarySecondary share the H.264 RTSP stream type, and IO gets a
				// separate alarm substream type.
				m.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(H264RtspStream);
				m.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(H264RtspStream);
				m.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.IO] = typeof(MideDor.DevCon._2N.IO.TwoNIpBaseAlarmSubStream);
				return m;
			};
		b.RegisterDevType(c);

		// IP Solo registration:
		Gardalor.IpDevices.Registration.MediaStream_RegInfo x = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
		x.DeviceTypeGuid = e;
		x.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
		x.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Rtsp;
		x.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary | Gardalor.IpDevices.ChannelStreamTypes.IO;
		Gardalor.IpDevices.Registration.MediaStream_RegInfo f = x;
		b.RegisterMediaStreamInfo(f);
	}
}
