/*
 * Turns a byte chunk holding a JSON-like digital input event into one digital port state and hands
 * it to the base helper. The bytes are decoded as UTF-8 and two regular expressions pull out the
 * channel number and the status text. A status of "Start" in any letter case becomes state 1, and
 * any other status becomes 0.
 */
using Basic.Device.Alarm.DigitalInputs;
using System;
using System.Text;
using System.Text.RegularExpressions;
using StreamHelpers;
using DeviceEvents;

namespace CameraStreaming
{
    class DigitalInputsJsonHelper : DigitalInputsHelperBase<Basic.Data.ByteDataChunk>
    {
        /// <summary>
        /// Captures only the digits after a Channel key, and only when the next key after the comma
        /// is "Event".
        /// </summary>
        private readonly Regex channelRegex = new Regex(@"(?<=Channel""\s*:\s*)(\d+)(?=,\s*""Event"")");

        /// <summary>
        /// Captures the quoted Status value only when a closing brace, a comma and a "Name" key
        /// follow it.
        /// </summary>
        private readonly Regex statusRegex = new Regex(@"(?<=Status""\s*:\s*"")(.*)(?=""\s*}\s*,\s*""Name"")");

        public DigitalInputsJsonHelper(Action<int, int> _action)
            : base(_action)
        {
        }

        protected override void _ProcessDigitalInputsData(Basic.Data.ByteDataChunk segment)
        {
            if (segment == null)
            {
                return;
            }
            Basic.Data.ByteDataChunk buffer = segment;
            string json = Encoding.UTF8.GetString(buffer.Buffer, buffer.BeginOffset, buffer.Length);
            Match channelMatch = channelRegex.Match(json);
            Match statusMatch = statusRegex.Match(json);
            // If either field is missing, the chunk is ignored and no input is reported.
            if (!channelMatch.Success || !statusMatch.Success)
            {
                return;
            }
            // int.Parse throws an OverflowException when the digit run is too long for an int.
            int id = int.Parse(channelMatch.Value);
            int curDigitalInputState = (StringMatcher.EqualsIgnoreCase(statusMatch.Value, "Start") ? 1 : 0);
            Gardalor.IpDevices.IO.DigitalPort digitalInput = new Gardalor.IpDevices.IO.DigitalPort(id, curDigitalInputState);
            AddCurrentDigitalInput(digitalInput);
        }
    }
}
