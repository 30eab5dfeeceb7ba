/*
 * A receiver whose two callbacks do nothing, so any playlist or segment handed to it is dropped.
 */
namespace SymeZo.Hls.FFmpeg
{
    internal class HlsResultTest : IHlsResult
    {
        public void PlayListUpdated(byte[] playListData)
        {
        }

        public void MpegTsSegmentReady(MpegTranportStreamSegment mpegTranportStreamSegment)
        {
        }
    }
}
