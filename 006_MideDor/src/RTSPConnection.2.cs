/*
 * Parses and builds the binary control packets of the stream: a four-byte header shared by the
 * packet types, fixed 24-byte index entries, short timestamped text messages and packets carrying
 * tables of index entries. Two static builders write index and name requests into fixed-size
 * buffers. Multi-byte fields are read and written high byte first, and each parser checks the
 * buffer length before it reads further bytes.
 */
using System;
using System.Text;

#region Support classes

/// <summary>
/// Заголовок пакета
/// </summary>
public abstract class RtpPacketHeader {
    public byte Version;
    public byte Padding;
    public byte Flags;
    public byte PayloadType;
    public int Length;

    /// <summary>
    /// Requires at least HeaderSize bytes from iOffset; the range check subtracts instead of
    /// adding, so iOffset + iCount cannot overflow. Byte 0 packs the version into its top two bits
    /// and padding into bit 5, so 0x81 gives Version 2, Padding 0 and Flags 1, and bytes 2-3 form
    /// Length.
    /// </summary>
    public RtpPacketHeader(byte[] bytes, int iOffset, int iCount) {
        if (bytes == null)
            throw new ArgumentNullException("bytes");
        if (iOffset < 0 || iCount < HeaderSize || iOffset > bytes.Length - iCount)
            throw new ArgumentException("Packet is too short.");

        Version = (byte)(bytes[iOffset] >> 6);
        Padding = (byte)((bytes[iOffset] & 0x20) >> 5);
        // The mask keeps only the low five bits, which hold the count.
        Flags = (byte)(bytes[iOffset] & 0x1F);
        PayloadType = bytes[iOffset + 1];
        Length = bytes[iOffset + 2] << 8 | bytes[iOffset + 3];
    }

    /// <summary>
    /// The smallest count the constructor accepts; derived packets check for and read further bytes
    /// after these four.
    /// </summary>
    public static int HeaderSize = 4;
}

/// <summary>
/// Запись индекса внутри пакета
/// </summary>
public class IndexEntry {
    public int Timestamp;
    public byte Flags;
    public int Offset;
    public int Size;
    public int Duration;
    public int Position;
    public int Sequence;

    /// <summary>
    /// Reads one 24-byte entry from iOffset, skipping bytes 8 and 9. Four-byte fields are assembled
    /// into int, so a top byte of 0x80 or more yields a negative value.
    /// </summary>
    public IndexEntry(byte[] bytes, int iOffset) {
        if (bytes == null)
            throw new ArgumentNullException("bytes");
        if (iOffset < 0 || iOffset > bytes.Length - 24)
            throw new ArgumentException("Index entry is too short.");

        Timestamp = bytes[iOffset] << 24 | bytes[iOffset + 1] << 16 | bytes[iOffset + 2] << 8 | bytes[iOffset + 3];
        Flags = bytes[iOffset + 4];
        // Offset is 24 bits wide, from 0 to 16777215, and Size below is 16 bits, so bytes 0x01
        // 0x00 give 256.
        Offset = bytes[iOffset + 5] << 16 | bytes[iOffset + 6] << 8 | bytes[iOffset + 7];
        Size = bytes[iOffset + 10] << 8 | bytes[iOffset + 11];

        Duration = bytes[iOffset + 12] << 24 | bytes[iOffset + 13] << 16 | bytes[iOffset + 14] << 8 | bytes[iOffset + 15];
        Position = bytes[iOffset + 16] << 24 | bytes[iOffset + 17] << 16 | bytes[iOffset + 18] << 8 | bytes[iOffset + 19];
        Sequence = bytes[iOffset + 20] << 24 | bytes[iOffset + 21] << 16 | bytes[iOffset + 22] << 8 | bytes[iOffset + 23];
    }
}

public class NovusMessageShort {
    // Время
    public int TimeStamp;
    public byte Kind;
    public byte TextLength;
    public string Text;

    /// <summary>
    /// The layout is a four-byte timestamp, a kind byte, a length byte and then that many bytes of
    /// UTF-8 text, so the text holds at most 255 bytes and a length of zero gives an empty string.
    /// </summary>
    public NovusMessageShort(byte[] bytes, int iOffset) {
        if (bytes == null)
            throw new ArgumentNullException("bytes");
        if (iOffset < 0 || iOffset > bytes.Length - 6)
            throw new ArgumentException("Message is too short.");

        TimeStamp = (bytes[iOffset] << 24) | (bytes[iOffset + 1] << 16) | (bytes[iOffset + 2] << 8) | bytes[iOffset + 3];
        Kind = bytes[iOffset + 4];
        TextLength = bytes[iOffset + 5];
        // This second check runs once the length is known. With 11 bytes from iOffset there is
        // room for 5 text bytes, so TextLength 5 passes and 6 throws.
        if (TextLength > bytes.Length - iOffset - 6)
            throw new ArgumentException("Message is too short.");
        Text = System.Text.Encoding.UTF8.GetString(bytes, iOffset + 6, TextLength);
    }
}

