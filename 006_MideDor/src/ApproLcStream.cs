using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The stream of ApproPlugin's LC type (7311, 7317S), named by the plug-in only: the same MJPEG and MPEG-4 formats over
/// HTTP as the brand's speed dome, so the brand's one stream in the sources, ApproMjpegStream (/ipcam/&lt;codec&gt;.cgi).
/// </summary>
class ApproLcStream : ApproMjpegStream
{
    public ApproLcStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }
}
