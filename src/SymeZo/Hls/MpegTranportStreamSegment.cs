/*
 * A finished transport-stream segment: the name that is listed in the playlist and requested by
 * clients, its payload bytes, duration in seconds, UTC start and end times, and an integer flags
 * value. Playlists use the name, the duration and the start time, and served segments return
 * Bytes.
 */
using System;
using System.Runtime.CompilerServices;

namespace SymeZo.Hls
{
    class MpegTranportStreamSegment
    {
        public readonly byte[] Bytes;
        public readonly double DurationSeconds;
        public readonly string Name;
        public readonly DateTime SegmentEndUtc;
        public readonly int SegmentFlags;
        public readonly DateTime SegmentStartUtc;


        public MpegTranportStreamSegment(string name, byte[] bytes, double durationSeconds, DateTime segmentStartUtc, DateTime segmentEndUtc, int segmentFlags)
        {
            this.Name = name;
            this.Bytes = bytes;
            this.DurationSeconds = durationSeconds;
            this.SegmentStartUtc = segmentStartUtc;
            this.SegmentEndUtc = segmentEndUtc;
            this.SegmentFlags = segmentFlags;
        }
    }
}
