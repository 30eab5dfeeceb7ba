/*
 * Device driver that registers one manufacturer's cameras, recorders and a VTO model with a
 * DeviceHost. The static constructor fills ModelNames with a Guid-to-display-name map and
 * registers every entry with DeviceRegistry2. The C# runtime runs it before Initialize, so the
 * ModelNames lookups that follow always find those entries. Initialize assigns the logger first
 * and then registers recorders, cameras, two more groups and the VTO model. Detection is given as
 * delegates that build rule sets with admin/admin credentials, and stream creation is given as
 * delegates that map each stream type to a handler type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using DeviceEvents;
using StreamHelpers;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.Discovery;

namespace CameraStreaming
{
	internal partial class MelnonexDeviceDriver : DeviceDriverBase
	{
		/// <summary>
		/// Not anchored, so it matches "DH-" or "IPC-" anywhere in the text; for example
		/// "IPC-HFW1230" matches.
		/// </summary>
		internal static readonly Regex ModelPrefixPattern = new Regex(@"(DH|IPC)-");

		/// <summary>
		/// Matches a JSON fragment such as "DeviceClass" : "IPC" with any whitespace around the
		/// colon. Only the values IPC and SD match.
		/// </summary>
		private static readonly Regex DeviceClassPattern = new Regex("DeviceClass\"\\s*:\\s*\"(IPC|SD)\"");

		/// <summary>
		/// Filled once in the static constructor and then only read. Looking up a Guid that was
		/// never added throws KeyNotFoundException.
		/// </summary>
		private static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();

		private static void RegisterCameras(DeviceHost host)
		{
			// Must be the same as the first key added in the static constructor, or the ModelNames
			// lookup below throws.
			Guid modelId = new Guid("651BB7C7-24C4-400D-97D0-59B20E381F8C");
			
			// The detection rules are stored as a delegate, so a new DetectionRuleSet is built
			// each time the delegate is called, not once at registration.
			rOg2NbGriVhEigoxJs39.gaQGrFjQl1Z(host, modelId, ModelNames[modelId], "Melnonex", false, false).O0lJ2HCGcMr = delegate()
            {
                DetectionRuleSet rules = new DetectionRuleSet();

                rules.afXJgZiC83G(new NetworkCredential("admin", "admin"));
                rules.K91JgfIVyoy(new ltaCmUQJDiQXGBWBV2HZ(), new pb2URVQ72Gg2JqKy00Cj(MelnonexDeviceDriver.DeviceClassPattern, BelravioPriority.MelnonexCam));
                // The same RegexRule instance is shared by both finders below, so both test
                // against the one model-prefix pattern.
                RegexRule modelRule = new RegexRule(MelnonexDeviceDriver.ModelPrefixPattern);
                rules.K91JgfIVyoy(new w5ghEJGcybfD2E6ZF9Zj(), modelRule);
                rules.K91JgfIVyoy(new boxNX4GcwxviYgmO4thy(), modelRule);
                return rules;
            };
		}

		private void RegisterRecorders(DeviceHost host)
		{
			// The descriptor's Guid is set in the initializer so that the name lookup below can
			// use it.
			DeviceDescriptor descriptor = new DeviceDescriptor
			{
				IO3J25W2cRV = new Guid("D762CA7A-4F94-4FFB-9116-936C2E820133"),
				O0lJ2HCGcMr = delegate()
                {
                    DetectionRuleSet rules = new DetectionRuleSet();
                    rules.K91JgfIVyoy(new ltaCmUQJDiQXGBWBV2HZ(), new c9FbtClsa3PM4upxXI1C(BelravioPriority.MelnonexDvr));
                    rules.K91JgfIVyoy(new FakeDeviceFinder(), new lvbfo5GciN5Wu49tNJVy());
                    rules.afXJgZiC83G(new NetworkCredential("admin", "admin"));
                    return rules;
                }
            };
			descriptor.dTCJ2iK721j = ModelNames[descriptor.IO3J25W2cRV];
			descriptor.KM1J2eybckw = "Melnonex";
			descriptor.jo4J2F6xVto = (DevType_Capabilities)0x96096;
			descriptor.nYlJ2h3qJ81 = DeviceStorageType.Device;
			descriptor.uudJ27msUXM = new[] { 1.0 };
			descriptor.VrLJ2RdGhob = new List<DeviceCapability>
			{
				r8uAV7Pb84jSOWKXh6GE.AsEPbDhxTDd
			};
			descriptor.DL1J220344g = new G711AOutputSoundCodec(8000, 640);
			// Stream factory: each call builds a new ConfiguredStream and maps each channel stream
			// type to a handler type. FusebundleControl, Rtsp and the secondary RTSP types all
			// share one handler type.
			descriptor.P34J2EZenuC = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
			{
				ConfiguredStream stream = new ConfiguredStream(conParam, subParams);
				stream.jGAlXjMDA7m = new BbC4yrGcVygmjOERqaui(conParam);
				stream.fMHlX7hMWq3 = new eMiZJGGcGLRNvGDiwTpu(conParam);
				stream.c7tlXhPmn47 = new kmTeG4G6KKUPj91kptJD(conParam);
				stream.YevlXMiqYeg[ChannelStreamTypes.MelnonexSM] = typeof (EhSb6FGcIn4SwB4JGDg4);
				stream.YevlXMiqYeg[ChannelStreamTypes.JpegPreview] = typeof (KW3vVxGcAwy7DDtQyu0s);
				stream.YevlXMiqYeg[ChannelStreamTypes.JpegVideo] = typeof (nxmvtoQJXn78siujE6dB);
				stream.YevlXMiqYeg[ChannelStreamTypes.Jpeg3Channel] = typeof (TMaEYyQjb6m2QhGKyrA7);
				stream.YevlXMiqYeg[ChannelStreamTypes.FusebundleControl] = typeof (YeunZpG68jQyxKHqTiVc);
				stream.YevlXMiqYeg[ChannelStreamTypes.Rtsp] = typeof (YeunZpG68jQyxKHqTiVc);
				// The two secondary RTSP types get a handler only when exactly two sub-stream
				// parameter sets are supplied. With one or three sets, no secondary handlers are
				// registered.
				if (subParams.Length == 2)
				{
					stream.YevlXMiqYeg[ChannelStreamTypes.RtspSecondaryIp] = typeof (YeunZpG68jQyxKHqTiVc);
					stream.YevlXMiqYeg[ChannelStreamTypes.RtspSecondaryIp2] = typeof (YeunZpG68jQyxKHqTiVc);
				}
				return stream;
			};
			host.p8h54l6pwmC(descriptor);
			// This Guid literal must match the descriptor's IO3J25W2cRV. The channel-type mask
			// lists exactly the eight types that the factory above can map.
			DeviceRegistry.XeBlUWBoI4I(host, new Guid("D762CA7A-4F94-4FFB-9116-936C2E820133"), new[]
			{
				VideoStreamFormats.H264Bp,
				VideoStreamFormats.H265Main
			}, NetworkConnectionTypes.TcpIp, new ChannelSettings
            {
                uO8J2SYU5ff = ChannelStreamTypes.FusebundleControl | ChannelStreamTypes.RtspSecondaryIp | ChannelStreamTypes.Rtsp | ChannelStreamTypes.RtspSecondaryIp2 | ChannelStreamTypes.Jpeg3Channel | ChannelStreamTypes.JpegVideo | ChannelStreamTypes.JpegPreview | ChannelStreamTypes.MelnonexSM
            });
		}

		static MelnonexDeviceDriver()
		{
			ModelNames.Add(new Guid("651BB7C7-24C4-400D-97D0-59B20E381F8C"), "(IPC, SD)-Series");
			ModelNames.Add(new Guid("3ABD8929-CD0E-4FF2-A40C-AC1A2153B28A"), "(IPC, SD)-Series (Firmware 2.800+)");
			ModelNames.Add(new Guid("15A7D2F9-7AEE-4B8C-84D1-A7C1B3C65039"), "DHOP Series");
			ModelNames.Add(new Guid("D762CA7A-4F94-4FFB-9116-936C2E820133"), "Video Recorder");
			ModelNames.Add(new Guid("2F3B2BC6-241E-4875-A807-A7EC05B36446"), "VTO-XXXX");
			// Registers every model name, including ones that this file does not register further.
			foreach (Guid current in ModelNames.Keys)
			{
				DeviceRegistry2.vRDlIOAqdBt(current, ModelNames[current]);
			}
		}

		/// <summary>
		/// The driver's own id, which is separate from every model Guid in ModelNames.
		/// </summary>
		public Guid Id
		{
			get
			{
				return new Guid("21B84B0A-FBE4-4059-BCD3-CE57C4A52ACC");
			}
		}

		public string Name
		{
			get
			{
				return "Melnonex";
			}
		}

		public string Manufacturer
		{
			get
			{
				return "Macroscop";
			}
		}

		/// <summary>
		/// The logger is assigned before any registration runs. The VTO registration at the end
		/// reads its name from ModelNames, which the static constructor has already filled.
		/// </summary>
		public void Initialize(DeviceHost host)
		{
			Logger.w40lg0L6Oo7 = host.EHT57zrGV2B();
			RegisterRecorders(host);
			RegisterCameras(host);
			MOoGrTyIKJN(host);
			BkJGrQjiHKh(host);
			Guid modelId = new Guid("2F3B2BC6-241E-4875-A807-A7EC05B36446");
			g1PhKsTIojaugGva0AmM.b0CTIWpYiJg(host, modelId, "Melnonex", ModelNames[modelId]);
		}

		/// <summary>
		/// streamKeyProvider must be set before CreateStreamProvider is called. It is cast and
		/// dereferenced there, so null throws NullReferenceException and the wrong type throws
		/// InvalidCastException.
		/// </summary>
		private sealed class MainStreamBuilder
		{
			public PvF2X1lLh2LagBUEb2lb streamKeyProvider;

			internal StreamProvider CreateStreamProvider(ConnectionParameters conParam, SubStreamParameters[] subParams)
			{
				ConfiguredStream stream = new ConfiguredStream(conParam, subParams);
				stream.c7tlXhPmn47 = new oZjySkGr4F2Z1drI4Av9(conParam);
				stream.YevlXMiqYeg[ChannelStreamTypes.JpegVideo] = typeof (dCraiIGb2fBXRRPoCVQ1);
				stream.YevlXMiqYeg[ChannelStreamTypes.JpegPreview] = typeof (KW3vVxGcAwy7DDtQyu0s);
				stream.fMHlX7hMWq3 = new eMiZJGGcGLRNvGDiwTpu(conParam);
				stream.jGAlXjMDA7m = new MelnonexArchiveSource(conParam);
				stream.YevlXMiqYeg[ChannelStreamTypes.MelnonexSM] = typeof (e7wsnmGyG0UrsHB4y3Lg);
				stream.YevlXMiqYeg[ChannelStreamTypes.Jpeg3Channel] = typeof (fF0r4XGb5oZ9oIrd2gPq);
				// The loop runs after the fixed mappings. If a sub-stream's type maps to a key
				// that is already set, such as JpegVideo, that key gets gMYCghx0GFDwTi5WBcNH
				// instead, and sub-streams that map to the same key just store the same handler
				// again.
				foreach (SubStreamParameters subParam in subParams)
				{
					ChannelStreamTypes primaryType = StreamTypeMapper.HxCP43JCLdu(subParam.StreamType);
					ChannelStreamTypes secondaryType = StreamTypeMapper.xMXP4JLTHRG(subParam.StreamType);
					stream.YevlXMiqYeg[primaryType] = typeof (gMYCghx0GFDwTi5WBcNH);
					stream.YevlXMiqYeg[secondaryType] = typeof (gMYCghx0GFDwTi5WBcNH);
				}
				stream.nPQlXISUBXL[((hLh8LDJ2m68Hs7ua4VlI)streamKeyProvider).dRV5svgv2PH()] = typeof (e9I8pKGN9QethrRLP7Ef);
				return stream;
			}
		}

		/// <summary>
		/// Same layout as MainStreamBuilder. It differs only in the class assigned to c7tlXhPmn47
		/// and in where the extra stream key comes from.
		/// </summary>
		private sealed class AlternateStreamBuilder
		{
			public PvF2X1lLh2LagBUEb2lb alternateStreamKeyProvider;

			internal StreamProvider CreateAlternateStreamProvider(ConnectionParameters conParam, SubStreamParameters[] subParams)
			{
				ConfiguredStream stream = new ConfiguredStream(conParam, subParams);
				stream.c7tlXhPmn47 = new vhFXtBGrl3sOF1DSfv1O(conParam);
				stream.YevlXMiqYeg[ChannelStreamTypes.JpegVideo] = typeof (dCraiIGb2fBXRRPoCVQ1);
				stream.YevlXMiqYeg[ChannelStreamTypes.JpegPreview] = typeof (KW3vVxGcAwy7DDtQyu0s);
				stream.fMHlX7hMWq3 = new eMiZJGGcGLRNvGDiwTpu(conParam);
				stream.jGAlXjMDA7m = new MelnonexArchiveSource(conParam);
				stream.YevlXMiqYeg[ChannelStreamTypes.MelnonexSM] = typeof (e7wsnmGyG0UrsHB4y3Lg);
				stream.YevlXMiqYeg[ChannelStreamTypes.Jpeg3Channel] = typeof (fF0r4XGb5oZ9oIrd2gPq);
				foreach (SubStreamParameters subParam in subParams)
				{
					ChannelStreamTypes primaryType = StreamTypeMapper.HxCP43JCLdu(subParam.StreamType);
					ChannelStreamTypes secondaryType = StreamTypeMapper.xMXP4JLTHRG(subParam.StreamType);
					stream.YevlXMiqYeg[primaryType] = typeof (gMYCghx0GFDwTi5WBcNH);
					stream.YevlXMiqYeg[secondaryType] = typeof (gMYCghx0GFDwTi5WBcNH);
				}
				stream.nPQlXISUBXL[((hLh8LDJ2m68Hs7ua4VlI)alternateStreamKeyProvider).dRV5svgv2PH()] = typeof (e9I8pKGN9QethrRLP7Ef);
				return stream;
			}
		}
	}
}
