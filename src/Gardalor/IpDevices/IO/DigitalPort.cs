namespace Gardalor.IpDevices.IO
{
    /// <summary>
    /// State of one digital input/output port of a device: its index and its value (0 or 1).
    /// </summary>
    public class DigitalPort
    {
        public DigitalPort(int index, int value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; private set; }

        public int Value { get; private set; }
    }
}
