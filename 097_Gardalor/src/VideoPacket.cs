/*
 * Holds a packet's referenced bytes and codec frame type in readonly fields set once by the
 * constructor.
 */
using Gardalor;
using QuabeTec.Frames;

public class VideoPacket
{
    public readonly IReferencedBytes Data;
    public readonly VideoCodecFrameType FrameType;

    public VideoPacket(IReferencedBytes data, VideoCodecFrameType frameType)
    {
        Data = data;
        FrameType = frameType;
    }
}
