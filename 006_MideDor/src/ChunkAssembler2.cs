/*
 * Joins chunk arrays into whole frames and splits byte buffers into pieces that each begin at a
 * byte marker. AppendChunk keeps chunks in arrival order with a running byte total. When the
 * caller signals the end of a frame, it concatenates them into one array and clears the state
 * through Reset. While chunks are only being stored, a total above the cap discards them. The
 * three static splitters share one loop: find a marker, find the next one, copy the span between,
 * and let the last marker's span run to the end of the input.
 */
using System;
using System.Collections.Generic;

public class ChunkAssembler2
{
    #region Static Members

    /// <summary>
    /// 41943040 = 40 × 1024 × 1024 bytes; it is checked only when a chunk is stored without
    /// building, and a total strictly above it drops everything stored.
    /// </summary>
    private const long MAX_FRAME_BUF_SIZE = 41943040;

    #endregion

    #region Private field

    /// <summary>
    /// Sum of the lengths in listFrame; it sizes the built frame, so it must change together with
    /// the list.
    /// </summary>
    private long accumulatedBufferSize = 0;

    /// <summary>
    /// Chunks are held by reference, so a caller that refills an array before the frame is built
    /// changes the frame's contents.
    /// </summary>
    private List<byte[]> listFrame = new List<byte[]>();

    #endregion


    #region Constructors

    public ChunkAssembler2()
    { }

    #endregion


    #region Internal members

    /// <summary>
    /// AppendChunk calls this after each built frame and on overflow; a caller can also use it to
    /// abandon a partial frame.
    /// </summary>
    public void Reset()
    {
        listFrame.Clear();
        this.accumulatedBufferSize = 0;
    }

    /// <summary>
    /// When one whole frame is available, creates one buffer with the whole frame data.
    /// 
    /// When one frame is not available, stores the passed raw packet, for later access.
    /// </summary>
    /// <param name="data">RTP packet</param>
    /// <param name="buildFrame">build the frame from the stored packets</param>
    /// <returns>whole frame</returns>
    public byte[] AppendChunk(byte[] data, bool buildFrame)
    {
        // A null chunk returns null and leaves stored chunks in place even when buildFrame is
        // true, so no frame is built on this call.
        if (data == null)
            return null;

        listFrame.Add(data);
        this.accumulatedBufferSize += data.Length;

        if (buildFrame)
        {
            // create buffer

            byte[] frame = new byte[this.accumulatedBufferSize];
            int num = 0;
            // Copies in arrival order, advancing num by each length; chunks of 3 and 5 bytes land
            // at offsets 0 and 3 of an 8-byte frame.
            for (int i = 0; i < listFrame.Count; ++i)
            {
                byte[] buffer = listFrame[i];
                System.Buffer.BlockCopy(buffer, 0, frame, num, buffer.Length);
                num += buffer.Length;
            }

            this.Reset();

            return frame;
        }
        else
        {
            if (this.accumulatedBufferSize > MAX_FRAME_BUF_SIZE)
            {
                this.Reset();
            }

            return null;
        }
    }

