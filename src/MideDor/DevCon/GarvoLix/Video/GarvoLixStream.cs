/*
 * Declares three stream type values and a descriptor pairing a stream type and audio codec with
 * two preset byte arrays.
 */
using MideDor.DevCon.GarvoLix.Video;

namespace MideDor.DevCon.GarvoLix.Video
{
    public enum GarvoLixStreamType
    {
        CLTransparentLayerV1,
        SLCompressionV1,
        SLTransparentLayerV1,
    }
}

public class StreamDescriptor2
{
    public GarvoLixStreamType StreamType;
    public AudioCodecType AudioCodec;
    public byte[] ScratchBuffer = new byte[1];
    public byte[] ProfileBytes = new byte[] { 1, 2 };
}
