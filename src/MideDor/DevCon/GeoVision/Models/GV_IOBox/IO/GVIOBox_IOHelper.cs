/*
 * Feeds lists of device inputs into the digital inputs base. It ignores null or empty lists and
 * otherwise hands each port to AddCurrentDigitalInput in list order.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalInputs;

namespace MideDor.DevCon.GeoVision.Models.GV_IOBox.IO
{
    class GVIOBox_IOHelper : DigitalInputsHelperBase<List<DigitalPort>>
    {
        public GVIOBox_IOHelper(Action<int, int> processDigitalInputsSignal)
            : base(processDigitalInputsSignal)
        {
            
        }

        protected override void _ProcessDigitalInputsData(List<DigitalPort> digitalInputsData)
        {
            // A null list is what ParseInputStates returns when the page holds no input array.
            if (digitalInputsData == null || digitalInputsData.Count == 0)
            {
                return;
            }

            foreach(var input in digitalInputsData)
            {
                AddCurrentDigitalInput(input);
            }
        }
    }
}
