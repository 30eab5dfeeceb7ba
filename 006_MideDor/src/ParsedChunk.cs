/// <summary>
/// One packet's header as a ChunkReader4 parser reads it: the signature bytes the packet starts with, the header's
/// length, the gap between header and payload, the payload's length, the whole packet's length and the channel byte
/// the packet is dispatched by.
/// </summary>
public class ParsedChunk
{
    public readonly byte[] Signature;
    public readonly int HeaderLength;
    public readonly int PayloadGap;
    public readonly int PayloadLength;
    public readonly int TotalLength;
    public readonly byte ChannelId;

    public ParsedChunk(byte[] signature, int headerLength, int payloadGap, int payloadLength, int totalLength, byte channelId)
    {
        Signature = signature;
        HeaderLength = headerLength;
        PayloadGap = payloadGap;
        PayloadLength = payloadLength;
        TotalLength = totalLength;
        ChannelId = channelId;
    }
}
