/*
 * Parses RTCP-style control packets and RTP data packets out of raw byte buffers, and builds
 * outgoing receiver-report and source-description packets as byte arrays. Every multi-byte field
 * is read and written big-endian, most significant byte first. The abstract header constructor
 * decodes the shared four-byte header. The RTCP subclasses call it first and then overwrite
 * PayloadType with their own fixed type byte. RtpPacket5 checks lengths at each step and throws on
 * an inconsistent header, while the RTCP-side parsers index straight into the buffer and rely on
 * the caller to supply enough bytes. SubscriptionInfo only holds per-channel settings and
 * callbacks.
 */
using System;
using System.Text;

#region RTCP-like packets
//Заголовок RTCP-like пакета
public abstract class InterleavedPacketHeader2
{
	//версия пакета
	public byte Version;
	/// <summary>
	/// Bit 5 of the first byte, so always 0 or 1.
	/// </summary>
	public byte Padding;
	/// <summary>
	/// Low five bits of the first byte, so 0 to 31; the subclasses size their ReportBlocks arrays
	/// with it.
	/// </summary>
	public byte ItemCount;
	public byte PayloadType;
	//длина пакета в 32-битных словах минус 1
	public int Size;

	/// <summary>
	/// Reads only data[offset] through data[offset+3]; for example, a first byte 0x81 gives Version
	/// 2, Padding 0 and ItemCount 1.
	/// </summary>
	public InterleavedPacketHeader2(byte[] data, int offset, int length)
	{
		Version = (byte)(data[offset] >> 6);
		Padding = (byte)(((data[offset] & 0x20) >> 5));
		ItemCount = (byte)(data[offset] & 0x1F);
		PayloadType = data[offset+1];
		// Two bytes combined big-endian; for example, 0x00 0x07 gives 7, which means 8 words or 32
		// bytes in all.
		Size = (data[offset+2]<<8) + (data[offset+3]);
	}

	/// <summary>
	/// Static and not readonly, so any assignment changes it for every caller.
	/// </summary>
	public static int HeaderSize = 4;
}

/// <summary>
/// Decodes a fixed 24-byte block starting at offset; bytes 8 and 9 of the block are not read into
/// any field.
/// </summary>
public class ReportBlock2
{
	public int Timestamp;
	public byte Flags;
	public int Ordinal;
	public int Checksum;
	public int SourceId;
	public int PresentationTime;
	public int DecodeTime;

	public ReportBlock2(byte[] data,int offset)
	{
		// The first byte is shifted into the sign bit of an int, so a leading byte of 0x80 or more
		// gives a negative Timestamp; SourceId, PresentationTime and DecodeTime behave the same
		// way.
		Timestamp = ((int)(data[offset+0]<<24))+((int)data[offset+1]<<16)+((int)data[offset+2]<<8)+((int)data[offset+3]);
		Flags = (byte)data[offset+4];
		// Three bytes, so the range is 0 to 16777215.
		Ordinal = (((int)data[offset+5])<<16)+((int)data[offset+6]<<8)+((int)data[offset+7]);
		Checksum = (((int)data[offset+10])<<8)+((int)data[offset+11]);
		SourceId = (((int)data[offset+12])<<24)+((int)data[offset+13]<<16)+((int)data[offset+14]<<8)+((int)data[offset+15]);
		PresentationTime = (((int)data[offset+16])<<24)+((int)data[offset+17]<<16)+((int)data[offset+18]<<8)+((int)data[offset+19]);
		DecodeTime = (((int)data[offset+20])<<24)+((int)data[offset+21]<<16)+((int)data[offset+22]<<8)+((int)data[offset+23]);
	}
}

/// <summary>
/// Layout is a 4-byte identifier, a kind byte, a length byte and then that many UTF-8 name bytes,
/// so the record spans 6 + NameLength bytes.
/// </summary>
public class DescriptorHeader
{
	public int Identifier;
	public byte Kind;
	//len
	public byte NameLength;
	public String Name;

	public DescriptorHeader(byte[] data, int offset)
	{
		Identifier = (int)((((int)((int)data[offset+0]<<24))) | (((int)data[offset+1])<<16) | (((int)data[offset+2])<<8) | ((int)data[offset+3]));
		Kind = (byte)data[offset+4];
		NameLength = (byte)data[offset+5];
		// NameLength can be up to 255; GetString throws ArgumentOutOfRangeException if fewer than
		// offset+6+NameLength bytes are available.
		Name = Encoding.UTF8.GetString(data, offset+6, NameLength);
	}
}

