/*
 * Reads MJPEG from a D-Link camera at the fixed path /VIDEO.CGI, with the frame buffer splitting
 * parts by boundary.
 */
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Видеопоток камер D-Link по пути /VIDEO.CGI
/// </summary>
internal class VideoCgiStream : MjpegStream6
{
    public VideoCgiStream(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
        this.buffer.ParserMode = HttpParserMode.Boundary;
    }

    protected override string GetMediaPath()
    {
        return this.auxiliaryText = "/VIDEO.CGI";
    }
}
