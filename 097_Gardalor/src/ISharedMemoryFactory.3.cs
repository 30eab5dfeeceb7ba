/*
 * Opens named shared-memory readers and writers. Each is opened with a file mode, a total memory
 * size and a data portion size.
 */
using QuabeTec.DecodingServer.Common.SharedMemory;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;

internal interface ISharedMemoryFactory
{
    ISharedMemoryReader OpenReader(string name,
        SharedMemoryFileMode sharedMemoryFileMode, int totalMemory, int dataPortionSize);

        ISharedMemoryWriter OpenWriter(string name,
        SharedMemoryFileMode sharedMemoryFileMode,  int totalMemory, int dataPortionSize);

}
