/*
 * Turns one text line of input data into an alarm state (1 or 0) for the input index the base
 * digital-inputs helper asks about.
 */
using System;
using System.Text.RegularExpressions;
using Basic.Deprecated;

namespace MideDor.DevCon.EverFocus.Models.EverFocus_EAN2350.IO
{
    internal class EverFocus_EAN2350_IOBaseHelper : DigitalInputsHelperBaseOld<string>
    {
        public EverFocus_EAN2350_IOBaseHelper(Action<int, int> processAlarmInputSignal, int alarmInputCount) : base(processAlarmInputSignal, alarmInputCount)
        {
        }

        protected override int? _ProcessAlarmInData(int alarmInputIndex, string alarmInputData)
        {
            // Inputs are numbered from 1, so "Input2=1" gives 2, matches index 1 and reports 1.
            // Any other value, or a different input, reports 0. A line with no number after
            // "Input" makes int.Parse throw.
            int inputNumber = int.Parse(Regex.Match(alarmInputData, @"(?<=Input)(\d+)").ToString());
            if (inputNumber == alarmInputIndex + 1)
            {
                int inputState = int.Parse(Regex.Match(alarmInputData, string.Format(@"(?<=Input{0}=)(\d+)", inputNumber)).ToString());
                if (inputState != 1)
                {
                    return 0;
                }
                return 1;
            }
            return 0;
        }
    }
}
