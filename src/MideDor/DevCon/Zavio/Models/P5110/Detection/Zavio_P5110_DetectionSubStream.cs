using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Zavio.Models.Detection;

namespace MideDor.DevCon.Zavio.Models.P5110.Detection
{
    /// <summary>The Zavio P5110's motion detection: as the other Zavio models' (Zavio_DetectionSubStream).</summary>
    internal class Zavio_P5110_DetectionSubStream : Zavio_DetectionSubStream
    {
        public Zavio_P5110_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }
    }
}