/// <summary>
/// Пакет с таблицей индексов
/// </summary>
public class IndexedRtpPacket : RtpPacketHeader {
    public int Ssrc;
    public long Timestamp;
    public int SegmentIndex;
    public int SampleRate;
    public int Reserved;
    public IndexEntry[] Entries;

    /// <summary>
    /// Keeps the header fields parsed by the base except PayloadType, which is replaced by 200.
    /// Ssrc comes from bytes 4-7, and Entries gets one slot per Flags count, from 0 to 31.
    /// </summary>
    public IndexedRtpPacket(byte[] bytes, int iOffset, int iCount)
        : base(bytes, iOffset, iCount) {
        PayloadType = 200;
        if (iCount < 8)
            throw new ArgumentException("Packet is too short.");
        Ssrc = (bytes[iOffset + 4] << 24) | (bytes[iOffset + 5] << 16) | (bytes[iOffset + 6] << 8) | bytes[iOffset + 7];
        Entries = new IndexEntry[Flags];
    }
}

/// <summary>
/// Запрос индекса
/// </summary>
public class IndexRequestPacket : RtpPacketHeader {
    // Источник синхронизации
    public int Ssrc;
    public IndexEntry[] Entries;

    /// <summary>
    /// Needs 8 bytes for header and SSRC plus 24 per entry, with Flags as the entry count. For
    /// example, Flags 2 needs at least 56 bytes, and the entries are read at offsets 8 and 32 from
    /// iOffset.
    /// </summary>
    public IndexRequestPacket(byte[] bytes, int iOffset, int iCount)
        : base(bytes, iOffset, iCount) {
        PayloadType = IndexRequestCode;
        if (iCount < 8 + Flags * 24)
            throw new ArgumentException("Packet is too short.");
        Ssrc = (bytes[iOffset + 4] << 24) | (bytes[iOffset + 5] << 16) | (bytes[iOffset + 6] << 8) | bytes[iOffset + 7];
        Entries = new IndexEntry[Flags];

        int position = iOffset + 8;

        for (int ind = 0; ind < Flags; ind++) {
            Entries[ind] = new IndexEntry(bytes, position);
            position += 24;
        }
    }

    /// <summary>
    /// Writes a 32-byte request. The length field holds the size in 32-bit words minus one, (7 + 1)
    /// * 4 = 32, and the first byte packs version 2, no padding and a count of 1 into 0x81.
    /// </summary>
    public static byte[] BuildIndexRequest(uint timestamp, uint syncOS, byte header, int eventTypeCode, uint ssrc, uint fraction, uint received, uint received32) {
        byte secureMode = 2;
        byte paddingMode = 0;
        byte messageHeader = 1;
        int rtpPlatformPayloadLen = 7;
        byte[] bytes = new byte[(rtpPlatformPayloadLen + 1) * 4];

        bytes[0] = (byte)((secureMode << 6) | (paddingMode << 5) | (messageHeader & 0x1F));
        bytes[1] = IndexRequestCode;
        bytes[2] = (byte)((rtpPlatformPayloadLen & 0xFF00) >> 8);
        bytes[3] = (byte)(rtpPlatformPayloadLen & 0xFF);
        bytes[4] = (byte)(timestamp >> 24);
        bytes[5] = (byte)((timestamp & 0xFF0000) >> 16);
        bytes[6] = (byte)((timestamp & 0xFF00) >> 8);
        bytes[7] = (byte)(timestamp & 0xFF);
        bytes[8] = (byte)(syncOS >> 24);
        bytes[9] = (byte)((syncOS & 0xFF0000) >> 16);
        bytes[10] = (byte)((syncOS & 0xFF00) >> 8);
        bytes[11] = (byte)(syncOS & 0xFF);
        // Byte 12 takes header as given, and bytes 13-15 take only the low 24 bits of
        // eventTypeCode, so 0x01020304 is written as 02 03 04.
        bytes[12] = header;
        bytes[13] = (byte)((eventTypeCode & 0xFF0000) >> 16);
        bytes[14] = (byte)((eventTypeCode & 0xFF00) >> 8);
        bytes[15] = (byte)(eventTypeCode & 0xFF);
        bytes[16] = (byte)(ssrc >> 24);
        bytes[17] = (byte)((ssrc & 0xFF0000) >> 16);
        bytes[18] = (byte)((ssrc & 0xFF00) >> 8);
        bytes[19] = (byte)(ssrc & 0xFF);
        bytes[20] = (byte)(fraction >> 24);
        bytes[21] = (byte)((fraction & 0xFF0000) >> 16);
        bytes[22] = (byte)((fraction & 0xFF00) >> 8);
        bytes[23] = (byte)(fraction & 0xFF);
        bytes[24] = (byte)(received >> 24);
        bytes[25] = (byte)((received & 0xFF0000) >> 16);
        bytes[26] = (byte)((received & 0xFF00) >> 8);
        bytes[27] = (byte)(received & 0xFF);
        bytes[28] = (byte)(received32 >> 24);
        bytes[29] = (byte)((received32 & 0xFF0000) >> 16);
        bytes[30] = (byte)((received32 & 0xFF00) >> 8);
        bytes[31] = (byte)(received32 & 0xFF);

        return bytes;
    }

