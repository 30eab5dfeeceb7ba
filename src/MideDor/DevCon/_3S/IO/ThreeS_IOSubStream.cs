using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.IO;

namespace MideDor.DevCon._3S.IO
{
    /// <summary>
    /// The 3S N10xx inputs (ThreeSDevicePlugin's IO stream): no file gives their request, so the Axis M/P/Q inputs
    /// poll is taken on the camera's own port control page, the one RelayOutputController2 sets its outputs on
    /// ("portctrl.cgi?action=update&amp;outN=V"), with its list action; the answer's "inN=V" lines give the inputs.
    /// </summary>
    internal class ThreeS_IOSubStream : Axis_MPQ_IOSubStream
    {
        protected override string InputsStatePath => "/portctrl.cgi?action=list";

        public ThreeS_IOSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override Axis_MPQ_IO_Helper CreateIOHelper()
        {
            return new ThreeS_IOHelper(OnInputSignalLevelChanged);
        }

        private class ThreeS_IOHelper : Axis_MPQ_IO_Helper
        {
            public ThreeS_IOHelper(System.Action<int, int> processDigitalInputsSignal)
                : base(processDigitalInputsSignal)
            {
            }

            protected override string InputsStatesRegexPattern => @"\bin(?<portNum>\d+)=(?<portVal>\d+)";
        }
    }
}
