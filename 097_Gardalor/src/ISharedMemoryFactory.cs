/*
 * Declares a factory that opens a named shared-memory region as either a frame reader or an
 * accessor, given a file mode, a capacity and a count.
 */
using Gardalor;
using QuabeTec.DecodingServer.Common.SharedMemory;

internal interface ISharedMemoryFactory
{
    IFrameReader CreateSharedMemoryReader(string name, SharedMemoryFileMode mode, int capacity, int count);
    ISharedMemoryAccessor CreateSharedMemoryAccessor(string name, SharedMemoryFileMode mode, int capacity, int count);
}
