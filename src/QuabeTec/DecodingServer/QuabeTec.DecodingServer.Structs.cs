using System;
using Gardalor;
using Gardalor.Diagnostics;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.GraphicsMath;
using Gardalor.ServicePlatformInvoke.IppScale;

// The decoding server's own packet and frame buffer (named apart from the stream readers' FrameBuffer).
namespace QuabeTec.DecodingServer
{
/// <summary>
/// Output of one decode: the pixel buffer, its dimensions and format, and the source frame size
/// before scaling.
/// </summary>
public struct EncodedPacket
{
    /// <summary>
    /// Буфер снимка.
    /// </summary>
    public byte[] payload;

    public FrameSize payloadDimensions;
    public McPixelFormats pixelFormat;

    public FrameSize frameDimensions;
}

public struct FrameBuffer
{
    /// <summary>
    /// Holds the frame image. Its dimensions are kept in bitCount and byteCount as 8-pixel block
    /// counts, not as bit or byte totals.
    /// </summary>
    public byte[] data;
	public Int32 bitCount;
	public Int32 byteCount;

    public byte[] scratchBuffer;
    public byte flags;
}
}
