/*
 * Passes each port state from a polled list to the base helper's AddCurrentDigitalInput, in list
 * order, for the signal callback given at construction.
 */
using System.Collections.Generic;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalInputs;

namespace MideDor.DevCon.Bosch.Alarm.DigitalInputs
{
    internal class Bosch_DigitalInputsHelper : DigitalInputsHelperBase<List<DigitalPort>>
    {
        public Bosch_DigitalInputsHelper(System.Action<int, int> processDigitalInputsSignal) : base(processDigitalInputsSignal)
        {
        }

        protected override void _ProcessDigitalInputsData(List<DigitalPort> digitalInputsData)
        {
            // An empty list adds no inputs.
            foreach (var digitalInput in digitalInputsData)
            {
                AddCurrentDigitalInput(digitalInput);
            }
        }
    }
}
