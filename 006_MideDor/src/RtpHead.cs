/*
 * Parses little-endian binary video packets from a byte buffer into readonly header objects.
 * VideoPacket5 reads a 16-byte PacketHeader7, a 12-byte FrameHeader7 and a 4-byte length, then
 * copies that many payload bytes. FrameDescriptor and ExtraInfo decode further per-frame headers,
 * and the extra-info layout depends on a type byte. Every constructor reads from a caller-given
 * index, so the caller must ensure enough bytes follow it; otherwise array access throws
 * IndexOutOfRangeException.
 */
using System;
using MideDor.DevCon.Beward.Models.B_Series.Video;

/// <summary>
/// Видеопакет: заголовок пакета, заголовок кадра и данные
/// </summary>
public class VideoPacket5
{
    public readonly PacketHeader7 header;
    public readonly FrameHeader7 payloadHeader;
    public readonly int H264StreamSize;
    public readonly byte[] payload;
    public VideoPacket5(byte[] _64FramesHead, int index, int count, BSeriesType Series)
    {
        header = new PacketHeader7(_64FramesHead, index, PacketHeader7.Size);
        payloadHeader = new FrameHeader7(_64FramesHead, index + PacketHeader7.Size, FrameHeader7.Size, Series);
        int offset = index + PacketHeader7.Size + FrameHeader7.Size;
        // The 32-bit little-endian length sits right after both headers; with index 0 it occupies
        // bytes 28 to 31.
        H264StreamSize = (_64FramesHead[offset] | (_64FramesHead[offset + 1] << 8) | (_64FramesHead[offset + 2] << 16) | (_64FramesHead[offset + 3] << 24));
        // A top byte at or above 0x80 makes the shifted value negative, hence the lower check; the
        // upper check keeps the copy inside the buffer. Example: a 132-byte buffer with index 0
        // allows at most 132 - 32 = 100 payload bytes.
        if (H264StreamSize < 0 || H264StreamSize > _64FramesHead.Length - (offset + 4))
            throw new ArgumentOutOfRangeException(nameof(_64FramesHead), "Длина данных кадра выходит за границы буфера");
        payload = new byte[H264StreamSize];
        Buffer.BlockCopy(_64FramesHead, offset + 4, payload, 0, H264StreamSize);
    }
    /// <summary>
    /// Размер заголовков вместе с полем длины
    /// </summary>
    public static readonly int Size = PacketHeader7.Size + FrameHeader7.Size + 4;
}

/// <summary>
/// Заголовок пакета
/// </summary>
public class PacketHeader7
{
    public readonly int signature;
    public readonly int payloadSize;
    public readonly int reserved;
    public readonly int payloadSizeAlt;
    public PacketHeader7(byte[] _64FramesHead, int index, int count)
    {
        // Each field is a 32-bit little-endian int over four consecutive bytes, at offsets 0, 4
        // and 8 here.
        signature = (_64FramesHead[index] | (_64FramesHead[index + 1] << 8) | (_64FramesHead[index + 2] << 16) | (_64FramesHead[index + 3] << 24));
        payloadSize = (_64FramesHead[index + 4] | (_64FramesHead[index + 5] << 8) | (_64FramesHead[index + 6] << 16) | (_64FramesHead[index + 7] << 24));
        reserved = (_64FramesHead[index + 8] | (_64FramesHead[index + 9] << 8) | (_64FramesHead[index + 10] << 16) | (_64FramesHead[index + 11] << 24));
        // Reads the last four header bytes 12..15.
        payloadSizeAlt = (_64FramesHead[index + 12] | (_64FramesHead[index + 13] << 8) | (_64FramesHead[index + 14] << 16) | (_64FramesHead[index + 15] << 24));
    }
    public static readonly int Size = 16;
    public static readonly int ProtocolMarker = 0x4567;
    /// <summary>
    /// ExpectedMagic is ProtocolMarker written out as four little-endian bytes.
    /// </summary>
    public static readonly byte[] ExpectedMagic = new byte[] { 0x67, 0x45, 0x00, 0x00 };
}

/// <summary>
/// Заголовок кадра
/// </summary>
public class FrameHeader7
{
    public readonly int channel;
    public readonly byte frameType;
    public readonly byte frameSubType;
    public readonly int dataLength;

