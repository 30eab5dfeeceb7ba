/*
 * Disposable writer that takes frames until NoMoreFrames is called, and reports each finished
 * segment and the end of segments through two events.
 */
using System;
using Gardalor.RealTimeFrameProviding;

namespace SymeZo.Hls
{
    interface IHlsWriter : IDisposable
    {
        event Action<MpegTranportStreamSegment> MediaSegmentReady;
        event Action NoMoreMediaSegments;
        void WriteFrame(FrameRef frame);
        void NoMoreFrames();
    }
}
