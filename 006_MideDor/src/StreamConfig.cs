/*
 * Plain holder for a stream type, an audio codec, a two-byte marker and a one-byte scratch buffer.
 */
using System;
using MideDor.DevCon.GarvoLix.Video;

public class StreamConfig
{
    public GarvoLixStreamType StreamType;
    public AudioCodecType AudioCodec;
    public Byte[] MarkerBytes = new Byte[] { 0x01, 0x02 };
    public Byte[] ScratchBuffer = new Byte[0x1];
}
