using System;
using System.IO;

/// <summary>
/// Reads and writes MP4 box fields over a stream. Every multi-byte value is big-endian, as ISO/IEC
/// 14496-12 stores them. EndOffset is where box parsing stops (the end of the stream).
/// </summary>
public class BoxStream
{
    private readonly Stream _stream;
    private readonly byte[] _scratch = new byte[8];

    public BoxStream(Stream stream)
    {
        _stream = stream;
    }

    internal Stream BaseStream
    {
        get { return _stream; }
    }

    public long Position
    {
        get { return _stream.Position; }
        set { _stream.Position = value; }
    }

    public virtual long Length
    {
        get { return _stream.Length; }
    }

    public long EndOffset
    {
        get { return Length; }
    }

    public void SetPosition(long position)
    {
        _stream.Position = position;
    }

    public void Seek(long position)
    {
        _stream.Position = position;
    }

    public void Close()
    {
        _stream.Close();
    }

    private byte[] ReadScratch(int count)
    {
        ReadBytes(_scratch, count);
        return _scratch;
    }

    /// <summary>
    /// Reads exactly count bytes into buffer; a stream that ends first is a truncated box.
    /// </summary>
    public void ReadBytes(byte[] buffer, int count)
    {
        int offset = 0;
        while (offset < count)
        {
            int read = _stream.Read(buffer, offset, count - offset);
            if (read <= 0)
                throw new EndOfStreamException("The MP4 stream ends inside a box.");
            offset += read;
        }
    }

    public void ReadAllBytes(byte[] buffer, int count)
    {
        ReadBytes(buffer, count);
    }

    public void Read(byte[] buffer, int count)
    {
        ReadBytes(buffer, count);
    }

    public byte ReadByte()
    {
        return ReadScratch(1)[0];
    }

    public byte ReadUInt8()
    {
        return ReadByte();
    }

    public ushort ReadUInt16()
    {
        byte[] b = ReadScratch(2);
        return (ushort)((b[0] << 8) | b[1]);
    }

    public short ReadInt16()
    {
        return (short)ReadUInt16();
    }

    public uint ReadUInt24()
    {
        byte[] b = ReadScratch(3);
        return ((uint)b[0] << 16) | ((uint)b[1] << 8) | b[2];
    }

    public uint ReadUInt32()
    {
        byte[] b = ReadScratch(4);
        return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
    }

    public int ReadInt32()
    {
        return (int)ReadUInt32();
    }

    public ulong ReadUInt64()
    {
        ulong high = ReadUInt32();
        return (high << 32) | ReadUInt32();
    }

    public long ReadInt64()
    {
        return (long)ReadUInt64();
    }

    public double ReadDouble()
    {
        return BitConverter.Int64BitsToDouble(ReadInt64());
    }

    /// <summary>
    /// Writes count bytes: the buffer's bytes, then zeros for any count beyond the buffer (the
    /// callers write a string's terminating zero this way).
    /// </summary>
    public void WriteBytes(byte[] buffer, int count)
    {
        int fromBuffer = Math.Min(count, buffer.Length);
        _stream.Write(buffer, 0, fromBuffer);
        for (int i = fromBuffer; i < count; i++)
            _stream.WriteByte(0);
    }

    public void WriteAllBytes(byte[] buffer, int count)
    {
        WriteBytes(buffer, count);
    }

    public void WriteByte(byte value)
    {
        _stream.WriteByte(value);
    }

    public void WriteUInt8(byte value)
    {
        _stream.WriteByte(value);
    }

    public void WriteUInt16(ushort value)
    {
        _stream.WriteByte((byte)(value >> 8));
        _stream.WriteByte((byte)value);
    }

    public void WriteUInt24(uint value)
    {
        _stream.WriteByte((byte)(value >> 16));
        _stream.WriteByte((byte)(value >> 8));
        _stream.WriteByte((byte)value);
    }

    public void WriteUInt32(uint value)
    {
        WriteUInt16((ushort)(value >> 16));
        WriteUInt16((ushort)value);
    }

    public void WriteUInt64(ulong value)
    {
        WriteUInt32((uint)(value >> 32));
        WriteUInt32((uint)value);
    }

    public void WriteDouble(double value)
    {
        WriteUInt64((ulong)BitConverter.DoubleToInt64Bits(value));
    }

    /// <summary>
    /// Copies count bytes from the current position of this stream to the target.
    /// </summary>
    public void CopyTo(BoxStream target, int count)
    {
        byte[] buffer = new byte[Math.Min(count, 65536)];
        while (count > 0)
        {
            int chunk = Math.Min(count, buffer.Length);
            ReadBytes(buffer, chunk);
            target.WriteBytes(buffer, chunk);
            count -= chunk;
        }
    }
}

/// <summary>
/// A window of another box stream: same positions, but Length ends where the window ends, so a
/// descriptor reader stops at the end of its parent descriptor.
/// </summary>
public class LimitedStream : BoxStream
{
    private readonly long _end;

    public LimitedStream(BoxStream stream, long start, uint length)
        : base(stream.BaseStream)
    {
        _end = start + length;
        Position = start;
    }

    public override long Length
    {
        get { return _end; }
    }
}
