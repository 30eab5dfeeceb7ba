/*
 * Disposable referenced data slice that exposes a handle and can produce a slice starting at a
 * given offset.
 */
using System;
using Gardalor;

internal interface IReferencedSlice : IDisposable, IReferencedData
{
    ISliceHandle GetHandle();
    IReferencedSlice Slice(int offset);
}
