/*
 * Receives an RTSP stream, rebuilds H.264 video frames and wraps audio chunks as sound frames, and
 * also parses and builds RTP and RTCP packets. RtspFrameProvider7 creates an RtspStreamSession2 in
 * StartStreaming, and RegisterDataCallbacks then routes its video chunks through FrameAssembler2
 * and Mpeg4FrameAssembler3, whose FrameReceived handler is set in the Mpeg4FrameProviderBase2
 * constructor and publishes each frame. Audio chunks become codec-specific raw frames chosen from
 * the encoding description the session holds in AudioInfo. The RTCP classes read big-endian header
 * fields from a byte buffer. The static builders produce a one-block receiver report or a one-item
 * SDES packet, which InterleavedFramer can prefix with a four-byte interleaved header.
 */
using System.Runtime.InteropServices;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using MideDor.DevCon;
using MideDor.DevCon.ZalraRex.Basic.RTP.Core;
using System.Net.Sockets;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Basic.Deprecated;

/// <summary>
/// Connects an RTSP session on start, splits incoming video into H.264 pieces for the inherited
/// MPEG-4 assembler and turns audio chunks into raw sound frames.
/// </summary>
public abstract class RtspFrameProvider7 : Mpeg4FrameProviderBase2 {
	/// <summary>
	/// Session that feeds both callbacks; null until StartStreaming runs and again after
	/// StopStreaming.
	/// </summary>
	protected RtspStreamSession2 Client;
	
	/// <summary>
	/// Collects video chunks until a whole frame is available; reset at each start and whenever an
	/// empty chunk arrives.
	/// </summary>
	protected FrameAssembler2 Depacketizer = new FrameAssembler2();

	public RtspFrameProvider7(ConnectionParameters conParams, SubStreamParameters subParams) : base (conParams, subParams) { }

	/// <summary>
	/// The base call resets the MPEG-4 assembler, stream ids and timestamps, and its result is
	/// ignored. The two branches differ only in stream type: audio is requested only when IsSoundOn
	/// is set. Returns whatever Connect reports.
	/// </summary>
	protected override bool StartStreaming(CancellationToken token) { 
		base.StartStreaming (token);
		Depacketizer.Reset ();

		if(conParams.IsSoundOn) {
			Client = new RtspStreamSession2 (conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, 
				host, port, Path2,
				conParams.IsNarrow, conParams.IsIpv6Enabled);
		} else { 
			Client = new RtspStreamSession2 (conParams.Login, conParams.Password, RtspStreamType.VideoOnly, 
				host, port, Path2,
				conParams.IsNarrow, conParams.IsIpv6Enabled);
		}
		
		return Client.Connect (); 
	}
	
	/// <summary>
	/// Client is cleared whether or not Disconnect throws, so a later call does not disconnect the
	/// same session again; the exception still propagates.
	/// </summary>
	protected override void StopStreaming () { 
		try {
			if (Client != null) {
				Client.Disconnect ();
				Client = null;
			}
		} catch (Exception) { 
			Client = null; 
			throw;
		}
	}

	/// <summary>
	/// An empty or null chunk discards any partly assembled frame. Otherwise AppendChunk returns
	/// null until a frame is complete. That frame is then split at the H.264 start code bytes, and
	/// each non-empty piece goes to Mpeg4Assembler together with FrameTimestamp by ref; the
	/// assembler's FrameReceived handler is OnMpeg4Frame.
	/// </summary>
	void OnVideoData(byte[] data, bool isLast) { 
		if (data == null || data.Length == 0) {
			Depacketizer.Reset ();
			return;
		}
		
		byte[] frame = Depacketizer.AppendChunk (data, isLast);
		if (frame != null) {
			List<byte[]> parts = FrameAssembler2.SplitOnDelimiter (frame, FrameStartCodes.GetFrameStartBytes (VideoStreamFormats.H264));
			
			foreach (var part in parts) {
				if (part != null && part.Length != 0) {
					Mpeg4Assembler.ProcessFrame (part, 0, part.Length, StreamId, ref FrameTimestamp);
				}
			}
		}
	}
	
