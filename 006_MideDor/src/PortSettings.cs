/// <summary>
/// Holds a named port value tagged with channel and sequence numbers.
/// </summary>
public class PortSettings
{
    public string PortName { get; set; }

    public int PortValue { get; set; }

    public int ChannelNumber { get; set; }

    public int SequenceNumber { get; set; }
}
