using System;
using Gardalor.RealTimeFrameProviding;
using System.Net.Sockets;
using Gardalor.Frames.Video;

//****************************************************************************	
public class IndexSampleEntry
{
    public int StartTime;
    public byte Flag;
    public int Size;
    public int Index;
    public int Duration;
    public int Timestamp;
    public int Position;

    public IndexSampleEntry(byte[] buf, int offset)
    {
        this.StartTime = buf[offset] << 24 | buf[offset + 1] << 16 | buf[offset + 2] << 8 | buf[offset + 3];
        this.Flag = buf[offset + 4];
        this.Size = buf[offset + 5] << 16 | buf[offset + 6] << 8 | buf[offset + 7];
        this.Index = buf[offset + 10] << 8 | buf[offset + 11];
        this.Duration = buf[offset + 12] << 24 | buf[offset + 13] << 16 | buf[offset + 14] << 8 | buf[offset + 15];
        this.Timestamp = buf[offset + 16] << 24 | buf[offset + 17] << 16 | buf[offset + 18] << 8 | buf[offset + 19];
        this.Position = buf[offset + 20] << 24 | buf[offset + 21] << 16 | buf[offset + 22] << 8 | buf[offset + 23];
    }
}
