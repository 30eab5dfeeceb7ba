/// <summary>
/// Joins byte chunks into one frame and cuts byte arrays into pieces at each occurrence of a
/// pattern. Append keeps chunks until a call marked last, then copies them into one array and
/// clears its state. The Split methods find a match with ByteSearch.IndexOf, search again just past
/// it, and copy from the match to the next match or to the end of the array. Bytes before the first
/// match are dropped.
/// </summary>
public class RtpPacketBuffer2
{
    /// <summary>
    /// 1024 * 1024 * 40 = 41,943,040 bytes, checked only on calls where lastFrame is false.
    /// </summary>
    const long MaxBufferSize = 1024 * 1024 * 40;

    private long totalLength = 0;
    /// <summary>
    /// Stores the caller's arrays, not copies, so later changes to them show up in the joined
    /// frame.
    /// </summary>
    private System.Collections.Generic.List<byte[]> chunks = new System.Collections.Generic.List<byte[]>();

    public RtpPacketBuffer2()
    {
    }

    public void Reset()
    {
        chunks.Clear();
        totalLength = 0;
    }

    /// <summary>
    /// Returns null except on the lastFrame call. Example: appending 100 bytes, then 50 with
    /// lastFrame true, returns one 150-byte array with the first chunk first.
    /// </summary>
    public byte[] Append(byte[] nalu, bool lastFrame)
    {
        // A null chunk changes nothing, even when lastFrame is true.
        if (nalu == null)
        {
            return null;
        }

        chunks.Add(nalu);
        totalLength += nalu.Length;

        if (lastFrame)
        {
            byte[] frame = new byte[totalLength];
            int offset = 0;

            for (int i = 0; i < chunks.Count; ++i)
            {
                byte[] m_nalu = chunks[i];

                System.Buffer.BlockCopy(m_nalu, 0, frame, offset, m_nalu.Length);
                offset += m_nalu.Length;
            }

            Reset();

            return frame;
        }
        else
        {
            // Past the cap the whole partial frame, this chunk included, is discarded.
            if (totalLength > MaxBufferSize)
            {
                Reset();
            }
        }

        return null;
    }

    /// <summary>
    /// Works like SplitBeforeDelimiter, except that if the byte after a match is 0xb6, the rest of
    /// arr from that match becomes the last piece and the scan stops.
    /// </summary>
    public static System.Collections.Generic.List<byte[]> SplitAtMarkerByte(byte[] arr, byte[] pattern)
    {
        System.Collections.Generic.List<byte[]> list = new System.Collections.Generic.List<byte[]>(4);

        if (arr == null || pattern == null || arr.Length < 1 || pattern.Length < 1)
        {
            return list;
        }

        int index = ByteSearch.IndexOf(arr, pattern, 0, arr.Length);

        while (index >= 0)
        {
            if ((index + pattern.Length) > arr.Length)
            {
                break;
            }

            // The bounds test comes first so that arr is not read past its end.
            if ((index + pattern.Length) < arr.Length && arr[index + pattern.Length] == 0xb6)
            {
                byte[] n_arr = new byte[arr.Length - index];
                System.Buffer.BlockCopy(arr, index, n_arr, 0, n_arr.Length);
                list.Add(n_arr);
                break;
            }

            int n_index = ByteSearch.IndexOf(arr, pattern,
            index + pattern.Length, arr.Length - index - pattern.Length);

            // The search begins at index + pattern.Length, which is at least 1, so any found match
            // is above zero.
            if (n_index > 0)
            {
                byte[] n_arr = new byte[n_index - index];
                System.Buffer.BlockCopy(arr, index, n_arr, 0, n_arr.Length);
                list.Add(n_arr);
            }
            else
            {
                byte[] n_arr = new byte[arr.Length - index];
                System.Buffer.BlockCopy(arr, index, n_arr, 0, n_arr.Length);
                list.Add(n_arr);
            }

            index = n_index;
        }

        return list;
    }

    public static System.Collections.Generic.List<byte[]> SplitBeforeDelimiter(byte[] arr, byte[] pattern)
    {
        System.Collections.Generic.List<byte[]> list = new System.Collections.Generic.List<byte[]>(4);

        if (arr == null || pattern == null || arr.Length < 1 || pattern.Length < 1)
        {
            return list;
        }

        int index = ByteSearch.IndexOf(arr, pattern,
            0, arr.Length);

        while (index >= 0)
        {
            if ((index + pattern.Length) > arr.Length)
            {
                break;
            }

            int n_index = ByteSearch.IndexOf(arr, pattern,
                index + pattern.Length, arr.Length - index - pattern.Length);

            if (n_index > 0)
            {
                byte[] n_arr = new byte[n_index - index];
                System.Buffer.BlockCopy(arr, index, n_arr, 0, n_arr.Length);
                list.Add(n_arr);
            }
            else if (index == 0)
            {
                // A lone match at position 0 adds arr itself, uncopied, sharing storage with the
                // caller.
                list.Add(arr);
            }
            else
            {
                byte[] n_arr = new byte[arr.Length - index];
                System.Buffer.BlockCopy(arr, index, n_arr, 0, n_arr.Length);
                list.Add(n_arr);
            }

            index = n_index;
        }

        return list;
    }

    /// <summary>
    /// Each piece gets one extra leading byte, and new arrays are zero-filled, so that byte is 0.
    /// Example: a 5-byte span becomes 6 bytes, with the span at positions 1 to 5.
    /// </summary>
    public static System.Collections.Generic.List<byte[]> SplitWithLeadingOffset(byte[] arr, byte[] pattern)
    {
        System.Collections.Generic.List<byte[]> list = new System.Collections.Generic.List<byte[]>(4);

        if (arr == null || pattern == null || arr.Length < 1 || pattern.Length < 1)
        {
            return list;
        }

        int index = ByteSearch.IndexOf(arr, pattern, 0, arr.Length);

        while (index >= 0)
        {
            if ((index + pattern.Length) > arr.Length)
            {
                break;
            }

            int n_index = ByteSearch.IndexOf(arr, pattern,
                index + pattern.Length, arr.Length - index - pattern.Length);

            if (n_index > 0)
            {
                byte[] n_arr = new byte[n_index - index + 1];
                System.Buffer.BlockCopy(arr, index, n_arr, 1, n_arr.Length - 1);
                list.Add(n_arr);
            }
            else
            {
                byte[] n_arr = new byte[arr.Length - index + 1];
                System.Buffer.BlockCopy(arr, index, n_arr, 1, n_arr.Length - 1);
                list.Add(n_arr);
            }

            index = n_index;
        }

        return list;
    }
}
