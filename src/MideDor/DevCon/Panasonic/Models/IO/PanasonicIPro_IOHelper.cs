/*
 * Reads the level of one alarm input from monitor text such as "terminal1 I High". High maps to 0,
 * Low maps to 1, and a missing or unreadable entry gives null.
 */
using System;
using System.Text.RegularExpressions;
using Basic.Deprecated;

namespace MideDor.DevCon.Panasonic.Models.IO
{
    public class PanasonicIPro_IOHelper : DigitalInputsHelperBaseOld<string>
    {
        public PanasonicIPro_IOHelper(Action<int, int> processAlarmSignal, int alarmInputCount)
            : base(processAlarmSignal, alarmInputCount)
        {
        }

        protected override int? _ProcessAlarmInData(int alarmInputIndex, string alarmInputData)
        {
            // terminal1	I	High, terminal2	I	Low
            const string ALARM_IN_PATTERN_FORMAT = @"terminal{0}\s+I\s+(?<signal>High|Low)";

            const string SIGNAL_GRPNAME = "signal";

            // For alarmInputIndex 0 the pattern is "terminal1\s+I\s+...". The required whitespace
            // after the number keeps it from matching "terminal10".
            string alarmInputPattern = string.Format(ALARM_IN_PATTERN_FORMAT, alarmInputIndex + 1);

            var alarmInputPatternMatch = Regex.Match(alarmInputData, alarmInputPattern, RegexOptions.IgnoreCase);

            string signal = alarmInputPatternMatch.Groups[SIGNAL_GRPNAME].Value;

            // With no match, the group value is empty, so a terminal absent from this chunk yields
            // null rather than a level.
            if (string.IsNullOrEmpty(signal))
            {
                return null;
            }

            // terminal1	I	High, terminal2	I	Low
            if (signal.Equals("High", StringComparison.OrdinalIgnoreCase))
            {
                // The level is inverted: High reports 0 and Low reports 1.
                return 0;
            }
            else
            if (signal.Equals("Low", StringComparison.OrdinalIgnoreCase))
            {
                return 1;
            }

            return null;
        }

    }
}
