using QuabeTec.DecodingServer.Common.SharedMemory;

/// <summary>
/// Hands names unchanged to SharedMemoryClientPlatform, so the objects are those of the current session only (the
/// counterpart of GlobalSharedMemoryProvider, for a decoding server serving the clients of its own session).
/// </summary>
class LocalSharedMemoryProvider : ISharedMemoryFactory
{
    public IFrameReader CreateSharedMemoryReader(string name, SharedMemoryFileMode fileMode, int capacity, int count)
    {
        return m_slave.CreateSharedMemoryReader(name, fileMode, capacity, count);
    }

    public ISharedMemoryAccessor CreateSharedMemoryAccessor(string name, SharedMemoryFileMode fileMode, int capacity, int count)
    {
        return m_slave.CreateSharedMemoryAccessor(name, fileMode, capacity, count);
    }

    readonly ISharedMemoryFactory m_slave = new SharedMemoryClientPlatform();
}
