/*
 * Reads and writes RTCP and RTP packets as raw bytes, building every multi-byte field big-endian
 * from single bytes. RTCP classes share a base constructor that decodes the 4-byte common header,
 * then read their own fields at fixed offsets after it. Static Build methods return new arrays for
 * a one-block receiver report or a one-item description, and InterleavedFraming can add a 4-byte
 * prefix to such an array. RtpPacket13 checks an incoming RTP packet's bounds and finds its
 * payload inside the caller's buffer, while OutgoingPacket and SessionFlags only hold state.
 */
using System;

/// <summary>
/// Derived constructors run after this one and replace PacketType with their own constant.
/// </summary>
public abstract class RtcpPacket5
{
	public byte Version;                  // RTP protocol version
	public byte padding;                  // Padding flag
	public byte ReportCount;
	public byte PacketType;               // Packet content type
	public int Length;
	public static int HeaderLength = 4;
	
	/// <summary>
	/// Byte 0 packs version in the top two bits, padding in bit 5 and a five-bit count. Only four
	/// bytes at off are read, and len is not checked.
	/// </summary>
	public RtcpPacket5 (byte[] b, int off, int len)
	{
		Version = (byte) (b[off] >> 6);
		padding = (byte) ((b[off] & 0x20) >> 5);
		ReportCount = (byte) (b[off] & 0x1F);
		PacketType = b[off + 1];
		Length = b[off + 2] << 8 | b[off + 3];
	}
}

/// <summary>
/// One 24-byte block read at fixed offsets from off with no bounds check.
/// </summary>
public class ReportBlock
{
	public int SourceSsrc;
	public byte FractionLost;
	public int CumulativeLost;
	public int SequenceNumber;
	public int Jitter;
	public int LastSenderReport;
	public int DelaySinceLastReport;
	
	public ReportBlock (byte[] b, int off)
	{
		// A leading byte of 0x80 or more shifted by 24 gives a negative int, so bytes 80 00 00 01
		// yield -2147483647.
		SourceSsrc = b[off] << 24 | b[off + 1] << 16 | b[off + 2] << 8 | b[off + 3];
		FractionLost = b[off + 4];
		CumulativeLost = b[off + 5] << 16 | b[off + 6] << 8 | b[off + 7];
		// Only bytes 10 and 11 are used, so SequenceNumber ranges over 0..65535.
		SequenceNumber = b[off + 10] << 8 | b[off + 11];
		Jitter = b[off + 12] << 24 | b[off + 13] << 16 | b[off + 14] << 8 | b[off + 15];
		LastSenderReport = b[off + 16] << 24 | b[off + 17] << 16 | b[off + 18] << 8 | b[off + 19];
		DelaySinceLastReport = b[off + 20] << 24 | b[off + 21] << 16 | b[off + 22] << 8 | b[off + 23];
	}
}

public class SdesItem3
{
	public int Ssrc;
	public byte ItemType;
	public byte ItemLength;
	public string Text;
	
	/// <summary>
	/// ItemLength bytes of UTF-8 text are read from off + 6; GetString throws if they pass the end
	/// of b, and a length of 0 gives an empty string.
	/// </summary>
	public SdesItem3 (byte[] b, int off)
	{
		Ssrc = b[off] << 24 | b[off + 1] << 16 | b[off + 2] << 8 | b[off + 3];
		ItemType = b[off + 4];
		ItemLength = b[off + 5];
		Text = System.Text.Encoding.UTF8.GetString (b, off + 6, (int)ItemLength);
	}
}

public class SenderReport : RtcpPacket5
{
	public int SenderSsrc;
	public long NtpTimestamp;
	public int RtpTimestamp;
	public int PacketCount;
	public int OctetCount;
	public ReportBlock[] ReportBlocks;
	
	public SenderReport (byte[] b, int off, int len) : base (b, off, len)
	{
		// Whatever type byte the buffer held, PacketType ends up as 200.
		PacketType = 200;
		SenderSsrc = b[off + 4] << 24 | b[off + 5] << 16 | b[off + 6] << 8 | b[off + 7];
		ReportBlocks = new ReportBlock[(int)ReportCount];
	}
}

/// <summary>
/// Its type comes from the static ReceiverReportType, which both parsing and building use.
/// </summary>
public class ReceiverReport2 : RtcpPacket5
{
	public int SenderSsrc;
	public ReportBlock[] ReportBlocks;
	
