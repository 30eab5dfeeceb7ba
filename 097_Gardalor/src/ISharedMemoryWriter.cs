/*
 * Writes a byte range or reserves a write buffer in shared memory, with timeout and cancellation.
 */
using System;
using System.Threading;

internal interface ISharedMemoryWriter : IDisposable
{
    void Write(byte[] data, int offset, int length, int timeout, CancellationToken cancellationToken);
    IDecodingSession AcquireWriteBuffer(int size, int timeout, CancellationToken cancellationToken);
}
