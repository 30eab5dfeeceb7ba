using System;
using System.Text.RegularExpressions;
using System.Windows;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Panasonic.Models.Panasonic_S_series.Detection
{
    /// <summary>
    /// The camera's motion detection as its I/O monitor stream (/cgi-bin/get_io2) reports it: a "motiondetect" line whose
    /// state, laid out as the stream's terminal lines ("terminal1 I High"), is on/High/1 while motion is seen and
    /// off/Low/0 when it stops (README: the layout no file gives).
    /// </summary>
    public class Panasonic_S_Series_DetectionHelper : DetectionBaseHelper<string, IAlarmArea>
    {
        private static readonly Regex StateRegex =
            new Regex(@"motiondetect\S*\s+(?:\S+\s+)?(?<state>on|off|high|low|1|0)\b", RegexOptions.IgnoreCase);

        public Panasonic_S_Series_DetectionHelper(ConnectionParameters conParams, Action<Rect[]> processMDresults,
            Action processNoDetection)
            : base(conParams, processMDresults, processNoDetection, false)
        { }

        protected override bool? _ProcessDetectionData(IAlarmArea area, string rawDetectionData)
        {
            Match match = StateRegex.Match(rawDetectionData);
            if (!match.Success)
                return null;

            string state = match.Groups["state"].Value;
            return state.Equals("on", StringComparison.OrdinalIgnoreCase)
                || state.Equals("high", StringComparison.OrdinalIgnoreCase) || state == "1";
        }
    }
}