	public ReceiverReport2 (byte[] b, int off, int len) : base (b, off, len)
	{
		PacketType = ReceiverReportType;
		SenderSsrc = b[off + 4] << 24 | b[off + 5] << 16 | b[off + 6] << 8 | b[off + 7];
		ReportBlocks = new ReportBlock[(int)ReportCount];
		// Blocks follow the header and SSRC and take 24 bytes each, so with ReportCount 2 they are
		// read at off + 8 and off + 32.
		int blockOffset = off + 8;
		for (int i = 0; i < ReportCount; i++)
		{
			ReportBlocks[i] = new ReportBlock (b, blockOffset);
			blockOffset += 24;
		}
	}
	
	/// <summary>
	/// The block fields are written in the order ReportBlock reads them, so a parsed block's
	/// SequenceNumber gets the low 16 bits of highestSequence.
	/// </summary>
	public static byte[] BuildReceiverReport (uint ssrc, uint sourceSsrc, byte fractionLost, int cumulativeLost, uint highestSequence, uint jitter, uint lastSenderReport, uint delaySinceLastReport)
	{
		byte v = 2;
		byte p = 0;
		byte c = 1;
		int pt = 7;
		// pt is the header length value: 7 * 4 + 4 gives 32 bytes, the 8-byte start plus one
		// 24-byte block.
		byte[] data = new byte[pt * 4 + 4];
		data[0] = (byte) (v << 6 | p << 5 | c & 0x1F);
		data[1] = ReceiverReportType;
		data[2] = (byte) ((pt & 0xFF00) >> 8);
		data[3] = (byte) (pt & 0xFF);
		data[4] = (byte) (ssrc >> 24);
		data[5] = (byte) ((ssrc & 0xFF0000) >> 16);
		data[6] = (byte) ((ssrc & 0xFF00) >> 8);
		data[7] = (byte) (ssrc & 0xFF);
		data[8] = (byte) (sourceSsrc >> 24);
		data[9] = (byte) ((sourceSsrc & 0xFF0000) >> 16);
		data[10] = (byte) ((sourceSsrc & 0xFF00) >> 8);
		data[11] = (byte) (sourceSsrc & 0xFF);
		data[12] = fractionLost;
		// Only the low 24 bits of cumulativeLost are kept, so -1 becomes FF FF FF.
		data[13] = (byte) ((cumulativeLost & 0xFF0000) >> 16);
		data[14] = (byte) ((cumulativeLost & 0xFF00) >> 8);
		data[15] = (byte) (cumulativeLost & 0xFF);
		data[16] = (byte) (highestSequence >> 24);
		data[17] = (byte) ((highestSequence & 0xFF0000) >> 16);
		data[18] = (byte) ((highestSequence & 0xFF00) >> 8);
		data[19] = (byte) (highestSequence & 0xFF);
		data[20] = (byte) (jitter >> 24);
		data[21] = (byte) ((jitter & 0xFF0000) >> 16);
		data[22] = (byte) ((jitter & 0xFF00) >> 8);
		data[23] = (byte) (jitter & 0xFF);
		data[24] = (byte) (lastSenderReport >> 24);
		data[25] = (byte) ((lastSenderReport & 0xFF0000) >> 16);
		data[26] = (byte) ((lastSenderReport & 0xFF00) >> 8);
		data[27] = (byte) (lastSenderReport & 0xFF);
		data[28] = (byte) (delaySinceLastReport >> 24);
		data[29] = (byte) ((delaySinceLastReport & 0xFF0000) >> 16);
		data[30] = (byte) ((delaySinceLastReport & 0xFF00) >> 8);
		data[31] = (byte) (delaySinceLastReport & 0xFF);
		return data;
	}
	
	public static byte ReceiverReportType = 201;
}

public class SourceDescription : RtcpPacket5
{
	public SdesItem3 Item;
	
	public SourceDescription (byte[] b, int off, int len) : base (b, off, len)
	{
		PacketType = SourceDescriptionType;
	}
	