    /// <summary>
    /// Длинна H264 данных
    /// </summary>
    public readonly int H264StreamSize;
    public readonly int timestamp;
    public FrameHeader7(byte[] _64FramesHead, int index, int count, BSeriesType Series)
    {
        // Channel is a 16-bit little-endian value; frame type and subtype are single bytes at
        // offsets 2 and 3.
        channel = ((_64FramesHead[index] & 0xff) | ((_64FramesHead[index + 1] & 0xff) << 8));
        frameType = _64FramesHead[index + 2];
        frameSubType = _64FramesHead[index + 3];
        dataLength = (_64FramesHead[index + 4] | (_64FramesHead[index + 5] << 8) | (_64FramesHead[index + 6] << 16) | (_64FramesHead[index + 7] << 24));
        timestamp = (_64FramesHead[index + 8] | (_64FramesHead[index + 9] << 8) | (_64FramesHead[index + 10] << 16) | (_64FramesHead[index + 11] << 24));
        // For the B10_29 series the data length includes a 32-byte FrameDescriptor, which is
        // subtracted, so 1032 gives 1000. B9 uses the length as it is, and any other series leaves
        // H264StreamSize at 0.
        if (Series == BSeriesType.B10_29_Series) H264StreamSize = dataLength - FrameDescriptor.Size;
        if (Series == BSeriesType.B9Series) H264StreamSize = dataLength;
    }
    /// <summary>
    /// Размер заголовка
    /// </summary>
    public static readonly int Size = 12;
}

/// <summary>
/// Дополнительный заголовок кадра
/// </summary>
public class FrameDescriptor
{
    public readonly int Tag;
    public readonly int width;
    public readonly int height;
    /// <summary>
    /// В зависимости от типа B-Серии, Могут быть 2 разных размера
    /// </summary>
    public readonly ExtraInfoBase extraInfo;
    public readonly int timestamp;
    public readonly int duration;
    public FrameDescriptor(Byte ex, byte[] _64FramesHead, int index, int count)
    {
        Tag = (_64FramesHead[index] | (_64FramesHead[index + 1] << 8) | (_64FramesHead[index + 2] << 16) | (_64FramesHead[index + 3] << 24));
        width = (_64FramesHead[index + 4] | (_64FramesHead[index + 5] << 8));
        height = (_64FramesHead[index + 6] | (_64FramesHead[index + 7] << 8));
        // The type byte picks the extra-info layout at offset 8: 0x0D reads a PacketHeader6, 0x0E
        // and 0x0B read a 16-byte ExtraInfo, and anything else leaves it null.
        if (ex == 0x0D) extraInfo = new PacketHeader6(_64FramesHead, index + 8, PacketHeader6.HeaderLength);
        else if (ex == 0x0E || ex == 0x0B) extraInfo = new ExtraInfo(_64FramesHead, index + 8, ExtraInfo.Size);
        else extraInfo = null;
        // Timestamp and duration are read at fixed offsets 24 and 28 whatever extra info was
        // chosen, so the descriptor spans the 32 bytes given by Size.
        timestamp = (_64FramesHead[index + 24] | (_64FramesHead[index + 25] << 8) | (_64FramesHead[index + 26] << 16) | (_64FramesHead[index + 27] << 24));
        duration = (_64FramesHead[index + 28] | (_64FramesHead[index + 29] << 8) | (_64FramesHead[index + 30] << 16) | (_64FramesHead[index + 31] << 24));

    }
    public static readonly int Size = 32;
    public static readonly int SyncMarkerA = 0x6070809;
    public static readonly int SyncMarkerB = 0xA0B0C0D;
}

/// <summary>
/// Базовый класс дополнительной информации кадра
/// </summary>
public class ExtraInfoBase
{
    /// <summary>
    /// Holds no data of its own; it lets extraInfo refer to either layout.
    /// </summary>
    public ExtraInfoBase()
    {
    }
}

/// <summary>
/// Дополнительная информация кадра Type 14
/// </summary>
public class ExtraInfo : ExtraInfoBase
{
    public readonly int regionX;
    public readonly int regionY;
    public readonly int regionFlags;
    public readonly byte Flash;
    public readonly byte quality;
    public readonly byte priority;
    public readonly byte[] reserved;
    /// <summary>
    /// Layout: 16-bit values at offsets 0, 2 and 4, single bytes at 6, 7 and 8, and seven reserved
    /// bytes at 9 to 15, which together make up Size = 16 bytes.
    /// </summary>
    public ExtraInfo(byte[] _64FramesHead, int index, int count)
    {
        regionX = (_64FramesHead[index] | (_64FramesHead[index + 1] << 8));
        regionY = (_64FramesHead[index + 2] | (_64FramesHead[index + 3] << 8));
        regionFlags = (_64FramesHead[index + 4] | (_64FramesHead[index + 5] << 8));
        Flash = (_64FramesHead[index + 6]);
        quality = (_64FramesHead[index + 7]);
        priority = (_64FramesHead[index + 8]);
        reserved = new byte[7];
        Buffer.BlockCopy(_64FramesHead, index + 9, reserved, 0, 7);
    }

    /// <summary>
    /// Размер данного заголовка
    /// </summary>
    public static readonly int Size = 16;
}
