/*
 * Reads a text report of digital input states and passes each reported input to the base helper as
 * a DigitalPort.
 */
using Basic.Device.Alarm.DigitalInputs;
using Gardalor.IpDevices.IO;
using System;
using System.Text.RegularExpressions;

namespace MideDor.DevCon.ACTi.Models.ActiCxxKxxTxx.IO
{
    public class ACTi_InputsHelper : DigitalInputsHelperBase<string>
    {
        public ACTi_InputsHelper(Action<int, int> processDigitalInputsSignal) : base(processDigitalInputsSignal)
        {
        }

        protected override void _ProcessDigitalInputsData(string digitalInputsData)
        {
            var match = Regex.Matches(digitalInputsData, @"DI=(?<input>\d+);level=(?<level>\d)");
            foreach (Match inputMatch in match)
            {
                int inputNumber = int.Parse(inputMatch.Groups["input"].Value);
                int level = int.Parse(inputMatch.Groups["level"].Value);
                // Input numbers in the report start at 1 and port indices start at 0, so
                // "DI=1;level=0" becomes port 0 at level 0.
                AddCurrentDigitalInput(new DigitalPort(inputNumber - 1, level));
            }
        }
    }
}