public class RtcpSenderReport2 : InterleavedPacketHeader2
{
	public int SenderSsrc;
	public long NtpTimestamp;
	public int RtpTimestamp;
	public int PacketCount;
	public int OctetCount;
	public ReportBlock2[] ReportBlocks; 

	public RtcpSenderReport2(byte[] data, int offset, int length) : base (data,offset,length)
	{
		// Replaces the type byte parsed by the base constructor with the fixed value 200.
		PayloadType = 200;
		SenderSsrc = (((int)data[offset+4])<<24)+((int)data[offset+5]<<16)+((int)data[offset+6]<<8)+((int)data[offset+7]);
		ReportBlocks = new ReportBlock2[ItemCount];
	}
}

public class RtcpReceiverReport2 : InterleavedPacketHeader2
{
	public int SenderSsrc;
	public ReportBlock2[] ReportBlocks;

	public RtcpReceiverReport2(byte[] data, int offset, int length) : base (data,offset,length)
	{
		PayloadType = ReceiverReportType;
		SenderSsrc = (((int)data[offset+4])<<24)+((int)data[offset+5]<<16)+((int)data[offset+6]<<8)+((int)data[offset+7]);
		ReportBlocks = new ReportBlock2[ItemCount];
		// Blocks follow the 4-byte header and the 4-byte SSRC, and each one takes 24 bytes, so
		// block i starts at offset+8+24*i; with ItemCount 2 the data must reach offset+56.
		int position = offset + 8;
		for (int i = 0; i < ItemCount; i++)
		{
			ReportBlocks[i] = new ReportBlock2(data, position);
			position += 24;
		}
	}

	/// <summary>
	/// Builds a 32-byte packet holding the header, the sender SSRC and exactly one report block:
	/// source SSRC, fraction lost, a 24-bit lost count, highest sequence, jitter, last sender
	/// report and delay since it.
	/// </summary>
	public static Byte[] BuildReceiverReport(UInt32 senderSsrc, UInt32 sourceSsrc, Byte fractionLost, Int32 packetsLost, UInt32 highestSequence, UInt32 jitter, UInt32 lastSenderReport, UInt32 delaySinceLastReport)
	{
		Byte version = 0x02;
		Byte padding = 0x00;
		Byte count = 0x01;
		// A length field of 7 words plus the 4-byte header gives 7*4+4 = 32 bytes, which matches
		// the buffer size below.
		Int32 length = 7;//7 * sizeof(UInt32)
		Byte[] msg = new Byte[length * 4 + 4];
		// Version 2, padding 0 and count 1 pack to 0x81.
		msg[0] = (Byte)((version << 6) | (padding << 5) | (count & 0x1F));
		msg[1] = ReceiverReportType;
		msg[2] = (Byte)((length & 0xff00) >> 8);
		msg[3] = (Byte)((length & 0x00ff));
		msg[4] = (Byte)((senderSsrc >> (8 * 3)));
		msg[5] = (Byte)((senderSsrc & 0x00ff0000) >> (8 * 2));
		msg[6] = (Byte)((senderSsrc & 0x0000ff00) >> (8 * 1));
		msg[7] = (Byte)((senderSsrc & 0x000000ff));
		
		msg[8] = (Byte)((sourceSsrc >> (8 * 3)));
		msg[9] = (Byte)((sourceSsrc & 0x00ff0000) >> (8 * 2));
		msg[10] = (Byte)((sourceSsrc & 0x0000ff00) >> (8 * 1));
		msg[11] = (Byte)((sourceSsrc & 0x000000ff));
		
		msg[12] = (Byte)fractionLost;
		// Only the low 24 bits of packetsLost are written, as two's complement, so -1 becomes FF
		// FF FF.
		msg[13] = (Byte)((packetsLost & 0x00ff0000) >> (8 * 2));
		msg[14] = (Byte)((packetsLost & 0x0000ff00) >> (8 * 1));
		msg[15] = (Byte)((packetsLost & 0x000000ff));
		
		msg[16] = (Byte)((highestSequence >> (8 * 3)));
		msg[17] = (Byte)((highestSequence & 0x00ff0000) >> (8 * 2));
		msg[18] = (Byte)((highestSequence & 0x0000ff00) >> (8 * 1));
		msg[19] = (Byte)((highestSequence & 0x000000ff));

		msg[20] = (Byte)((jitter >> (8 * 3)));
		msg[21] = (Byte)((jitter & 0x00ff0000) >> (8 * 2));
		msg[22] = (Byte)((jitter & 0x0000ff00) >> (8 * 1));
		msg[23] = (Byte)((jitter & 0x000000ff));

		msg[24] = (Byte)((lastSenderReport >> (8 * 3)));
		msg[25] = (Byte)((lastSenderReport & 0x00ff0000) >> (8 * 2));
		msg[26] = (Byte)((lastSenderReport & 0x0000ff00) >> (8 * 1));
		msg[27] = (Byte)((lastSenderReport & 0x000000ff));

		msg[28] = (Byte)((delaySinceLastReport >> (8 * 3)));
		msg[29] = (Byte)((delaySinceLastReport & 0x00ff0000) >> (8 * 2));
		msg[30] = (Byte)((delaySinceLastReport & 0x0000ff00) >> (8 * 1));
		msg[31] = (Byte)((delaySinceLastReport & 0x000000ff));

		return msg;
	}
	
