using System.IO;

/// <summary>
/// Reads numbers from a stream in the byte order of the given converter (RTCP packets: network order).
/// </summary>
public class PacketReader
{
    private readonly RtcpPacketType _converter;
    private readonly Stream _stream;
    private readonly byte[] _buffer = new byte[8];

    public PacketReader(RtcpPacketType converter, Stream stream)
    {
        _converter = converter;
        _stream = stream;
    }

    public Stream BaseStream
    {
        get { return _stream; }
    }

    public byte ReadByte()
    {
        ReadExactly(_buffer, 0, 1);
        return _buffer[0];
    }

    public short ReadInt16()
    {
        ReadExactly(_buffer, 0, 2);
        return _converter.GetInt16FromBytes(_buffer, 0);
    }

    public int ReadInt32()
    {
        ReadExactly(_buffer, 0, 4);
        return _converter.GetInt32FromBytes(_buffer, 0);
    }

    public uint ReadUInt32()
    {
        ReadExactly(_buffer, 0, 4);
        return _converter.GetUInt32FromBytes(_buffer, 0);
    }

    public byte[] ReadBytes(int count)
    {
        byte[] result = new byte[count];
        ReadExactly(result, 0, count);
        return result;
    }

    public int Read(byte[] buffer, int index, int count)
    {
        return _stream.Read(buffer, index, count);
    }

    private void ReadExactly(byte[] buffer, int index, int count)
    {
        while (count > 0)
        {
            int read = _stream.Read(buffer, index, count);
            if (read == 0)
                throw new EndOfStreamException();
            index += read;
            count -= read;
        }
    }
}
