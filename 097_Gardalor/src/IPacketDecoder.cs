/*
 * A disposable contract that decodes an MjpegPacket to an int and fills an IUnsafeBytes from a
 * packet.
 */
using System;

using Gardalor;
using Gardalor.Frames.Video.MJPEG;

internal interface IPacketDecoder : IDisposable
{
    int Decode(MjpegPacket p0);

    void FillBuffer(MjpegPacket p0, IUnsafeBytes p1);
}
