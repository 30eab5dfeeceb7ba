using System;
using Gardalor.RealTimeFrameProviding;
using System.Net.Sockets;
using Gardalor.Frames.Video;

//*****************************************************************
public abstract class RtpHeader2
{
    public byte Version;
    public byte Padding;
    public byte Reserved;
    public byte PayloadType;
    public int SequenceNumber;

    public RtpHeader2(byte[] buf, int startIndex, int endIndex)
    {
        this.Version = (byte)(buf[startIndex] >> 6);
        this.Padding = (byte)((buf[startIndex] & 0x20) >> 5);
        this.Reserved = (byte)(buf[startIndex] & 0x1F);
        this.PayloadType = buf[startIndex + 1];
        this.SequenceNumber = buf[startIndex + 2] << 8 | buf[startIndex + 3]; 
    }

    public static int HeaderLength = 4;
}
