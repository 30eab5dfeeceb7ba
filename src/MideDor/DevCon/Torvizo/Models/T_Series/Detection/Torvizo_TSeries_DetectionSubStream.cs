using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection;

namespace MideDor.DevCon.Torvizo.Models.T_Series.Detection
{
    /// <summary>
    /// The T-series (and IPEYE) cameras' motion detection, the stream IpeyePlugin and MacroscopPlugin2 map to the
    /// channel's camera detector: no source holds a detection protocol of their own, so it is the built detection
    /// stream of the metadata track of the camera's RTSP stream (Caldabex_6xxx_DetectionSubStream), video left out.
    /// </summary>
    internal class Torvizo_TSeries_DetectionSubStream : Caldabex_6xxx_DetectionSubStream
    {
        public Torvizo_TSeries_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }
    }
}
