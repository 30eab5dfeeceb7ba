/*
 * Cuts a referenced byte range into units at each four-byte 00 00 00 01 start code and returns
 * them as sub-ranges of the input; it also holds two media-type strings and a CRLF line break.
 */
using System;

internal static class NalUnitSplitter
{
    public const string SdpMediaType = "application/sdp";
    public const string TunnelledMediaType = "application/x-rtsp-tunnelled";

    public static Gardalor.ReferencedEnumerable<Gardalor.IReferencedBytes> SplitNalUnits(this Gardalor.IReferencedBytes bytes, bool skipStartCode = false)
    {
        using (Gardalor.ReferencedList<Gardalor.IReferencedBytes> nalUnits = new Gardalor.ReferencedList<Gardalor.IReferencedBytes>())
        {
            int nalStart = -1;
            byte[] buffer = bytes.Buffer;
            int offset = bytes.Offset;

            // Last index where a whole four-byte start code still fits, so buffer[i + 3] stays
            // inside the range; a three-byte 00 00 01 code is not matched.
            int dataLimite = offset + bytes.Length - 3;

            for (int i = offset; i < dataLimite; ++i)
            {
                if (buffer[i] == 0 && buffer[i + 1] == 0 && buffer[i + 2] == 0 && buffer[i + 3] == 1)
                {
                    // A new start code closes the unit begun at nalStart; bytes before the first
                    // start code are never emitted.
                    if (nalStart != -1)
                    {
                        int length = i - nalStart;
                        // Sub-range offsets are relative to bytes.Offset, not to the start of the
                        // buffer.
                        int nalOffset = nalStart - offset;

                        if (skipStartCode)
                        {
                            nalOffset = nalOffset + 4;
                            length = length - 4;
                        }

                        using (Gardalor.IReferencedBytes bBytes = bytes.CreateSubReferencedBytes(nalOffset, length))
                        {
                            nalUnits.Add(bBytes);
                        }
                    }
                    nalStart = i;
                }
            }

            // The last unit runs to the end of the range, and with no start code the result is
            // empty. Example: 00 00 00 01 AA 00 00 00 01 BB gives (offset, length) (0,5) and
            // (5,5), or (4,1) and (9,1) with skipStartCode.
            if (nalStart != -1)
            {
                int length = offset + bytes.Length - nalStart;
                int nalOffset = nalStart - offset;
                if (skipStartCode)
                {
                    nalOffset = nalOffset + 4;
                    length = length - 4;
                }

                using (Gardalor.IReferencedBytes bBytes = bytes.CreateSubReferencedBytes(nalOffset, length))
                {
                    nalUnits.Add(bBytes);
                }
            }

            return nalUnits.CreateReferencedListCopy();
        }
    }

    public static string LineBreak = "\r\n";
}
