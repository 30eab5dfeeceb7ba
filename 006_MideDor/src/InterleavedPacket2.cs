/// <summary>
/// Структура RTP заголовка пакета
/// </summary>
public class InterleavedPacket2
{
    /// <summary>
    /// Первые два байта заголовка пакета
    /// </summary>
    public readonly int HeaderTag;  

    /// <summary>
    /// Размер RTP заголовка пакета
    /// </summary>
    public static readonly int PacketSize = 36;

    /// <summary>
    /// 0x24 is the '$' sign that starts an RTSP interleaved frame; the second byte is channel 0.
    /// </summary>
    public static readonly byte[] InterleavedMarker = new byte[] { 0x24, 0 };

    /// <summary>
    /// Смещение полезных данных от начала RTP пакета
    /// </summary>
    public static readonly int HeaderLength = 4;  

    /// <summary>
    /// Смещение полезных данных от начала ответа RTSP
    /// </summary>
    public static readonly int DefaultOffset = 0;

    /// <summary>
    /// Байтовый массив, содержащтйся в RTP заголовке
    /// </summary>
    public readonly byte[] HeaderBytes;

    /// <summary>
    /// Размер полезных данных от начала RTP пакета
    /// </summary>
    public readonly int PayloadSize;

    /// <summary>
    /// Смещение конца пакета от его начала
    /// </summary>
    public readonly int EndOffset;

    /// <summary>
    /// Конструктор
    /// </summary>
    public InterleavedPacket2(byte[] b, int iOffset)
    {
        // Reads the first two bytes in little-endian order, e.g. 24 00 gives 0x0024.
        HeaderTag = b[iOffset] | (b[iOffset + 1] << 8);

        HeaderBytes = new byte[InterleavedPacket2.InterleavedMarker.Length];

        System.Buffer.BlockCopy(b, iOffset, HeaderBytes, 0, InterleavedPacket2.InterleavedMarker.Length);

        // The length in bytes 2 and 3 is big-endian: 01 F4 gives 500, and EndOffset becomes 504.
        PayloadSize = (b[iOffset + 3] << 0) + (b[iOffset + 2] << 8);

        EndOffset = PayloadSize + InterleavedPacket2.HeaderLength;
    }
}