	/// <summary>
	/// Writes ssrc at 4..7, item type at 8, itemLength at 9, then up to itemLength text bytes from
	/// 10; leftover bytes stay zero.
	/// </summary>
	public static byte[] BuildSourceDescription (uint ssrc, byte itemType, byte itemLength, string text) 
	{
		byte v = 2; 
		byte p = 0;
		byte c = 1;
		// Rounds 10 fixed bytes plus the copied text up to whole 32-bit words, minus one, with a
		// floor of 4. For 5 text bytes, (10 + 5 + 3) / 4 - 1 = 3 is raised to 4, so the array is
		// 20 bytes; for 20 text bytes, 33 / 4 - 1 = 7 gives 32 bytes.
		int pt = Math.Max (4, (10 + Math.Min ((int)itemLength, System.Text.Encoding.UTF8.GetByteCount (text)) + 3) / 4 - 1);
		byte[] data = new byte[pt * 4 + 4];
		data[0] =  (byte)(v << 6 | p << 5 | c & 0x1F); 
		data[1] =  SourceDescriptionType;
		data[2] =  (byte)((pt & 0xFF00) >> 8);
		data[3] =  (byte)(pt & 0xFF);
		data[4] =  (byte) (ssrc >> 24);
		data[5] =  (byte) ((ssrc & 0xFF0000) >> 16);
		data[6] =  (byte) ((ssrc & 0xFF00) >> 8);
		data[7] =  (byte) (ssrc & 0xFF);
		data[8] = itemType;
		data[9] = itemLength;
		// The whole string is encoded, then cut to itemLength bytes, so a multi-byte character can
		// be split.
		byte[] temp = System.Text.Encoding.UTF8.GetBytes (text.ToCharArray (), 0, text.Length);
		int textSize = Math.Min((int)itemLength, temp.Length);
		int i = 10;
		for (int j = 0; j < textSize; j++)
		{
			data[i] = temp[j];
			i++;
		}
		return data;
	}
	
	public static byte SourceDescriptionType = 202;
}

/// <summary>
/// The constructor only stores values and callbacks; SequenceNumber is not set and starts at 0.
/// </summary>
public class OutgoingPacket
{
	public ushort SequenceNumber;
	public byte PayloadType;
	public byte Channel;
	public int Timestamp;
	public byte[] Payload;
	public bool Marker;
	public System.Action<byte[], bool> OnPayloadSent;
	public System.Action<byte[]> OnComplete;
	
	public bool IsEnabled = true;
	
	public OutgoingPacket (byte payloadType, byte channel, int timestamp, byte[] payload, bool marker, System.Action<byte[], bool> onPayloadSent, System.Action<byte[]> onComplete)
	{
		PayloadType = payloadType;
		Channel = channel;
		Timestamp = timestamp;
		Payload = payload;
		Marker = marker;
		OnPayloadSent = onPayloadSent;
		OnComplete = onComplete;
	}
}

/// <summary>
/// Data refers to the caller's array without copying it, and PayloadOffset and PayloadLength point
/// into that array.
/// </summary>
public class RtpPacket13
{
	public readonly bool HasPadding;//P
	public readonly bool HasExtension;//X
	public readonly byte CsrcCount;//CC
	public bool Marker;//M
	public readonly ushort SequenceNumber;
	public readonly uint Timestamp;
	public readonly uint SynchronizationSource;
	public readonly uint[] ContributingSources;
	public readonly byte PaddingSize;
	public readonly byte[] Data;
	public readonly int PayloadOffset;
	public readonly int PayloadLength;
	public readonly int ExtensionProfile;
	public readonly int ExtensionLength;
	public readonly byte[] ExtensionData;
	public bool IsPayloadExtracted;
	
	public readonly byte Version = 2;//V
	public readonly byte PayloadType = 96;//PT
	public readonly int HeaderLength = 12;
	
