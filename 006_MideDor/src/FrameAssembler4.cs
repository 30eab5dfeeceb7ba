/*
 * Collects byte arrays over several Append calls and, on a finalizing call, joins them in arrival
 * order into one array, then clears its state for the next frame. The buffered total is capped: a
 * non-final append that pushes it past the limit discards everything collected so far. The static
 * split methods cut a byte array into pieces that each begin at an occurrence of a delimiter and
 * run up to the next occurrence or the end. They differ only in whether a lone delimiter at offset
 * zero returns the input itself, and whether each piece gets one leading zero byte.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Represents some RTP tricks
/// </summary>
public class FrameAssembler4
{
    /// <summary>
    /// 41943040 is 40 × 1024 × 1024 bytes; crossing it on a non-final append drops the partial
    /// frame.
    /// </summary>
    private const long DefaultSize = 41943040;
    /// <summary>
    /// Running sum of the lengths of all arrays in _buffers, used to size the joined output.
    /// </summary>
    private long _bufferedLength;
    /// <summary>
    /// Holds references to the caller's arrays, not copies, so their contents must stay unchanged
    /// until the finalizing call.
    /// </summary>
    private List<byte[]> _buffers = new List<byte[]>();

    public FrameAssembler4() { }

    public void Reset()
    {
        this._buffers.Clear();
        this._bufferedLength = 0;
    }

    /// <summary>
    /// A null buffer returns null without touching state, even when finalize is true, so nothing is
    /// flushed. Otherwise the array is queued; a finalize call returns all queued arrays joined,
    /// and every other call returns null.
    /// </summary>
    public byte[] Append(byte[] buffer, bool finalize)
    {
        if (buffer == null) return null;
        this._buffers.Add(buffer);
        this._bufferedLength += buffer.Length;
        if (finalize == true)
        {
            // Example: appending 3, 5 and (finalize) 2 bytes gives a 10-byte array with the pieces
            // at offsets 0, 3 and 8.
            byte[] array = new byte[this._bufferedLength];
            int OffSet = 0;
            for (int i = 0; i < this._buffers.Count; i++)
            {
                byte[] packet = this._buffers[i];
                System.Buffer.BlockCopy(packet, 0, array, OffSet, packet.Length); OffSet += packet.Length;
            }
            // Clearing here starts the next frame empty; without it the next finalize would repeat
            // this frame's data.
            this.Reset();
            return array;
        }
        else if (this._bufferedLength > DefaultSize) this.Reset();
        return null;
    }

    /// <summary>
    /// Bytes before the first delimiter are dropped, and each piece keeps its delimiter at the
    /// start. Example with delimiter "SS" over "xSSaSSb": pieces "SSa" and "SSb". Returns an empty
    /// list for null or empty input or no match.
    /// </summary>
    public static List<byte[]> SplitOnDelimiter(byte[] source, byte[] seperator)
    {
        List<byte[]> packetized = new List<byte[]>(4);
        if (source == null || seperator == null || source.Length < 1 || seperator.Length < 1) return packetized;
        int index = ByteSearch.IndexOf(source, seperator, 0, source.Length);
        while (index >= 0)
        {
            // Stops if the delimiter would overrun the source, which also guards the length
            // argument of the next search.
            if (index + seperator.Length > source.Length) break;
            // The search starts after the current delimiter, so a match found here is always past
            // index.
            int nextIndex = ByteSearch.IndexOf(source, seperator, index + seperator.Length, source.Length - index - seperator.Length);
            if (nextIndex > 0)
            {
                byte[] buffer = new byte[nextIndex - index];
                System.Buffer.BlockCopy(source, index, buffer, 0, buffer.Length);
                packetized.Add(buffer);
            }
            else if (index == 0)
            {
                // A single delimiter at offset 0 means the whole source is one piece, so the
                // source array itself is added instead of a copy.
                packetized.Add(source);
            }
            else
            {
                byte[] buffer = new byte[source.Length - index];
                System.Buffer.BlockCopy(source, index, buffer, 0, buffer.Length);
                packetized.Add(buffer);
            }
            index = nextIndex;
        } return packetized;

    }

    /// <summary>
    /// Same cutting as SplitOnDelimiter, but the last piece is always a fresh copy, even when it
    /// spans the whole source.
    /// </summary>
    public static List<byte[]> SplitOnDelimiterRaw(byte[] source, byte[] seperator)
    {
        List<byte[]> packetized = new List<byte[]>(4);
        if (source == null || seperator == null || source.Length < 1 || seperator.Length < 1) return packetized;
        int index = ByteSearch.IndexOf(source, seperator, 0, source.Length);
        while (index >= 0)
        {
            if (index + seperator.Length > source.Length) break;
            int nextIndex = ByteSearch.IndexOf(source, seperator, index + seperator.Length, source.Length - index - seperator.Length);
            if (nextIndex > 0)
            {
                byte[] buffer = new byte[nextIndex - index];
                System.Buffer.BlockCopy(source, index, buffer, 0, buffer.Length);
                packetized.Add(buffer);
            }
            else
            {
                byte[] buffer = new byte[source.Length - index];
                System.Buffer.BlockCopy(source, index, buffer, 0, buffer.Length);
                packetized.Add(buffer);
            }
            index = nextIndex;
        } return packetized;

    }

    /// <summary>
    /// Like SplitOnDelimiterRaw, but each piece is one byte longer and the copy starts at offset 1,
    /// so byte 0 of every piece is left zero. Example: a 3-byte segment "SSa" becomes 0, 'S', 'S',
    /// 'a'.
    /// </summary>
    public static List<byte[]> SplitOnDelimiterWithPrefix(byte[] source, byte[] seperator)
    {
        List<byte[]> packetized = new List<byte[]>(4);
        if (source == null || seperator == null || source.Length < 1 || seperator.Length < 1) return packetized;
        int index = ByteSearch.IndexOf(source, seperator, 0, source.Length);
        while (index >= 0)
        {
            if (index + seperator.Length > source.Length) break;
            int nextIndex = ByteSearch.IndexOf(source, seperator, index + seperator.Length, source.Length - index - seperator.Length);
            if (nextIndex > 0)
            {
                byte[] buffer = new byte[nextIndex - index + 1];
                System.Buffer.BlockCopy(source, index, buffer, 1, buffer.Length - 1);
                packetized.Add(buffer);
            }
            else
            {
                byte[] buffer = new byte[source.Length - index + 1];

                System.Buffer.BlockCopy(source, index, buffer, 1, buffer.Length - 1);
                packetized.Add(buffer);
            }
            index = nextIndex;
        }
        return packetized;
    }


}
