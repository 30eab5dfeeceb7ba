/*
 * Streams a camera's video, audio and metadata over RTSP and pushes decoded frames into the base
 * video stream class. RtspStreamBase picks a stream type from device settings and opens an
 * RtspConfigSession in OpenStream. PlaybackLoop then hands its handlers to ReceiveData, which
 * builds one interleaved channel per active medium and runs a reader loop until the token is
 * cancelled. Video chunks are gathered by frameAssembler and split on MPEG-4 start codes. The
 * pieces go to frameDispatcher, which calls OnMpeg4Frame. Audio is wrapped per codec named in the
 * session's AudioCodecData, and MetadataPacket and RtpPacket3 parse and build packet headers.
 */
using System;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;
using MideDor.DevCon.Novus.Basic.RTP.Core;
using Gardalor.RealTimeFrameProviding;
namespace CameraStreaming
{
	/// <summary>
	/// Session-driven stream base. OpenStream must run before PlaybackLoop, because it creates
	/// rtspSession, which the handlers and the loop read.
	/// </summary>
	public abstract class RtspStreamBase:VideoFrameStreamBase
	{
		protected bool IsTcpTransport;
		protected RtspConfigSession rtspSession;
		/// <summary>
		/// These four flags and IsTcpTransport are read only when OpenStream builds the session, so
		/// changing them takes effect on the next open.
		/// </summary>
		protected bool KeepAliveEnabled=true;
		protected bool UseAuthentication=true;
		protected bool EnableRetransmit=true;
		protected bool EnableMulticast=true;
		/// <summary>
		/// Holds partial video between HandleVideoData calls. It is reset on each open and whenever
		/// an empty chunk arrives.
		/// </summary>
		protected FrameAssembler frameAssembler=new FrameAssembler();
		/// <summary>
		/// Buffers PCMU bytes until a whole block of the G.711 frame granularity is ready; only
		/// whole blocks become sound frames.
		/// </summary>
		protected FixedBlockBuffer g711Decoder=new FixedBlockBuffer(Gardalor.Frames.Sound.RawG711UFrame.Granularity());
		public RtspStreamBase(Gardalor.RealTimeFrameProviding.ConnectionParameters a,Gardalor.RealTimeFrameProviding.SubStreamParameters b):base(a,b)
		{}
		/// <summary>
		/// Chooses the RTSP stream type: sound on gives VideoAndAudio, otherwise VideoOnly. Camera
		/// motion detection then upgrades it to the metadata variant, so sound off with detection
		/// on gives VideoAndMetadata.
		/// </summary>
		protected override bool OpenStream(CancellationToken a)
		{
			MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType b=MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.None;
			if (DeviceSettings.IsSoundOn)
			{
				b=MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
			}
			else
			{
				b=MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoOnly;
			}
			if (DeviceSettings.IsCamMDEnabled)
			{
				if (b==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoAndAudio)
				{
					b=MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata;
				}
				else
				{
					b=MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoAndMetadata;
				}
			}
			// Resets the dispatcher and starts new stream ids and counters; the returned value is
			// not used here.
			base.OpenStream(a);
			// Cleared before the new session so bytes left from an earlier connection are not
			// joined to new data.
			frameAssembler.Reset();
			rtspSession=new RtspConfigSession(DeviceSettings.Login,DeviceSettings.Password,b,Host,Port,StreamPath,DeviceSettings.IsNarrow,UseAuthentication,IsTcpTransport,KeepAliveEnabled,EnableRetransmit,EnableMulticast,DeviceSettings.IsIpv6Enabled);
			// Whether the session connects is the result of opening the stream.
			return rtspSession.Connect();
		}
		protected override void ClearSources()
		{
			// If Disconnect throws, the field is still cleared so the next open builds a new
			// session, and the exception is rethrown to the caller.
			try
			{
				if (rtspSession!=null)
				{
					rtspSession.Disconnect();
					rtspSession=null;
				}
			}
			catch (System.Exception)
			{
				rtspSession=null;
				throw;
			}
		}
		/// <summary>
		/// A null or empty chunk drops any partial frame. Otherwise Append returns a complete
		/// buffer or null, and a complete buffer is split on the MPEG-4 start code. Each non-empty
		/// piece goes to the dispatcher with the video stream id and frame counter. The flag is
		/// passed to Append unchanged; ReceiveData sends decoder configuration with it set to true.
		/// </summary>
		protected virtual void HandleVideoData(byte[] a,bool b)
		{
			if (a==null||a.Length==0)
			{
				frameAssembler.Reset();
				return;
			}
			byte[] c=frameAssembler.Append(a,b);
			if (c!=null)
			{
				foreach (byte[] f in FrameAssembler.SplitFrames(c,StreamHelpers.VideoFormatHelper.GetStartCode(Gardalor.Config.VideoStreamFormats.MPEG4)))
				{
					if (f!=null&&f.Length!=0)
					{
						frameDispatcher.ProcessData(f,0,f.Length,videoStreamId,ref videoFrameCounter);
					}
				}
			}
		}
		/// <summary>
		/// Reads the codec from AudioCodecData, laid out as a 4-byte length c in machine byte
		/// order, then c bytes of UTF-8 codec name, then parameter text to the end. With c=4, the
		/// name is bytes 4 to 7 and the parameters start at byte 8. The name is compared
		/// case-insensitively against four encoding names.
		/// </summary>
		protected virtual void HandleSoundData(byte[] a,bool b)
		{
			if (a==null||a.Length==0)
			{
				return;
			}
			int c=BitConverter.ToInt32(rtspSession.GetSettings().AudioCodecData,0);
			string e=Encoding.UTF8.GetString(rtspSession.GetSettings().AudioCodecData,4,c).Trim();
			Gardalor.Frames.Sound.RawSoundFrame f=null;
			if (string.Compare(e,Basic.Deprecated.EncodingFormats.AAC.ToString(),true)==0)
			{
				string m=Encoding.ASCII.GetString(rtspSession.GetSettings().AudioCodecData,4+c,rtspSession.GetSettings().AudioCodecData.Length-4-c);
				// config is read as hexadecimal and the three length fields as decimal. int.Parse
				// throws if any of them is absent or malformed, while bitrate is optional and
				// stays 0 when it cannot be parsed.
				int n=int.Parse(TextParser.ExtractBetweenChars(m,"config",new char[]{'='},new char[]{';'}),NumberStyles.AllowHexSpecifier);
				int p=int.Parse(TextParser.ExtractBetweenChars(m,"SizeLength",new char[]{'='},new char[]{';'}));
				int s=int.Parse(TextParser.ExtractBetweenChars(m,"IndexLength",new char[]{'='},new char[]{';'}));
				int t=int.Parse(TextParser.ExtractBetweenChars(m,"IndexDeltaLength",new char[]{'='},new char[]{';'}));
				int v=0;
				int.TryParse(TextParser.ExtractBetweenChars(m,"bitrate",new char[]{'='},new char[]{';'}),out v);
				f=new Gardalor.Frames.Sound.RawRTPAACFrame(ReferenceDataBuilder.Build(a),n,t,s,p,v);
			}
			else if (string.Compare(e,Basic.Deprecated.EncodingFormats.PCMU.ToString(),true)==0)
			{
				// Push returns null until a full block has collected, so most small packets
				// produce no frame yet.
				byte[] x=g711Decoder.Push(a);
				if (x==null)
				{
					return;
				}
				f=new Gardalor.Frames.Sound.RawG711UFrame(ReferenceDataBuilder.Build(x));
			}
			else if (string.Compare(e,Basic.Deprecated.EncodingFormats.G726.ToString(),true)==0)
			{
				string y=Encoding.ASCII.GetString(rtspSession.GetSettings().AudioCodecData,4+c,rtspSession.GetSettings().AudioCodecData.Length-4-c);
				// The parameter text is taken as a whole number in thousands, so "32" becomes
				// 32000.
				f=new Gardalor.Frames.Sound.RawG726Frame(ReferenceDataBuilder.Build(a),int.Parse(y)*1000,Gardalor.Frames.Sound.GBitOrder.LittleEndian);
			}
			else if (string.Compare(e,Basic.Deprecated.EncodingFormats.AMR.ToString(),true)==0)
			{
				f=new Gardalor.Frames.Sound.RawGSMAMRFrame(ReferenceDataBuilder.Build(a));
			}
			// Every frame is prepared by the shared base helper before being pushed, the same as
			// video frames in OnMpeg4Frame.
			RtspEnvironment.VideoStreamBase.PrepareFrame(f);
			base.PushSoundFrame(f);
		}
		/// <summary>
		/// Empty hook; subclasses override it to use metadata channel payloads.
		/// </summary>
		protected virtual void OnMetadataReceived(byte[] a,bool b)
		{
		}
		/// <summary>
		/// Empty hook; receives the data passed to the control callback on every channel.
		/// </summary>
		protected virtual void OnControlReceived(byte[] a)
		{
		}
		/// <summary>
		/// Blocks inside ReceiveData for as long as the session's reader loop runs or until the
		/// token is cancelled.
		/// </summary>
		protected override void PlaybackLoop(CancellationToken a)
		{
			rtspSession.ReceiveData(HandleVideoData,HandleSoundData,OnMetadataReceived,OnControlReceived,a);
		}
	}
	/// <summary>
	/// Owns the frame dispatcher and the per-open stream identity used by the video and sound
	/// paths.
	/// </summary>
	public abstract class VideoFrameStreamBase:RtspEnvironment.VideoStreamBase
	{
		protected FrameDispatcher frameDispatcher=new FrameDispatcher();
		public VideoFrameStreamBase(Gardalor.RealTimeFrameProviding.ConnectionParameters a,Gardalor.RealTimeFrameProviding.SubStreamParameters b):base(a,b)
		{
			// Wired once in the constructor, so every frame the dispatcher completes goes through
			// OnMpeg4Frame.
			frameDispatcher.FrameReady=OnMpeg4Frame;
		}
		/// <summary>
		/// Each open gets new video and sound ids with counters back at zero, so frames of a new
		/// connection carry their own ids. It always returns true.
		/// </summary>
		protected override bool OpenStream(CancellationToken a)
		{
			frameDispatcher.Reset();
			videoStreamId=Guid.NewGuid();
			videoFrameCounter=0;
			soundStreamId=Guid.NewGuid();
			soundFrameCounter=0;
			return true;
		}
		protected void OnMpeg4Frame(Gardalor.Frames.Video.RawMPEG4Frame a)
		{
			RtspEnvironment.VideoStreamBase.PrepareFrame(a);
			base.PushVideoFrame(a);
		}
	}
	/// <summary>
	/// Parses a metadata packet whose payload type is 201. DataLength is the big-endian 32-bit
	/// value at offsets b+4 to b+7. ItemCount entries follow from b+8, each read at a 24-byte step,
	/// so entry 2 starts at b+56.
	/// </summary>
	public class MetadataPacket:PacketBase3
	{
		public int DataLength;
		public MetadataEntry[] Entries;
		public MetadataPacket(byte[] a,int b,int c):base(a,b,c)
		{
			PacketType=PayloadType;
			DataLength=a[b+4]<<24|a[b+5]<<16|a[b+6]<<8|a[b+7];
			Entries=new MetadataEntry[(int)ItemCount];
			int e=b+8;
			for (int f=0;f<ItemCount;f++)
			{
				Entries[f]=new MetadataEntry(a,e);
				e+=24;
			}
		}
		/// <summary>
		/// Builds a 32-byte packet. Byte 0 holds version 2 in the top two bits, padding 0 and count
		/// 1, giving 129. Byte 1 is PayloadType, and bytes 2 and 3 carry the length 7, meaning
		/// 32-bit words minus one (7*4+4=32). a and b follow big-endian, then c as one byte, then
		/// the low 24 bits of e, then f, k, m and n big-endian.
		/// </summary>
		public static byte[] BuildMetadataPacket(uint a,uint b,byte c,int e,uint f,uint k,uint m,uint n)
		{
			byte p=2;
			byte s=0;
			byte t=1;
			int v=7;
			byte[] x=new byte[v*4+4];
			x[0]=(byte)((p<<6)|(s<<5)|((t&31)));
			x[1]=PayloadType;
			x[2]=(byte)(((v&65280)>>8));
			x[3]=(byte)((v&255));
			x[4]=(byte)((a>>24));
			x[5]=(byte)(((a&16711680)>>16));
			x[6]=(byte)(((a&65280)>>8));
			x[7]=(byte)((a&255));
			x[8]=(byte)((b>>24));
			x[9]=(byte)(((b&16711680)>>16));
			x[10]=(byte)(((b&65280)>>8));
			x[11]=(byte)((b&255));
			x[12]=c;
			x[13]=(byte)(((e&16711680)>>16));
			x[14]=(byte)(((e&65280)>>8));
			x[15]=(byte)((e&255));
			x[16]=(byte)((f>>24));
			x[17]=(byte)(((f&16711680)>>16));
			x[18]=(byte)(((f&65280)>>8));
			x[19]=(byte)((f&255));
			x[20]=(byte)((k>>24));
			x[21]=(byte)(((k&16711680)>>16));
			x[22]=(byte)(((k&65280)>>8));
			x[23]=(byte)((k&255));
			x[24]=(byte)((m>>24));
			x[25]=(byte)(((m&16711680)>>16));
			x[26]=(byte)(((m&65280)>>8));
			x[27]=(byte)((m&255));
			x[28]=(byte)((n>>24));
			x[29]=(byte)(((n&16711680)>>16));
			x[30]=(byte)(((n&65280)>>8));
			x[31]=(byte)((n&255));
			return x;
		}
		/// <summary>
		/// Static and writable; both the constructor and the builder read it at call time.
		/// </summary>
		public static byte PayloadType=201;
	}
	/// <summary>
	/// Parses an RTP header from a slice of a buffer without copying the payload. RawData keeps the
	/// caller's array, and PayloadOffset and PayloadLength locate the payload inside it.
	/// </summary>
	public class RtpPacket3
	{
		public readonly bool HasPadding;
		public readonly bool HasExtension;
		public readonly byte CsrcCount;
		public bool Marker;
		public readonly ushort SequenceNumber;
		public readonly uint Timestamp;
		public readonly uint Ssrc;
		public readonly uint[] Csrcs;
		public readonly byte PaddingLength;
		public readonly byte[] RawData;
		public readonly int PayloadOffset;
		public readonly int PayloadLength;
		public readonly int ExtensionProfile;
		public readonly int ExtensionLength;
		public readonly byte[] ExtensionData;
		public bool IsProcessed;
		/// <summary>
		/// These three initializers are defaults; the constructor overwrites all of them from the
		/// packet.
		/// </summary>
		public readonly byte Version=2;
		public readonly byte PayloadTypeId=96;
		public readonly int HeaderLength=12;
		public RtpPacket3(byte[] a,int b,int c)
		{
			RawData=a;
			// The slice must be at least the 12-byte fixed header and lie wholly inside the array,
			// with b as its offset and c as its length.
			if (RawData==null||c<12||b<0||b>RawData.Length-c)
			{
				throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");
			}
			Version=(byte)((RawData[b]>>6));
			// Bit 0x20 is the padding flag; the padding count is the last byte of the slice.
			if ((RawData[b]&32)==32)
			{
				HasPadding=true;
			}
			if (HasPadding)
			{
				PaddingLength=RawData[b+c-1];
			}
			if ((RawData[b]&16)==16)
			{
				HasExtension=true;
			}
			CsrcCount=(byte)(RawData[b]&15);
			// Each CSRC adds 4 bytes to the header, so a count of 2 gives a 20-byte header.
			HeaderLength=12+4*((int)((byte)CsrcCount));
			if (HeaderLength>c)
			{
				throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");
			}
			if (HasExtension)
			{
				if (HeaderLength+4>c)
				{
					throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");
				}
				ExtensionProfile=(RawData[b+HeaderLength]<<8)|RawData[b+HeaderLength+1];
				// The extension length field counts 32-bit words. A value of 3 means 12 bytes of
				// extension data after the 4-byte extension header, so the header grows by 16.
				ExtensionLength=4*((RawData[b+HeaderLength+2]<<8)|RawData[b+HeaderLength+3]);
				if (ExtensionLength>c-HeaderLength-4)
				{
					throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");
				}
				ExtensionData=new byte[ExtensionLength];
				Buffer.BlockCopy(RawData,b+HeaderLength+2+2,ExtensionData,0,ExtensionLength);
				HeaderLength+=4+ExtensionLength;
			}
			if ((RawData[b+1]>>7)==1)
			{
				Marker=true;
			}
			PayloadTypeId=(byte)((RawData[b+1]&127));
			SequenceNumber=(ushort)(RawData[b+2]<<8|RawData[b+3]);
			Timestamp=(uint)((uint)(RawData[b+4]<<24)|(uint)(RawData[b+5]<<16)|(uint)(RawData[b+6]<<8)|RawData[b+7]);
			Ssrc=(uint)((uint)(RawData[b+8]<<24)|(uint)(RawData[b+9]<<16)|(uint)(RawData[b+10]<<8)|RawData[b+11]);
			Csrcs=new uint[(int)((byte)CsrcCount)];
			for (int e=0;e<CsrcCount;e++)
			{
				Csrcs[e]=(uint)((uint)(RawData[b+12+4*e]<<24)|(uint)(RawData[b+13+4*e]<<16)|(uint)(RawData[b+14+4*e]<<8)|RawData[b+15+4*e]);
			}
			// Padding may not reach into the header.
			if (PaddingLength>c-HeaderLength)
			{
				throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");
			}
			PayloadOffset=b+HeaderLength;
			// Example: with c=100, a 12-byte header and 4 bytes of padding, the payload is 84
			// bytes starting at b+12.
			PayloadLength=c-HeaderLength-PaddingLength;
			IsProcessed=false;
		}
	}
	/// <summary>
	/// Session variant using SessionSettings. Before the reader starts, it feeds the video handler
	/// the sequence and picture parameters held in the settings.
	/// </summary>
	public class RtspSession:RtspSessionBase
	{
		/// <summary>
		/// Parameters map as a login, b password, c stream type, e host, f port, n authentication,
		/// p TCP transport, s keep-alive, t retransmit and v multicast. k, m and x go to the base
		/// constructor only.
		/// </summary>
		public RtspSession(string a,string b,MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType c,string e,int f,string k,bool m,bool n,bool p,bool s,bool t,bool v,bool x):base(a,b,c,e,f,k,m,x)
		{
			Settings=new SessionSettings();
			Settings.IsInitialized=false;
			Settings.Login=a;
			Settings.Password=b;
			Settings.UseAuthentication=n;
			Settings.EnableMulticast=v;
			Settings.KeepAliveEnabled=s;
			Settings.StreamType=c;
			Settings.IsTcpTransport=p;
			Settings.Auth=default(AuthInfo);
			Settings.EnableRetransmit=t;
			Settings.Url=string.Format("rtsp://{0}:{1}{2}",e,f,RequestPath);
		}
		protected override bool OnOptionsResponse(string a)
		{
			if (!base.OnOptionsResponse(a))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Each response handler lets the base check the reply first; only then does it parse the
		/// reply into Settings, and the parse result becomes the return value.
		/// </summary>
		protected override bool OnDescribeResponse(string a)
		{
			if (!base.OnDescribeResponse(a))
			{
				return false;
			}
			return Settings.ParseDescribe(a,false);
		}
		protected override bool OnSetupResponse(string a)
		{
			if (!base.OnSetupResponse(a))
			{
				return false;
			}
			return Settings.ParseSetup(a,false);
		}
		protected override bool OnPlayResponse(string a)
		{
			if (!base.OnPlayResponse(a))
			{
				return false;
			}
			return Settings.ParsePlay(a,false);
		}
		protected override bool OnTeardownResponse(string a)
		{
			if (!base.OnTeardownResponse(a))
			{
				return false;
			}
			return Settings.ParseTeardown(a,false);
		}
		/// <summary>
		/// Builds the channel list from ActiveStreamType. The video channel is added for the four
		/// video types, the audio channel for the three audio types, and the metadata channel for
		/// the two metadata types. VideoAndMetadata, for example, yields a video and a metadata
		/// channel. Every channel shares the control callback e. If no channel is added, as for
		/// None, it throws instead of starting the reader.
		/// </summary>
		public override void ReceiveData(Action<byte[],bool> a,Action<byte[],bool> b,Action<byte[],bool> c,Action<byte[]> e,CancellationToken f)
		{
			List<InterleavedChannel2> k=new List<InterleavedChannel2>();
			if (Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoAndAudio||Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoOnly||Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata||Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoAndMetadata)
			{
				InterleavedChannel2 m=new InterleavedChannel2(Convert.ToByte(Settings.VideoRtpChannel),Convert.ToByte(Settings.VideoRtcpChannel),Settings.VideoPayloadType,StreamHelpers.VideoFormatHelper.GetStartCode(Gardalor.Config.VideoStreamFormats.MPEG4SP),false,a,e);
				k.Add(m);
				// Sent with the flag true before any RTP data, so the video assembler sees the
				// parameter sets first.
				a(((SessionSettings)Settings).SequenceParameters,true);
				a(((SessionSettings)Settings).PictureParameters,true);
			}
			if (Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoAndAudio||Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.AudioOnly||Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata)
			{
				InterleavedChannel2 n=new InterleavedChannel2(Convert.ToByte(Settings.AudioRtpChannel),Convert.ToByte(Settings.AudioRtcpChannel),Settings.AudioPayloadType,null,false,b,e);
				k.Add(n);
			}
			if (Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata||Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoAndMetadata)
			{
				InterleavedChannel2 p=new InterleavedChannel2(Convert.ToByte(Settings.MetadataRtpChannel),Convert.ToByte(Settings.MetadataRtcpChannel),Settings.MetadataPayloadType,null,false,c,e);
				k.Add(p);
			}
			if (k.Count>0)
			{
				// The reader gets two streams from StreamFactory plus the channels and settings,
				// and RunReceiveLoop blocks until the token or the reader ends it.
				RtspStreamReader s=new RtspStreamReader(StreamFactory.GetStream(),StreamFactory.GetStream(),k,Settings);
				s.RunReceiveLoop(f);
				return;
			}
			throw new ApplicationException("Failed to start receiving data on RTSP");
		}
	}
	/// <summary>
	/// Same flow as RtspSession, but it uses SessionSettingsWithConfig and feeds the video handler
	/// a single ConfigData buffer instead of two parameter sets.
	/// </summary>
	public class RtspConfigSession:RtspSessionBase
	{
		public RtspConfigSession(string a,string b,MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType c,string e,int f,string k,bool m,bool n,bool p,bool s,bool t,bool v,bool x):base(a,b,c,e,f,k,m,x)
		{
			Settings=new SessionSettingsWithConfig();
			Settings.IsInitialized=false;
			Settings.Login=a;
			Settings.Password=b;
			Settings.UseAuthentication=n;
			Settings.EnableMulticast=v;
			Settings.KeepAliveEnabled=s;
			Settings.StreamType=c;
			Settings.IsTcpTransport=p;
			Settings.Auth=default(AuthInfo);
			Settings.EnableRetransmit=t;
			Settings.Url=string.Format("rtsp://{0}:{1}{2}",e,f,RequestPath);
		}
		protected override bool OnOptionsResponse(string a)
		{
			if (!base.OnOptionsResponse(a))
			{
				return false;
			}
			return true;
		}
		protected override bool OnDescribeResponse(string a)
		{
			if (!base.OnDescribeResponse(a))
			{
				return false;
			}
			return Settings.ParseDescribe(a,false);
		}
		protected override bool OnSetupResponse(string a)
		{
			if (!base.OnSetupResponse(a))
			{
				return false;
			}
			return Settings.ParseSetup(a,false);
		}
		protected override bool OnPlayResponse(string a)
		{
			if (!base.OnPlayResponse(a))
			{
				return false;
			}
			return Settings.ParsePlay(a,false);
		}
		protected override bool OnTeardownResponse(string a)
		{
			if (!base.OnTeardownResponse(a))
			{
				return false;
			}
			return Settings.ParseTeardown(a,false);
		}
		public override void ReceiveData(Action<byte[],bool> a,Action<byte[],bool> b,Action<byte[],bool> c,Action<byte[]> e,CancellationToken f)
		{
			List<InterleavedChannel2> k=new List<InterleavedChannel2>();
			if (Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoAndAudio||Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoOnly||Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata||Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoAndMetadata)
			{
				InterleavedChannel2 m=new InterleavedChannel2(Convert.ToByte(Settings.VideoRtpChannel),Convert.ToByte(Settings.VideoRtcpChannel),Settings.VideoPayloadType,StreamHelpers.VideoFormatHelper.GetStartCode(Gardalor.Config.VideoStreamFormats.MPEG4SP),false,a,e);
				k.Add(m);
				// ConfigData is passed on only when it is longer than 4 bytes; null or shorter
				// buffers are skipped.
				if (((SessionSettingsWithConfig)Settings).ConfigData!=null&&((SessionSettingsWithConfig)Settings).ConfigData.Length>4)
				{
					a(((SessionSettingsWithConfig)Settings).ConfigData,true);
				}
			}
			if (Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoAndAudio||Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.AudioOnly||Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata)
			{
				InterleavedChannel2 n=new InterleavedChannel2(Convert.ToByte(Settings.AudioRtpChannel),Convert.ToByte(Settings.AudioRtcpChannel),Settings.AudioPayloadType,null,false,b,e);
				k.Add(n);
			}
			if (Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata||Settings.ActiveStreamType==MideDor.DevCon.Novus.Basic.RTP.Core.RtspStreamType.VideoAndMetadata)
			{
				InterleavedChannel2 p=new InterleavedChannel2(Convert.ToByte(Settings.MetadataRtpChannel),Convert.ToByte(Settings.MetadataRtcpChannel),Settings.MetadataPayloadType,null,false,c,e);
				k.Add(p);
			}
			if (k.Count>0)
			{
				// The receive loop runs on the calling thread until cancellation, and only then
				// does ReceiveData return.
				RtspStreamReader s=new RtspStreamReader(StreamFactory.GetStream(),StreamFactory.GetStream(),k,Settings);
				s.RunReceiveLoop(f);
				return;
			}
			throw new ApplicationException("Failed to start receiving data on RTSP");
		}
	}
}
