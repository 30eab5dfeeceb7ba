/*
 * Turns each raw input payload into one state for input 0: an empty string gives 0, and any other
 * value, null included, gives 1, which is passed to the base helper.
 */
using System;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalInputs;

namespace MideDor.DevCon.AVTech.IO
{
    class AVTech_DigitalInputsHelper : DigitalInputsHelperBase<string>
    {
        public AVTech_DigitalInputsHelper(Action<int, int> processDigitalInputsSignal) :
            base(processDigitalInputsSignal)
        { }

        protected override void _ProcessDigitalInputsData(string digitalInputsData)
        {
            AddCurrentDigitalInput(new DigitalPort(0, digitalInputsData == string.Empty ? 0 : 1));
        }
    }
}
