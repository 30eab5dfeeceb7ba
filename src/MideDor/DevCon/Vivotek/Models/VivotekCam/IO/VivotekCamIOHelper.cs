using System;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalInputs;

namespace MideDor.DevCon.Vivotek.Models.VivotekCam.IO
{
    /// <summary>
    /// Turns text made of "diN=V" pairs into digital input states, adding one DigitalPort per pair
    /// in the order the pairs appear.
    /// </summary>
    public class VivotekCamIOHelper : DigitalInputsHelperBase<String>
    {
        public VivotekCamIOHelper(Action<Int32, Int32> processDigitalInputsSignal) : base(processDigitalInputsSignal)
        {
        }

        /// <summary>
        /// Int32.Parse throws OverflowException when a matched digit run is too large for an Int32.
        /// Text with no matches adds nothing.
        /// </summary>
        protected override void _ProcessDigitalInputsData(String digitalInputsData)
        {
            MatchCollection _ = Regex.Matches(digitalInputsData, @"di(?<diNumber>\d+)\s*=\s*(?<diValue>\d+)");
            foreach (Match match in _)
            {
                Int32 diNumber = Int32.Parse(match.Groups["diNumber"].Value);
                Int32 diValue = Int32.Parse(match.Groups["diValue"].Value);
                AddCurrentDigitalInput(new DigitalPort(diNumber, diValue));
            }
        }
    }
}
