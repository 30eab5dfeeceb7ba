using System;
using System.Collections.Generic;

/// <summary>
/// RTP Buffer class
/// </summary>
public class RtpBuffer
{
    /// <summary>
    /// Maximum size of rtp buffer
    /// </summary>
    private const long RtpBufferMax = 0x2800000;

    /// <summary>
    /// Actual size of rtp buffer
    /// </summary>
    private long actualSize;

    /// <summary>
    /// List of buffers
    /// </summary>
    private List<byte[]> buffers = new List<byte[]>();

    /// <summary>
    /// Clear buffer
    /// </summary>
    public void Reset()
    {
        this.buffers.Clear();
        this.actualSize = 0;
    }

    /// <summary>
    /// Add byte buffer and get ready byte to decode 
    /// </summary>
    /// <param name="rtpBuff">current buffer</param>
    /// <param name="isMarked">Is packet marked</param>
    /// <returns>return united buffer for decode</returns>
    public byte[] Append(byte[] rtpBuff, bool isMarked)
    {
        // A null packet neither adds data nor flushes the pending frame.
        if (rtpBuff == null)
        {
            return null;
        }

        this.buffers.Add(rtpBuff);
        this.actualSize += rtpBuff.LongLength;

        if (isMarked)
        {
            // The frame is every buffered packet joined in arrival order. Any reordering must
            // happen before Append.
            byte[] destBuff = new byte[this.actualSize];

            int destIndex = 0;
            for (int i = 0; i < this.buffers.Count; i++)
            {
                var buff = this.buffers[i];
                Buffer.BlockCopy(buff, 0, destBuff, destIndex, buff.Length);
                destIndex += buff.Length;
            }

            // Reset after copying, so the next packet starts a new frame.
            this.Reset();
            return destBuff;
        }

        // If no marked packet arrives within 0x2800000 bytes (40 MiB), the partial frame is
        // dropped to bound memory. The current packet is dropped with it.
        if (this.actualSize > RtpBufferMax)
        {
            this.Reset();
        }

        return null;
    }

    /// <summary>
    /// Split buffer on indicator, taking the rest of the buffer at the first VOP start code
    /// </summary>
    /// <param name="buf">Byte buffer</param>
    /// <param name="indicator">Start indicator</param>
    /// <returns>List with buffers for decode</returns>
    public static List<byte[]> SplitOnMarker(byte[] buf, byte[] indicator)
    {
        // Returns an empty list, never null, for null or empty input.
        List<byte[]> result = new List<byte[]>(4);
        if (buf == null || indicator == null || buf.Length < 1 || indicator.Length < 1)
            return result;
        int startIndex = ByteSearch.IndexOf(buf, indicator, 0, buf.Length);
        while (startIndex >= 0)
        {
            // A code at the very end with no byte after it is not emitted.
            if (startIndex + indicator.Length >= buf.Length) break;
            // MPEG-4 VOP start code
            if (buf[startIndex + indicator.Length] == 182)
            {
                byte[] buffTemp = new byte[buf.Length - startIndex];
                Buffer.BlockCopy(buf, startIndex, buffTemp, 0, buffTemp.Length);
                result.Add(buffTemp);
                break;
            }
            // The search starts past the current indicator so it does not find that same match
            // again.
            int nextIndex = ByteSearch.IndexOf(buf, indicator, startIndex + indicator.Length, buf.Length - startIndex - indicator.Length);
            if (nextIndex > 0)
            {
                byte[] buffTemp = new byte[nextIndex - startIndex];
                Buffer.BlockCopy(buf, startIndex, buffTemp, 0, buffTemp.Length);
                result.Add(buffTemp);
            }
            else
            {
                // No later indicator, so the tail up to the end of buf is the last part.
                byte[] buffTemp = new byte[buf.Length - startIndex];
                Buffer.BlockCopy(buf, startIndex, buffTemp, 0, buffTemp.Length);
                result.Add(buffTemp);
                break;
            }
            startIndex = nextIndex;

        }
        return result;
    }

    /// <summary>
    /// Split buffer on indicator
    /// </summary>
    /// <param name="buf">Byte buffer</param>
    /// <param name="indicator">Start indicator</param>
    /// <returns>List with buffers for decode</returns>
    public static List<byte[]> SplitOnDelimiter(byte[] buf, byte[] indicator)
    {
        List<byte[]> result = new List<byte[]>(4);
        if (buf == null || indicator == null || buf.Length < 1 || indicator.Length < 1)
            return result;
        int startIndex = ByteSearch.IndexOf(buf, indicator, 0, buf.Length);
        while (startIndex >= 0)
        {
            // If no indicator is found, or the only one found starts at index 0, no copy is made.
            if (startIndex + indicator.Length > buf.Length) break;
            int nextIndex = ByteSearch.IndexOf(buf, indicator, startIndex + indicator.Length, buf.Length - startIndex - indicator.Length);
            if (nextIndex > 0)
            {
                byte[] buffTemp = new byte[nextIndex - startIndex];
                Buffer.BlockCopy(buf, startIndex, buffTemp, 0, buffTemp.Length);
                result.Add(buffTemp);
            }
            else if (startIndex == 0)
            {
                // buf itself is added uncopied when it starts with the only indicator. The caller
                // then shares that array.
                result.Add(buf);
            }
            else
            {
                byte[] buffTemp = new byte[buf.Length - startIndex];
                Buffer.BlockCopy(buf, startIndex, buffTemp, 0, buffTemp.Length);
                result.Add(buffTemp);
                break;
            }
            startIndex = nextIndex;

        }
        return result;
    }

    /// <summary>
    /// Split buffer on indicator, each part prefixed with one zero byte
    /// </summary>
    /// <param name="buf">Byte buffer</param>
    /// <param name="indicator">Start indicator</param>
    /// <returns>List with buffers for decode</returns>
    public static List<byte[]> SplitOnDelimiterPrefixed(byte[] buf, byte[] indicator)
    {
        List<byte[]> result = new List<byte[]>(4);
        if (buf == null || indicator == null || buf.Length < 1 || indicator.Length < 1)
            return result;
        int startIndex = ByteSearch.IndexOf(buf, indicator, 0, buf.Length);
        while (startIndex >= 0)
        {
            if (startIndex + indicator.Length > buf.Length) break;
            int nextIndex = ByteSearch.IndexOf(buf, indicator, startIndex + indicator.Length, buf.Length - startIndex - indicator.Length);
            if (nextIndex > 0)
            {
                // Each part gets one extra leading byte left at zero. For example, a 10-byte part
                // yields an 11-byte array.
                byte[] buffTemp = new byte[nextIndex - startIndex + 1];
                Buffer.BlockCopy(buf, startIndex, buffTemp, 1, buffTemp.Length - 1);
                result.Add(buffTemp);
            }
            else
            {
                byte[] buffTemp = new byte[buf.Length - startIndex + 1];
                Buffer.BlockCopy(buf, startIndex, buffTemp, 1, buffTemp.Length - 1);
                result.Add(buffTemp);
                break;
            }
            startIndex = nextIndex;

        }
        return result;
    }
}
