/*
 * Disposable store that writes frame bytes under a header and reads frames by header.
 */
using System;
using Gardalor;

internal interface IFrameStorage : IDisposable
{
    int ReadFrame(FrameHeader header);
    void WriteFrame(FrameHeader header, IUnsafeBytes data);
}
