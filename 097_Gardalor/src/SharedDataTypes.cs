/*
 * Declares mutable value types for a decoded frame, an encoded packet with offset, length and
 * flags, and a frame id paired with its data.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public struct FrameBuffer
{
    public byte[] Pixels;
    public FrameSize Pts;
    public McPixelFormats PixelFormat;
    public FrameSize Dts;
}

public struct PacketBuffer
{
    public byte[] Data;
    public int Offset;
    public int Length;
    public byte[] ExtraBytes;
    public byte Flags;
}

struct FrameEntry
{
    public FrameId frameId;
    public FrameData Data;
}
