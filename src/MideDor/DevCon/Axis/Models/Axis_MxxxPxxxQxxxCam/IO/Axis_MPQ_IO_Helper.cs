/*
 * Parses digital input state text made of "portN=V" pairs. It shifts each port number down by one
 * and passes every pair to the base class as a current input.
 */
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalInputs;

namespace MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.IO
{
    public class Axis_MPQ_IO_Helper
        : DigitalInputsHelperBase<string>
    {
        public Axis_MPQ_IO_Helper(System.Action<int, int> processDigitalInputsSignal)
            : base(processDigitalInputsSignal)
        {
        }

        /// <summary>
        /// Text like "port1=1 port2=0" yields the pairs (1,1) and (2,0) before renumbering;
        /// subclasses can override the pattern.
        /// </summary>
        protected virtual string InputsStatesRegexPattern => @"port(?<portNum>\d+)=(?<portVal>\d+)";

        protected override void _ProcessDigitalInputsData(string digitalInputsData)
        {
            MatchCollection digitalInputsMatchCollection = Regex.Matches(digitalInputsData, InputsStatesRegexPattern);

            foreach (Match digitalInputsMatch in digitalInputsMatchCollection)
            {
                // "port2=1" becomes DigitalPort(1, 1), because the device numbers ports from 1 and
                // this code uses zero-based numbers.
                var portNum = ConvertToCamNumeration(int.Parse(digitalInputsMatch.Groups["portNum"].Value));
                var portVal = int.Parse(digitalInputsMatch.Groups["portVal"].Value);

                AddCurrentDigitalInput(new DigitalPort(portNum, portVal));
            }
        }

        /// <summary>
        /// Subtracts one, so port 1 becomes 0; this is the reverse of the plus-one mapping used for
        /// outputs.
        /// </summary>
        public virtual int ConvertToCamNumeration(int portIndex)
        {
            return portIndex -= 1;
        }
    }
}
