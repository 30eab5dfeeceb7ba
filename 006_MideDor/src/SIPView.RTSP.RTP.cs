/// <summary>
/// Collects byte chunks until a caller marks one as complete, then returns them joined into one
/// array; static helpers cut a buffer into frames at each occurrence of a marker byte sequence. The
/// instance state is the chunk list and its running byte total: Append grows both, and Reset clears
/// them after a completed message or when pending bytes pass the cap. All three splitters use the
/// same scan. ByteSearch.IndexOf finds the first marker, bytes before it are dropped, and each
/// frame runs from one marker to the next or to the end of the input.
/// </summary>
public class ByteChunkBuffer2
{
    /// <summary>
    /// Cap on pending bytes: 40 * 1024 * 1024 = 41,943,040. It is checked only while a message is
    /// still incomplete.
    /// </summary>
    private const long MaxBufferedBytes = 40 * 1024 * 1024; //40Mb
    private long _bufferedLength;
    /// <summary>
    /// Holds the caller's arrays by reference, so changing an array after appending it changes the
    /// joined result.
    /// </summary>
    private System.Collections.Generic.List<byte[]> _chunks = new System.Collections.Generic.List<byte[]>();
    public ByteChunkBuffer2()
    {
    }

    public void Reset()
    {
        _chunks.Clear();
        _bufferedLength = 0;
    }

    /// <summary>
    /// Returns null until a chunk arrives with complete set, then returns all buffered chunks plus
    /// this one, joined in arrival order. Example: appending 3 bytes, then 5, then 2 with complete,
    /// yields one 10-byte array and an empty buffer.
    /// </summary>
    public byte[] Append(byte[] chunk, bool complete)
    {
        // A null chunk leaves the buffer untouched, even when complete is true.
        if (chunk == null)
            return null;

        _chunks.Add(chunk);
        _bufferedLength = _bufferedLength + chunk.Length;

        if (complete)
        {
            var result = new byte[_bufferedLength];
            var offset = 0;
            for (var i = 0; i < _chunks.Count; i++)
            {
                var bufferedChunk = _chunks[i];
                System.Buffer.BlockCopy(bufferedChunk, 0, result, offset, bufferedChunk.Length);
                offset = offset + bufferedChunk.Length;
            }
            Reset();
            return result;
        }

        // Past the cap, the whole pending message, including this chunk, is discarded and the
        // caller still gets null.
        if (_bufferedLength > MaxBufferedBytes)
            Reset();
        return null;
    }

    #region find frames
    /// <summary>
    /// The first frame whose marker is followed directly by 0xB6 takes the rest of the input and
    /// ends the scan. Example with marker 00 00 01 and input 00 00 01 20 AA 00 00 01 B6 BB: the
    /// first frame is 00 00 01 20 AA and the second is 00 00 01 B6 BB.
    /// </summary>
    static public System.Collections.Generic.List<byte[]> SplitOnMarkerTerminated(byte[] b, byte[] c)
    {
        // find MP4V frames
        var frames = new System.Collections.Generic.List<byte[]>(4);
        if (b == null || c == null || b.Length < 1 || c.Length < 1)
            return frames;

        var start = ByteSearch.IndexOf(b, c, 0, b.Length);
        while (start >= 0)
        {
            if ((start + c.Length) > b.Length)
                break;
            // The bounds test keeps the lookahead inside the array when the marker ends the input.
            if (start + c.Length < b.Length && b[start + c.Length] == 0xb6)
            {
                var frame = new byte[b.Length - start];
                System.Buffer.BlockCopy(b, start, frame, 0, frame.Length);
                frames.Add(frame);
                break;
            }
            var next = ByteSearch.IndexOf(b, c, start + c.Length, b.Length - start - c.Length);
            // A found next marker lies at or after start + c.Length, so it is always above zero
            // and this test means "found".
            if (next > 0)
            {
                var frame = new byte[next - start];
                System.Buffer.BlockCopy(b, start, frame, 0, frame.Length);
                frames.Add(frame);
            }
            else
            {
                var frame = new byte[b.Length - start];
                System.Buffer.BlockCopy(b, start, frame, 0, frame.Length);
                frames.Add(frame);
                break;
            }
            start = next;
        }
        return frames;
    }

    static public System.Collections.Generic.List<byte[]> SplitOnDelimiter(byte[] b, byte[] c)
    {
        var frames = new System.Collections.Generic.List<byte[]>(4);
        if (b == null || c == null || b.Length < 1 || c.Length < 1)
            return frames;

        var start = ByteSearch.IndexOf(b, c, 0, b.Length);
        while (start >= 0)
        {
            if ((start + c.Length) > b.Length)
                break;
            var next = ByteSearch.IndexOf(b, c, start + c.Length, b.Length - start - c.Length);
            if (next > 0)
            {
                var frame = new byte[next - start];
                System.Buffer.BlockCopy(b, start, frame, 0, frame.Length);
                frames.Add(frame);
            }
            else if(start == 0)
                frames.Add(b);
            else
            {
                var frame = new byte[b.Length - start];
                System.Buffer.BlockCopy(b, start, frame, 0, frame.Length);
                frames.Add(frame);
            }
            start = next;
        }
        return frames;
    }

    /// <summary>
    /// Same split as SplitOnDelimiter, but each frame has a zero byte at index 0 and the marker and
    /// payload start at index 1. Example: markers at offsets 0 and 4 in a 10-byte input give frames
    /// of 5 and 7 bytes.
    /// </summary>
    static public System.Collections.Generic.List<byte[]> SplitOnDelimiterPadded(byte[] b, byte[] c)
    {
        var frames = new System.Collections.Generic.List<byte[]>(4);
        if (b == null || c == null || b.Length < 1 || c.Length < 1)
            return frames;

        var start = ByteSearch.IndexOf(b, c, 0, b.Length);
        while (start >= 0)
        {
            if ((start + c.Length) > b.Length)
                break;
            var next = ByteSearch.IndexOf(b, c, start + c.Length, b.Length - start - c.Length);
            if (next > 0)
            {
                var frame = new byte[next - start + 1];
                System.Buffer.BlockCopy(b, start, frame, 1, frame.Length - 1);
                frames.Add(frame);
            }
            else
            {
                var frame = new byte[b.Length - start + 1];
                System.Buffer.BlockCopy(b, start, frame, 1, frame.Length - 1);
                frames.Add(frame);
            }
            start = next;
        }
        return frames;
    }

    #endregion
}
