/*
 * Disposable store that writes frame bytes under a FrameBufferKey and reads back an int by key.
 */
using System;
using Gardalor;

internal interface IFrameBufferStore : IDisposable
{
    int ReadFrame(FrameBufferKey key);
    void WriteFrame(FrameBufferKey key, IUnsafeBytes bytes);
}
