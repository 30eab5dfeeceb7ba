/*
 * Declares a disposable shared-memory contract that writes bytes at a position and reserves sized
 * images, with a timeout and a cancellation token.
 */
using System;
using System.Threading;

internal interface ISharedMemoryAccessor : IDisposable
{
    void Write(byte[] buffer, int offset, int count, int position, CancellationToken cancellationToken);
    ISharedImage Reserve(int size, int timeout, CancellationToken cancellationToken);
}
