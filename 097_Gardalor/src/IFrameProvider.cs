/*
 * A disposable source that returns an MjpegFrame for a given Int32 argument.
 */
using System;
using Gardalor;

using Gardalor.Frames.Video.MJPEG;

internal interface IFrameProvider : IDisposable
{
    MjpegFrame GetFrame(Int32 p0);
}
