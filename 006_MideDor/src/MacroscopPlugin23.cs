/*
 * Registers a family of camera device types with a plugin host. A static constructor fills a
 * GUID-to-model-name table and registers each name in a model registry, and Initialize then calls
 * one registration method per model. Each method builds a device-type record (discovery-kit
 * factory, capabilities, port list, camera-service factory), hands it to the host, and then
 * registers one media-stream record per video format the model accepts. The camera-service
 * factories run later, once per connection, and choose frame-provider types for each channel
 * stream from the formats in the sub-stream parameters they receive. Every registration method
 * indexes the model-name table by its own GUID, so the table must be filled first.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.Discovery.Verificators.RegularExpression;

using System.Text.RegularExpressions;
using System.Net;

using Gardalor.IpDevices.OutputSoundCodecs;

/// <summary>
/// Implements IPlugin; Initialize receives the host, and every device-type and media-stream record
/// below is registered on that host.
/// </summary>
public class MacroscopPlugin23 : IPlugin
{
	/// <summary>
	/// Neither this GUID nor AlternativeDeviceGuid has an entry in ModelNamesByGuid. Both appear
	/// only as alternative GUIDs of the Bxxxx device type, so indexing the table with either of
	/// them would throw KeyNotFoundException.
	/// </summary>
	public const string LegacyDeviceGuid = "3FA5B7E7-BE1D-44de-B501-FDB7CF4AC05C";
	public const string F7210DeviceGuid = "0840BC58-C8F2-4ECC-AECF-71CD292075CF";
	public const string F3110DeviceGuid = "0D00FC2D-D9BF-40EB-992E-78934B7E6411";
	public const string BxxxxDeviceGuid = "043E8E6C-01BC-4174-A04A-BDDE7C7BD856";
	public const string F1100DeviceGuid = "DE341624-3A81-4C5F-BAF7-789FE6550014";
	public const string P5110DeviceGuid = "ADE3A546-1B1C-42B5-8419-453E5EADC952";
	public const string AlternativeDeviceGuid = "380DB2B0-4FEB-4B2C-ACAE-BD6401369D90";
	/// <summary>
	/// Serves three roles: it is the case-insensitive brand pattern in every discovery kit, the
	/// DevTypeBrandName of every device type, and the value of Name. Because it is compiled as a
	/// regular expression, any regex metacharacters added here would change how discovery matches.
	/// </summary>
	public const string BrandName = "Zavio";
    /// <summary>
    /// Filled once by the static constructor and then only read. Each registration method indexes
    /// it by its device GUID, which throws KeyNotFoundException if the GUID was never added. Keys
    /// are parsed Guid values, so the letter case of the GUID constants does not matter.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid;

	/// <summary>
	/// Registers the F1100 as a JPEG-over-HTTP model with PTZ and axis flags. Unlike the other
	/// models it gets no sound codec, digital outputs, audio or IO stream, and its camera service
	/// uses the same providers whatever sub-stream formats are passed.
	/// </summary>
	private void RegisterF1100(IPluginHost b)
	{
		DevType_RegInfo c = new DevType_RegInfo();
		// The delegate builds a fresh discovery kit on each call rather than sharing one instance.
		c.GetDiscoveryKit = delegate
		{
			// The kit needs both patterns: the brand name and the literal "F1100", each matched
			// case-insensitively.
			return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), new Regex("F1100", RegexOptions.IgnoreCase), new NetworkCredential("admin", "admin"), RegexVerificationFlags.None);
		};
		c.DeviceTypeGuid = new Guid(F1100DeviceGuid);
		// This lookup depends on the static constructor having already added F1100DeviceGuid to
		// the table.
		c.DevTypeModelName = ModelNamesByGuid[c.DeviceTypeGuid];
		c.DevTypeBrandName = BrandName;
		c.Capabilities = DevType_Capabilities.Ptz | DevType_Capabilities.HasAxis;
		c.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor};
		// This factory never indexes subParams, so it works even for an empty array; Primary and
		// MainArchiveStream always get the RTSP provider.
		c.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService f = new CameraService(conParam, subParams);
            f.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider3);
			f.StreamProviderTypes[ChannelStreamTypes.MainArchiveStream] = typeof(RtspFrameProvider3);

            // The motion-detection stream uses a detection sub-stream type specific to this model,
            // not the shared one used by the Bxxxx, F3110 and F7210 registrations.
            f.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(MideDor.DevCon.Zavio.Models.F1100.Detection.Zavio_F1100_DetectionSubStream);
			return f;
		};
		b.RegisterDevType(c);
		MediaStream_RegInfo e = new MediaStream_RegInfo();
		e.DeviceTypeGuid = new Guid(F1100DeviceGuid);
		e.StreamFormat = VideoStreamFormats.JPEG;
		e.ConnectionType = NetworkConnectionTypes.HTTP;
		// Only three stream types are declared, with no Extra streams. This matches the camera
		// service, which sets no provider for ExtraStream or ExtraArchiveStream.
		e.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.MdStream;
		// Both arrays are created with two slots and nothing is assigned to them, so each element
		// keeps its default value.
		e.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		e.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
		b.RegisterMediaStreamInfo(e);
	}

	/// <summary>
	/// Registers the broad Bxxxx, Dxxxx, Fxxxx series. It is the only registration that picks
	/// providers by codec (H264 versus anything else) and the only one that declares alternative
	/// GUIDs.
	/// </summary>
	private void RegisterBxxxxSeries(IPluginHost b)
	{
		DevType_RegInfo c = new DevType_RegInfo();
		c.GetDiscoveryKit = delegate
		{
			// The model pattern is null, so only the brand pattern is supplied, unlike the other
			// kits, which each pass a model-specific pattern.
			return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, new NetworkCredential("admin", "admin"), RegexVerificationFlags.None);
		};
		c.DeviceTypeGuid = new Guid(BxxxxDeviceGuid);
		// Two extra GUIDs are attached to this device type as alternatives. The static constructor
		// does not add them to the model-name table.
		c.DeviceAlternativeGuids = new Guid[]
		{ 
			new Guid(AlternativeDeviceGuid),
			new Guid(LegacyDeviceGuid),
		};
		c.DevTypeModelName = ModelNamesByGuid[c.DeviceTypeGuid];
		c.DevTypeBrandName = BrandName;
		c.Capabilities = DevType_Capabilities.Ptz | DevType_Capabilities.HasAxis | DevType_Capabilities.ManualFocus;
		c.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor};
		c.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService s = new CameraService(conParam, subParams);
            // The motion-detection stream is set before the codec branches, so it is present
            // however the video streams resolve.
            s.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(MideDor.DevCon.Zavio.Models.Detection.Zavio_DetectionSubStream);

            // subParams[0] is read without a length check, so the factory requires at least one
            // sub-stream parameter; an empty array throws IndexOutOfRangeException here.
            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
			{
				s.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(Mp4FrameProvider);
				s.StreamProviderTypes[ChannelStreamTypes.MainArchiveStream] = typeof(Mp4FrameProvider);
			}
			else 
			{
				s.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider3);
				s.StreamProviderTypes[ChannelStreamTypes.MainArchiveStream] = typeof(RtspFrameProvider3);
			}

			// Extra streams are configured only when exactly two parameters arrive. For example,
			// [H264, JPEG] gives Mp4FrameProvider for Primary and MainArchiveStream and
			// RtspFrameProvider3 for ExtraStream and ExtraArchiveStream. With one or three
			// parameters, the Extra entries are left unset.
			if (subParams.Length == 2) 
			{
				if (subParams[1].StreamFormat == VideoStreamFormats.H264)
				{
					s.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(Mp4FrameProvider);
					s.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(Mp4FrameProvider);
				}
				else 
				{
					s.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspFrameProvider3);
					s.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspFrameProvider3);
				}
			}
			return s;
		};
		b.RegisterDevType(c);
		// Four HTTP media records follow, for JPEG, H264, MPEG4 and MP4, all declaring the same
		// five stream types.
		MediaStream_RegInfo e = new MediaStream_RegInfo
		{
			DeviceTypeGuid = c.DeviceTypeGuid,
			StreamFormat = VideoStreamFormats.JPEG,
			ConnectionType = NetworkConnectionTypes.HTTP
		};
		e.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.MdStream;
		b.RegisterMediaStreamInfo(e);
		MediaStream_RegInfo f = new MediaStream_RegInfo
		{
			DeviceTypeGuid = c.DeviceTypeGuid, 
			StreamFormat = VideoStreamFormats.H264,
			ConnectionType = NetworkConnectionTypes.HTTP
		};
		f.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.MdStream;
		b.RegisterMediaStreamInfo(f);
		MediaStream_RegInfo m = new MediaStream_RegInfo
		{
			DeviceTypeGuid = c.DeviceTypeGuid, 
			StreamFormat = VideoStreamFormats.MPEG4,
			ConnectionType = NetworkConnectionTypes.HTTP
		};
		m.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.MdStream;
		// Unlike the other three records, the MPEG4 record goes through
		// MediaStreamRegistrar.RegisterIfKnownFormat instead of being passed straight to the host.
		MediaStreamRegistrar.RegisterIfKnownFormat(b, m);
		MediaStream_RegInfo p = new MediaStream_RegInfo
		{
			DeviceTypeGuid = c.DeviceTypeGuid, 
			StreamFormat = VideoStreamFormats.MP4,
			ConnectionType = NetworkConnectionTypes.HTTP,
		};
		p.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.MdStream;
		b.RegisterMediaStreamInfo(p);
	}

	/// <summary>
	/// Registers the F3110 with digital inputs, PTZ, axis and manual-focus flags, a G.711 µ-law
	/// output codec, and three TCP media records that add AudioDirect and IO to the stream set.
	/// </summary>
	private void RegisterF3110(IPluginHost b)
	{
		DevType_RegInfo c = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(F3110DeviceGuid)
		};
		c.GetDiscoveryKit = delegate
		{
			// The kit needs the brand pattern together with the literal "F3110", both
			// case-insensitive.
			return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), new Regex("F3110", RegexOptions.IgnoreCase), new NetworkCredential("admin", "admin"), RegexVerificationFlags.None);
		};
		c.DevTypeModelName = ModelNamesByGuid[c.DeviceTypeGuid];
		c.DevTypeBrandName = BrandName;
		c.Capabilities = DevType_Capabilities.DigitalInputs | DevType_Capabilities.Ptz | DevType_Capabilities.HasAxis | DevType_Capabilities.ManualFocus;
		c.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor};
		// Only the F3110, F7210 and P5110 registrations set an output sound codec, which pairs
		// with their AudioDirect stream mapping.
		c.SupportedOutputSoundCodec = new G711UOutputSoundCodec(8000, 1000);
		c.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService p = new CameraService(conParam, subParams);
            // The digital-output controller is built from the same connection parameters that the
            // camera service receives.
            p.DigitalOutputs = new AxisDigitalOutput(conParam);
            p.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(MideDor.DevCon.Zavio.Models.Detection.Zavio_DetectionSubStream);
			p.StreamProviderTypes[ChannelStreamTypes.AudioDirect] = typeof(AudioTransmitStream2);
			// The IO stream maps to this model's alarm sub-stream type. The P5110 registration
			// reuses the same type.
			p.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.Zavio.Models.F3110.IO.Zavio_F3110_AlarmSubStream);

			// The JPEG, MP4 and H264 branches all choose RtspFrameProvider3. A fourth format, such
			// as MPEG4, matches none of them and leaves Primary and MainArchiveStream without a
			// provider. As in the Bxxxx factory, an empty subParams throws here.
			if(subParams[0].StreamFormat == VideoStreamFormats.JPEG)
			{
				p.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider3);
				p.StreamProviderTypes[ChannelStreamTypes.MainArchiveStream] = typeof(RtspFrameProvider3);
			}
			else if(subParams[0].StreamFormat == VideoStreamFormats.MP4)
			{
				p.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider3);
				p.StreamProviderTypes[ChannelStreamTypes.MainArchiveStream] = typeof(RtspFrameProvider3);
			}
			else if(subParams[0].StreamFormat == VideoStreamFormats.H264)
			{
				p.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider3);
				p.StreamProviderTypes[ChannelStreamTypes.MainArchiveStream] = typeof(RtspFrameProvider3);
			}

			// The same rule applies to the second parameter: it is read only when exactly two are
			// passed, and only these three formats assign Extra providers.
			if(subParams.Length == 2)
			{
				if(subParams[1].StreamFormat == VideoStreamFormats.JPEG)
				{
					p.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspFrameProvider3);
					p.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspFrameProvider3);
				}
				else if(subParams[1].StreamFormat == VideoStreamFormats.MP4)
				{
					p.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspFrameProvider3);
					p.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspFrameProvider3);
				}
				else if(subParams[1].StreamFormat == VideoStreamFormats.H264)
				{
					p.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspFrameProvider3);
					p.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspFrameProvider3);
				}
			}
			return p;
		};
		b.RegisterDevType(c);
		// Three TCP records follow, one per format the camera service branches on, and each
		// declares all seven stream types.
		MediaStream_RegInfo @do = new MediaStream_RegInfo()
		{
			DeviceTypeGuid = new Guid(F3110DeviceGuid), 
			StreamFormat = VideoStreamFormats.JPEG, 
			ConnectionType = NetworkConnectionTypes.TCP
		};
		@do.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO;
		MediaStream_RegInfo e = @do;
		b.RegisterMediaStreamInfo(e);
		MediaStream_RegInfo ev = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(F3110DeviceGuid), 
			StreamFormat = VideoStreamFormats.MP4, 
			ConnectionType = NetworkConnectionTypes.TCP
		};
		ev.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO;
		MediaStream_RegInfo f = ev;
		b.RegisterMediaStreamInfo(f);
		MediaStream_RegInfo gd = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(F3110DeviceGuid), 
			StreamFormat = VideoStreamFormats.H264, 
			ConnectionType = NetworkConnectionTypes.TCP
		};
		gd.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO;
		MediaStream_RegInfo m = gd;
		b.RegisterMediaStreamInfo(m);
	}

	/// <summary>
	/// Registers the F7210 in the same way as the F3110. Only the GUID, the model pattern and the
	/// IO alarm sub-stream type differ.
	/// </summary>
	private void RegisterF7210(IPluginHost b)
	{
		DevType_RegInfo c = new DevType_RegInfo
		{
			DeviceTypeGuid = new Guid(F7210DeviceGuid)
		};
		c.GetDiscoveryKit = delegate
		{
			// The kit needs the brand pattern together with the literal "F7210", both
			// case-insensitive.
			return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), new Regex("F7210", RegexOptions.IgnoreCase), new NetworkCredential("admin", "admin"), RegexVerificationFlags.None);
		};
		c.DevTypeModelName = ModelNamesByGuid[c.DeviceTypeGuid];
		c.DevTypeBrandName = BrandName;
		c.Capabilities = DevType_Capabilities.DigitalInputs | DevType_Capabilities.Ptz | DevType_Capabilities.HasAxis | DevType_Capabilities.ManualFocus;
		c.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor};
		c.SupportedOutputSoundCodec = new G711UOutputSoundCodec(8000, 1000);
		c.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService p = new CameraService(conParam, subParams);
            p.DigitalOutputs = new AxisDigitalOutput(conParam);
            p.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(MideDor.DevCon.Zavio.Models.Detection.Zavio_DetectionSubStream);
			p.StreamProviderTypes[ChannelStreamTypes.AudioDirect] = typeof(AudioTransmitStream2);
			// The IO stream uses this model's own alarm sub-stream type rather than the F3110 one.
			p.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.Zavio.Models.F7210.IO.Zavio_F7210_AlarmSubStream);

			// As with the F3110, each of the three recognised formats selects RtspFrameProvider3,
			// and any other format leaves Primary and MainArchiveStream unset.
			if (subParams[0].StreamFormat == VideoStreamFormats.JPEG)
			{
				p.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider3);
				p.StreamProviderTypes[ChannelStreamTypes.MainArchiveStream] = typeof(RtspFrameProvider3);
			}
			else if(subParams[0].StreamFormat == VideoStreamFormats.MP4)
			{
				p.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider3);
				p.StreamProviderTypes[ChannelStreamTypes.MainArchiveStream] = typeof(RtspFrameProvider3);
			}
			else if(subParams[0].StreamFormat == VideoStreamFormats.H264)
			{
				p.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider3);
				p.StreamProviderTypes[ChannelStreamTypes.MainArchiveStream] = typeof(RtspFrameProvider3);
			}

			if(subParams.Length == 2)
			{
				if(subParams[1].StreamFormat == VideoStreamFormats.JPEG)
				{
					p.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspFrameProvider3);
					p.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspFrameProvider3);
				}
				else if(subParams[1].StreamFormat == VideoStreamFormats.MP4)
				{
					p.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspFrameProvider3);
					p.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspFrameProvider3);
				}
				else if(subParams[1].StreamFormat == VideoStreamFormats.H264)
				{
					p.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspFrameProvider3);
					p.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspFrameProvider3);
				}
			}
			return p;
		};
		b.RegisterDevType(c);
		// There are three TCP records, for JPEG, MP4 and H264, each with the full seven-stream
		// set.
		MediaStream_RegInfo @do = new MediaStream_RegInfo()
		{
			DeviceTypeGuid = new Guid(F7210DeviceGuid), 
			StreamFormat = VideoStreamFormats.JPEG, 
			ConnectionType = NetworkConnectionTypes.TCP
		};
		@do.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO;
		MediaStream_RegInfo e = @do;
		b.RegisterMediaStreamInfo(e);
		MediaStream_RegInfo ev = new MediaStream_RegInfo()
		{
			DeviceTypeGuid = new Guid(F7210DeviceGuid), 
			StreamFormat = VideoStreamFormats.MP4, 
			ConnectionType = NetworkConnectionTypes.TCP
		};
		ev.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO;
		MediaStream_RegInfo f = ev;
		b.RegisterMediaStreamInfo(f);
		MediaStream_RegInfo gd = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(F7210DeviceGuid), 
			StreamFormat = VideoStreamFormats.H264, 
			ConnectionType = NetworkConnectionTypes.TCP
		};
		gd.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO;
		MediaStream_RegInfo m = gd;
		b.RegisterMediaStreamInfo(m);
	}

	/// <summary>
	/// Registers the P5110 family, the only one here that declares the DigitalOutputs capability
	/// flag and that attaches a PTZ controller to its camera service.
	/// </summary>
	private void RegisterP5110(IPluginHost b)
	{
		DevType_RegInfo c = new DevType_RegInfo()
		{
			DeviceTypeGuid = new Guid(P5110DeviceGuid)
		};
		c.GetDiscoveryKit = delegate
		{
			// Instead of a model number, the second pattern matches a descriptive model string
			// (case-insensitive), and the slash in it is treated as a literal character.
			return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), new Regex("264 Mega IR Pan/Tilt", RegexOptions.IgnoreCase), new NetworkCredential("admin", "admin"), RegexVerificationFlags.None);
		};
		c.DevTypeModelName = ModelNamesByGuid[c.DeviceTypeGuid];
		c.DevTypeBrandName = BrandName;
		c.SupportedOutputSoundCodec = new G711UOutputSoundCodec(8000, 1000);
		c.Capabilities = DevType_Capabilities.DigitalInputs | DevType_Capabilities.HasAxis | DevType_Capabilities.ManualFocus | DevType_Capabilities.Ptz | DevType_Capabilities.DigitalOutputs;
		c.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor};
		c.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
		{
			CameraService p = new CameraService(conParam, subParams);
            p.DigitalOutputs = new AxisDigitalOutput(conParam);
			// A PTZ controller is assigned only in this factory, even though the F1100, Bxxxx,
			// F3110 and F7210 registrations also declare the Ptz capability.
			p.PtzController = new AxisPtzController(conParam);
			// Motion detection uses a P5110-specific detection sub-stream type.
			p.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(MideDor.DevCon.Zavio.Models.P5110.Detection.Zavio_P5110_DetectionSubStream);
			p.StreamProviderTypes[ChannelStreamTypes.AudioDirect] = typeof(AudioTransmitStream2);
			// The IO stream reuses the F3110 alarm sub-stream type.
			p.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.Zavio.Models.F3110.IO.Zavio_F3110_AlarmSubStream);

			// Provider selection matches the F3110 factory: the three recognised formats map to
			// RtspFrameProvider3, an unrecognised format leaves the entries unset, and the factory
			// needs at least one parameter.
			if(subParams[0].StreamFormat == VideoStreamFormats.JPEG)
			{
				p.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider3);
				p.StreamProviderTypes[ChannelStreamTypes.MainArchiveStream] = typeof(RtspFrameProvider3);
			}
			else if(subParams[0].StreamFormat == VideoStreamFormats.MP4)
			{
				p.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider3);
				p.StreamProviderTypes[ChannelStreamTypes.MainArchiveStream] = typeof(RtspFrameProvider3);
			}
			else if(subParams[0].StreamFormat == VideoStreamFormats.H264)
			{
				p.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider3);
				p.StreamProviderTypes[ChannelStreamTypes.MainArchiveStream] = typeof(RtspFrameProvider3);
			}

			if(subParams.Length == 2)
			{
				if(subParams[1].StreamFormat == VideoStreamFormats.JPEG)
				{
					p.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspFrameProvider3);
					p.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspFrameProvider3);
				}
				else if(subParams[1].StreamFormat == VideoStreamFormats.MP4)
				{
					p.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspFrameProvider3);
					p.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspFrameProvider3);
				}
				else if(subParams[1].StreamFormat == VideoStreamFormats.H264)
				{
					p.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspFrameProvider3);
					p.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspFrameProvider3);
				}
			}
			return p;
		};
		b.RegisterDevType(c);
		// There are three TCP records, keyed to P5110DeviceGuid, with the same seven stream types
		// as the F3110 and F7210 records.
		MediaStream_RegInfo @do = new MediaStream_RegInfo()
		{
			DeviceTypeGuid = new Guid(P5110DeviceGuid), 
			StreamFormat = VideoStreamFormats.JPEG, 
			ConnectionType = NetworkConnectionTypes.TCP
		};
		@do.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO;
		MediaStream_RegInfo e = @do;
		b.RegisterMediaStreamInfo(e);
		MediaStream_RegInfo ev = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(P5110DeviceGuid), 
			StreamFormat = VideoStreamFormats.MP4, 
			ConnectionType = NetworkConnectionTypes.TCP
		};
		ev.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO;
		MediaStream_RegInfo f = ev;
		b.RegisterMediaStreamInfo(f);
		MediaStream_RegInfo gd = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(P5110DeviceGuid), 
			StreamFormat = VideoStreamFormats.H264, 
			ConnectionType = NetworkConnectionTypes.TCP
		};
		gd.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO;
		MediaStream_RegInfo m = gd;
		b.RegisterMediaStreamInfo(m);
	}

    /// <summary>
    /// Runs once, before the first instance is created or a static member is touched, so
    /// ModelNamesByGuid is filled before Initialize can run. Dictionary.Add throws
    /// ArgumentException on a duplicate key, so the five model GUID constants must stay distinct.
    /// The loop then registers each GUID and name pair in DeviceTypeRegistry, in whatever order the
    /// dictionary enumerates its keys.
    /// </summary>
    static MacroscopPlugin23()
	{
        ModelNamesByGuid = new System.Collections.Generic.Dictionary<Guid, string>();
        ModelNamesByGuid.Add(new Guid(F1100DeviceGuid), "F1100");
		ModelNamesByGuid.Add(new Guid(F3110DeviceGuid), "F3110");
		// Several series share one entry because the Bxxxx registration covers them all, with
		// model matching left to the null pattern in its discovery kit.
		ModelNamesByGuid.Add(new Guid(BxxxxDeviceGuid), "Bxxxx, Dxxxx, Fxxxx");
		ModelNamesByGuid.Add(new Guid(F7210DeviceGuid), "F7210");
		ModelNamesByGuid.Add(new Guid(P5110DeviceGuid), "P5110, P5115, P5210");

        foreach (Guid c in ModelNamesByGuid.Keys)
		{
            DeviceTypeRegistry.RegisterModel(c, ModelNamesByGuid[c]);
		}
	}

	/// <summary>
	/// Each read constructs a new Guid from the same fixed string, so the values always compare
	/// equal. This identity is separate from all the device-type GUIDs above.
	/// </summary>
	public Guid Id 
	{
		get 
		{
			return new Guid("E61072B1-AA7C-4231-A7CF-0029F136EAD7");
		}
	}

	/// <summary>
	/// Returns the brand constant, not the vendor string, so the plugin's name and every registered
	/// brand name share one source.
	/// </summary>
	public string Name
	{
		get
		{
			return BrandName;
		}
	}

	public string VendorName 
	{
		get 
		{
			return "Macroscop";
		}
	}

	/// <summary>
	/// Registers the five models in a fixed sequence. Within each method, the device type is
	/// registered before its media-stream records.
	/// </summary>
	public void Initialize(IPluginHost host)
	{
		RegisterF3110(host);
		RegisterF7210(host);
		RegisterBxxxxSeries(host);
		RegisterF1100(host);
		RegisterP5110(host);
	}
}
