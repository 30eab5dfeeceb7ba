/*
 * Contract for receiving each finished MPEG transport stream segment.
 */
using Microsoft.Win32.SafeHandles;

namespace SymeZo.Hls.FFmpeg
{
    interface IHlsResult
    {
        void MpegTsSegmentReady(MpegTranportStreamSegment mpegTranportStreamSegment);
    }
}
