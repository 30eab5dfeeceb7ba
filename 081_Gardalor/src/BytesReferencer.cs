/*
 * Holds RTSP and SDP constants, and splits a buffer into NAL units at four-byte 00 00 00 01 start
 * codes, returning each unit as a sub-reference created from the input.
 */
using Gardalor;

/// <summary>
/// Константы RTP протокола и разбиение данных на NAL-блоки.
/// </summary>
static class BytesReferencer
{
    #region Fields

    public const string NewLine = "\r\n";
    /// <summary>
    /// Mime-тип контента OPTIONS - sdp
    /// </summary>
    public const string SdpContentType = "application/sdp";
    /// <summary>
    /// Mime-тип контента - rtsp-tunnelled.
    /// </summary>
    public const string RtspTunnelledContentType = "application/x-rtsp-tunnelled";

    public const int RtspDefaultPort = 554;
    #endregion

    #region Methods

    public static ReferencedList<IReferencedBytes> SplitNalUnits(this IReferencedBytes nalu, bool mp2t = false)
    {
        using (var referencedList = new ReferencedList<IReferencedBytes>())
        {
            int lastPosition = -1;
            var naluBuffer = nalu.Buffer;
            var naluOffset = nalu.Offset;
            var endIndex = naluOffset + nalu.Length - 3;
            // endIndex stops the scan three bytes before the end so that i + 3 stays inside the
            // data; only the four-byte start code is matched.
            for (int i = naluOffset; i < endIndex; i++)
            {
                if (naluBuffer[i] == 0 &&
                    naluBuffer[i + 1] == 0 &&
                    naluBuffer[i + 2] == 0 &&
                    naluBuffer[i + 3] == 1)
                {
                    // A unit runs from one start code to the next; bytes before the first start
                    // code are dropped.
                    if (lastPosition != -1)
                    {
                        var length = (i - lastPosition);
                        var offset = (lastPosition - naluOffset);

                        // With mp2t the start code is cut off; otherwise each unit keeps it at its
                        // front. Example: 00 00 00 01 AA BB 00 00 00 01 CC gives AA BB and CC with
                        // mp2t, else both units with their start codes.
                        if (mp2t)
                        {
                            offset += 4;
                            length -= 4;
                        }

                        using (var subBuffer = nalu.CreateSubReferencedBytes(offset, length))
                        {
                            referencedList.Add(subBuffer);
                        }
                    }

                    lastPosition = i;
                }
            }

            // The last unit runs to the end of the data; with no start code the list is empty.
            if (lastPosition != -1)
            {
                var length = naluOffset + nalu.Length - lastPosition;
                var offset = (lastPosition - naluOffset);

                if (mp2t)
                {
                    offset += 4;
                    length -= 4;
                }

                using (var subBuffer = nalu.CreateSubReferencedBytes(offset, length))
                {
                    referencedList.Add(subBuffer);
                }
            }

            // A copy is returned because the local list is disposed when the using block ends.
            return referencedList.CreateReferencedListCopy();
        }
    }

    #endregion
}
