using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Zavio.Models.Detection;

namespace MideDor.DevCon.Zavio.Models.F1100.Detection
{
    /// <summary>The Zavio F1100's motion detection: as the other Zavio models' (Zavio_DetectionSubStream).</summary>
    internal class Zavio_F1100_DetectionSubStream : Zavio_DetectionSubStream
    {
        public Zavio_F1100_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }
    }
}
