/*
 * Reassembles a frame from chunks that arrive in pieces, and splits byte buffers into pieces that
 * each start at a separator sequence. The instance side keeps a list of the caller's chunk arrays
 * and their running length. Append adds to that list and joins everything once a chunk is marked
 * complete. Reset clears the state, and Append calls it both after a completed frame and when too
 * much has piled up. The three static split methods share one loop: find each separator with
 * ByteSearch.IndexOf2, then cut from it to the next match or to the end. They differ only in how
 * each piece is shaped.
 */
using System;
using System.Collections.Generic;

public class FrameAssembler
{

    #region Public

    public FrameAssembler()
    {

    }

    /// <summary>
    /// Drops all buffered chunks. Append calls it after each completed frame and on overflow, and a
    /// caller can call it directly to discard a partial frame.
    /// </summary>
    public void Reset()
    {
        _chunks.Clear();
        _totalLength = 0;
    }

    public byte[] Append( byte[] chunk, bool complete )
    {
        // A null chunk is ignored: nothing is buffered and no frame is completed, even when
        // complete is true.
        if (chunk == null)
        {
            return null;
        }

        // The array is stored, not copied, so any changes the caller makes to it before the frame
        // completes show up in the result.
        _chunks.Add(chunk);
        _totalLength += chunk.Length;
        if (complete)
        {
            // Example: chunks of 3, 5 and 2 bytes give a 10-byte result with the chunks at offsets
            // 0, 3 and 8. With complete true and no earlier chunks, the result is a copy of this
            // chunk alone.
            byte[] result = new byte[_totalLength];
            int offset = 0;

            for (int i = 0; i < _chunks.Count; i++)
            {
                byte[] part = _chunks[i];
                Buffer.BlockCopy(part, 0, result, offset, part.Length);
                offset += part.Length;
            }

            Reset();
            return result;
        }

        // This check runs only for incomplete frames. Once the buffered total passes
        // MaxBufferedBytes, the partial frame is discarded silently and the next chunk starts a
        // new one.
        if (_totalLength > MaxBufferedBytes)
        {
            Reset();
        }

        return null;
    }

    public static List<byte[]> SplitByStartCode( byte[] data, byte[] separator )
    {
        List<byte[]> parts = new List<byte[]>( 4 );
        if (data == null || separator == null)
        {
            return parts;
        }

        if (data.Length < 1 || separator.Length < 1)
        {
            return parts;
        }

        // Bytes before the first separator are never returned, and data with no separator gives an
        // empty list.
        int start = ByteSearch.IndexOf2( data, separator, 0, data.Length );
        while (start >= 0)
        {
            if (start + separator.Length > data.Length)
            {
                break;
            }

            // When the byte right after a separator is 182, everything from that separator to the
            // end becomes the last part and no further separators are searched for.
            if (start + separator.Length < data.Length && data[( start + separator.Length )] == 182)
            {
                byte[] rest = new byte[data.Length - start];
                Buffer.BlockCopy(data, start, rest, 0, rest.Length);
                parts.Add(rest);
                break;
            }

            int next = ByteSearch.IndexOf2( data, separator, start + separator.Length, data.Length - start - separator.Length );
            if (next > 0)
            {
                // Each part runs from its separator up to, but not including, the next one; for
                // example, separators at 0 and 7 give a first part of 7 bytes.
                byte[] part = new byte[next - start];
                Buffer.BlockCopy(data, start, part, 0, part.Length);
                parts.Add(part);
            }
            else
            {
                byte[] tail = new byte[data.Length - start];
                Buffer.BlockCopy(data, start, tail, 0, tail.Length);
                parts.Add(tail);
            }

            start = next;
        }

        return parts;
    }

    public static List<byte[]> SplitOnSequence( byte[] data, byte[] separator )
    {
        List<byte[]> parts = new List<byte[]>( 4 );
        if (data == null || separator == null)
        {
            return parts;
        }

        if (data.Length < 1 || separator.Length < 1)
        {
            return parts;
        }

        int start = ByteSearch.IndexOf2( data, separator, 0, data.Length );
        while (start >= 0)
        {
            if (start + separator.Length > data.Length)
            {
                break;
            }

            int next = ByteSearch.IndexOf2( data, separator, start + separator.Length, data.Length - start - separator.Length );
            if (next > 0)
            {
                byte[] part = new byte[next - start];
                Buffer.BlockCopy(data, start, part, 0, part.Length);
                parts.Add(part);
            }
            else if (start == 0)
            {
                // A single separator at index 0 would make the part equal all of data, so the
                // input array itself is added instead of a copy, and the caller shares it with the
                // list.
                parts.Add(data);
            }
            else
            {
                byte[] tail = new byte[data.Length - start];
                Buffer.BlockCopy(data, start, tail, 0, tail.Length);
                parts.Add(tail);
            }

            start = next;
        }

        return parts;
    }

    /// <summary>
    /// Each copied part gets one extra zero byte in front of the separator.
    /// </summary>
    public static List<byte[]> SplitOnSequenceWithLeadingByte( byte[] data, byte[] separator )
    {
        List<byte[]> parts = new List<byte[]>( 4 );
        if (data == null || separator == null)
        {
            return parts;
        }

        if (data.Length < 1 || separator.Length < 1)
        {
            return parts;
        }

        int start = ByteSearch.IndexOf2( data, separator, 0, data.Length );
        while (start >= 0)
        {
            if (start + separator.Length > data.Length)
            {
                break;
            }

            int next = ByteSearch.IndexOf2( data, separator, start + separator.Length, data.Length - start - separator.Length );
            if (next > 0)
            {
                // Example: separators at 4 and 12 give a 9-byte part, with data[4..11] copied to
                // indexes 1 to 8 and index 0 left zero.
                byte[] part = new byte[next - start + 1];
                Buffer.BlockCopy(data, start, part, 1, part.Length - 1);
                parts.Add(part);
            }
            else
            {
                byte[] tail = new byte[data.Length - start + 1];
                Buffer.BlockCopy(data, start, tail, 1, tail.Length - 1);
                parts.Add(tail);
            }

            start = next;
        }

        return parts;
    }
    #endregion

    #region Private

    /// <summary>
    /// Upper limit on the bytes buffered for an incomplete frame; Append compares it against
    /// _totalLength.
    /// </summary>
    private const long MaxBufferedBytes = 41943040L;
    private long _totalLength;
    private List<byte[]> _chunks = new List<byte[]>();

    #endregion
}
