using System.IO;

/// <summary>
/// Writes numbers to a stream in the byte order of the given converter (RTCP packets: network order).
/// </summary>
public class PacketWriter
{
    private readonly RtcpPacketType _converter;
    private readonly Stream _stream;

    public PacketWriter(RtcpPacketType converter, Stream stream)
    {
        _converter = converter;
        _stream = stream;
    }

    public void Write(byte value)
    {
        _stream.WriteByte(value);
    }

    public void Write(ushort value)
    {
        WriteBytes(_converter.GetBytes(value));
    }

    public void Write(int value)
    {
        WriteBytes(_converter.GetBytes(value));
    }

    public void Write(uint value)
    {
        WriteBytes(_converter.GetBytes(value));
    }

    private void WriteBytes(byte[] bytes)
    {
        _stream.Write(bytes, 0, bytes.Length);
    }
}
