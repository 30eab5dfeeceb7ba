using System;
using System.Text.RegularExpressions;

using Basic.Deprecated;

namespace MideDor.DevCon.QBOR.Models.IO
{
    internal class QBOR_OD2025HD_IOHelper : DigitalInputsHelperBaseOld<string>
    {
        public QBOR_OD2025HD_IOHelper(Action<int, int> processAlarmSignal, int alarmInputCount)
            : base(processAlarmSignal, alarmInputCount)
        {
        }

        protected override int? _ProcessAlarmInData(int alarmInputIndex, string alarmInputData)
        {
            // Missing data counts as the inactive state 0.
            if (alarmInputData == null)
                return 0;

            // Takes the text between "Input.I0.Active=" and "Output.O0.Active=", so both keys must
            // appear in that order in the response.
            var state = Regex.Match(alarmInputData, "(?<=Input.I0.Active=)([^\r\n]*)(?=\\s*Output.O0.Active=)").ToString();
            
            // Only the exact text "open" maps to 0; an empty match or any other text maps to 1.
            // Line breaks before "Output.O0.Active=" are not part of the text.
            return state == "open" ? 0 : 1;
        }
    }
}
