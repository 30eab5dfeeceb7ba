/*
 * Turns a list of input states into digital ports numbered by their position from zero, passing
 * each one in order to AddCurrentDigitalInput. An empty list adds no ports.
 */
using System;
using System.Collections.Generic;

using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.IO;

using Basic.Device.Alarm.DigitalInputs;

using JsonRpc;
using MideDor.DevCon.Web2IpCam.Detection;

namespace MideDor.DevCon.Web2IpCam.IO
{
    class Web2IpCam_IOHelper : DigitalInputsHelperBase<List<int>>
    {
        public Web2IpCam_IOHelper(Action<int, int> processDigitalInputsSignal)
            : base(processDigitalInputsSignal)
        {

        }

        protected override void _ProcessDigitalInputsData(List<int> digitalInputsData)
        {
            // The counter advances once per entry, so the list position is the port number, and
            // the first state is port 0.
            var portNumber = 0;

            foreach (var portState in digitalInputsData)
            {
                this.AddCurrentDigitalInput(
                    new DigitalPort(portNumber, portState));

                portNumber++;
            }
        }
    }
}
