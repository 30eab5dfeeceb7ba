/*
 * Disposable reader that acquires a frame of a given length, with cancellation, or attempts a read
 * reporting success as a bool.
 */
using System;

internal interface ISharedMemoryReader : IDisposable
{
    ISharedFrame Acquire(int length, System.Threading.CancellationToken cancellationToken);
    bool TryRead(out ISharedFrame frame);
}
