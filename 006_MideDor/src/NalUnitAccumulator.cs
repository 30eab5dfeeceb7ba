/*
 * Rebuilds whole frames from byte chunks and cuts buffers at a separator pattern. AppendChunk
 * keeps chunks until one arrives with the marker flag, then returns them joined in order and
 * clears its state. The static split methods each start a frame at every occurrence of the
 * separator and end it at the next occurrence or at the buffer end; they differ in how they treat
 * the tail and a leading byte.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// One instance holds one partial frame at a time, so interleaving chunks from two streams on one
/// instance mixes them.
/// </summary>
public class NalUnitAccumulator
{
    /// <summary>
    /// 10 * 1024 * 1024 * 4 = 41,943,040 bytes; an unfinished frame larger than this is dropped.
    /// </summary>
    const long maxFrameBufferSize = 10 * 1024 * 1024 * 4; // 40 mb

    /// <summary>
    /// Running sum of the lengths in _frames, used to size the joined frame without a second pass.
    /// </summary>
    long _frameBufferSize;

    /// <summary>
    /// The chunk arrays are stored by reference, so changing one before the marker arrives changes
    /// the output.
    /// </summary>
    List<byte[]> _frames = new List<byte[]>();

    public NalUnitAccumulator()
    {
    }

    /// <summary>
    /// Called after every completed frame and when the size limit is passed.
    /// </summary>
    public void Reset()
    {
        _frames.Clear();
        _frameBufferSize = 0;
    }

    /// <summary>
    /// Returns null until a chunk with marker set arrives, then returns every chunk since the last
    /// reset, including this one, joined in order; for chunks of 1000 and 500 bytes and a marked
    /// 200-byte chunk the result is 1700 bytes.
    /// </summary>
    public byte[] AppendChunk(byte[] data, bool marker)
    {
        // A null chunk changes no state, and its null return cannot be told apart from an
        // unfinished frame.
        if (data == null) return null;

        _frames.Add(data);

        _frameBufferSize += data.Length;

        if (marker)
        {
            byte[] frameData = new byte[_frameBufferSize];

            int dstIndex = 0;
            for (int i = 0; i < _frames.Count; ++i)
            {
                byte[] packetBuffer = _frames[i];

                System.Buffer.BlockCopy(packetBuffer, 0, frameData, dstIndex, packetBuffer.Length);
                dstIndex += packetBuffer.Length;
            }
            Reset();
            return frameData;
        }
        else
        {
            // The limit is checked only on unmarked chunks and after the chunk is counted, so a
            // marked chunk always completes the frame whatever its size.
            if (_frameBufferSize > maxFrameBufferSize)
            {
                Reset();
            }
            return null;
        }
    }

    /// <summary>
    /// Bytes before the first separator are dropped, and a separator that is the last thing in the
    /// buffer, with nothing after it, ends the loop without adding a frame.
    /// </summary>
    public static List<byte[]> SplitOnMarkerChecked(byte[] data, byte[] nv12Separator)
    {
        List<byte[]> frames = new List<byte[]>(4);

        // Null or empty input gives an empty list, not null.
        if (data == null || nv12Separator == null || data.Length < 1 || nv12Separator.Length < 1) return frames;

        // A negative result from the search ends the loop, so a buffer with no separator gives an
        // empty list.
        int startIndex = ByteSearch.IndexOf(data, nv12Separator, 0, data.Length);
        while (startIndex >= 0)
        {
            // The check uses >= because the next line reads the byte right after the separator.
            if (startIndex + nv12Separator.Length >= data.Length)
            {
                break;
            }
            else if (data[startIndex + nv12Separator.Length] == 182) //rest of buffer taken as last frame
            {
                byte[] frame = new byte[data.Length - startIndex];
                Buffer.BlockCopy(data, startIndex, frame, 0, frame.Length);
                frames.Add(frame);
                break;
            }
            else
            {
                // The search starts after the current separator, so the result can never be 0, and
                // any positive value is the next frame start. Example: a 3-byte separator at 0 and
                // 10 in 16 bytes gives frames [0, 10) of 10 bytes and [10, 16) of 6 bytes.
                int nextFrameStart = ByteSearch.IndexOf(data, nv12Separator, startIndex + nv12Separator.Length, data.Length - startIndex - nv12Separator.Length);
                if (nextFrameStart > 0) //frame
                {
                    byte[] frame = new byte[nextFrameStart - startIndex];
                    Buffer.BlockCopy(data, startIndex, frame, 0, frame.Length);
                    frames.Add(frame);
                }
                else //end of buffer, adding last frame
                {
                    byte[] frame = new byte[data.Length - startIndex];
                    Buffer.BlockCopy(data, startIndex, frame, 0, frame.Length);
                    frames.Add(frame);
                }
                // A negative value here ends the loop after the last frame has been added.
                startIndex = nextFrameStart;
            }
        }

        return frames;
    }

    /// <summary>
    /// Like SplitOnMarkerChecked but with no check on the byte after the separator; a separator
    /// that ends exactly at the buffer end becomes a frame holding only the separator.
    /// </summary>
    public static List<byte[]> SplitOnMarker(byte[] data, byte[] packet)
    {
        List<byte[]> frames = new List<byte[]>(4);

        if (data == null || packet == null || data.Length < 1 || packet.Length < 1) return frames;

        int startIndex = ByteSearch.IndexOf(data, packet, 0, data.Length);
        while (startIndex >= 0)
        {
            if (startIndex + packet.Length > data.Length)
            {
                break;
            }
            else
            {
                int nextFrameStart = ByteSearch.IndexOf(data, packet, startIndex + packet.Length, data.Length - startIndex - packet.Length);
                if (nextFrameStart > 0) //frame
                {
                    byte[] frame = new byte[nextFrameStart - startIndex];
                    Buffer.BlockCopy(data, startIndex, frame, 0, frame.Length);
                    frames.Add(frame);
                }
                else if (startIndex == 0) // single frame, whole buffer
                {
                    // When the only separator is at index 0 the input array itself is returned,
                    // not a copy.
                    frames.Add(data);
                }
                else //end of buffer, adding last frame
                {
                    byte[] frame = new byte[data.Length - startIndex];
                    Buffer.BlockCopy(data, startIndex, frame, 0, frame.Length);
                    frames.Add(frame);
                }
                startIndex = nextFrameStart;
            }
        }

        return frames;
    }

    /// <summary>
    /// Same splitting as SplitOnMarker, but every frame gets one extra byte in front, and the
    /// single-frame case is copied as well.
    /// </summary>
    public static List<byte[]> SplitOnMarkerWithLeadingByte(byte[] data, byte[] packet)
    {
        List<byte[]> frames = new List<byte[]>(4);

        if (data == null || packet == null || data.Length < 1 || packet.Length < 1) return frames;

        int startIndex = ByteSearch.IndexOf(data, packet, 0, data.Length);
        while (startIndex >= 0)
        {
            if (startIndex + packet.Length > data.Length)
            {
                break;
            }
            else
            {
                int nextFrameStart = ByteSearch.IndexOf(data, packet, startIndex + packet.Length, data.Length - startIndex - packet.Length);
                if (nextFrameStart > 0) //frame
                {
                    // The copy starts at index 1, so frame[0] keeps the zero of a new array; a
                    // 10-byte span gives an 11-byte frame.
                    byte[] frame = new byte[nextFrameStart - startIndex + 1];
                    Buffer.BlockCopy(data, startIndex, frame, 1, frame.Length - 1);
                    frames.Add(frame);
                }
                else //end of buffer, adding last frame
                {
                    byte[] frame = new byte[data.Length - startIndex + 1];
                    Buffer.BlockCopy(data, startIndex, frame, 1, frame.Length - 1);
                    frames.Add(frame);
                }
                startIndex = nextFrameStart;
            }
        }

        return frames;
    }
}
