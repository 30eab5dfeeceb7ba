using System;
using System.IO;

/// <summary>
/// Writes numbers to a stream in the byte order of the given reader (highest byte first for BigEndianReader), as the
/// archive's packed times are written (PackedDateTimeConverter.SerializeDateTime).
/// </summary>
public class EndianBinaryWriter : IDisposable
{
    private readonly BigEndianReader _converter;
    private readonly Stream _stream;

    public EndianBinaryWriter(BigEndianReader converter, Stream stream)
    {
        _converter = converter;
        _stream = stream;
    }

    public void Write(short value)
    {
        _stream.WriteByte((byte)(value >> 8));
        _stream.WriteByte((byte)value);
    }

    public void Write(byte value)
    {
        _stream.WriteByte(value);
    }

    public void Dispose()
    {
        _stream.Flush();
    }
}
