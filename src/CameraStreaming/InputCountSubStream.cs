/*
 * An alarm sub-stream whose opening step asks the device over HTTP how many inputs it has, then
 * builds a PollingHelper sized to that count. It returns no received data and reports every
 * message as a state alarm.
 */
using System;
using System.Threading;
using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.Logging;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Basic.Device.Alarm;

namespace CameraStreaming
{
    public class InputCountSubStream : AlarmSubStreamBase<string, IAlarmArea>
    {
        public InputCountSubStream(ConnectionParameters paramConnection, SubStreamParameters paramSubStream)
            : base(paramConnection, paramSubStream)
        { }

        protected override AlarmType GetAlarmDataType(string manageMessage)
        {
            return AlarmType.State;
        }

        protected override string RecieveData(CancellationToken token)
        { return string.Empty; }

        protected override bool OpenStream(CancellationToken token)
        {
            Y5UlIf4uJcK(80);
            // This value is kept when the request returns null or an empty string.
            int numberOfInputsInDevice = 1;

            string resultString = StreamHelpers.HttpHelper.uLDlrljmHfA(V5glS1bbuGO, String.Format("http://{0}:{1}{2}", HotlSclHHs3, oNMlSrSnejO, "/param.cgi?action=list&group=Input.NbrOfInputs"), false, true, null, "\r\n", false, 15000);

            if (!String.IsNullOrEmpty(resultString))
            {
                // The lookbehind keeps only the digits after Input.NbrOfInputs=", so a reply
                // Input.NbrOfInputs="4" yields "4". A reply without the quote does not match. The
                // 1 passed alongside equals the default above.
                numberOfInputsInDevice = StreamHelpers.IntParser.t2OPtyGRlkK(Regex.Match(resultString, @"(?<=Input.NbrOfInputs=""" + @")(\d+)").ToString(), 1);
            }
            IOHelper = new PollingHelper(DeviceSettings, LovlI4TGHUC, numberOfInputsInDevice);
            // Returns true even after an empty reply, so the stream opens with the default count
            // of 1.
            return true;
        }
    }
}
