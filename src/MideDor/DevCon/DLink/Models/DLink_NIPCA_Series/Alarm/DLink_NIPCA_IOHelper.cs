/*
 * Turns device text with lines such as "input1 = on" into DigitalPort entries passed to
 * AddCurrentDigitalInput.
 */
namespace MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Alarm
{
	using System.Text.RegularExpressions;

	using Basic.Device.Alarm.DigitalInputs;

	using Gardalor.IpDevices.IO;

	public class DLink_NIPCA_IOHelper : DigitalInputsHelperBase<string>
	{
		/// <summary>
		/// RightToLeft returns matches from last to first, so inputs are added in reverse of their
		/// order in the text.
		/// </summary>
		private static readonly Regex AlarmInputDataRegex = 
			new Regex(@"input(?<inputIndex>\d+)\s*=\s*(?<inputStatus>.*)\r?$",
					  RegexOptions.Multiline | RegexOptions.RightToLeft | RegexOptions.IgnoreCase);

		public DLink_NIPCA_IOHelper(System.Action<int, int> processDigitalInputsSignal)
			: base(processDigitalInputsSignal)
		{
		}

		protected override void _ProcessDigitalInputsData(string digitalInputsData)
		{
			MatchCollection matches = AlarmInputDataRegex.Matches(digitalInputsData);
			foreach (Match match in matches)
			{
				// Input numbers are one-based in the text and zero-based here, so input3 becomes
				// index 2.
				int index = int.Parse(match.Groups["inputIndex"].Value) - 1;
				int val;
				switch (match.Groups["inputStatus"].Value.ToLower())
				{
					case "on": val = 1; break;
					case "off": val = 0; break;
					// Any status other than on or off, in any case, skips the line, because
					// continue inside the switch moves to the next match.
					default: continue;
				}

				AddCurrentDigitalInput(new DigitalPort(index, val));
			}
		}
	}
}
