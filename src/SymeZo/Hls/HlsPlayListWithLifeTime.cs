/*
 * Renders the current segment window as an HLS playlist in UTF-8 bytes without a BOM. The
 * playlist's lifetime equals the total duration of its segments.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Globalization;
using System.IO;

namespace SymeZo.Hls
{
    sealed class HlsPlayListWithLifeTime : HlsDataWithLifeTime
    {
        public HlsPlayListWithLifeTime(List<MpegTranportStreamSegment> segments, Int64 mediaSequence, bool isArchive, bool needStopPlayAfterLastSegment)
        {
            if (segments == null)
            {
                throw new ArgumentNullException("segments");
            }

            // The storage turns an empty window into this HlsException when a playlist is
            // requested.
            if (!segments.Any())
            {
                throw new HlsException("No more mediasegments");
            }

            Bytes = GetBytes(segments, mediaSequence, isArchive, needStopPlayAfterLastSegment);
            // Example: segments of 2.0, 2.0 and 1.5 seconds give a lifetime of 5.5 seconds.
            LifeTimeSeconds = SumSegmentDurations(segments);
        }

        private static double SumSegmentDurations(IEnumerable<MpegTranportStreamSegment> segments)
        {
            return segments.Sum(segment => segment.DurationSeconds);
        }

        private static byte[] GetBytes(List<MpegTranportStreamSegment> segments, long mediaSequence, bool isArchive, bool isEnd)
        {
            using (var mem = new MemoryStream())
            {
                //akka having timeline display bug lays with startOffset
                const bool startBOM = false;

                var encoding = new UTF8Encoding(startBOM);
                using (var sw = new StreamWriter(mem, encoding))
                {
                    if (!segments.Any())
                    {
                        throw new HlsException("Unexpected exception no more mediasegments");
                    }

                    // The target duration is the longest segment rounded up. For example, a
                    // maximum of 2.04 s is written as 3.
                    int maxDuration = (int)Math.Ceiling(segments.Max(segment => segment.DurationSeconds));

                    sw.Write("#EXTM3U\r\n");

                    sw.Write("#EXT-X-VERSION:3\r\n");

                    sw.Write("#EXT-X-TARGETDURATION:{0}\r\n", maxDuration);

                    sw.Write("#EXT-X-MEDIA-SEQUENCE:{0}\r\n", mediaSequence);

                    sw.Write("#EXT-X-ALLOW-CACHE:{0}\r\n", "NO"); // akka big data msg without allow cache

                    foreach (var segment in segments)
                    {
                        // In archive mode each entry gets its UTC wall-clock start time, with
                        // milliseconds.
                        if (isArchive)
                        {
                            sw.Write("#EXT-X-PROGRAM-DATE-TIME:{0}\r\n", segment.SegmentStartUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture));
                        }

                        // The duration uses five decimals and the invariant culture, so 2.0 is
                        // written as "2.00000" under any locale.
                        sw.Write("#EXTINF:{0},\r\n", segment.DurationSeconds.ToString("F5", CultureInfo.InvariantCulture));
                        sw.Write("{0}\r\n", segment.Name);
                    }

                    // Set when the storage was told no new segments will come, so players stop
                    // polling.
                    if (isEnd)
                    {
                        sw.Write("#EXT-X-ENDLIST\r\n");
                    }
                }
                // Read after the writer is disposed so all buffered text has been flushed.
                // MemoryStream.ToArray still works on a closed stream.
                return mem.ToArray();
            }
        }
    }
}