    // Код запроса индекса
    public static byte IndexRequestCode = 201;
}

/// <summary>
/// Запрос имени
/// </summary>
public class NameRequestPacket : RtpPacketHeader {

    public NovusMessageShort Label;

    /// <summary>
    /// Keeps the header fields parsed by the base except PayloadType, which is set to the name
    /// request code.
    /// </summary>
    public NameRequestPacket(byte[] bytes, int iOffset, int iCount)
        : base(bytes, iOffset, iCount) {
        PayloadType = NameRequestCode;
    }

    /// <summary>
    /// Builds a 20-byte request: the header with a length field of 4 words minus one, the SSRC at
    /// bytes 4-7, sectype and secinfo at 8 and 9, then the login from byte 10.
    /// </summary>
    public static byte[] BuildNameRequest(uint ssrc, byte sectype, byte secinfo, string login) {
        byte secureMode = 2;
        byte paddingMode = 0;
        byte messageHeader = 1;
        int rtpPlatformPayloadLen = 4;
        byte[] bytes = new byte[(rtpPlatformPayloadLen + 1) * 4];

        bytes[0] = (byte)((secureMode << 6) | (paddingMode << 5) | (messageHeader & 0x1F));
        bytes[1] = NameRequestPacket.NameRequestCode;
        bytes[2] = (byte)((rtpPlatformPayloadLen & 0xFF00) >> 8);
        bytes[3] = (byte)(rtpPlatformPayloadLen & 0xFF);
        bytes[4] = (byte)(ssrc >> 24);
        bytes[5] = (byte)((ssrc & 0xFF0000) >> 16);
        bytes[6] = (byte)((ssrc & 0xFF00) >> 8);
        bytes[7] = (byte)(ssrc & 0xFF);
        bytes[8] = sectype;
        bytes[9] = secinfo;

        byte[] loginbytes = System.Text.Encoding.UTF8.GetBytes(login.ToCharArray(), 0, login.Length);
        int currentIndex = 10;
        // Copies the smallest of secinfo, the encoded login length and the 10 free bytes. A
        // 12-byte login with secinfo 8 copies 8 bytes, and unused tail bytes stay zero.
        int lenpacket = Math.Min(Math.Min(secinfo, loginbytes.Length), bytes.Length - currentIndex);

        for (int ind = 0; ind < lenpacket; ind++) {
            bytes[currentIndex] = loginbytes[ind];
            currentIndex++;
        }

        return bytes;
    }

    /// <summary>
    /// Код запроса имени
    /// </summary>
    public static byte NameRequestCode = 202;
}

/// <summary>
/// Состояние канала кадров
/// </summary>
public class FrameChannelState {
    public ushort SequenceNumber;

    public byte Channel;

    public byte Track;

    public int Rtp;

    public byte[] Payload;

    public bool IsKeyFrame;

    public Action<byte[], bool> OnFrame;

    public Action<byte[]> OnSample;

    public bool IsActive = true;

    /// <summary>
    /// Stores the arguments as given; SequenceNumber stays zero and IsActive starts true.
    /// </summary>
    public FrameChannelState(byte channel, byte track, int rtp, byte[] payload, bool isKeyFrame, Action<byte[], bool> onFrame, Action<byte[]> onSample) {
        Channel = channel;
        Track = track;
        Rtp = rtp;
        Payload = payload;
        IsKeyFrame = isKeyFrame;
        OnFrame = onFrame;
        OnSample = onSample;
    }
}
#endregion
