/*
 * Parses a frame header starting at a given offset in a byte array. It keeps the first four bytes,
 * reads a three-byte payload length, and maps a frame-type byte to audio, video or undefined.
 */
using System;
using Basic.Data;
using MideDor.DevCon.Surveon.Models.CAM_1320_3351_4311.Video.Core;

/// <summary>
/// Заголовок кадра от устройства Surveon
/// </summary>
public class MediaFrame
{
    /// <summary>
    /// Размер заголовка кадра в байтах
    /// </summary>
    public static readonly int HeaderSize = 64;
    public static readonly byte[] HeaderPrefix = new byte[]{64,0,0,0 };

    public readonly byte[] Payload;
    public readonly int PayloadLength;
    public readonly int TotalLength;
    private readonly SurveonMediaType mediaType;

    public byte MediaTypeCode { get { return (byte)mediaType; } }

    /// <summary>
    /// Инициализация заголовка из массива байтов
    /// </summary>
    public MediaFrame(byte[] headerInput, int index)
    {
        Payload = new byte[HeaderPrefix.Length];
        Buffer.BlockCopy(headerInput, index, Payload, 0, Payload.Length);

        // Offsets 10, 11 and 12 form the length, low byte first: bytes 00 10 00 give 4096, so
        // TotalLength is 4160. The array must hold at least index + 13 bytes.
        PayloadLength = (headerInput[index + 10] | (headerInput[index + 11] << 8) | (headerInput[index + 12] << 16));
        TotalLength = PayloadLength + HeaderSize;

        // I-frames or MJPEG and P-frames both count as video; any other byte value becomes
        // Undefined instead of throwing.
        var surveonPackageType = (SurveonFrameType)headerInput[index + 4];

        switch (surveonPackageType)
        {
            case SurveonFrameType.Audio:
                mediaType = SurveonMediaType.Audio;
                break;
            case SurveonFrameType.IFrameOrMjpeg:
            case SurveonFrameType.PFrame:
                mediaType = SurveonMediaType.Video;
                break;
            default:
                mediaType = SurveonMediaType.Undefined;
                break;
        }
    }
}
