/// <summary>
/// Presents a window of Length bytes that starts at a fixed offset in another BoxStream. This
/// stream keeps its own Position, starting at 0, and each transfer maps it to offset + Position on
/// the inner stream. It seeks the inner stream there before every call, so the inner stream's
/// position from earlier use does not matter. Transfers are clamped at the window's end, and
/// Position then moves by the count the inner stream reports.
/// </summary>
public class OffsetStream : BoxStream
{
    private long _offset;

    private long _length;

    private BoxStream _inner;

    private long _position;

    public OffsetStream(BoxStream inner, long offset, long length) :
        base(null)
    {
        _inner = inner;
        _offset = offset;
        _length = length;
    }

    public override void Flush()
    {
        _inner.Flush();
    }

    public override void _wVBf4AxtdSThIp422xSH582b9gV(BoxStream stream, int value)
    {
        stream._wVBf4AxtdSThIp422xSH582b9gV(stream, value);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        int read = 0;

        if (count == 0)
        {
            return 0;
        }

        // A request that runs past the end is clamped: with offset 100, length 50, Position 40 and
        // count 20, 10 bytes are read from inner position 140.
        if (Position + count > Length)
        {
            count = (int)(Length - Position);
        }

        // A nonzero request at the very end clamps to zero and throws ERROR_EOS, while a zero
        // request has already returned 0 above.
        if (count == 0)
        {
            throw new System.Exception("ERROR_EOS");
        }

        _inner._4ysLeienxR1avbNoeUacS0AlOIj(_offset + Position);
        read = _inner.Read(buffer, offset, count);
        // Position advances by what was actually read, which may be less than count.
        Position = Position + read;
        return read;
    }

    public override void _4ysLeienxR1avbNoeUacS0AlOIj(long position)
    {
        // Moves the inner stream and sets this stream's Position to match.
        _inner._4ysLeienxR1avbNoeUacS0AlOIj(_offset + position);
        Position = position;
    }

    public override int _O0ISson4pMXD8heiSfrtDDIV47b(byte[] buffer, int offset, int count)
    {
        int done = 0;

        if (count == 0)
        {
            return 0;
        }

        // This transfer call uses the same clamping, end-of-window error and seek-before-call as
        // Read.
        if (Position + count > Length)
        {
            count = (int)(Length - Position);
        }

        if (count == 0)
        {
            throw new System.Exception("ERROR_EOS");
        }

        _inner._4ysLeienxR1avbNoeUacS0AlOIj(_offset + Position);
        done = _inner._O0ISson4pMXD8heiSfrtDDIV47b(buffer, offset, count);
        Position = Position + done;
        return done;
    }

    public override long Length
    {
        get
        {
            return _length;
        }
    }

    public override long Position
    {
        get
        {
            return _position;
        }

        set
        {
            // Setting Position does not move the inner stream; the next transfer seeks from the
            // new value.
            _position = value;
        }
    }
}
