/*
 * Turns a text reply into digital input signals. Each "InputNTrig=V" pair becomes one DigitalPort
 * handed to the base helper.
 */
using System.Text.RegularExpressions;
using Basic.Device.Alarm.DigitalInputs;
using Gardalor.IpDevices.IO;

namespace MideDor.DevCon.Brinevan.IO
{
	internal class Brinevan_IOHelper : DigitalInputsHelperBase<string>
	{
		public Brinevan_IOHelper(System.Action<int, int> processDigitalInputsSignal) : base(processDigitalInputsSignal)
		{
		}

		protected override void _ProcessDigitalInputsData(string digitalInputsData)
		{
			// Index and value are one digit each; case is ignored and spaces may surround "=".
			Regex regex = new Regex("Input(?<index>\\d)Trig\\s*=\\s*(?<value>\\d)", RegexOptions.IgnoreCase);
			MatchCollection matchCollection = regex.Matches(digitalInputsData);
			foreach (Match match in matchCollection)
			{
				// Camera inputs are 1-based, so "Input2Trig = 1" gives index 1 and value 1, while
				// "Input0Trig" gives -1.
				int miDigitalInputIndex = int.Parse(match.Groups["index"].Value) - 1;
				int value = int.Parse(match.Groups["value"].Value);
				base.AddCurrentDigitalInput(new DigitalPort(miDigitalInputIndex, value));
			}
		}
	}
}