	public RtpPacket13 (byte[] b, int off, int len)
	{
		Data = b;
		// Writing the test as len > Data.Length - off avoids an int overflow in off + len.
		if (Data == null || off < 0 || len < 12 || off > Data.Length || len > Data.Length - off)
		{
			throw new Exception ("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
		}
		
		Version = (byte)(Data[off] >> 6);  // 'off' - offset in the whole data package
		if ((Data[off] & 0x20) == 0x20)
		{
			HasPadding = true;
		}
		
		if (HasPadding)
		{
			// The packet's last byte gives the padding count, which is checked further down once
			// the full header length is known.
			PaddingSize = Data[off + len - 1];
		}
		if ((Data[off] & 0x10) == 0x10)
		{
			HasExtension = true;
		}
		CsrcCount = (byte)(Data[off] & 0x0F);
		HeaderLength = 12 + 4 * CsrcCount; // min RTP header length + CSRC list
		if (HeaderLength > len)
		{
			throw new Exception ("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
		}
		
		if (HasExtension)
		{
			if (HeaderLength + 4 > len)
			{
				throw new Exception ("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
			}
			ExtensionProfile = Data[off + HeaderLength] << 8 | Data[off + HeaderLength + 1];
			// The length field counts 32-bit words, so 3 means 12 bytes of extension data.
			ExtensionLength = 4 * (Data[off + HeaderLength + 2] << 8 | Data[off + HeaderLength + 3]);
			if (ExtensionLength > len - HeaderLength - 4)
			{
				throw new Exception ("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
			}
			
			ExtensionData = new byte[ExtensionLength];
			// The copy skips the 2-byte profile and 2-byte length; the header then grows by 4 plus
			// the data, for example 20 + 4 + 12 = 36.
			Buffer.BlockCopy (Data, off + HeaderLength + 2 + 2, ExtensionData, 0, ExtensionLength);
			HeaderLength += 4 + ExtensionLength;
		}
		
		if ((Data[off + 1] >> 7) == 1)
		{
			Marker = true;
		}
		
		PayloadType = (byte)(Data[off + 1] & 0x7F); // get the payload type without the marker 
		SequenceNumber = (ushort)((Data[off + 2] << 8) | Data[off + 3]);
		
		Timestamp = ((uint)Data[off + 4] << 24) | ((uint)Data[off + 5] << 16)
						| ((uint)Data[off + 6] << 8) | (uint)Data[off + 7];
		
		SynchronizationSource = ((uint)Data[off + 8] << 24) | ((uint)Data[off + 9] << 16)
						| ((uint)Data[off + 10] << 8) | (uint)Data[off + 11];
		
		ContributingSources = new uint[(int)CsrcCount];
		for (int i = 0; i < CsrcCount; i++)
		{
			ContributingSources[i] = ((uint)Data[off + 12 + 4 * i] << 24) | ((uint)Data[off + 13 + 4 * i] << 16)
							| ((uint)Data[off + 14 + 4 * i] << 8) | (uint)Data[off + 15 + 4 * i];
		}
		
		// Checked after the extension is added, so padding never reaches into the header and
		// PayloadLength stays non-negative.
		if (PaddingSize > len - HeaderLength)
		{
			throw new Exception ("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
		}
		
		PayloadOffset = off + HeaderLength;
		// With len 100, a 36-byte header and 4 padding bytes, the payload starts at off + 36 and
		// is 60 bytes long.
		PayloadLength = len - HeaderLength - PaddingSize;
		IsPayloadExtracted = false;
	}
}

public class InterleavedFraming
{
	/// <summary>
	/// The prefix is byte 36, byte 1, then the length as two big-endian bytes; an empty array is
	/// returned unframed as the same instance.
	/// </summary>
	public static byte[] Frame (byte[] b)
	{
		if (b.Length < 1)
		{
			return b;
		}
		byte[] d = new byte[b.Length + 4];
		d[0] = 36;
		d[1] = 1;
		d[2] = (byte) (b.Length >> 8);
		// Only the low 16 bits of the length are kept, so a 70000-byte array gets 4464 in its
		// prefix.
		d[3] = (byte) b.Length;
		Buffer.BlockCopy (b, 0, d, 4, b.Length);
		return d;
	}
}

/// <summary>
/// As a struct it is copied on assignment, so Reset on a copy leaves the original unchanged.
/// </summary>
public struct SessionFlags
{
	public bool isSetup;
	public bool HasReceived;
	// Whether the described session carries an audio track, as 006's RtspResponseParser13 sets it from the SDP.
	public bool HasAudio;
	// Whether it carries a metadata track, as 006's RtspSessionParser3 sets it from the SDP.
	public bool HasMetadata;
	
	/// <summary>
	/// HasAudio and HasMetadata keep their values.
	/// </summary>
	public void Reset ()
	{
		isSetup = false;
		HasReceived = false;
	}
}
