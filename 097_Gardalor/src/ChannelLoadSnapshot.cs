/*
 * A mutable value type holding a channel count, a channel limit, an active channel count and a
 * megapixel-per-second rate. The constructor only assigns the four fields.
 */
using QuabeTec.DecodingServer.ClientSide.Dxva;

public struct ChannelLoadSnapshot
{
    public int ChannelCount;
    public int MaxChannels;
    public int ActiveChannels;
    public double MegapixelsPerSecond;
    public ChannelLoadSnapshot(int channelCount, int maxChannels, int activeChannels, double megapixelsPerSecond)
    {
        ChannelCount = channelCount;
        MaxChannels = maxChannels;
        ActiveChannels = activeChannels;
        MegapixelsPerSecond = megapixelsPerSecond;
    }
}
