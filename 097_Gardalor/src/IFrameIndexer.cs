/*
 * Disposable lookup that returns a frame slot for an integer index.
 */
using System;

internal interface IFrameIndexer : IDisposable
{
    IFrameSlot GetSlot(int index);
}
