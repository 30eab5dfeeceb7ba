/*
 * Opens named shared-memory readers and writers with a file mode, capacity and buffer size.
 */
using QuabeTec.DecodingServer.Common.SharedMemory;

internal interface ISharedMemoryFactory
{
    ISharedMemoryReader OpenReader(string name, SharedMemoryFileMode mode, int capacity, int bufferSize);
    ISharedMemoryWriter OpenWriter(string name, SharedMemoryFileMode mode, int capacity, int bufferSize);
}
