/// <summary>
/// Pairs a media track with its RTP payload type and channel byte, all fixed at construction.
/// </summary>
internal class ConfiguredMediaTrack
{
    public readonly MediaTrack Track;
    public readonly byte PayloadType;
    public readonly byte Channel;

    public ConfiguredMediaTrack(MediaTrack trackDescription, byte payloadType, byte ssrcGroupIndex)
    {
        Track = trackDescription;
        PayloadType = payloadType;
        Channel = ssrcGroupIndex;
    }
}