	/// <summary>
	/// Static and writable; both the parser and the builder read it.
	/// </summary>
	public static Byte ReceiverReportType = 201; 
}
	
public class RtcpSourceDescription : InterleavedPacketHeader2
{
	public DescriptorHeader Descriptor;

	public RtcpSourceDescription (byte[] data, int offset, int length) : base (data,offset,length)
	{
		PayloadType = SourceDescriptionType;
	}

	/// <summary>
	/// Writes the header, the SSRC, one item type byte and the itemLength byte, then up to
	/// itemLength UTF-8 bytes of text from byte 10; the remaining bytes stay zero from allocation.
	/// </summary>
	public static Byte[] BuildSourceDescription (UInt32 ssrc, Byte itemType, Byte itemLength, String text)
	{
		Byte version = 0x02;
		Byte padding = 0x00;
		Byte count = 0x01;
		// Example: itemLength 10 with text "abc" gives min 3, (3+9)/4 = 3, raised to 4 words, so
		// the buffer is 20 bytes; with 40 bytes of text and itemLength 40 it gives 49/4 = 12
		// words, or 52 bytes.
		Int32 length = Math.Max(4, (Math.Min((Int32)itemLength, Encoding.UTF8.GetByteCount(text)) + 9) / 4);//at least 4*sizeof(UInt32)
		Byte[] msg = new Byte[length * 4 + 4];
		msg[0] = (Byte)((version << 6) | (padding << 5) | (count & 0x1F));
		msg[1] = SourceDescriptionType;
		msg[2] = (Byte)((length & 0xff00) >> 8);
		msg[3] = (Byte)((length & 0x00ff));
		msg[4] = (Byte)((ssrc >> (8 * 3)));
		msg[5] = (Byte)((ssrc & 0x00ff0000) >> (8 * 2));
		msg[6] = (Byte)((ssrc & 0x0000ff00) >> (8 * 1));
		msg[7] = (Byte)((ssrc & 0x000000ff));
		msg[8] = itemType;
		msg[9] = itemLength;
		// Encodes text.Length chars; a null text throws here.
		Byte[] bt = Encoding.UTF8.GetBytes(text.ToCharArray(), 0, text.Length);
		Int32 min = Math.Min((Int32)itemLength, bt.Length);
		Int32 position = 10;
		for (Int32 i = 0; i < min; i++)
		{
			msg[position] = bt[i];
			position++;
		}
		return msg;
	}
	public static Byte SourceDescriptionType = 202;
}

/// <summary>
/// Plain holder; the constructor does not set Id, so it stays 0 until assigned, and IsOpen starts
/// true.
/// </summary>
public class SubscriptionInfo
{
	public UInt16 Id;
	public Byte Channel;
	public Byte Flags;
	public Int32 Capacity;
	public Byte[] Payload;
	public Boolean IsActive;
	public Action<Byte[], Boolean> DataCallback;
	public Action<Byte[]> ControlCallback;
	public bool IsOpen = true;
	public SubscriptionInfo(Byte channel, Byte flags, Int32 capacity, Byte[] payload, Boolean isActive , Action<Byte[], Boolean> dataCallback, Action<Byte[]> controlCallback)
	{
		Channel = channel;
		Flags = flags;
		Capacity = capacity;
		Payload = payload;
		IsActive = isActive;
		DataCallback = dataCallback;
		ControlCallback = controlCallback;
	}
}

