/*
 * Describes the header that comes before each video frame in the camera stream: the 4-byte "Cell"
 * signature, a fixed 0x28-byte header and a payload length read 0x18 bytes after the header start.
 */
using Basic.Parsing.TransportLevel.Custom;

public class CellPacketHeader : CustomHeaderBase
{
    private static readonly byte[] SignatureBytes = new byte[] { (byte)'C', (byte)'e', (byte)'l', (byte)'l' };
    public const int AudioHeaderLength = 0x20;

    // используем реальный размер заголовка
    // но иногда длина полезной нагрузки < размер заголовка
    private const int HeaderSize = 0x28;
    private const int PayloadLengthOffset = 0x18;

    // класс-конвертер
    private readonly PayloadLengthReader lengthReader = new PayloadLengthReader();

    public override int MinRecievedBytes
    {
        get { return HeaderSize; }
    }

    public override byte[] Signature
    {
        get { return SignatureBytes; }
    }

    public override bool IsCorrect()
    {
        // Nothing is validated, so every signature match is taken as a header.
        return true;
    }

    protected override void _Initialize(byte[] b, int c)
    {
        HeaderLength = HeaderSize;
        // For example, a header at c whose length field at c+0x18 reads 1000 gives PayloadLength
        // 1000 and PacketLength 1040.
        PayloadLength = (int)lengthReader.ReadLength(b, c + PayloadLengthOffset);
        PacketLength = HeaderLength + PayloadLength;
    }
}