	void OnAudioData(byte[] data, bool isLast) { 
		if (data == null || data.Length == 0) {
			return;
		}
		
		// AudioInfo.Data holds a 4-byte name length in machine byte order, then that many UTF-8
		// bytes naming the encoding, then ASCII parameter text filling the rest. The name is
		// compared case-insensitively with each EncodingFormats value's name.
		int nameLength = BitConverter.ToInt32 (Client.AudioInfo.Data, 0);
		string encoding = Encoding.UTF8.GetString (Client.AudioInfo.Data, 4, nameLength).Trim ();
		
		RawSoundFrame frame = null;
		if (string.Compare (encoding, EncodingFormats.Rtp_AAC.ToString (), true) == 0) {
			string fmtp = Encoding.ASCII.GetString (Client.AudioInfo.Data, 4 + nameLength, Client.AudioInfo.Data.Length - 4 - nameLength);
			// fmtp is read as key=value pairs separated by ';'. config is parsed as hexadecimal,
			// so "1408" gives 0x1408 = 5128, while the three length fields are decimal and are
			// passed to RawRTPAACFrame in a different order from the one they are read in. If
			// bitrate does not parse, it stays 0.
			int config = int.Parse (ParameterParser.GetFieldValue (fmtp, "config", new char[]{'='}, new char[]{';'}), NumberStyles.AllowHexSpecifier);
			int sizeLength = int.Parse (ParameterParser.GetFieldValue (fmtp, "SizeLength", new char[]{'='}, new char[]{';'}));
			int indexLength = int.Parse (ParameterParser.GetFieldValue (fmtp, "IndexLength", new char[]{'='}, new char[]{';'}));
			int indexDeltaLength = int.Parse (ParameterParser.GetFieldValue (fmtp, "IndexDeltaLength", new char[]{'='}, new char[]{';'}));
			int bitrate = 0; Int32.TryParse (ParameterParser.GetFieldValue (fmtp, "bitrate", new char[]{'='}, new char[]{';'}), out bitrate);
			
			frame = new RawRTPAACFrame (ReferencedBytesFactory.CreateReferencedBytesFrom (data), config, indexDeltaLength, indexLength, sizeLength, bitrate);
		} else if (string.Compare (encoding, EncodingFormats.G711U.ToString (), true) == 0) {
			frame = new RawG711UFrame (ReferencedBytesFactory.CreateReferencedBytesFrom (data));
		} else if (string.Compare (encoding, EncodingFormats.G726.ToString (), true) == 0) {
			var bitrateText = Encoding.ASCII.GetString (Client.AudioInfo.Data, 4 + nameLength, Client.AudioInfo.Data.Length - 4 - nameLength);
			// For G726 the parameter text is a number multiplied by 1000, so "32" becomes 32000.
			frame = new RawG726Frame (ReferencedBytesFactory.CreateReferencedBytesFrom (data), int.Parse (bitrateText) * 1000, GBitOrder.LeftToRight);
		} else if (string.Compare (encoding, EncodingFormats.GSM_AMR.ToString (), true) == 0) {
			frame = new RawGSMAMRFrame (ReferencedBytesFactory.CreateReferencedBytesFrom (data));
		}
		
		// For an encoding that matches none of the four branches, frame is still null here and is
		// passed on as null.
		FrameProviderBase3.PublishRawFrame (frame);
		base.OnSoundFrameReceived (frame);
	}

	/// <summary>
	/// Uses Client, so this must run after StartStreaming has created the session.
	/// </summary>
	protected override void RegisterDataCallbacks(CancellationToken token) { 
		Client.SetFrameCallbacks (new Action<byte[], bool> (OnVideoData), new Action<byte[], bool> (OnAudioData));
	}
}

/// <summary>
/// Base for providers whose video passes through Mpeg4FrameAssembler3; it owns the assembler and
/// republishes each frame the assembler emits.
/// </summary>
public abstract class Mpeg4FrameProviderBase2 : FrameProviderBase3 {
	protected Mpeg4FrameAssembler3 Mpeg4Assembler = new Mpeg4FrameAssembler3 ();

	public Mpeg4FrameProviderBase2(ConnectionParameters conParams, SubStreamParameters subParams) : base (conParams, subParams) { 
		Mpeg4Assembler.FrameReceived = new Mpeg4FrameAssembler3.FrameReceivedHandler (OnMpeg4Frame);
	} 
	
