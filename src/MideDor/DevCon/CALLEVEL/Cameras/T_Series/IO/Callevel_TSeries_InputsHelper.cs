/*
 * Turns a text report of camera alarm-input states into DigitalPort entries and passes each one to
 * AddCurrentDigitalInput. Two text formats are read, and the whole string is checked once to
 * choose which one to use.
 */
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalInputs;

namespace MideDor.DevCon.CALLEVEL.Cameras.T_Series.IO
{
    internal class Callevel_TSeries_InputsHelper : DigitalInputsHelperBase<string>
    {
        public Callevel_TSeries_InputsHelper(System.Action<int, int> processDigitalInputsSignal) : base(processDigitalInputsSignal)
        {
        }

        private static readonly Regex InputsStatesRegex = new Regex(@"alarm_?(?<InputNumber>\d)?_status\s*?=\s*?(?<InputState>\w+)", RegexOptions.Compiled);
        /// <summary>
        /// Newer format: "alarm_in.N.info.status":["value"], with a single-digit N.
        /// </summary>
        private static readonly Regex InputsStatesNewApiRegex = new Regex(@"alarm_in\.(?<InputNumber>\d)\.info\.status"":\[""(?<InputState>\w+)""\]", RegexOptions.Compiled);

        protected override void _ProcessDigitalInputsData(string digitalInputsData)
        {
            // If any newer-format item is present, only that pattern is used. Otherwise the older
            // alarm_N_status=value or alarm_status=value pattern is used.
            MatchCollection matches = InputsStatesNewApiRegex.IsMatch(digitalInputsData) ? InputsStatesNewApiRegex.Matches(digitalInputsData) : InputsStatesRegex.Matches(digitalInputsData);
            foreach (Match match in matches)
            {
                string inputNumberString = match.Groups["InputNumber"].Value;
                // An older-format item with no number (alarm_status) counts as input 1, which
                // becomes port 0.
                int inputNumber = (string.IsNullOrEmpty(inputNumberString)) ? 1 : int.Parse(inputNumberString);
                string inputStateString = match.Groups["InputState"].Value;
                // Only "on", in any letter case, gives 1; every other value gives 0.
                int inputState = inputStateString.Equals("on", System.StringComparison.InvariantCultureIgnoreCase) ? 1 : 0;
                AddCurrentDigitalInput(new DigitalPort(inputNumber - 1, inputState));
            }
        }
    }
}
