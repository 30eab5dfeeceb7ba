/*
 * Turns the camera's getDigitalInput reply text into a digital port state for input 0 and hands it
 * to the base class, which was given the callback at construction.
 */
using System;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Device.Analysts.SensorMonitoring;
using System.Text.RegularExpressions;

namespace CameraStreaming
{
    internal class DigitalInputsHelper : DigitalInputsHelperBase<string>
    {
        private readonly Regex digitalInputPattern = new Regex("getDigitalInput\\s*=\\s*(?<state>\\d)", RegexOptions.IgnoreCase);

        public DigitalInputsHelper(Action<int, int> callback) : base(callback)
        {
        }

        protected override void _ProcessDigitalInputsData(string data)
        {
            var match = digitalInputPattern.Match(data);
            if (match.Success)
            {
                // Only one input is read, and it is always reported as index 0; text without a
                // match adds nothing.
                int index = 0;
                var state = int.Parse(match.Groups["state"].Value);
                // The state is inverted: a reported 0 becomes 1 and any nonzero digit becomes 0.
                // For example, getDigitalInput=1 yields state 0.
                if (state != 0)
                {
                    state = 0;
                }
                else
                    state = 1;

                AddCurrentDigitalInput(new Gardalor.IpDevices.IO.DigitalPort(index, state));
            }
        }
    }
}