	/// <summary>
	/// Each start gets new stream and metadata ids and zeroed timestamps, so frames from a previous
	/// session are not continued under the old ids. Always returns true, so success is decided by
	/// the subclass.
	/// </summary>
	protected override bool StartStreaming(CancellationToken token) { 
		Mpeg4Assembler.ResetState ();
		StreamId = Guid.NewGuid ();
		FrameTimestamp = 0;
		MetadataStreamId = Guid.NewGuid ();
		MetadataTimestamp = 0;

		return true;
	}
	
	/// <summary>
	/// Each frame goes both to the static PublishRawFrame and to this instance's video-frame
	/// handler.
	/// </summary>
	protected void OnMpeg4Frame(RawMPEG4Frame frame) { 
		FrameProviderBase3.PublishRawFrame (frame);
		base.OnVideoFrameReceived (frame);
	}
}

public abstract class RtcpPacketBase
{
	public byte Version; 
	public byte Padding; 
	public byte ReportCount; 
	public byte PayloadType; 
	public int Length;
	
	/// <summary>
	/// The first byte packs the version in its top two bits, padding in bit 5 and the report count
	/// in the low five bits, so 0x81 gives version 2, no padding and count 1. Length is the
	/// big-endian 16-bit field at bytes 2 and 3; the length argument is not read.
	/// </summary>
	public RtcpPacketBase (byte[] buffer, int offset, int length)
	{
		Version = (byte)(buffer[offset] >> 6);
		Padding = (byte)((buffer[offset] & 0x20) >> 5);
		ReportCount = (byte)(buffer[offset] & 0x1f);
		PayloadType = buffer[offset + 1];
		Length = buffer[offset + 2] << 8 | buffer[offset + 3];
	}
}

public class ReportBlock
{
	public int Ssrc; 
	public byte FractionLost; 
	public int CumulativeLost; 
	public int HighestSequenceNumber; 
	public int Jitter; 
	public int LastSenderReport;
	public int DelaySinceLastSenderReport;
	
	/// <summary>
	/// Reads one 24-byte block starting at offset. Cumulative loss is 24 bits. Bytes 8 and 9 are
	/// skipped, so HighestSequenceNumber holds only the low 16 bits. Four-byte fields with the top
	/// bit set come out negative, because they are shifted into an int.
	/// </summary>
	public ReportBlock (byte[] buffer, int offset)
	{
		Ssrc = buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3];
		FractionLost = buffer[offset + 4];
		CumulativeLost = buffer[offset + 5] << 16 | buffer[offset + 6] << 8 | buffer[offset + 7];
		HighestSequenceNumber = buffer[offset + 10] << 8 | buffer[offset + 11];
		Jitter = buffer[offset + 12] << 24 | buffer[offset + 13] << 16 | buffer[offset + 14] << 8 | buffer[offset + 15];
		LastSenderReport = buffer[offset + 16] << 24 | buffer[offset + 17] << 16 | buffer[offset + 18] << 8 | buffer[offset + 19];
		DelaySinceLastSenderReport = buffer[offset + 20] << 24 | buffer[offset + 21] << 16 | buffer[offset + 22] << 8 | buffer[offset + 23];
	}
}

public class SdesItem4
{
	public int Ssrc; 
	public byte ItemType; 
	public byte Length; 
	public string Value; 
	
	/// <summary>
	/// Layout is a 4-byte big-endian SSRC, an item type, a length byte, then that many ASCII
	/// characters; offset + 6 + Length must lie inside the buffer.
	/// </summary>
	public SdesItem4 (byte[] buffer, int offset) 
	{
		Ssrc = buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3];
		ItemType = buffer[offset + 4];
		Length = buffer[offset + 5];
		Value = Encoding.ASCII.GetString (buffer, offset + 6, (int)Length);
	}
}

public class RtcpSenderReport5 : RtcpPacketBase 
{
	public int SenderSsrc; 
	public long NtpTimestamp; 
	public int RtpTimestamp; 
	public int PacketCount; 
	public int OctetCount; 
	public ReportBlock[] ReportBlocks;
	
