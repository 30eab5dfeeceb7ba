using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.IO;

namespace MideDor.DevCon.Zavio.Models.F7210.IO
{
    /// <summary>
    /// The Zavio F7210's alarm inputs (MacroscopPlugin23's inputs stream): the camera speaks the Axis parameter API the
    /// plug-in's AxisDigitalOutput and AxisPtzController drive, so its inputs are polled as the Axis M/P/Q inputs stream
    /// polls them.
    /// </summary>
    internal class Zavio_F7210_AlarmSubStream : Axis_MPQ_IOSubStream
    {
        public Zavio_F7210_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }
    }
}
