/*
 * Registers one camera model with the device host. The static constructor fills a shared
 * id-to-model table and registers each entry with DeviceRegistry2. Initialize routes logging to
 * the host, then registers a device descriptor and three channel entries, for MPEG4, JPEG and
 * H264, all under the same device id. The descriptor's stream factory maps the main stream types,
 * and when two substream parameter sets are given the Dop types too, to RtspVideoStream. Discovery
 * uses a rule set that pairs a vendor pattern and a model pattern with a default credential.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Net;

using StreamHelpers;

using DeviceEvents;


namespace CameraStreaming
{
	public class ProlineDriver : DeviceDriverBase
	{
		static ProlineDriver()
		{
			// Runs once before the type is first used, so the table is filled before
			// RegisterDevices looks up the model name by id.
			ProlineChannelNames = new Dictionary<System.Guid, string>();
			ProlineChannelNames.Add(new System.Guid("2D50F5E1-D817-46E7-BED6-61602F9D9211"), "PR-NC238P-IR");

			foreach(var id in ProlineChannelNames.Keys)
			{
					DeviceRegistry2.RegisterModel(id, ProlineChannelNames[id]);
			}
		}

		/// <summary>
		/// Public, mutable static table; RegisterDevices indexes it by the device id, so removing
		/// that entry makes registration throw KeyNotFoundException.
		/// </summary>
		public static Dictionary<System.Guid, string> ProlineChannelNames;
		public Guid Id => new System.Guid("59870FA6-C12B-40ED-82AF-5A1FD56631AC");

		public string Name => "Proline";

		public string Manufacturer => "Macroscop";

		public void Initialize(DeviceHost a)
		{
				Logger.Sink = a.GetLogger();
				RegisterDevices(a);
		}

		private void RegisterDevices(DeviceHost a)
		{
			DeviceDescriptor f = new DeviceDescriptor();
			f.Id = new System.Guid("2D50F5E1-D817-46E7-BED6-61602F9D9211");
			f.Model = ProlineChannelNames[f.Id];
			f.Brand = "Proline";

			f.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.TV | Gardalor.IpDevices.Registration.DevType_Capabilities.Audio;
			f.Features = new List<DeviceCapability>() { StandardCapabilities.Default };
			// Assigned as a delegate; the rule set is built each time the host invokes it, not
			// here.
			f.DetectionFactory = CreateDetectionRules;
			f.StreamFactory = (Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams) =>
			{
												ConfiguredStream vg = new ConfiguredStream(conParam, subParams);

												vg.StreamTypes[Gardalor.IpDevices.ChannelStreamTypes.MainMpeg24] = typeof(RtspVideoStream);
												vg.StreamTypes[Gardalor.IpDevices.ChannelStreamTypes.MainMpeg4] = typeof(RtspVideoStream);
												// Dop stream types are mapped only when exactly two
												// substream parameter sets are supplied; with one
												// set, only the main types resolve.
												if(subParams.Length==2)
												{
													vg.StreamTypes[Gardalor.IpDevices.ChannelStreamTypes.DopMpeg24] = typeof(RtspVideoStream);
													vg.StreamTypes[Gardalor.IpDevices.ChannelStreamTypes.DopMpeg4] = typeof(RtspVideoStream);
												}

												return vg;

			};
			a.RegisterDevice(f);

			// The three channel entries differ only in VideoFormat, and each advertises the same
			// four MPEG stream types.
			ChannelRegistration lh = new ChannelRegistration
			{
				DeviceId = new System.Guid("2D50F5E1-D817-46E7-BED6-61602F9D9211"),
				VideoFormat = Gardalor.Config.VideoStreamFormats.MPEG4,
				ConnectionTypes = Gardalor.IpDevices.Registration.NetworkConnectionTypes.JPG | Gardalor.IpDevices.Registration.NetworkConnectionTypes.AudioSupports
			};
			lh.StreamSettings.SupportedStreams = Gardalor.IpDevices.ChannelStreamTypes.MainMpeg4 | Gardalor.IpDevices.ChannelStreamTypes.MainMpeg24 | Gardalor.IpDevices.ChannelStreamTypes.DopMpeg24 | Gardalor.IpDevices.ChannelStreamTypes.DopMpeg4 ;
			a.RegisterChannel(lh);

			ChannelRegistration ar = new ChannelRegistration
			{
				DeviceId = new System.Guid("2D50F5E1-D817-46E7-BED6-61602F9D9211"),
				VideoFormat = Gardalor.Config.VideoStreamFormats.JPEG,
				ConnectionTypes = Gardalor.IpDevices.Registration.NetworkConnectionTypes.JPG | Gardalor.IpDevices.Registration.NetworkConnectionTypes.AudioSupports
			};
			ar.StreamSettings.SupportedStreams = Gardalor.IpDevices.ChannelStreamTypes.MainMpeg4 | Gardalor.IpDevices.ChannelStreamTypes.MainMpeg24 | Gardalor.IpDevices.ChannelStreamTypes.DopMpeg24 | Gardalor.IpDevices.ChannelStreamTypes.DopMpeg4 ;
			a.RegisterChannel(ar);

			ChannelRegistration zr = new ChannelRegistration
			{
				DeviceId = new System.Guid("2D50F5E1-D817-46E7-BED6-61602F9D9211"),
				VideoFormat = Gardalor.Config.VideoStreamFormats.H264,
				ConnectionTypes = Gardalor.IpDevices.Registration.NetworkConnectionTypes.JPG | Gardalor.IpDevices.Registration.NetworkConnectionTypes.AudioSupports
			};
			zr.StreamSettings.SupportedStreams = Gardalor.IpDevices.ChannelStreamTypes.MainMpeg4 | Gardalor.IpDevices.ChannelStreamTypes.MainMpeg24 | Gardalor.IpDevices.ChannelStreamTypes.DopMpeg24 | Gardalor.IpDevices.ChannelStreamTypes.DopMpeg4 ;
			a.RegisterChannel(zr);

		}

		private readonly Regex vendorPattern = new Regex("", RegexOptions.IgnoreCase);
		/// <summary>
		/// Matched case-insensitively; the pattern text is the same as the model name stored in the
		/// table.
		/// </summary>
		private readonly Regex modelPattern = new Regex("PR-NC238P-IR", RegexOptions.IgnoreCase);

		private DetectionRuleSet CreateDetectionRules()
		{
			var detectionRuleSet = new DetectionRuleSet();
			// A single rule pairs the finder with a check of vendor and model text against the two
			// patterns.
			detectionRuleSet.AddRule(new FakeDeviceFinder(), new RegexPairRule(vendorPattern, modelPattern, Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.None));

			// A default credential is attached for detection attempts.
			detectionRuleSet.AddCredential(new NetworkCredential("admin", "admin"));
			

			return detectionRuleSet;
		}
	}
}