	/// <summary>
	/// Overrides PayloadType with 200 and reads the sender SSRC from bytes 4 to 7; ReportBlocks is
	/// sized from ReportCount.
	/// </summary>
	public RtcpSenderReport5 (byte[] buffer, int offset, int length) : base (buffer, offset, length)
	{
		PayloadType = 200;
		SenderSsrc = buffer[offset + 4] << 24 | buffer[offset + 5] << 16 | buffer[offset + 6] << 8 | buffer[offset + 7];
		ReportBlocks = new ReportBlock[(int)ReportCount];
	}
}

public class RtcpReceiverReport : RtcpPacketBase
{
	public int SenderSsrc; 
	public ReportBlock[] ReportBlocks;
	public static byte ReceiverReportType = 201;
	
	/// <summary>
	/// Report blocks follow the 8-byte header back to back, 24 bytes each, so block i starts at
	/// offset + 8 + 24·i.
	/// </summary>
	public RtcpReceiverReport (byte[] buffer, int offset, int length) : base (buffer, offset, length)
	{
		PayloadType = ReceiverReportType;
		SenderSsrc = buffer[offset + 4] << 24 | buffer[offset + 5] << 16 | buffer[offset + 6] << 8 | buffer[offset + 7];
		ReportBlocks = new ReportBlock[(int)ReportCount];
		int position = offset + 8;
		
		for (int i = 0; i < ReportCount; i++) {
			ReportBlocks[i] = new ReportBlock (buffer, position); 
			position += 24; 
		}
	}
	
	/// <summary>
	/// Builds a packet with exactly one report block. Length 7 counts the 32-bit words after the
	/// first, so the array is 7·4 + 4 = 32 bytes: an 8-byte header plus a 24-byte block. The first
	/// byte is 2&lt;&lt;6 | 1 = 0x81. Every multi-byte field is big-endian; only the low 24 bits of
	/// cumulativeLost are written, while highestSequenceNumber is written as a full 32-bit value.
	/// </summary>
	public static byte[] CreateReceiverReportBytes (uint senderSsrc, uint sourceSsrc, byte fractionLost, int cumulativeLost, uint highestSequenceNumber, uint jitter, uint lastSenderReport, uint delaySinceLastSenderReport)
	{
		byte version = 2;
		byte padding = 0;
		byte reportCount = 1;
		int length = 7;
		
		byte[] packet = new byte[length * 4 + 4];
		packet[0] = (byte)(version << 6 | padding << 5 | reportCount & 0x1f);
		packet[1] = ReceiverReportType;
		packet[2] = (byte)((length & 0xff00) >> 8);
		packet[3] = (byte)(length & 0xff);
		packet[4] = (byte)(senderSsrc >> 24);
		packet[5] = (byte)((senderSsrc & 0xff0000) >> 16);
		packet[6] = (byte)((senderSsrc & 0xff00) >> 8);
		packet[7] = (byte)(senderSsrc & 0xff);
		packet[8] = (byte)(sourceSsrc >> 24);
		packet[9] = (byte)((sourceSsrc & 0xff0000) >> 16);
		packet[10] = (byte)((sourceSsrc & 0xff00) >> 8);
		packet[11] = (byte)(sourceSsrc & 0xff);
		packet[12] = fractionLost;
		packet[13] = (byte)((cumulativeLost & 0xff0000) >> 16);
		packet[14] = (byte)((cumulativeLost & 0xff00) >> 8);
		packet[15] = (byte)(cumulativeLost & 0xff);
		packet[16] = (byte)(highestSequenceNumber >> 24);
		packet[17] = (byte)((highestSequenceNumber & 0xff0000) >> 16);
		packet[18] = (byte)((highestSequenceNumber & 0xff00) >> 8);
		packet[19] = (byte)(highestSequenceNumber & 0xff);
		packet[20] = (byte)(jitter >> 24);
		packet[21] = (byte)((jitter & 0xff0000) >> 16);
		packet[22] = (byte)((jitter & 0xff00) >> 8);
		packet[23] = (byte)(jitter & 0xff);
		packet[24] = (byte)(lastSenderReport >> 24);
		packet[25] = (byte)((lastSenderReport & 0xff0000) >> 16);
		packet[26] = (byte)((lastSenderReport & 0xff00) >> 8);
		packet[27] = (byte)(lastSenderReport & 0xff);
		packet[28] = (byte)(delaySinceLastSenderReport >> 24);
		packet[29] = (byte)((delaySinceLastSenderReport & 0xff0000) >> 16);
		packet[30] = (byte)((delaySinceLastSenderReport & 0xff00) >> 8);
		packet[31] = (byte)(delaySinceLastSenderReport & 0xff);
		
		return packet;
	}
}

