/*
 * Gathers incoming byte chunks until the caller asks for them joined, and separately cuts a buffer
 * into frames at each occurrence of a byte marker. AddChunk shares the chunk list and running
 * total with Clear, which resets both after a join or once the total passes the cap. The static
 * splitters use no instance state; each copies the bytes from one marker found by
 * ByteSearch.IndexOf up to the next.
 */
using System;
using System.Collections.Generic;

public class ByteChunkBuffer
{
    #region Members

    private const long MAX_BUFFER_SIZE = 41943040; // 40M

    private long mCurrBufferLength;
    private List<byte[]> mArray = new List<byte[]>();

    #endregion

    #region Public methods
    public void Clear()
    {
        mArray.Clear();
        mCurrBufferLength = 0;
    }

    /// <summary>
    /// Null input returns null and leaves state untouched. With bReturn true, every stored chunk is
    /// copied end to end in arrival order into one new array and the store is cleared; e.g. chunks
    /// of 3 and 5 bytes give an 8-byte result.
    /// </summary>
    public byte[] AddChunk(byte[] data, bool bReturn)
    {
        if (null == data)
        {
            return null;
        }

        mArray.Add(data);
        mCurrBufferLength += data.Length;
        if (bReturn)
        {
            byte[] bValue = new byte[mCurrBufferLength];
            int length = 0;
            for (int i = 0; i < mArray.Count; i++)
            {
                byte[] temp = mArray[i];
                Buffer.BlockCopy(temp, 0, bValue, length, temp.Length);
                length += temp.Length;
            }

            Clear();

            return bValue;
        }
        else
        {
            // The cap is checked after adding, so the chunk that pushes the total past it is
            // dropped along with all earlier ones, and null is returned.
            if (mCurrBufferLength > MAX_BUFFER_SIZE)
            {
                Clear();
            }
        }

        return null;
    }

    public static List<byte[]> SplitFramesOnMarker(byte[] buffer, byte[] data)
    {
        List<byte[]> value = new List<byte[]>(4);
        if (null == buffer || null == data || buffer.Length < 1 || data.Length < 1)
        {
            return value;
        }

        int pos = ByteSearch.IndexOf(buffer, data, 0, buffer.Length);
        int pPos;
        byte[] temp;
        while (pos >= 0)
        {
            if (pos + data.Length > buffer.Length)
            {
                break;
            }

            // If the byte right after the marker equals 0xB6, everything from this marker to the
            // buffer end becomes the final frame and splitting stops.
            if (pos + data.Length < buffer.Length && buffer[pos + data.Length] == 0xB6)
            {
                temp = new byte[buffer.Length - pos];
                Buffer.BlockCopy(buffer, pos, temp, 0, temp.Length);
                value.Add(temp);

                break;
            }

            pPos = ByteSearch.IndexOf(buffer, data, pos + data.Length, buffer.Length - pos - data.Length);
            // A result above zero is taken as the next marker's position and ends this frame
            // there; otherwise the frame runs to the buffer end, and a negative result ends the
            // loop.
            if (pPos > 0)
            {
                temp = new byte[pPos - pos];
                Buffer.BlockCopy(buffer, pos, temp, 0, temp.Length);
                value.Add(temp);
            }
            else
            {
                temp = new byte[buffer.Length - pos];
                Buffer.BlockCopy(buffer, pos, temp, 0, temp.Length);
                value.Add(temp);
            }
            pos = pPos;
        }

        return value;
    }

    public static List<byte[]> SplitFramesOnDelimiter(byte[] buffer, byte[] data)
    {
        List<byte[]> value = new List<byte[]>(4);
        if (null == buffer || null == data || buffer.Length < 1 || data.Length < 1)
        {
            return value;
        }

        int pos = ByteSearch.IndexOf(buffer, data, 0, buffer.Length);
        int pPos;
        byte[] temp;
        while (pos >= 0)
        {
            if (pos + data.Length > buffer.Length)
            {
                break;
            }

            pPos = ByteSearch.IndexOf(buffer, data, pos + data.Length, buffer.Length - pos - data.Length);
            if (pPos > 0)
            {
                temp = new byte[pPos - pos];
                Buffer.BlockCopy(buffer, pos, temp, 0, temp.Length);
                value.Add(temp);
            }
            else
            {
                if (0 == pos)
                {
                    // A single marker at position zero means the whole input is one frame, so the
                    // input array itself is added rather than a copy.
                    value.Add(buffer);
                }
                else
                {
                    temp = new byte[buffer.Length - pos];
                    Buffer.BlockCopy(buffer, pos, temp, 0, temp.Length);
                    value.Add(temp);
                }
            }
            pos = pPos;
        }

        return value;
    }

    public static List<byte[]> SplitFramesWithPrefixByte(byte[] buffer, byte[] data)
    {
        List<byte[]> value = new List<byte[]>(4);
        if (null == buffer || null == data || buffer.Length < 1 || data.Length < 1)
        {
            return value;
        }

        int pos = ByteSearch.IndexOf(buffer, data, 0, buffer.Length);
        int pPos;
        byte[] temp;
        while (pos >= 0)
        {
            if (pos + data.Length > buffer.Length)
            {
                break;
            }

            pPos = ByteSearch.IndexOf(buffer, data, pos + data.Length, buffer.Length - pos - data.Length);
            if (pPos > 0)
            {
                // Each frame array is one byte longer than its span and the span is copied from
                // index 1, leaving index 0 as zero; e.g. markers at 0 and 6 give a 7-byte array
                // holding bytes 0 to 5 at indexes 1 to 6.
                temp = new byte[pPos - pos + 1];
                Buffer.BlockCopy(buffer, pos, temp, 1, temp.Length - 1);
                value.Add(temp);
            }
            else
            {
                temp = new byte[buffer.Length - pos + 1];
                Buffer.BlockCopy(buffer, pos, temp, 1, temp.Length - 1);
                value.Add(temp);
            }
            pos = pPos;
        }

        return value;
    }

    #endregion
}
