using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalInputs;

namespace MideDor.DevCon.Beward.Models.BDR6V.IO
{
    /// <summary>
    /// The Beward BDR-6V/8V recorder's alarm inputs (used by BewardBdr6vProvider): the provider hands it the alarm byte of
    /// each packet header (byte 24); input i is bit i of it, the byte's eight bits eight inputs.
    /// </summary>
    internal class Beward_BDR_InputsHelper : DigitalInputsHelperBase<byte>
    {
        private const int InputCount = 8;

        public Beward_BDR_InputsHelper(DigitalInputsSignal processDigitalInputsSignal)
            : base(processDigitalInputsSignal)
        {
        }

        protected override void _ProcessDigitalInputsData(byte digitalInputsData)
        {
            for (int i = 0; i < InputCount; i++)
            {
                AddCurrentDigitalInput(new DigitalPort(i, (digitalInputsData >> i) & 1));
            }
        }
    }
}
