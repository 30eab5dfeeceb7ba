/*
 * Declares a shared-memory frame transport. A factory opens named readers and writers with a mode,
 * capacity and count. Writers write samples or acquire a frame of a given size to fill. Readers
 * acquire a frame under a timeout and cancellation token, or try to get one through an out
 * parameter.
 */
using System;

internal interface ISharedMemoryWriter : IDisposable
{
    void WriteSamples(byte[] buffer, int offset, int count, int timeout, System.Threading.CancellationToken cancellationToken);
    IFrameSequence AcquireWriteFrame(int size, int timeout, System.Threading.CancellationToken cancellationToken);
}

internal interface ISharedMemoryReader : IDisposable
{
    IFrameSequence AcquireReadFrame(int timeout, System.Threading.CancellationToken cancellationToken);
    bool TryGetReadFrame(out IFrameSequence frame);
}

internal interface IFrameSequence : IDisposable, Gardalor.IReferencedData
{
    IFrameHandle GetFrameHandle();

    IFrameSequence SeekFrames(int offset);
}

internal interface ISharedMemoryFactory
{
    ISharedMemoryReader OpenReader(string name, QuabeTec.DecodingServer.Common.SharedMemory.SharedMemoryFileMode mode, int capacity, int count);
    ISharedMemoryWriter OpenWriter(string name, QuabeTec.DecodingServer.Common.SharedMemory.SharedMemoryFileMode mode, int capacity, int count);
}