/// <summary>
/// Parses an RTP packet in place: RawData keeps the caller's array, and the payload is located by
/// PayloadOffset and PayloadLength rather than copied. Only the extension bytes are copied out.
/// </summary>
public class RtpPacket5
{					
	public readonly Boolean HasPadding;
	public readonly Boolean HasExtension;
	public readonly Byte CsrcCount;
	public Boolean Marker;
	public readonly UInt16 SequenceNumber;
	public readonly UInt32 Timestamp;
	public readonly UInt32 Ssrc;
	public readonly UInt32[] Csrcs;
	public readonly Byte PaddingLength;
	public readonly Byte[] RawData;
	public readonly Int32 PayloadOffset;
	public readonly Int32 PayloadLength;
	public readonly Int32 ExtensionProfile;
	public readonly Int32 ExtensionLength;
	public readonly Byte[] ExtensionData;
	public Boolean IsCached;
	/// <summary>
	/// These initializers are defaults that the constructor replaces with parsed values;
	/// HeaderLength grows to cover the CSRCs and the extension.
	/// </summary>
	public readonly Byte Version = 0x02;
	public readonly Byte PayloadType = 96;
	public readonly Int32 HeaderLength = 12;

	public RtpPacket5(Byte[] data, Int32 offset, Int32 length)
	{
		RawData = data;
		// Requires at least the 12-byte fixed header and offset+length to fit inside the array.
		if ((RawData == null) || (offset < 0) || (length < HeaderLength) || (offset > RawData.Length - length))
		{
			throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
		}
		Version = (Byte)(RawData[offset] >> 6);
		if ((RawData[offset] & 0x20) == 0x20)
		{
			HasPadding = true;
		}
		if (HasPadding)
		{
			// The last byte of the packet holds the padding byte count.
			PaddingLength = RawData[offset + length - 1];
		}
		if ((RawData[offset] & 0x10) == 0)
		{
			HasExtension = false;
		}
		else
		{
			HasExtension = true;
		}
		
		CsrcCount = (Byte)(RawData[offset] & 0x0F);
		// Each CSRC adds 4 bytes; for example, CsrcCount 2 gives 12 + 8 = 20.
		HeaderLength = HeaderLength + CsrcCount * 4;
		if (length < HeaderLength)
		{
			throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
		}
		if (HasExtension)
		{
			if (length - HeaderLength < 4)
			{
				throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
			}
			// The extension header is a 16-bit profile and a 16-bit length counted in 32-bit
			// words, placed right after the CSRC list.
			ExtensionProfile = (RawData[offset + HeaderLength] << 8) |
				(RawData[offset + HeaderLength + 1]);
			ExtensionLength = (RawData[offset + HeaderLength + 2] << 8) |
				(RawData[offset + HeaderLength + 3]);
			// For example, a word count of 3 becomes 12 bytes.
			ExtensionLength = ExtensionLength * 4;
			if (length - HeaderLength - 4 < ExtensionLength)
			{
				throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
			}
			ExtensionData = new Byte[ExtensionLength];
			Buffer.BlockCopy(RawData, offset + HeaderLength + 2 + 2, ExtensionData, 0, ExtensionLength);
			// With no CSRCs and a 12-byte extension, HeaderLength becomes 12 + 4 + 12 = 28.
			HeaderLength = HeaderLength + 4 + ExtensionLength;
		}
		if (((RawData[offset + 1]) >> 7) == 1)
		{
			Marker = true;
		}
		else
		{
			Marker = false;
		}
		PayloadType = (Byte)(RawData[offset + 1] & 0x7F);
		SequenceNumber = (UInt16)((RawData[offset + 2] << 8) + RawData[offset + 3]);
		Timestamp = (((UInt32)RawData[offset + 4]) << 24) + (((UInt32)RawData[offset + 5]) << 16) + (((UInt32)RawData[offset + 6]) << 8) + ((UInt32)RawData[offset + 7]);
		Ssrc = (((UInt32)RawData[offset + 8]) << 24) + (((UInt32)RawData[offset + 9]) << 16) + (((UInt32)RawData[offset + 10]) << 8) + ((UInt32)RawData[offset + 11]);
		Csrcs = new UInt32[CsrcCount];
		for (Int32 i = 0; i < CsrcCount; i++)
		{
			// CSRCs start at byte 12, four big-endian bytes each.
			Csrcs[i] = (((UInt32)RawData[offset + 12 + i * 4]) << 24) + (((UInt32)RawData[offset + 13 + i * 4]) << 16) + (((UInt32)RawData[offset + 14 + i * 4]) << 8) + ((UInt32)RawData[offset + 15 + i * 4]);
		}
		// Padding must fit after the header; for example, length 100, HeaderLength 12 and padding
		// 4 give PayloadOffset offset+12 and PayloadLength 84.
		if (PaddingLength > length - HeaderLength)
		{
			throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
		}
		PayloadOffset = offset + HeaderLength;
		PayloadLength = length - HeaderLength - PaddingLength;
		IsCached = false;
	}
}

#endregion
