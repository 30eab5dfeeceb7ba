using System;
using Basic.Data;
using Basic.Deprecated;

namespace MideDor.DevCon.SyleBex.Models.Sylebex_CoPro.IO
{
    /// <summary>
    /// The CO-PRO's input helper, as SyleBexStreamProvider and SyleBexStream make it (the channel's input handler, the
    /// number of inputs) and free it. No file gives the layout of the camera's input data (its Surveon sisters give
    /// none), so the inputs' states mask of the Dynacolor alarm CGI its stream's DynacolorStreamConfig family reads
    /// (bit i = input i, as AxyCamAdSeriesAlarmSubStream reads getInStates), its low byte first; data
    /// not reaching an input's bit gives that input no verdict.
    /// </summary>
    public class SyleBex_IOHelper : DigitalInputsHelperBaseOld<ByteDataChunk>
    {
        public SyleBex_IOHelper(Action<int, int> processAlarmInputSignal, int alarmInputCount)
            : base(processAlarmInputSignal, alarmInputCount)
        {
        }

        protected override int? _ProcessAlarmInData(int alarmInputIndex, ByteDataChunk alarmInputData)
        {
            if (alarmInputData == null || alarmInputIndex / 8 >= alarmInputData.Length)
                return null;
            return (alarmInputData[alarmInputIndex / 8] >> (alarmInputIndex % 8)) & 1;
        }
    }
}
