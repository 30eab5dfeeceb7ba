/*
 * Decodes raw input bytes as UTF-8 text, finds every alarm-input message in it, and passes each
 * message's port number and state to AddCurrentDigitalInput as a DigitalPort.
 */
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalInputs;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace MideDor.DevCon.OMNY.OmnyCam.IO.DigitalInputs
{
    public class OMNY_DigitalInputsHelper : DigitalInputsHelperBase<byte[]>
    {
        /// <summary>
        /// Any single non-word character may separate tokens, so "inner:alarm:inport:3:1" gives
        /// port 3, state 1.
        /// </summary>
        private readonly Regex _alarmRegex = new Regex(@"INNER\s*\W\s*ALARM\s*\W\s*INPORT\s*\W\s*(?<port>\d+)\s*\W\s*(?<state>\d+)", RegexOptions.IgnoreCase);

        public OMNY_DigitalInputsHelper(Action<int, int> processDigitalInputsSignal) : base(processDigitalInputsSignal)
        {
        }

        protected override void _ProcessDigitalInputsData(byte[] digitalInputsData)
        {
            string data = Encoding.UTF8.GetString(digitalInputsData);
            MatchCollection matches = _alarmRegex.Matches(data);
            foreach (Match match in matches)
            {
                // A digit run too long for int makes int.Parse throw.
                AddCurrentDigitalInput(new DigitalPort(int.Parse(match.Groups["port"].Value), int.Parse(match.Groups["state"].Value)));
            }
        }
    }
}
