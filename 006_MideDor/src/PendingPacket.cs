using System;
using Gardalor.RealTimeFrameProviding;
using System.Net.Sockets;
using Gardalor.Frames.Video;

//****************************************************************************	
public class PendingPacket
{
    public ushort SequenceId;
    public byte Channel;
    public byte StreamKind;
    public int PayloadLength;
    public byte[] Payload;
    public bool IsKeyFrame;
    public System.Action<byte[], bool> VideoHandler;
    public System.Action<byte[]> AdtsHandler;

    public bool IsValid = true;
    public PendingPacket(byte j5Frame, byte l5Bit,
        int timstamp, byte[] buf, bool sequenceMarker, System.Action<byte[], bool> newPayload,
        System.Action<byte[]> accumAsADTS)
    {
        Channel = j5Frame;
        StreamKind = l5Bit;
        PayloadLength = timstamp;
        Payload = buf;
        IsKeyFrame = sequenceMarker;
        VideoHandler = newPayload;
        AdtsHandler = accumAsADTS;
    }
}
