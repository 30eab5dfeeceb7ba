/*
 * Factory that builds a new shared-memory reader or writer for the given name, mode, buffer size
 * and buffer count on each call.
 */
using QuabeTec.DecodingServer.Common.SharedMemory;

/// <summary>
/// Создает клиентские объекты чтения и записи разделяемой памяти.
/// </summary>
internal class SharedMemoryClientPlatform : ISharedMemoryFactory
{
    public IFrameReader CreateSharedMemoryReader(string name,
        SharedMemoryFileMode sharedMemoryFileMode, int bufferSize, int bufferCount)
    {
        // Arguments are reordered: bufferCount is passed before bufferSize, here and for the
        // writer below.
        return new SharedMemoryReader(name, bufferCount, bufferSize, sharedMemoryFileMode);
    }


    public ISharedMemoryAccessor CreateSharedMemoryAccessor(string name,
        SharedMemoryFileMode sharedMemoryFileMode, int bufferSize, int bufferCount)
    {
        return new SharedMemoryWriter(name, bufferCount, bufferSize, sharedMemoryFileMode);
    }
}
