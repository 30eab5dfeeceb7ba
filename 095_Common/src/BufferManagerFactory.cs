/*
 * Creates WCF BufferManager pools with the given total pool size and largest single buffer size.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using JetBrains.Annotations;

internal class BufferManagerFactory : Clock
{
    public BufferManager CreateBufferManager(long maxBufferPoolSize, int maxBufferSize)
    {
        return BufferManager.CreateBufferManager(maxBufferPoolSize, maxBufferSize);
    }
}
