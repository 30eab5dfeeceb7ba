using System;
using System.Text.RegularExpressions;
// The Beward N13xxx/N35110 MotionStream.cs reads the same
// /cgi-bin/admin/detection?type=motion stream through it.
namespace CameraStreaming
{
    public class MotionDetectionHelper : Basic.Device.Alarm.Detection.DetectionBaseHelper<string, IAlarmArea>
    {
        public MotionDetectionHelper(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Action<System.Windows.Rect[]> maskAct, Action clearAct) : base(conParams, maskAct, clearAct, false)
        {
        }
        protected override bool? _ProcessDetectionData(IAlarmArea detectionData, string data)
        {
            Match match = MotionStatusRegex.Match(data);
            if (match.Success)
            {
                // The value is lowercased so that "ON" and "On" match too. Any value other than on
                // or off gives null.
                string s = match.Groups["motionStatus"].Value.ToLower();
                if (s.Equals("on"))
                {
                    return true;
                }
                if (s.Equals("off"))
                {
                    return false;
                }
            }
            return null;
        }
        /// <summary>
        /// RightToLeft makes Match return the last mdN line in the chunk, so the most recent state
        /// wins when several arrive together. Multiline anchors '$' at each line end, and '\r?'
        /// accepts CRLF.
        /// </summary>
        private static readonly Regex MotionStatusRegex = new Regex("md\\d+\\s*=\\s*(?<motionStatus>.*)\\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
    }
}
