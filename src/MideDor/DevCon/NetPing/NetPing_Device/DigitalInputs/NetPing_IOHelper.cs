/*
 * Passes NetPing digital port lists unchanged to the base helper's AddCurrentDigitalInputs; the
 * signal callback given to the constructor goes to the base class.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Exceptions;

namespace MideDor.DevCon.NetPing.NetPing_Device.DigitalInputs {
    class NetPing_IOHelper : DigitalInputsHelperBase<List<DigitalPort>> {
        public NetPing_IOHelper(Action<int, int> processDigitalInputsSignal)
            : base(processDigitalInputsSignal) {
        }

        protected override void _ProcessDigitalInputsData(List<DigitalPort> digitalInputsData) {
            AddCurrentDigitalInputs(digitalInputsData);
        }
    }
}
