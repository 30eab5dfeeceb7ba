using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.MicroDigital.Video;

/// <summary>
/// The sound stream of DevTypeRegistrar's service: the device's fwstream.cgi stream read for its G.711 frames, which
/// MicroDigitalSourceBase passes on when the channel's sound is on; the stream's video frames (of the first substream's
/// format) are read past.
/// </summary>
public class FirstStreamHandler : MicroDigitalSourceBase
{
    public FirstStreamHandler(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        videoType = subParams.StreamFormat == VideoStreamFormats.MJPEG ? JesType.MJPEG : JesType.H264;
        frameHandler = (data, offset, length) => { };
    }
}
