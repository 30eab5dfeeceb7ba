/*
 * Collects RTP payload chunks into whole JPEG frames and splits byte buffers at a marker sequence.
 * GetMJpeg9924Frame keeps chunks and a running byte count until the end-of-frame flag arrives,
 * then joins them in arrival order and clears its state through ResetMJpeg9924. The three static
 * GetJpegData methods keep no state and differ in when they stop and how each piece is laid out.
 */
using System;
using System.Collections.Generic;

public class RtpMJPEGFramer
{
    private const long MJPEG_MAX_FRAME_SIZE = 40 * 1024 * 1024; // 40MB
    /// <summary>
    /// Running sum of the lengths in _buffer, used to size the joined frame in one allocation.
    /// </summary>
    private long _jpegFrameSize;
    private readonly List<byte[]> _buffer = new List<byte[]>();

    public RtpMJPEGFramer()
    {
    }

    public void ResetMJpeg9924()
    {
        _buffer.Clear();
        _jpegFrameSize = 0;
    }

    /// <summary>
    /// Returns the joined frame only on a call with isEndOfFrame set, otherwise null. Example:
    /// chunks of 1000, 1200 and 800 bytes, the last flagged, give a 3000-byte array with chunks at
    /// offsets 0, 1000 and 2200. Chunks are held by reference until then, so callers must not reuse
    /// those arrays earlier.
    /// </summary>
    public byte[] GetMJpeg9924Frame(byte[] jpegBytes, bool isEndOfFrame)
    {
        if (jpegBytes == null)
        {
            // A null chunk leaves the pending frame untouched, even when isEndOfFrame is set.
            return null; // ожидание новых данных
        }

        _buffer.Add(jpegBytes);
        _jpegFrameSize += jpegBytes.Length;

        // конец кадра, если флаг M равен true
        if (isEndOfFrame)
        {
            byte[] frameBuffer = new byte[_jpegFrameSize];
            int indx = 0;
            for (int i = 0; i < _buffer.Count; i++)
            {
                byte[] pkt = _buffer[i];
                Buffer.BlockCopy(pkt, 0, frameBuffer, indx, pkt.Length);
                indx += pkt.Length;
            }

            ResetMJpeg9924();
            return frameBuffer; // возвращаем готовый jpeg
        }

        // предотвращаем переполнение буфера
        if (_jpegFrameSize > MJPEG_MAX_FRAME_SIZE)
        {
            // The size cap is checked only on calls without the end flag; all pending chunks are
            // dropped, including the one just added.
            ResetMJpeg9924();
        }

        return null; // ожидание последнего пакета
    }

    /// <summary>
    /// Each piece runs from one startByte occurrence to the next; when the byte after an occurrence
    /// is 182, that piece runs to the end of data and the scan stops. Null or empty input gives an
    /// empty list.
    /// </summary>
    public static List<byte[]> GetJpegData1(byte[] data, byte[] startByte)
    {
        var nals = new List<byte[]>(4);

        if (data == null || startByte == null || data.Length < 1 || startByte.Length < 1)
        {
            return nals;
        }

        int indx = ByteSearch.IndexOf(data, startByte, 0, data.Length);
        while (indx >= 0)
        {
            // An occurrence with no byte after it is not returned: 10 bytes of data and a 4-byte
            // marker found at 6 give 10 >= 10, so the loop ends.
            if (indx + startByte.Length >= data.Length)
            {
                break;
            }

            if (data[indx + startByte.Length] == 182)
            {
                byte[] tmpPacket1 = new byte[data.Length - indx];
                Buffer.BlockCopy(data, indx, tmpPacket1, 0, tmpPacket1.Length);
                nals.Add(tmpPacket1);
                break;
            }
            else
            {
                int nextNalIndx = ByteSearch.IndexOf(data, startByte, indx + startByte.Length, data.Length - indx - startByte.Length);
                if (nextNalIndx > 0)
                {
                    byte[] tmpPacket2 = new byte[nextNalIndx - indx];
                    Buffer.BlockCopy(data, indx, tmpPacket2, 0, tmpPacket2.Length);
                    nals.Add(tmpPacket2);
                }
                else
                {
                    byte[] tmpPacket3 = new byte[data.Length - indx];
                    Buffer.BlockCopy(data, indx, tmpPacket3, 0, tmpPacket3.Length);
                    nals.Add(tmpPacket3);
                }

                indx = nextNalIndx;
            }
        }

        return nals;
    }

    /// <summary>
    /// Splits at every occurrence, including one at the very end of data; a lone occurrence at
    /// index 0 adds data itself, not a copy.
    /// </summary>
    public static List<byte[]> GetJpegData2(byte[] data, byte[] startByte)
    {
        var nals = new List<byte[]>(4);

        if (data == null || startByte == null || data.Length < 1 || startByte.Length < 1)
        {
            return nals;
        }

        int indx = ByteSearch.IndexOf(data, startByte, 0, data.Length);
        while (indx >= 0)
        {
            if (indx + startByte.Length > data.Length)
            {
                break;
            }

            int nextNalIndx = ByteSearch.IndexOf(data, startByte, indx + startByte.Length, data.Length - indx - startByte.Length);
            if (nextNalIndx > 0)
            {
                byte[] tmpPacket2 = new byte[nextNalIndx - indx];
                Buffer.BlockCopy(data, indx, tmpPacket2, 0, tmpPacket2.Length);
                nals.Add(tmpPacket2);
            }
            else if (indx == 0)
            {
                nals.Add(data);
            }
            else
            {
                byte[] tmpPacket3 = new byte[data.Length - indx];
                Buffer.BlockCopy(data, indx, tmpPacket3, 0, tmpPacket3.Length);
                nals.Add(tmpPacket3);
            }

            indx = nextNalIndx;
        }

        return nals;
    }

    /// <summary>
    /// Like GetJpegData2, but each copied piece is one byte longer and starts at offset 1, leaving
    /// byte 0 zero. Example: occurrences at 10 and 25 give a 16-byte piece holding data[10..24] at
    /// 1..15. The lone index-0 case still adds data without that byte.
    /// </summary>
    public static List<byte[]> GetJpegData3(byte[] data, byte[] startByte)
    {
        var nals = new List<byte[]>(4);

        if (data == null || startByte == null || data.Length < 1 || startByte.Length < 1)
        {
            return nals;
        }

        int indx = ByteSearch.IndexOf(data, startByte, 0, data.Length);
        while (indx >= 0)
        {
            if (indx + startByte.Length > data.Length)
            {
                break;
            }

            int nextNalIndx = ByteSearch.IndexOf(data, startByte, indx + startByte.Length, data.Length - indx - startByte.Length);
            if (nextNalIndx > 0)
            {
                byte[] tmpPacket2 = new byte[nextNalIndx - indx + 1];
                Buffer.BlockCopy(data, indx, tmpPacket2, 1, tmpPacket2.Length - 1);
                nals.Add(tmpPacket2);
            }
            else if (indx == 0)
            {
                nals.Add(data);
            }
            else
            {
                byte[] tmpPacket3 = new byte[data.Length - indx + 1];
                Buffer.BlockCopy(data, indx, tmpPacket3, 1, tmpPacket3.Length - 1);
                nals.Add(tmpPacket3);
            }

            indx = nextNalIndx;
        }

        return nals;
    }
}
