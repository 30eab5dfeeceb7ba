/*
 * Collects byte chunks until a final one arrives and joins them into one array. Also offers three
 * static splitters that cut a byte array into pieces at each occurrence of a marker. AppendChunk
 * shares chunks and bufferedSize with ClearBuffer, which it calls after joining or when the
 * running total passes the cap. The splitters keep no state. Each starts at the first marker
 * found, drops any bytes before it, and differs only in how it ends a piece or builds its copy.
 */
using System;
using System.Collections.Generic;

public class FrameBuffer3
{
    /// <summary>
    /// Cap of 41,943,040 bytes on data held between calls; it is checked only for chunks that are
    /// not final.
    /// </summary>
    const Int64 MaxBufferSize = 40 * 1024 * 1024;
    Int64 bufferedSize = 0;
    List<byte[]> chunks = new List<byte[]>();

    public FrameBuffer3()
    {
    }

    public void ClearBuffer()
    {
        chunks.Clear();
        bufferedSize = 0;
        return;
    }

    /// <summary>
    /// Returns the joined array only on the call with isLast true, and null otherwise; a null chunk
    /// returns null and leaves the buffer unchanged. Example: chunks of 3 and 5 bytes, the second
    /// with isLast, give an 8-byte array with the second chunk at offset 3.
    /// </summary>
    public byte[] AppendChunk(byte[] chunk, Boolean isLast)
    {
        if (chunk == null) return null;

        chunks.Add(chunk);
        bufferedSize += chunk.Length;

        if (isLast == true)
        {
            // Sized from the running total, so the final chunk is joined even if it pushes the
            // total past MaxBufferSize.
            byte[] result = new byte[bufferedSize];

            int offset = 0;

            for(int i = 0; i < chunks.Count; ++i)
            {
                byte[] part = chunks[i];

                Buffer.BlockCopy(part, 0, result, offset, part.Length);
                offset += part.Length;
            }

            // Emptied so the next call begins a new frame.
            ClearBuffer();

            return result;
        }
        else
        {
            // Over the cap, every held chunk, including this one, is discarded and the call still
            // returns null; a total of exactly MaxBufferSize is kept.
            if (bufferedSize > MaxBufferSize)
            {
                ClearBuffer();
            }
        }

        return null;
    }

    /// <summary>
    /// Each piece runs from one marker to the next, and the last runs to the end of data. Example:
    /// a 3-byte marker found at 0 and 5 in 12 bytes gives pieces of 5 and 7 bytes, unless the byte
    /// at 3 is 0xB6, which gives one 12-byte piece.
    /// </summary>
    public static List<byte[]> SplitFramesAtMarker(byte[] data, byte[] marker)
    {
        List<byte[]> frames = new List<byte[]>(4);

        if (data == null || marker == null || data.Length < 1 || marker.Length < 1)
        {
            return frames;
        }

        int i = ByteSearch.IndexOf(data, marker, 0, data.Length);
        while (i >= 0)
        {
            if (i + marker.Length > data.Length)
            {
                break;
            }

            // A marker followed directly by 0xB6 ends the split: the rest of data becomes one
            // piece even if more markers follow.
            if (i + marker.Length < data.Length && data[i + marker.Length] == 0xB6)
            {
                byte[] frame = new byte[data.Length - i];
                Buffer.BlockCopy(data, i, frame, 0, frame.Length);
                frames.Add(frame);

                break;
            }

            // The search starts past the current marker, so the same occurrence is not found
            // again.
            int next = ByteSearch.IndexOf(data, marker, i + marker.Length, data.Length - i - marker.Length);
            if (next > 0)
            {
                byte[] frame = new byte[next - i];
                Buffer.BlockCopy(data, i, frame, 0, frame.Length);
                frames.Add(frame);
            }
            else
            {
                byte[] tail = new byte[data.Length - i];
                Buffer.BlockCopy(data, i, tail, 0, tail.Length);
                frames.Add(tail);
            }

            // With no further marker, next is negative, which ends the loop after the tail is
            // added.
            i = next;
        }

        return frames;
    }

    /// <summary>
    /// Splits like SplitFramesAtMarker but without the 0xB6 check.
    /// </summary>
    public static List<byte[]> SplitFramesAtMarkers(byte[] data, byte[] marker)
    {
        List<byte[]> frames = new List<byte[]>(4);

        if (data == null || marker == null || data.Length < 1 || marker.Length < 1)
        {
            return frames;
        }

        int i = ByteSearch.IndexOf(data, marker, 0, data.Length);
        while (i >= 0)
        {
            if (i + marker.Length > data.Length)
            {
                break;
            }

            int j = ByteSearch.IndexOf(data, marker, i + marker.Length, data.Length - i - marker.Length);
            if (j > 0)
            {
                byte[] frame = new byte[j - i];
                Buffer.BlockCopy(data, i, frame, 0, frame.Length);
                frames.Add(frame);
            }
            else if(i == 0)
            {
                // A single marker at the very start makes the whole input one piece, so data
                // itself is added instead of a copy.
                frames.Add(data);
            }
            else
            {
                byte[] tail = new byte[data.Length - i];
                Buffer.BlockCopy(data, i, tail, 0, tail.Length);
                frames.Add(tail);
            }

            i = j;
        }

        return frames;
    }

    /// <summary>
    /// Splits like SplitFramesAtMarkers, but each piece is one byte longer and filled from index 1,
    /// so index 0 stays zero. Example: 2-byte markers at 2 and 6 in 10 bytes give two 5-byte pieces
    /// holding data[2..5] and data[6..9] after the leading zero.
    /// </summary>
    public static List<byte[]> SplitFramesShifted(byte[] data, byte[] marker)
    {
        List<byte[]> frames = new List<byte[]>(4);

        if (data == null || marker == null || data.Length < 1 || marker.Length < 1)
        {
            return frames;
        }

        int i = ByteSearch.IndexOf(data, marker, 0, data.Length);
        while (i >= 0)
        {
            if (i + marker.Length > data.Length)
            {
                break;
            }

            int j = ByteSearch.IndexOf(data, marker, i + marker.Length, data.Length - i - marker.Length);
            if (j > 0)
            {
                byte[] frame = new byte[j - i + 1];
                Buffer.BlockCopy(data, i, frame, 1, frame.Length - 1);
                frames.Add(frame);
            }
            else
            {
                byte[] tail = new byte[data.Length - i + 1];
                Buffer.BlockCopy(data, i, tail, 1, tail.Length - 1);
                frames.Add(tail);
            }

            i = j;
        }

        return frames;
    }
}
