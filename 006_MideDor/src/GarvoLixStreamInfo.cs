/*
 * Holds a stream's type, audio codec and two default byte arrays as mutable fields.
 */
using MideDor.DevCon.GarvoLix.Video;

public class GarvoLixStreamInfo {
    public GarvoLixStreamType StreamType;
    public AudioCodecType AudioCodec;
    public byte[] HeaderTemplate = new byte[] { 0x01, 0x02 };
    public byte[] Reserved = new byte[1];
}