public class RtcpSdesPacket : RtcpPacketBase
{
	public SdesItem4 Item;
	public static byte SdesPacketType = 202;
	
	public RtcpSdesPacket (byte[] buffer, int offset, int length) : base (buffer, offset, length)
	{
		PayloadType = SdesPacketType;
	}
	
	/// <summary>
	/// length is the packet size in 32-bit words minus one, and is at least 4. With n =
	/// min(itemLength, text.Length), n = 5 gives (10+5+3)/4−1 = 3, which is raised to 4 for a
	/// 20-byte packet, and n = 20 gives 33/4−1 = 7 for a 32-byte packet. Up to n ASCII bytes are
	/// copied from byte 10, and the bytes after the text stay zero. The itemLength byte is written
	/// as given, even when the text is shorter.
	/// </summary>
	public static byte[] CreateSdesBytes (uint ssrc, byte itemType, byte itemLength, string text)
	{
		byte version = 2;
		byte padding = 0;
		byte sourceCount = 1;
		int length = Math.Max (4, (10 + Math.Min ((int)itemLength, text.Length) + 3) / 4 - 1);
		
		byte[] packet = new byte[length * 4 + 4];
		packet[0] = (byte)(version << 6 | padding << 5 | sourceCount & 0x1f); 
		packet[1] = SdesPacketType;
		packet[2] = (byte)((length & 0xff00) >> 8);
		packet[3] = (byte)(length & 0xff);
		packet[4] = (byte)(ssrc >> 24);
		packet[5] = (byte)((ssrc & 0xff0000) >> 16);
		packet[6] = (byte)((ssrc & 0xff00) >> 8);
		packet[7] = (byte)(ssrc & 0xff);
		packet[8] = itemType;
		packet[9] = itemLength;
		
		byte[] textBytes = Encoding.ASCII.GetBytes (text.ToCharArray (), 0, text.Length);
		int count = Math.Min ((int)itemLength, text.Length);
		int position = 10;
		
		for (int i = 0; i < count; i++) {
			packet[position] = textBytes[i];
			position++;
		}
		
		return packet;
	}
}

/// <summary>
/// Holds one RTP payload with its header fields and the callback meant to receive it; the
/// constructor leaves SequenceNumber at 0, and IsEnabled starts true.
/// </summary>
public class RtpFrameBuffer3 
{
	public ushort SequenceNumber;
	public byte PayloadType;
	public byte ChannelId;
	public int Timestamp;
	public byte[] Payload;
	public bool Marker;
	public Action<byte[], bool> FrameHandler;
	public bool IsEnabled = true;
	
	public RtpFrameBuffer3 (byte payloadType, byte channelId, int timestamp, byte[] payload, bool marker, Action<byte[], bool> frameHandler) 
	{
		PayloadType = payloadType; 
		ChannelId = channelId;
		Timestamp = timestamp;
		Payload = payload;
		Marker = marker;
		FrameHandler = frameHandler;
	}
}

public class RtpPacket19
{
	public readonly bool HasPadding; 
	public readonly bool HasExtension; 
	public readonly byte CsrcCount; 
	public readonly bool Marker; 
	public readonly ushort SequenceNumber; 
	public readonly uint Timestamp; 
	public readonly uint Ssrc; 
	public readonly byte PaddingLength; 
	public readonly byte[] RawData; 
	public readonly int PayloadOffset; 
	public readonly int PayloadLength; 
	public readonly int ExtensionProfile; 
	public readonly int ExtensionLength; 
	public readonly byte[] ExtensionData; 
	public bool IsDecoded; 

