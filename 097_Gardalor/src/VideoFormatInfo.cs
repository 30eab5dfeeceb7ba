/*
 * Holds a frame size and a VideoRequiredTypes value, both fixed once the constructor assigns them.
 */
using Gardalor;

public class VideoFormatInfo
{
    public readonly Int32Size Size;

    public readonly VideoRequiredTypes RequiredTypes;

    public VideoFormatInfo(Int32Size size, VideoRequiredTypes requiredTypes)
    {
        Size = size;
        RequiredTypes = requiredTypes;
    }
}
