/*
 * Parses a digital-inputs text into ports and passes each one to AddCurrentDigitalInput. When the
 * newer bracketed format appears anywhere in the text, only that format is read. Otherwise the
 * older key=value pattern is used, and a text matching neither adds nothing.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalInputs;

namespace MideDor.DevCon.CALLEVEL.Cameras.T_Series.IO
{
	class Ltv_TSeries_InputsHelper : DigitalInputsHelperBase<string>
	{
		static readonly Regex InputsStatesRegex = new Regex(
			@"alarm_?(?<InputNumber>\d)?_status\s*?=\s*?(?<InputState>\w+)",
			RegexOptions.Compiled
		);

		static readonly Regex InputsStatesNewApiRegex = new Regex(
			@"alarm_in\.(?<InputNumber>\d)\.info\.status"":\[""(?<InputState>\w+)""\]",
			RegexOptions.Compiled
		);

		public Ltv_TSeries_InputsHelper(Action<int, int> processDigitalInputsSignal) : base(processDigitalInputsSignal)
		{
		}

		protected override void _ProcessDigitalInputsData(string digitalInputsData)
		{
			var matches = InputsStatesNewApiRegex.IsMatch(digitalInputsData)
				? InputsStatesNewApiRegex.Matches(digitalInputsData)
				: InputsStatesRegex.Matches(digitalInputsData);

			foreach (Match match in matches)
			{
				var isInputNumberNull = match.Groups["InputNumber"].Value;
				// In the older format the number is optional. "alarm_status=on" becomes input 1
				// and so port 0 with state 1, while "alarm2_status=off" becomes port 1 with state
				// 0.
				var inputNumber = string.IsNullOrEmpty(isInputNumberNull) ? 1 : int.Parse(isInputNumberNull);

				var inputState = match.Groups["InputState"].Value;
				// Only the word "on", in any letter case, counts as active. Any other word gives
				// state 0.
				var state = inputState.Equals("on", StringComparison.InvariantCultureIgnoreCase) ? 1 : 0;

				AddCurrentDigitalInput(new DigitalPort(inputNumber - 1, state));
			}
		}
	}
}
