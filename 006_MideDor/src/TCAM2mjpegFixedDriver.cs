using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The HiQ cameras' JPEG driver (006 MideDor.HiQ.cs gives it the main and the second stream of a JPEG channel): the
/// camera's MJPEG over HTTP on the channel's address (the type's HTTP port), cut between the JPEG markers by the base.
/// Nothing gives the camera's request; the path is the plainest one its name implies: /mjpeg.
/// </summary>
public class TCAM2mjpegFixedDriver : JpegStreamProviderBase
{
    public TCAM2mjpegFixedDriver(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        ContentBase = "http://" + conParams.Address + "/mjpeg";
    }
}