    /// <summary>
    /// Bytes before the first marker are dropped and every piece begins with the marker. With
    /// marker MM over MMxMMy, the first piece is MMx; no later marker follows, so the tail MMy is
    /// the last piece. A marker directly followed by the byte 0xb6 ends splitting, and everything
    /// from it to the end becomes one final piece.
    /// </summary>
    public static List<byte[]> SplitAtMarker(byte[] frameData, byte[] wordToFind)
    {
        List<byte[]> rawFrames = new List<byte[]>(4);

        if (frameData == null || wordToFind == null || frameData.Length < 1 || wordToFind.Length < 1)
            return rawFrames;

        int index = ByteSearch.IndexOf(frameData, wordToFind, 0, frameData.Length);
        while(index >= 0)
        {
            if ((index + wordToFind.Length) > frameData.Length)
                break;

            if ((index + wordToFind.Length) < frameData.Length && frameData[index + wordToFind.Length] == (byte)0xb6)
            {
                byte[] buffer = new byte[frameData.Length - index];

                System.Buffer.BlockCopy(frameData, index, buffer, 0, buffer.Length);

                rawFrames.Add(buffer);

                break;
            }

            int oldIndex = index;

            // The search resumes just past the current marker, so a match overlapping it is not
            // found.
            index = ByteSearch.IndexOf(frameData, wordToFind, index + wordToFind.Length, frameData.Length - index - wordToFind.Length);
            if (index > 0)
            {
                byte[] buffer = new byte[index - oldIndex];

                System.Buffer.BlockCopy(frameData, oldIndex, buffer, 0, buffer.Length);

                rawFrames.Add(buffer);
            }
            else
            {
                // The next index is not positive, so the tail from the last marker is the final
                // piece, and an index below zero also ends the loop.
                byte[] buffer = new byte[frameData.Length - oldIndex];

                System.Buffer.BlockCopy(frameData, oldIndex, buffer, 0, buffer.Length);

                rawFrames.Add(buffer);
            }
        }

        return rawFrames;
    }

    /// <summary>
    /// Получить массив массивов байт, каждый из которых начинается с заданной последовательности
    /// </summary>
    public static List<byte[]> SplitRange(byte[] data, int offset, int count, byte[] wordToFind)
    {
        // Same loop as SplitAtMarker without the 0xb6 stop, limited to data[offset, offset +
        // count). Indices are positions in data, so the range end is offset + count rather than
        // count.
        List<byte[]> rawFrames = new List<byte[]>(4);

        if (data == null || wordToFind == null || count < 1 || wordToFind.Length < 1)
            return rawFrames;

        int index = ByteSearch.IndexOf(data, wordToFind, offset, count);

        while (index >= 0)
        {
            if ((index - offset + wordToFind.Length) > count)
                break;

            int oldIndex = index;

            index = ByteSearch.IndexOf(data, wordToFind, index + wordToFind.Length, offset + count - index - wordToFind.Length);
            if (index > 0)
            {
                byte[] buffer = new byte[index - oldIndex];

                System.Buffer.BlockCopy(data, oldIndex, buffer, 0, buffer.Length);

                rawFrames.Add(buffer);
            }
            else
            {
                byte[] buffer = new byte[offset + count - oldIndex];

                System.Buffer.BlockCopy(data, oldIndex, buffer, 0, buffer.Length);

                rawFrames.Add(buffer);
            }
        }

        return rawFrames;
    }

    /// <summary>
    /// Like SplitRange over all of b, but each piece is one byte longer and filled from position 1.
    /// A new array starts zeroed, so every piece opens with a 0 byte, then the marker c and the
    /// bytes up to the next marker.
    /// </summary>
    public static List<byte[]> SplitLeadingByte(byte[] b, byte[] c)
    {
        List<byte[]> rawFrames = new List<byte[]>(4);

        if (b == null || c == null || b.Length < 1 || c.Length < 1)
            return rawFrames;

        int index = ByteSearch.IndexOf(b, c, 0, b.Length);
        while (index >= 0)
        {
            if ((index + c.Length) > b.Length)
                break;

            int oldIndex = index;

            index = ByteSearch.IndexOf(b, c, index + c.Length, b.Length - index - c.Length);
            if (index > 0)
            {
                byte[] buffer = new byte[index - oldIndex + 1];

                System.Buffer.BlockCopy(b, oldIndex, buffer, 1, buffer.Length - 1);

                rawFrames.Add(buffer);
            }
            else
            {
                byte[] buffer = new byte[b.Length - oldIndex + 1];

                System.Buffer.BlockCopy(b, oldIndex, buffer, 1, buffer.Length - 1);

                rawFrames.Add(buffer);
            }
        }

        return rawFrames;
    }

    #endregion
}
