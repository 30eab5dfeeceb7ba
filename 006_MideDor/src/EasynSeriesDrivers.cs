using System;
using Gardalor.RealTimeFrameProviding;

// The Easyn F, F1 and H series' drivers (EasynDevicePlugin). No file gives these cameras' own requests; their types register
// H.264/MJPEG over TCP like the H3 series, whose live stream is the vendor's RTSP tunnelled in one HTTP GET of /livestream/11
// (main) or /livestream/12 (sub) (HttpLivestreamProvider), and whose PTZ is the hi3510 ptzctrl.cgi (Hi3510PtzController).
// So each stream here is that live stream, with its frame rate set by the same param.cgi request (the inherited static
// SetCameraSettings), and the F series' PTZ is that controller.

/// <summary>The F series' H.264 main stream.</summary>
public class FSeriesStreamer : HttpLivestreamProvider
{
    public FSeriesStreamer(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }
}

/// <summary>The F series' JPEG stream (the H3 series maps its JPEG stream to the same live stream).</summary>
public class FSeriesAuxStreamer : HttpLivestreamProvider
{
    public FSeriesAuxStreamer(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }
}

/// <summary>The F1 series' H.264 main stream.</summary>
public class F1SeriesStreamer : HttpLivestreamProvider
{
    public F1SeriesStreamer(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }
}

/// <summary>The H series' H.264 or MJPEG stream, main or second.</summary>
public class HSeriesStreamer : HttpLivestreamProvider
{
    public HSeriesStreamer(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }
}

/// <summary>The F series' PTZ; the channel's id is not used.</summary>
public class FSeriesConnection : Hi3510PtzController
{
    public FSeriesConnection(string address, string login, string password, Guid channelId) : base(address, login, password)
    {
    }
}
