/*
 * Reads and builds binary packets that share a 4-byte header: version in the top two bits of byte
 * 0, a padding bit, a five-bit entry count, a type byte and a big-endian 16-bit length. Subclasses
 * read a big-endian 32-bit field at offset 4 and overwrite PacketType with their own constant.
 * SampleIndexPacket reads 24-byte TrackSampleEntry records from byte 8, and its builder writes one
 * such record, so its output parses back with delta reduced to its low 16 bits. ChannelState holds
 * a channel's media fields together with its frame callbacks.
 */
using System;
using System.Text;

public abstract class PacketHeaderBase {
	public byte Version;
	public byte Padding;
	public byte EntryCount;
	public byte PacketType;
	public Int32 PayloadLength;

	public PacketHeaderBase(byte[] bytes, int offset, int length) {
		// Example: byte 0x81 gives Version 2, Padding 0, EntryCount 1, which is what both builders
		// write; bytes 0x00, 0x07 at 2 and 3 give PayloadLength 7.
		Version = (byte)(bytes[offset] >> 6 );
		Padding = (byte)((bytes[offset] & 0x20)>>5);
		EntryCount = (byte)(bytes[offset] & 0x1F);
		PacketType = bytes[offset + 1];
		PayloadLength = ((int)bytes[offset + 2] << 8 | (int)bytes[offset + 3]);
		}

	/// <summary>
	/// Matches the four bytes the constructor reads.
	/// </summary>
	public static int HeaderSize = 4;
}

public class TrackSampleEntry {
	public Int32 SampleOffset;
	public byte Flags;
	public Int32 SampleSize;
	public Int32 Delta;
	public Int32 Timestamp;
	public Int32 SequenceNumber;
	public Int32 Checksum;
	/// <summary>
	/// Reads one 24-byte big-endian record. Bytes 8 and 9 are skipped and SampleSize is 24 bits, so
	/// Delta keeps only the low 16 bits the builder wrote at bytes 10 and 11.
	/// </summary>
	public TrackSampleEntry(byte[] bytes, int offset) {
		SampleOffset = (Int32)bytes[offset+0] << 24 | (Int32)bytes[offset + 1] << 16 | (Int32)bytes[offset + 2] << 8 | (Int32)bytes[offset + 3];
		Flags = bytes[offset + 4];
		SampleSize = (Int32)bytes[offset + 5] << 16 | (Int32)bytes[offset + 6] << 8 | (Int32)bytes[offset + 7];
		Delta = (Int32)bytes[offset + 10] << 8 | (Int32)bytes[offset + 11];
		Timestamp = (Int32)bytes[offset + 12] << 24 | (Int32)bytes[offset + 13] << 16 | (Int32)bytes[offset + 14] << 8 | (Int32)bytes[offset + 15]; ;
		SequenceNumber = (Int32)bytes[offset + 16] << 24 | (Int32)bytes[offset + 17] << 16 | (Int32)bytes[offset + 18] << 8 | (Int32)bytes[offset + 19]; ;
		Checksum = (Int32)bytes[offset + 20] << 24 | (Int32)bytes[offset + 21] << 16 | (Int32)bytes[offset + 22] << 8 | (Int32)bytes[offset + 23]; ;
		}
	}

public class MetadataRecord {
	public Int32 StreamId;
	public byte Kind;
	public byte Length;
	public string Text;
	public MetadataRecord(byte[] bytes, int offset) {
		StreamId = (Int32)bytes[offset + 0] << 24 | (Int32)bytes[offset + 1] << 16 | (Int32)bytes[offset + 2] << 8 | (Int32)bytes[offset + 3];
		Kind = bytes[offset + 4];
		Length = bytes[offset + 5];
		// Clamps the text to the bytes present. Example: Length 20, a 16-byte array and offset 0
		// give 10 available bytes.
		int available = Math.Max(0, Math.Min((int)Length, bytes.Length - (offset + 6)));
		Text = Encoding.UTF8.GetString(bytes, offset + 6, available);
	}
}

public class TrackInfoPacket : PacketHeaderBase {
	public Int32 BaseTimestamp,
		SampleRate,
		Channels,
		Bitrate;

	public Int64 Duration;

	public TrackSampleEntry[] Entries;

	public TrackInfoPacket(byte[] bytes, int offset, int length) : base(bytes, offset, length) {
		// The type read from byte 1 is replaced with 200. Entries is sized from EntryCount, but
		// this constructor fills none of them, and it sets neither SampleRate, Channels, Bitrate
		// nor Duration.
		PacketType = 200;
		BaseTimestamp = (Int32)bytes[offset + 4] << 24 | (Int32)bytes[offset + 5] << 16 | (Int32)bytes[offset + 6] << 8 | (Int32)bytes[offset + 7];
		Entries = new TrackSampleEntry[EntryCount];
		}
	}

public class SampleIndexPacket : PacketHeaderBase {
	public static byte SampleIndexType = 0xC9;

	public Int32 BaseTimestamp;

	public TrackSampleEntry[] Entries;

	public SampleIndexPacket(byte[] bytes, int offset, int length) : base(bytes, offset, length) {
		PacketType = SampleIndexType;
		BaseTimestamp = (Int32)bytes[offset + 4] << 24 | (Int32)bytes[offset + 5] << 16 | (Int32)bytes[offset + 6] << 8 | (Int32)bytes[offset + 7];
		Entries = new TrackSampleEntry[EntryCount];

		int position = offset + 8;
		// Parsing stops at EntryCount or when fewer than 24 bytes remain in the whole array, which
		// leaves later slots null. Example: a 32-byte built packet at offset 0 gives position 8,
		// and 8 + 24 = 32 fits, so one entry is read.
		for (int index = 0; index < EntryCount && position + 4 * 6 <= bytes.Length; index++) {
			Entries[index] = new TrackSampleEntry(bytes, position);
			position += 4 * 6;
			}
		}

