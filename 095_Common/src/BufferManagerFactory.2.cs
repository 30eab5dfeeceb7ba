using System.ServiceModel.Channels;

class BufferManagerFactory : IBufferManagerFactory
{
    /// <summary>
    /// Passes both limits unchanged to BufferManager.CreateBufferManager.
    /// </summary>
    public BufferManager CreateBufferManager(long maxBufferPoolSize, int maxBufferSize)
    {
        return BufferManager.CreateBufferManager(maxBufferPoolSize, maxBufferSize);
    }
}