	/// <summary>
	/// These initial values are replaced by the constructor, which sets Version, PayloadType and
	/// HeaderLength from the packet bytes.
	/// </summary>
	public readonly byte Version = 2;
	public readonly byte PayloadType = 96;
	public readonly int HeaderLength = 12;
	
	/// <summary>
	/// RawData keeps the caller's array rather than a copy, and PayloadOffset is an index into that
	/// whole array that already includes offset. Each size check throws before the fields that
	/// depend on it are used.
	/// </summary>
	public RtpPacket19 (byte[] data, int offset, int length)
	{
		RawData = data;
		
		if (RawData == null || length < 12 || offset < 0 || length > RawData.Length - offset)
		{ throw new Exception ("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)"); }
		
		Version = (byte)(RawData[offset] >> 6);
		if ((RawData[offset] & 0x20) == 0x20)
			HasPadding = true;
		
		// The padding count is the last byte of the packet; it is checked against the length only
		// once the header size is known.
		if (HasPadding)
			PaddingLength = RawData[offset + length - 1];
		
		if ((RawData[offset] & 0x10) == 0x10)
			HasExtension = true;
		
		CsrcCount = (byte)(RawData[offset] & 0x0f);
		// Each CSRC adds four bytes, so a count of 2 gives a 20-byte fixed header.
		HeaderLength = 12 + 4 * CsrcCount;
		
		if (HeaderLength > length)
		{ throw new Exception ("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)"); }
		
		if (HasExtension) {
			if (HeaderLength + 4 > length)
			{ throw new Exception ("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)"); }
			ExtensionProfile = RawData[offset + HeaderLength] << 8 | RawData[offset + HeaderLength + 1];
			// The extension length field counts 32-bit words after its own 4-byte header. A value
			// of 1 means 4 data bytes, so a 20-byte header grows to 28.
			ExtensionLength = 4 * (RawData[offset + HeaderLength + 2] << 8 | RawData[offset + HeaderLength + 3]);
			if (ExtensionLength > length - HeaderLength - 4)
			{ throw new Exception ("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)"); }
			ExtensionData = new byte[ExtensionLength];
			System.Buffer.BlockCopy (RawData, offset + HeaderLength + 2 + 2, ExtensionData, 0, ExtensionLength);
			HeaderLength += 4 + ExtensionLength;
		}
		
		if ((RawData[offset + 1] >> 7) == 1)
			Marker = true;
		
		PayloadType = (byte)(RawData[offset + 1] & 0x7f);
		
		SequenceNumber = (ushort)(RawData[offset + 2] << 8 | RawData[offset + 3]);
		
		Timestamp = (uint)RawData[offset + 4] << 24 | (uint)RawData[offset + 5] << 16 | (uint)RawData[offset + 6] << 8 | RawData[offset + 7]; 
		
		Ssrc = (uint)RawData[offset + 8] << 24 | (uint)RawData[offset + 9] << 16 | (uint)RawData[offset + 10] << 8 | RawData[offset + 11]; 
		
		if (HeaderLength + PaddingLength > length)
		{ throw new Exception ("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)"); }
		
		PayloadOffset = offset + HeaderLength;
		// Example: length 100, header 12 and padding 4 give PayloadLength 84, starting at offset +
		// 12.
		PayloadLength = length - HeaderLength - PaddingLength;
		IsDecoded = false;
	}
}

public class InterleavedFramer
{
	/// <summary>
	/// Prefixes a 0x24 marker byte, channel 1 and the big-endian 16-bit payload length, so a
	/// 32-byte receiver report becomes 36 bytes beginning 24 01 00 20. Only the low 16 bits of the
	/// length are kept. An empty payload is returned unchanged.
	/// </summary>
	public static byte[] WrapInterleavedFrame (byte[] payload) 
	{
		if (payload.Length < 1)
			return payload;
		
		byte[] packet = new byte[payload.Length + 4];
		packet[0] = 0x24;
		packet[1] = 0x01;
		packet[2] = (byte)(payload.Length >> 8);
		packet[3] = (byte)(payload.Length);
		System.Buffer.BlockCopy (payload, 0, packet, 4, payload.Length);
		
		return packet;
	}
}
