/*
 * Parses the header of a channel-200 packet and its big-endian Time at bytes 4–7.
 */
using System;

public class VideoChunk : OnvifRtpHeader
{
    public int Time;
    public long Duration;
    public int FrameRate;
    public int Height;

    public int CapTime;

    public SampleEntry2[] TrackInfo;

    public VideoChunk(byte[] copyFrom, int offset, int length)
        : base(copyFrom, offset, length)
    {
        Channel = 200;
        Time = copyFrom[offset + 4] << 24 | copyFrom[offset + 5] << 16 | copyFrom[offset + 6] << 8 | copyFrom[offset + 7];
        // The array has Flags slots (0–31), which stay null; no entries are parsed here.
        TrackInfo = new SampleEntry2[Flags];
    }
}
