/*
 * Registers one PTZ-capable camera model with the device host. The static constructor fills the
 * id-to-model table and registers it with DeviceRegistry2. Initialize then registers the device
 * descriptor and a single MPEG4 channel entry. The stream factory serves JPEG through
 * MjpegVideoStream and every MPEG type through ArchiveStreamHandler.
 */
using System.Collections.Generic;

using StreamHelpers;

using DeviceEvents;

namespace CameraStreaming
{
	public class ProtoXDriver : DeviceDriverBase
	{
		static ProtoXDriver()
		{
			// Filled before RegisterDevices reads the model name by id; the static constructor
			// guarantees that order.
			ProtoXChannelNames = new Dictionary<System.Guid, string>();
			ProtoXChannelNames.Add(new System.Guid("74578FD5-C363-487C-998A-0B4F2F143E01"),"IP-(HW,H1W,TW,HD,TV,D)xxxxxx(IR)");

			foreach(var id in ProtoXChannelNames.Keys)
			{
					DeviceRegistry2.RegisterModel(id, ProtoXChannelNames[id]);
			}
		}

		public static Dictionary<System.Guid, string> ProtoXChannelNames;

		public System.Guid Id => new System.Guid("2BF970AF-0FC9-45A2-A5BC-B6E3BE72D6BD");

		public string Name => "Proto-X";

		public string Manufacturer => "Macroscop";

		public void Initialize(DeviceHost a)
		{
			RegisterDevices(a);
		}

		private void RegisterDevices(DeviceHost a)
		{
			DeviceDescriptor f = new DeviceDescriptor
			{
				Id = new System.Guid("74578FD5-C363-487C-998A-0B4F2F143E01")
			};
			f.Model = ProtoXChannelNames[f.Id];
			f.Brand = "Proto-X";
			f.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.TV |Gardalor.IpDevices.Registration.DevType_Capabilities.PTZ | Gardalor.IpDevices.Registration.DevType_Capabilities.Audio;
			// The second feature pairs with the PTZ flag in Capabilities to expose lens and
			// pan/tilt control.
			f.Features = new List<DeviceCapability>() { StandardCapabilities.Default, PtzCapabilities.PelcoLens };
			f.StreamFactory = (Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams) =>
			{
				ConfiguredStream vg = new ConfiguredStream(conParam, subParams);

				vg.StreamTypes[Gardalor.IpDevices.ChannelStreamTypes.MainJpeg] = typeof(MjpegVideoStream);
				vg.StreamTypes[Gardalor.IpDevices.ChannelStreamTypes.MainMpeg4] = typeof(ArchiveStreamHandler);
				vg.StreamTypes[Gardalor.IpDevices.ChannelStreamTypes.MainMpeg24] = typeof(ArchiveStreamHandler);
				// Dop types are mapped only when exactly two substream parameter sets arrive.
				if(subParams.Length==2)
				{
					vg.StreamTypes[Gardalor.IpDevices.ChannelStreamTypes.DopMpeg4] = typeof(ArchiveStreamHandler);
					vg.StreamTypes[Gardalor.IpDevices.ChannelStreamTypes.DopMpeg24] = typeof(ArchiveStreamHandler);
				}

				return vg;

			};
			a.RegisterDevice(f);

			ChannelRegistration lh = new ChannelRegistration
			{
				DeviceId = new System.Guid("74578FD5-C363-487C-998A-0B4F2F143E01"),
				VideoFormat = Gardalor.Config.VideoStreamFormats.MPEG4,
				ConnectionTypes = Gardalor.IpDevices.Registration.NetworkConnectionTypes.JPG|Gardalor.IpDevices.Registration.NetworkConnectionTypes.AudioSupports
			};
			// Advertises MainJpeg along with the four MPEG types, matching the factory map; the
			// Dop types resolve only when two substream sets are given.
			lh.StreamSettings.SupportedStreams = Gardalor.IpDevices.ChannelStreamTypes.MainJpeg | Gardalor.IpDevices.ChannelStreamTypes.MainMpeg4 | Gardalor.IpDevices.ChannelStreamTypes.MainMpeg24 | Gardalor.IpDevices.ChannelStreamTypes.DopMpeg24 | Gardalor.IpDevices.ChannelStreamTypes.DopMpeg4;
			
			a.RegisterChannel(lh);


		}
	}
}
