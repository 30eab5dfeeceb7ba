/*
 * Turns each raw integer of digital-input data into a single DigitalPort numbered 0 that holds
 * that value, and hands it to the base helper. The base helper was given the signal callback at
 * construction.
 */
using System;
using Gardalor.IpDevices.IO;
using DigitalInputsHelperBase = Basic.Device.Alarm.DigitalInputs.DigitalInputsHelperBase<int>;

namespace MideDor.DevCon.SeeCom.Models.SNP.Alarm.DigitalInputs
{
    class SeeComSnpAfDigitalInputsHelper : DigitalInputsHelperBase
    {
        public SeeComSnpAfDigitalInputsHelper(Action<int, int> processDigitalInputsSignal) : base(processDigitalInputsSignal)
        {
        }

        protected override void _ProcessDigitalInputsData(int digitalInputsData)
        {
            var digPort = new DigitalPort(0, digitalInputsData);

            base.AddCurrentDigitalInput(digPort);
        }
    }
}
