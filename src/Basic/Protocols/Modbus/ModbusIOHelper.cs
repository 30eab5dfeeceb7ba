/*
 * Adapts the digital-input helper to Modbus readings: each list of ports read from the device goes
 * unchanged to AddCurrentDigitalInputs, and the constructor's callback goes to the base class.
 */
namespace Basic.Protocols.Modbus
{
    using System;
    using System.Collections.Generic;
    using Basic.Device.Alarm.DigitalInputs;
    using Gardalor.IpDevices.IO;

    internal class ModbusIOHelper : DigitalInputsHelperBase<List<DigitalPort>>
    {
        public ModbusIOHelper(Action<int, int> processDigitalInputsSignal)
            :base(processDigitalInputsSignal)
        {

        }

        protected override void _ProcessDigitalInputsData(List<DigitalPort> digitalInputsData)
        {
            AddCurrentDigitalInputs(digitalInputsData);
        }
    }
}
