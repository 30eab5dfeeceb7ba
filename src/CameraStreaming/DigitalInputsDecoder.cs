/*
 * Turns the first byte of an input data chunk into a recorded digital port state for port 0, and
 * ignores every other byte of the chunk.
 */
namespace CameraStreaming
{
    using System;
    using DeviceEvents;
    using StreamHelpers;

    internal class DigitalInputsDecoder : Basic.Device.Alarm.DigitalInputs.DigitalInputsHelperBase<Basic.Data.ByteDataChunk>
    {
        public DigitalInputsDecoder(Action<int, int> triggerDigitalInputChanged) : base(triggerDigitalInputChanged)
        {
        }

        protected override void _ProcessDigitalInputsData(Basic.Data.ByteDataChunk data)
        {
            // Only the exact values 2 and 32 record anything, so a byte that combines them, such
            // as 34, records no input at all.
            if (data[0] == 2)
            {
                AddCurrentDigitalInput(new Gardalor.IpDevices.IO.DigitalPort(0, 1));
            }
            else if (data[0] == 32)
            {
                AddCurrentDigitalInput(new Gardalor.IpDevices.IO.DigitalPort(0, 0));
            }
        }
    }
}