	/// <summary>
	/// Length 7 counts 4-byte words after the header, giving 7 * 4 + 4 = 32 bytes. sampleSize is
	/// masked to 24 bits, so its top byte is dropped.
	/// </summary>
	public static byte[] BuildSampleIndexPacket(uint baseTimestamp, uint sampleOffset, byte flags, int sampleSize, uint delta, uint timestamp, uint sequenceNumber, uint checksum) {
		byte version = 2;
		byte padding = 0;
		byte count = 1;
		Int32 length = 7;
		byte[] packet = new byte[length *4+4];
		packet[0] = (byte)(version << 6 | padding << 5 | count & 0x1F);
		packet[1] = SampleIndexType;
		packet[2] = (byte)((length & 0xFF00) >> 8);
		packet[3] = (byte)((length & 0x00FF));
		packet[4] = (byte)((baseTimestamp ) >> 24);
		packet[5] = (byte)((baseTimestamp & 0x00FF0000)>>16);
		packet[6] = (byte)((baseTimestamp & 0x0000FF00)>>8);
		packet[7] = (byte)((baseTimestamp & 0x000000FF));
		packet[8] = (byte)((sampleOffset) >> 24);
		packet[9] = (byte)((sampleOffset & 0x00FF0000) >> 16);
		packet[10] = (byte)((sampleOffset & 0x0000FF00) >> 8);
		packet[11] = (byte)((sampleOffset & 0x000000FF));
		packet[12] = flags;
		packet[13] = (byte)((sampleSize & 0x00FF0000) >> 16);
		packet[14] = (byte)((sampleSize & 0x0000FF00) >> 8);
		packet[15] = (byte)((sampleSize & 0x000000FF));
		packet[16] = (byte)((delta) >> 24);
		packet[17] = (byte)((delta & 0x00FF0000) >> 16);
		packet[18] = (byte)((delta & 0x0000FF00) >> 8);
		packet[19] = (byte)((delta & 0x000000FF));
		packet[20] = (byte)((timestamp) >> 24);
		packet[21] = (byte)((timestamp & 0x00FF0000) >> 16);
		packet[22] = (byte)((timestamp & 0x0000FF00) >> 8);
		packet[23] = (byte)((timestamp & 0x000000FF));
		packet[24] = (byte)((sequenceNumber) >> 24);
		packet[25] = (byte)((sequenceNumber & 0x00FF0000) >> 16);
		packet[26] = (byte)((sequenceNumber & 0x0000FF00) >> 8);
		packet[27] = (byte)((sequenceNumber & 0x000000FF));
		packet[28] = (byte)((checksum) >> 24);
		packet[29] = (byte)((checksum & 0x00FF0000) >> 16);
		packet[30] = (byte)((checksum & 0x0000FF00) >> 8);
		packet[31] = (byte)((checksum & 0x000000FF));
		return packet;
		}
	}

public class MetadataPacket : PacketHeaderBase {
	public static byte MetadataType = 0xCA;

	public MetadataRecord MetadataHeader;

	public MetadataPacket(byte[] bytes, int offset, int length) : base(bytes, offset, length) {
		// Replaces the type read from byte 1; MetadataHeader is not set here.
		PacketType = MetadataType;
		}

	public static byte[] BuildMetadataPacket(uint streamId, byte kind, byte textLength, string text) {
		byte version = 2;
		byte padding = 0;
		byte count = 1;
		Int32 length = 4;
		// Length 4 gives a 20-byte packet, leaving bytes 10 to 19 for text.
		byte[] packet = new byte[length * 4 + 4];
		packet[0] = (byte)(version << 6 | padding << 5 | count & 0x1F);
		packet[1] = MetadataType;
		packet[2] = (byte)((length & 0xFF00) >> 8);
		packet[3] = (byte)((length & 0x00FF));
		packet[4] = (byte)((streamId) >> 24);
		packet[5] = (byte)((streamId & 0x00FF0000) >> 16);
		packet[6] = (byte)((streamId & 0x0000FF00) >> 8);
		packet[7] = (byte)((streamId & 0x000000FF));
		packet[8] = kind;
		packet[9] = textLength;
		// A null text throws NullReferenceException here.
		byte[] textBytes = Encoding.UTF8.GetBytes(text.ToCharArray(), 0, text.Length);
		int position = 10;
		// The copy is the smallest of textLength, the encoded size and the 10 free bytes. Example:
		// textLength 30 with 5 encoded bytes copies 5, yet byte 9 still says 30.
		int copyLength = Math.Min(Math.Min(textLength, textBytes.Length), packet.Length - position);
		for (int index = 0; index < copyLength; index++) {
			packet[position] = textBytes[index];
			position++;
			}
		return packet;
		}
	}

public class ChannelState {
	public UInt16 ChannelId;
	public byte MediaType, Codec;
	public Int32 Timestamp;
	public byte[] Payload;
	public bool IsKeyFrame, IsEnabled=true;
	public Action<byte[], bool> OnFrame;
	public Action<byte[]> OnRawData;

	/// <summary>
	/// addr is stored as MediaType, man as Codec and sz as Timestamp. ChannelId is not set here and
	/// stays 0, and IsEnabled starts true.
	/// </summary>
	public ChannelState(byte addr, byte man, int sz, byte[] bytes, bool iskeyp, Action<byte[], bool> d, Action<byte[]> ed) {
		MediaType = addr;
		Codec = man;
		Timestamp = sz;
		Payload = bytes;
		IsKeyFrame = iskeyp;
		OnFrame = d;
		OnRawData = ed;
		}
	}
