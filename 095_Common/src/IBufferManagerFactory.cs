using System.ServiceModel.Channels;

/// <summary>
/// Makes the pools of byte buffers that the WCF channels take their message buffers from.
/// </summary>
public interface IBufferManagerFactory
{
	BufferManager CreateBufferManager(long maxBufferPoolSize, int maxBufferSize);
}
