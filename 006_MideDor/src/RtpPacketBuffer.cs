/*
 * Collects byte arrays into one message and cuts byte buffers into pieces at a start-code byte
 * pattern. An instance keeps its pending chunks and their summed length. Append adds to both, and
 * on a call marked complete it joins them into one new array and clears its state, so one instance
 * assembles one message at a time. The static split methods share one loop: find a start code,
 * copy the span up to the next one, and let the last span run to the buffer's end; bytes before
 * the first start code are not returned.
 */
using System;
using System.Collections.Generic;

using MacroscopSDK;

using Basic;
using Basic.Deprecated;

using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public class RtpPacketBuffer
{
    /// <summary>
    /// 42949672960 / 1024 = 41943040 bytes, i.e. 40 MiB; an incomplete message larger than this is
    /// dropped.
    /// </summary>
    private const long MaxBufferSize = 42949672960 / 1024;

    private long totalLength = 0;
    /// <summary>
    /// The list holds the callers' arrays themselves, not copies, so an array changed before its
    /// message completes changes the joined output.
    /// </summary>
    private List<byte[]> chunks = new List<byte[]>();

    public RtpPacketBuffer() : base()
    {
    }

    public void Reset()
    {
        chunks.Clear();
        totalLength = 0;
    }

    /// <summary>
    /// Example: Append of 3 bytes with false returns null; then Append of 5 bytes with true returns
    /// one 8-byte array, the 3 bytes first, and clears the state. Without the complete flag,
    /// passing MaxBufferSize discards every pending chunk and still returns null. A null data
    /// returns null and keeps the pending chunks, even when isComplete is true.
    /// </summary>
    public byte[] Append(byte[] data, bool isComplete)
    {
        if (data == null) return null;

        chunks.Add(data);
        totalLength += (long)data.Length;

        if (isComplete)
        {
            byte[] result = new byte[totalLength];

            int offset = 0;
            for (int i = 0; i < chunks.Count; i++)
            {
                byte[] array = chunks[i];
                System.Buffer.BlockCopy(array, 0, result, offset, array.Length);

                offset += array.Length;
            }

            Reset();
            return (result);
        }
        else if (totalLength > MaxBufferSize) Reset();

        return (null);
    }

    /// <summary>
    /// Stops at the first start code whose next byte is 182 (0xB6), putting that code and
    /// everything after it into one last piece. Example with a 4-byte code found at 0 and 10: if
    /// byte 4 is not 182 but byte 14 is, the pieces are [0,10) and [10,end).
    /// </summary>
    public static List<byte[]> SplitUntilVop(byte[] buffer, byte[] startCode)
    {
        const int VopStartCode = 182;

        List<byte[]> frames = new List<byte[]>(4);

        if (buffer == null || startCode == null || buffer.Length < 1 || startCode.Length < 1) return (frames);

        int position = ByteSearch.IndexOf(buffer, startCode, 0, buffer.Length);
        while (position >= 0)
        {
            if (buffer.Length <= position + startCode.Length) break;

            // найденный стартовый код &&
            // начинается ли голова VOP конец буферизации.
            if (buffer[position + startCode.Length] == VopStartCode)
            {
                byte[] frame = new byte[buffer.Length - position];
                System.Buffer.BlockCopy(buffer, position, frame, 0, frame.Length);

                frames.Add(frame);
                break;
            }

            // следующий старт. код
            int next = ByteSearch.IndexOf(buffer, startCode, position + startCode.Length, buffer.Length - position - startCode.Length);
            if (next > 0)
            {
                byte[] part = new byte[next - position];
                System.Buffer.BlockCopy(buffer, position, part, 0, part.Length);

                frames.Add(part);
            }
            else
            {
                byte[] part = new byte[buffer.Length - position];
                System.Buffer.BlockCopy(buffer, position, part, 0, part.Length);

                frames.Add(part);
                break;
            }

            position = next;
        }

        return (frames);
    }

    /// <summary>
    /// When the only start code found is at index 0, the list holds the input array itself, not a
    /// copy; every other piece is a new array.
    /// </summary>
    public static List<byte[]> SplitByStartCode(byte[] buffer, byte[] startCode)
    {
        List<byte[]> frames = new List<byte[]>(4);

        if (buffer == null || startCode == null || buffer.Length < 1 || startCode.Length < 1) return (frames);

        int position = ByteSearch.IndexOf(buffer, startCode, 0, buffer.Length);
        while (position >= 0)
        {
            if (buffer.Length < position + startCode.Length) break;

            // следующий старт. код
            int next = ByteSearch.IndexOf(buffer, startCode, position + startCode.Length, buffer.Length - position - startCode.Length);
            if (next > 0)
            {
                byte[] part = new byte[next - position];
                System.Buffer.BlockCopy(buffer, position, part, 0, part.Length);

                frames.Add(part);
            }
            else
            {
                if (position == 0) frames.Add(buffer);
                else
                {
                    byte[] part = new byte[buffer.Length - position];
                    System.Buffer.BlockCopy(buffer, position, part, 0, part.Length);

                    frames.Add(part);
                }
                break;
            }

            position = next;
        }

        return (frames);
    }

    /// <summary>
    /// Each piece is one byte longer than its span: the span is copied from index 1, and index 0
    /// keeps the zero a new array starts with, so a 10-byte span becomes 11 bytes.
    /// </summary>
    public static List<byte[]> SplitByStartCodeWithPrefix(byte[] buffer, byte[] startCode)
    {
        List<byte[]> frames = new List<byte[]>(4);

        if (buffer == null || startCode == null || buffer.Length < 1 || startCode.Length < 1) return (frames);

        int position = ByteSearch.IndexOf(buffer, startCode, 0, buffer.Length);
        while (position >= 0)
        {
            if (buffer.Length < position + startCode.Length) break;

            // следующий старт. код
            int next = ByteSearch.IndexOf(buffer, startCode, position + startCode.Length, buffer.Length - position - startCode.Length);
            if (next > 0)
            {
                byte[] part = new byte[next - position + 1];
                System.Buffer.BlockCopy(buffer, position, part, 1/*здесь надо. т.к. корекция*/, part.Length - 1);

                frames.Add(part);
            }
            else
            {
                byte[] part = new byte[buffer.Length - position + 1];
                System.Buffer.BlockCopy(buffer, position, part, 1/*здесь надо. т.к. корекция*/, part.Length - 1);

                frames.Add(part);
                break;
            }

            position = next;
        }

        return (frames);
    }
}
