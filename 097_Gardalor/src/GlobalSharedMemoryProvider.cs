using QuabeTec.DecodingServer.Common.SharedMemory;
using Gardalor.Util;
using System;
using System.Collections.Concurrent;

/// <summary>
/// Prefixes every name with Global\ before handing off to SharedMemoryClientPlatform, so reader and writer in
/// different sessions open the same objects.
/// </summary>
class GlobalSharedMemoryProvider : ISharedMemoryFactory
{
    const string cGlobalPrefix = @"Global\";
    public IFrameReader CreateSharedMemoryReader(string name, SharedMemoryFileMode fileMode, int blockCount, int blockSize)
    {
        return m_slave.CreateSharedMemoryReader(GetNameWithPrefix(name), fileMode, blockCount, blockSize);
    }

    public ISharedMemoryAccessor CreateSharedMemoryAccessor(string name, SharedMemoryFileMode fileMode, int blockCount, int blockSize)
    {
        return m_slave.CreateSharedMemoryAccessor(GetNameWithPrefix(name), fileMode, blockCount, blockSize);
    }

    private static string GetNameWithPrefix(string name)
    {
        // Case-insensitive so a name already carrying "global\" is not prefixed twice.
        if (!name.StartsWith(cGlobalPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return cGlobalPrefix + name;
        }
        return name;
    }

    readonly ISharedMemoryFactory m_slave = new SharedMemoryClientPlatform();
}
