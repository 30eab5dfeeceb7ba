using System;
using System.IO;
using Gardalor;

/// <summary>
/// A read-only, seekable stream over the bytes of an IReferencedBytes (an archive file held in
/// memory), so a file reader can parse it in place.
/// </summary>
public class ReferencedBytesStream : Stream
{
    private IReferencedBytes _bytes;
    private long _position;

    public void Attach(IReferencedBytes bytes)
    {
        _bytes = bytes;
        _position = 0;
    }

    public override bool CanRead { get { return _bytes != null; } }

    public override bool CanSeek { get { return _bytes != null; } }

    public override bool CanWrite { get { return false; } }

    public override long Length { get { return _bytes == null ? 0 : _bytes.Length; } }

    public override long Position
    {
        get { return _position; }
        set
        {
            if (value < 0)
                throw new ArgumentOutOfRangeException("value");
            _position = value;
        }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        int available = (int)Math.Max(0L, Math.Min(count, Length - _position));
        if (available > 0)
            Buffer.BlockCopy(_bytes.Buffer, _bytes.Offset + (int)_position, buffer, offset, available);
        _position += available;
        return available;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        long basePosition = origin == SeekOrigin.Begin ? 0 : origin == SeekOrigin.Current ? _position : Length;
        Position = basePosition + offset;
        return _position;
    }

    public override void Flush()
    {
    }

    public override void SetLength(long value)
    {
        throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        throw new NotSupportedException();
    }
}
