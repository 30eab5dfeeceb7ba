/*
 * Collects byte chunks until one is flagged as last, then returns them joined into one array. It
 * also offers three static splitters that cut a byte buffer into pieces, each starting at an
 * occurrence of a pattern. Append keeps a running total in bufferedLength alongside the chunk
 * list, and Reset clears both so they stay in step. The splitters share one loop: find the first
 * match, then repeatedly find the next match past it and copy the bytes in between. Bytes before
 * the first match are never returned.
 */
using System;
using System.Collections.Generic;

public class ChunkAccumulator
{
    /// <summary>
    /// Cap on bytes held while waiting for the last chunk; it is checked only after a non-last
    /// chunk is added, so a final chunk may take the total past it.
    /// </summary>
    private const long MaxBufferedBytes = 41943040L;
    private long bufferedLength;
    private List<byte[]> chunks = new List<byte[]>();

    public ChunkAccumulator()
    {
    }

    public void Reset()
    {
        chunks.Clear();
        bufferedLength = 0L;
    }

    /// <summary>
    /// Returns null for a null chunk and for every non-last chunk. A chunk with isLast true returns
    /// one new array holding all chunks since the last Reset, in arrival order, and then clears the
    /// buffer. Example: chunks of 3 and 5 bytes followed by a last chunk of 2 give one 10-byte
    /// array.
    /// </summary>
    public byte[] Append(byte[] chunk, bool isLast)
    {
        if (chunk == null)
            return null;

        chunks.Add(chunk);
        bufferedLength += chunk.Length;

        if (isLast)
        {
            byte[] result = new byte[bufferedLength];
            int offset = 0;

            for (int i = 0; i < chunks.Count; i++)
            {
                byte[] part = chunks[i];
                Buffer.BlockCopy(part, 0, result, offset, part.Length);
                offset += part.Length;
            }

            Reset();
            return result;
        }

        // Going over the cap drops everything buffered so far, this chunk included, without any
        // signal; the next last-flagged chunk then returns only what came after.
        if (bufferedLength > MaxBufferedBytes)
            Reset();

        return null;
    }

    /// <summary>
    /// Each piece starts with the pattern and runs up to the next match or to the end of data.
    /// Example: 10 bytes with a 2-byte pattern at offsets 1 and 6 give a 5-byte piece (offsets 1–5)
    /// and a 4-byte piece (6–9), and byte 0 is dropped. Null or empty input gives an empty list.
    /// </summary>
    public static List<byte[]> SplitOnPattern(byte[] data, byte[] pattern)
    {
        List<byte[]> parts = new List<byte[]>(4);

        if (data == null || pattern == null || data.Length < 1 || pattern.Length < 1)
            return parts;

        int start = ByteSearch.IndexOf(data, pattern, 0, data.Length);

        while (start >= 0)
        {
            if (start + pattern.Length > data.Length)
                break;

            // When the byte right after a match is 182, the rest of data from that match becomes
            // one piece and splitting stops, even if later matches exist.
            if (start + pattern.Length < data.Length && data[start + pattern.Length] == 182)
            {
                byte[] tail = new byte[data.Length - start];
                Buffer.BlockCopy(data, start, tail, 0, tail.Length);
                parts.Add(tail);
                break;
            }

            int next = ByteSearch.IndexOf(data, pattern, start + pattern.Length, data.Length - start - pattern.Length);

            // A match found past the current one lies above offset 0, so only a non-positive
            // result reaches the else branch.
            if (next > 0)
            {
                byte[] segment = new byte[next - start];
                Buffer.BlockCopy(data, start, segment, 0, segment.Length);
                parts.Add(segment);
            }
            else
            {
                byte[] rest = new byte[data.Length - start];
                Buffer.BlockCopy(data, start, rest, 0, rest.Length);
                parts.Add(rest);
            }

            start = next;
        }

        return parts;
    }

    public static List<byte[]> SplitOnDelimiter(byte[] data, byte[] delimiter)
    {
        List<byte[]> parts = new List<byte[]>(4);

        if (data == null || delimiter == null || data.Length < 1 || delimiter.Length < 1)
            return parts;

        int start = ByteSearch.IndexOf(data, delimiter, 0, data.Length);

        while (start >= 0)
        {
            if (start + delimiter.Length > data.Length)
                break;

            int next = ByteSearch.IndexOf(data, delimiter, start + delimiter.Length, data.Length - start - delimiter.Length);

            if (next > 0)
            {
                byte[] segment = new byte[next - start];
                Buffer.BlockCopy(data, start, segment, 0, segment.Length);
                parts.Add(segment);
            }
            else if (start == 0)
            {
                // Data that starts with the delimiter and holds no other match is returned as the
                // input array itself, not a copy, so later writes to data show in the result.
                parts.Add(data);
            }
            else
            {
                byte[] rest = new byte[data.Length - start];
                Buffer.BlockCopy(data, start, rest, 0, rest.Length);
                parts.Add(rest);
            }

            start = next;
        }

        return parts;
    }

    /// <summary>
    /// Splits the same way as SplitOnDelimiter, but each piece is one byte longer. Its first byte
    /// stays zero because new arrays start zeroed, and the copied bytes begin at index 1. Example:
    /// a 5-byte span becomes a 6-byte piece. Every piece is a copy here, even when data starts with
    /// the delimiter.
    /// </summary>
    public static List<byte[]> SplitOnDelimiterPadded(byte[] data, byte[] delimiter)
    {
        List<byte[]> parts = new List<byte[]>(4);

        if (data == null || delimiter == null || data.Length < 1 || delimiter.Length < 1)
            return parts;

        int start = ByteSearch.IndexOf(data, delimiter, 0, data.Length);

        while (start >= 0)
        {
            if (start + delimiter.Length > data.Length)
                break;

            int next = ByteSearch.IndexOf(data, delimiter, start + delimiter.Length, data.Length - start - delimiter.Length);

            if (next > 0)
            {
                byte[] segment = new byte[next - start + 1];
                Buffer.BlockCopy(data, start, segment, 1, segment.Length - 1);
                parts.Add(segment);
            }
            else
            {
                byte[] rest = new byte[data.Length - start + 1];
                Buffer.BlockCopy(data, start, rest, 1, rest.Length - 1);
                parts.Add(rest);
            }

            start = next;
        }

        return parts;
    }
}
