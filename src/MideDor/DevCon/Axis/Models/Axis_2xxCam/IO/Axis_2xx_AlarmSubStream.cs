using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.IO;

namespace MideDor.DevCon.Axis.Models.Axis_2xxCam.IO
{
    /// <summary>
    /// The Axis 2xx cameras' inputs (AxisDevicePlugin's 2xx inputs stream): as the M/P/Q one, asking the inputs'
    /// state, whose "inputN=V" lines Axis_2xx_IO_Helper reads.
    /// </summary>
    internal class Axis_2xx_AlarmSubStream : Axis_MPQ_IOSubStream
    {
        protected override string InputsStatePath => "/axis-cgi/io/input.cgi?check=1,2,3,4";

        public Axis_2xx_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override Axis_MPQ_IO_Helper CreateIOHelper()
        {
            return new Axis_2xx_IO_Helper(OnInputSignalLevelChanged);
        }
    }
}
