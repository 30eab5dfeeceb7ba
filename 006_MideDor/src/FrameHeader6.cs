/*
 * Decodes the fixed-layout header in front of each stream chunk: ParseHeader reads every property
 * from byte offsets relative to pos, with multi-byte fields read big-endian. The properties always
 * hold the values of the most recent parse.
 */
using BufferCodec = BigEndianReader;
using MideDor.DevCon.MicroDigital.Video;

/// <summary>
/// Определение типа кадра, размера и т.д.
/// </summary>
public class FrameHeader6
{
    private const byte DataBlockShift1 = 4;
    private const byte DataBlockShift2 = 4;
    private const byte DataBlockShift3 = 40;
    private const byte DataBlockShift4 = 41;
    private const byte DataBlockShift5 = 42;
    private const byte DataBlockShift6 = 43;
    private const byte DataBlockShift7 = 48;

    private readonly BufferCodec _bufferCodec = new BufferCodec();

    public int HeaderSize { get; private set; }

    public JesType FrameType { get; private set; }

    public int Channel { get; private set; }

    public int Sequence { get; private set; }

    public int Status { get; private set; }

    public int Detection { get; private set; }

    public int PayloadLength { get; private set; }

    public int PayloadOffset { get; private set; }

    public void ParseHeader(byte[] data, int pos)
    {
        FrameType = (JesType) data[pos];
        // The 32-bit value at pos+4 plus 4 gives HeaderSize; a stored 46 yields 50.
        HeaderSize = ((BigEndianReader) _bufferCodec).ReadInt32(data, pos + DataBlockShift1) + DataBlockShift2;
        Channel = data[pos + DataBlockShift3];
        Sequence = data[pos + DataBlockShift4];
        Status = data[pos + DataBlockShift5];
        Detection = data[pos + DataBlockShift6];
        // Reads two bytes at pos+48, so 50 bytes from pos must exist; a value of 1050 with
        // HeaderSize 50 gives PayloadLength 1000.
        PayloadLength = ((BigEndianReader) _bufferCodec).ReadUInt16(data, pos + DataBlockShift7) - HeaderSize;
        PayloadOffset = pos + HeaderSize;
    }
}
