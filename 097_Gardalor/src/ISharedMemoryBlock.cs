/*
 * Declares a disposable, referenced shared-memory block that exposes its plane data and can be
 * sliced to a length.
 */
using System;
using Gardalor;

internal interface ISharedMemoryBlock : IDisposable, IReferencedData
{
    RefCountedByteView GetPlaneData();
    ISharedMemoryBlock Slice(int length);
}
