using Basic.Parsing.TransportLevel.Custom;

using System;

using Gardalor.Frames.Sound;
using Gardalor.Sound;
using MideDor.DevCon.ACTi.Models.ActiCxxKxxTxx.Video;

/// <summary>
/// Дополнительный заголовок листа "медиа". Все данные передаются в little-endian
/// </summary>
public class ActiMediaHeader : CustomHeaderBase
{
    /// <summary>
    /// The video header is 44 bytes in total: the 12-byte base part plus 32 bytes of video fields.
    /// </summary>
    private const int _videoHeaderLength = 44;

    //Размер заголовка кадра звука
    private const int _soundHeaderLength = 28;

    //Размер начальной части заголовка
    private const int _baseHeaderLength = 12;

    public B2type VideoType;

    public byte Flags;
    
    /// <summary>
    /// Обработанный количество информационных байт в сообщении
    /// </summary>
    public override int MinRecievedBytes
    {
        get
        {
            return _videoHeaderLength;
        }
    }

    /// <summary>
    /// Сигнатура пакетов медиапотока
    /// </summary>
    public override byte[] Signature
    {
        get
        {
            // The start code 00 00 01 B2 marks the beginning of each media packet.
            return new byte[]{0x00, 0x00, 0x01, 0xb2};
        }
    }

    public override bool IsCorrect()
    {
        // A negative payload is set by _Initialize when the declared length is shorter than the
        // header extension.
        return PayloadLength >= 0;
    }

    protected override void _Initialize(byte[] buffer, int offset)
    {
        VideoType = (B2type)buffer[offset + 4];
        Flags = buffer[offset + 5];
        // A 32-bit little-endian length read from bytes 8 to 11, counting everything after the
        // 12-byte base header.
        int dataLength = (buffer[offset + 11] << 24) | (buffer[offset + 10] << 16) | (buffer[offset + 9] << 8) | buffer[offset + 8];
        if (VideoType == B2type.H264
            || VideoType == MideDor.DevCon.ACTi.Models.ActiCxxKxxTxx.Video.B2type.MJPEG
            || VideoType == MideDor.DevCon.ACTi.Models.ActiCxxKxxTxx.Video.B2type.MPEG4_Part2)
        {
            // For example, a declared length of 1032 gives a payload of 1032 - 32 = 1000 bytes.
            // Any length below 32 gives -1, which IsCorrect rejects.
            PayloadLength = dataLength < (_videoHeaderLength - _baseHeaderLength)
                ? -1
                : dataLength - (_videoHeaderLength - _baseHeaderLength);

            HeaderLength = _videoHeaderLength;
            // The packet length includes the header extension, so it equals the full header
            // plus the payload.
            PacketLength = HeaderLength + PayloadLength;
        }
        else
        {
            // For sound, the header extension is 16 bytes (28 - 12), so a declared length of 416
            // gives a payload of 400 bytes.
            PayloadLength = dataLength < (_soundHeaderLength - _baseHeaderLength)
                ? -1
                : dataLength - (_soundHeaderLength - _baseHeaderLength);

            HeaderLength = _soundHeaderLength;
            PacketLength = HeaderLength + PayloadLength;
        }
    }
}
