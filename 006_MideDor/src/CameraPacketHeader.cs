/*
 * Reads a fixed 28-byte header from the video stream. The payload length is read at byte 24 and a
 * flag is taken from byte 4. IsCorrect checks that the total packet length fits in an int.
 */
using Basic.Parsing.TransportLevel.Custom;

/// <summary>
/// Заголовок пакета потокового видео от устройства
/// </summary>
class CameraPacketHeader: CustomHeaderBase
{
    private const int Offset = 24;

    private readonly PayloadLengthReader m_payloadLengthReader = new PayloadLengthReader();

    bool m_isFragment;
    public bool IsFlagSet { get { return m_isFragment; } }

    /// <summary>
    /// Минимально необходимое для считывания длины заголовка кол-во байт 
    /// </summary>
    public override int MinRecievedBytes
    {
        get
        {
            return 28;
        }
    }

    static readonly byte[] m_signature = { 103, 69, 00, 00, };
    public override byte[] Signature
    {
        get
        {
            return m_signature;
        }
    }

    public override bool IsCorrect()
    {
        // Rejects a negative length, and any payload that would overflow int once the 28-byte
        // header is added. For example, a payload of int.MaxValue - 27 fails.
        return PayloadLength >= 0 && PayloadLength <= int.MaxValue - HeaderLength;
    }

    protected override void _Initialize(byte[] bytes, int offset)
    {
        HeaderLength = MinRecievedBytes;
        PayloadLength = m_payloadLengthReader.ReadLength(bytes, offset + Offset);
        PacketLength = HeaderLength + PayloadLength;
        // The flag is set only when byte 4 of the header equals 102.
        m_isFragment = bytes[offset + 4] == 102;
    }
}
