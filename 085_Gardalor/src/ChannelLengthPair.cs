/// <summary>
/// Pairs a ChannelDescriptor with a length; the constructor sets both once.
/// </summary>
internal class ChannelLengthPair
{
    public ChannelDescriptor Channel { get; private set; }
    public long Length { get; private set; }

    public ChannelLengthPair(ChannelDescriptor channel, long length)
    {
        this.Channel = channel;
        this.Length = length;
    }
}
