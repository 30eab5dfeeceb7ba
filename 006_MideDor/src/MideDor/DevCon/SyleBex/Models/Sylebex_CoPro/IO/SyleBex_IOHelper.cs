using System;
using Basic.Data;
using Basic.Deprecated;

namespace MideDor.DevCon.SyleBex.Models.Sylebex_CoPro.IO
{
    /// <summary>
    /// The CO-PRO's input helper, as SyleBexStreamProvider and SyleBexStream make it (the channel's input handler, the
    /// number of inputs) and free it. No file hands it data or gives the layout of the camera's input packets, so a
    /// packet gives no verdict and the inputs keep their state.
    /// </summary>
    public class SyleBex_IOHelper : DigitalInputsHelperBaseOld<ByteDataChunk>
    {
        public SyleBex_IOHelper(Action<int, int> processAlarmInputSignal, int alarmInputCount)
            : base(processAlarmInputSignal, alarmInputCount)
        {
        }

        protected override int? _ProcessAlarmInData(int alarmInputIndex, ByteDataChunk alarmInputData)
        {
            return null;
        }
    }
}
