/*
 * Adds each port from a polled digital-port list to the base helper's current digital inputs; the
 * callback passed to the constructor goes straight to the base class.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalInputs;

namespace MideDor.DevCon.Bosch.Alarm.DigitalInputs {
  class Bosch_DigitalInputsHelper : DigitalInputsHelperBase<List<DigitalPort>> {
    public Bosch_DigitalInputsHelper(Action<int, int> processDigitalInputsSignal) : base(processDigitalInputsSignal) {
    }

    protected override void _ProcessDigitalInputsData(List<DigitalPort> digitalInputsData) {
      foreach (var instanceState in digitalInputsData) {
        AddCurrentDigitalInput(instanceState);
      }
    }
  }
}
