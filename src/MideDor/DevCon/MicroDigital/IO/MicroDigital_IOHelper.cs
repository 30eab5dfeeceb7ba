using System;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalInputs;

namespace MideDor.DevCon.MicroDigital.IO
{
    /// <summary>
    /// The MicroDigital device's alarm inputs: MicroDigitalSourceBase hands it the channel byte of each frame header
    /// (byte 40); input i is bit i of it, for the given count of inputs.
    /// </summary>
    public class MicroDigital_IOHelper : DigitalInputsHelperBase<int>
    {
        private readonly int _inputCount;

        public MicroDigital_IOHelper(Action<int, int> processDigitalInputsSignal, int inputCount)
            : base(processDigitalInputsSignal)
        {
            _inputCount = inputCount;
        }

        protected override void _ProcessDigitalInputsData(int digitalInputsData)
        {
            for (int i = 0; i < _inputCount; i++)
            {
                AddCurrentDigitalInput(new DigitalPort(i, (digitalInputsData >> i) & 1));
            }
        }
    }
}
