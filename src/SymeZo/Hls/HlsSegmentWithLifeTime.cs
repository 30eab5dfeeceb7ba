/*
 * Wraps a served transport segment with a lifetime derived from the playlist it belongs to.
 */
namespace SymeZo.Hls
{
    sealed class HlsSegmentWithLifeTime : HlsDataWithLifeTime
    {
        public const int MinSegmentLifeTimeSeconds = 60;
        public readonly MpegTranportStreamSegment Segment;


        public HlsSegmentWithLifeTime(double playlistOwnerDurationSeconds, MpegTranportStreamSegment tranportSegment)
        {
            // Example: a 6 s playlist plus a 2 s segment plus 60 gives 68 s.
            LifeTimeSeconds = playlistOwnerDurationSeconds + tranportSegment.DurationSeconds + MinSegmentLifeTimeSeconds;
            Bytes = tranportSegment.Bytes;
            Segment = tranportSegment;
        }
    }
}
