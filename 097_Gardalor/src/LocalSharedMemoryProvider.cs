using QuabeTec.DecodingServer.Common.SharedMemory;

/// <summary>
/// Hands names unchanged to SharedMemoryClientPlatform, so the objects are those of the current session only (the
/// counterpart of GlobalSharedMemoryProvider, for a decoding server serving the clients of its own session).
/// </summary>
class LocalSharedMemoryProvider : ISharedMemoryFactory
{
    public IFrameReader CreateSharedMemoryReader(string name, SharedMemoryFileMode fileMode, int blockCount, int blockSize)
    {
        return m_slave.CreateSharedMemoryReader(name, fileMode, blockCount, blockSize);
    }

    public ISharedMemoryAccessor CreateSharedMemoryAccessor(string name, SharedMemoryFileMode fileMode, int blockCount, int blockSize)
    {
        return m_slave.CreateSharedMemoryAccessor(name, fileMode, blockCount, blockSize);
    }

    readonly ISharedMemoryFactory m_slave = new SharedMemoryClientPlatform();
}
