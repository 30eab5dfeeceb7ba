/*
 * Reassembles fragmented frames and cuts byte streams into pieces delimited by a marker. Append
 * keeps fragments in a list with a running byte total, joins them into one array when a fragment
 * is flagged as the end, and then clears the buffer. The three static splitters share one scan:
 * find the marker, find its next occurrence, copy the span between the two starts, and repeat from
 * there.
 */
using Gardalor.Frames.Video;
using System.Collections.Generic;

public class FrameBuffer5
{
    /// <summary>
    /// 41,943,040 bytes (40 MiB); an unfinished frame larger than this is discarded.
    /// </summary>
    private const long maxBufferLen = 1024 * 1024 * 40;

    private long buferedDataLen = 0;
    private List<byte[]> bufFrmFragm = new List<byte[]>();
    
    public FrameBuffer5()
    {
        
    }

    public void Reset()
    {
        bufFrmFragm.Clear();
        buferedDataLen = 0;
    }
    
    /// <summary>
    /// Returns null until the call with isEnd true. Example: fragments of 3 and 5 bytes, the second
    /// flagged as the end, yield one 8-byte array in arrival order.
    /// </summary>
    public byte[] Append(byte[] data, bool isEnd)
    {
        // A null fragment leaves the buffer untouched, so a null with isEnd set does not flush the
        // fragments already collected.
        if (data == null) return null;

        bufFrmFragm.Add(data);
        buferedDataLen += data.Length;

        if (isEnd)
        {
            byte[] res = new byte[buferedDataLen];
            int pos = 0;
            for (int i = 0; i < bufFrmFragm.Count; i++)
            {
                byte[] tmp = bufFrmFragm[i];
                System.Buffer.BlockCopy(tmp, 0, res, pos, tmp.Length);
                pos += tmp.Length;
            }

            Reset();
            return res;
        }
        else
        {
            // The check runs after the fragment is added, so the fragment that crosses the cap is
            // dropped together with the rest.
            if (buferedDataLen > maxBufferLen) Reset();
            return null;
        }
    }

    /// <summary>
    /// Bytes before the first marker are never returned. Example with marker M: the data M a b M c
    /// gives the pieces M a b and M c.
    /// </summary>
    public static List<byte[]> SplitByMarker(byte[] handledData, byte[] iFrameHeader)
{
    List<byte[]> iFrameHeaders = new List<byte[]>(4);

    if (handledData == null || iFrameHeader == null
    || handledData.Length < 1 || iFrameHeader.Length < 1)
        {
            return iFrameHeaders;
        }
    int iFrSPos = ByteSearch.IndexOf(handledData, iFrameHeader, 0, handledData.Length);
        while (iFrSPos >= 0)
        {
            // Uses >=, so a marker that ends exactly at the end of the data has no byte after it
            // to test and is not returned.
            if (iFrSPos + iFrameHeader.Length >= handledData.Length)
            {
                break; // out of the while
            }

            // When the byte right after the marker is 0xb6, the rest of the data from this marker
            // becomes the final piece, and no further markers are searched for.
            if (handledData[iFrSPos + iFrameHeader.Length] == 0xb6)
            {
                {
                    byte[] first = new byte[handledData.Length - iFrSPos];
                    System.Buffer.BlockCopy(handledData, iFrSPos, first, 0, first.Length);
                    iFrameHeaders.Add(first);

                    break; // сразу же пошли на выход. Все что не содержит искомый заголовок не важно
                }
            }

            int iFrEPos = ByteSearch.IndexOf(handledData, iFrameHeader, iFrSPos + iFrameHeader.Length, (handledData.Length - iFrSPos - iFrameHeader.Length));

            if (iFrEPos > 0)
            {
                byte[] first = new byte[iFrEPos - iFrSPos];
                System.Buffer.BlockCopy(handledData, iFrSPos, first, 0, first.Length);
                iFrameHeaders.Add(first);
            }
            else
            {
                byte[] last = new byte[handledData.Length - iFrSPos];
                System.Buffer.BlockCopy(handledData, iFrSPos, last, 0, last.Length);
                iFrameHeaders.Add(last);
            }

            iFrSPos = iFrEPos;
        }
        return iFrameHeaders;
    }


    /// <summary>
    /// Same scan without the 0xb6 test; the &gt; check lets a marker at the very end of the data
    /// become a piece of its own.
    /// </summary>
    public static List<byte[]> SplitKeepingPrefix(byte[] handledData, byte[] iFrameHeader)
    {
        List<byte[]> iFrameHeaders = new List<byte[]>(4);

        if (handledData == null || iFrameHeader == null
        || handledData.Length < 1 || iFrameHeader.Length < 1)
        {
            return iFrameHeaders;
        }
        
        int iFrSPos = ByteSearch.IndexOf(handledData, iFrameHeader, 0, handledData.Length);
        while (iFrSPos >= 0)
        {
            if (iFrSPos + iFrameHeader.Length > handledData.Length)
            {
                break; // out of the while
            }

            int iFrEPos = ByteSearch.IndexOf(handledData, iFrameHeader, iFrSPos + iFrameHeader.Length, (handledData.Length - iFrSPos - iFrameHeader.Length));

            if (iFrEPos > 0)
            {
                byte[] first = new byte[iFrEPos - iFrSPos];
                System.Buffer.BlockCopy(handledData, iFrSPos, first, 0, first.Length);
                iFrameHeaders.Add(first);
            }
            else if (iFrSPos == 0)
            {
                // When the only marker sits at offset 0, the input array itself is added rather
                // than a copy, so the caller's array and the piece are the same object.
                iFrameHeaders.Add(handledData);
            }
            else
            {
                byte[] first = new byte[handledData.Length - iFrSPos];
                System.Buffer.BlockCopy(handledData, iFrSPos, first, 0, first.Length);
                iFrameHeaders.Add(first);
            }

            iFrSPos = iFrEPos;
        }
        return iFrameHeaders;
    }

    /// <summary>
    /// Like the plain scan, but each piece gets one extra byte at index 0, left at zero by the
    /// allocation, before the copied span. Example: the span s0 s1 s2 becomes 0 s0 s1 s2.
    /// </summary>
    public static List<byte[]> SplitWithLeadingByte(byte[] handledData, byte[] iFrameHeader)
    {
        List<byte[]> iFrameHeaders = new List<byte[]>(4);

        if (handledData == null || iFrameHeader == null
        || handledData.Length < 1 || iFrameHeader.Length < 1)
        {
            return iFrameHeaders;
        }

        int iFrSPos = ByteSearch.IndexOf(handledData, iFrameHeader, 0, handledData.Length);
        while (iFrSPos >= 0)
        {
            if (iFrSPos + iFrameHeader.Length > handledData.Length)
            {
                break; // out of the while
            }

            int iFrEPos = ByteSearch.IndexOf(handledData, iFrameHeader, iFrSPos + iFrameHeader.Length, (handledData.Length - iFrSPos - iFrameHeader.Length));

            if (iFrEPos > 0)
            {
                byte[] first = new byte[iFrEPos - iFrSPos + 1];
                System.Buffer.BlockCopy(handledData, iFrSPos, first, 1, first.Length - 1);
                iFrameHeaders.Add(first);
            }
            else
            {
                byte[] first = new byte[handledData.Length - iFrSPos + 1];
                System.Buffer.BlockCopy(handledData, iFrSPos, first, 1, first.Length - 1);
                iFrameHeaders.Add(first);
            }

            iFrSPos = iFrEPos;
        }
        return iFrameHeaders;
    }

}
