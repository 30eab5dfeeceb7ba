/*
 * Adapts the shared digital-input helper to input data that arrives as a list of digital ports,
 * passing the constructor callback to the base class and each received list unchanged to
 * AddCurrentDigitalInputs.
 */
using Basic.Device.Alarm.DigitalInputs;
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Alarm.DigitalInputs;
using Gardalor.Core;
using MideDor.DevCon;
using DeviceEvents;

namespace CameraStreaming
{
    internal class DigitalInputsHelper2 : 
        DigitalInputsHelperBase<List<Gardalor.IpDevices.IO.DigitalPort>>
    {
        public DigitalInputsHelper2(Action<int, int> onSetDigitalInputs) : base(onSetDigitalInputs) { }


        protected override void _ProcessDigitalInputsData(List<Gardalor.IpDevices.IO.DigitalPort> digitalInputs)
        {
            AddCurrentDigitalInputs(digitalInputs);
        }
    }
}
