/*
 * Builds message channels over a byte-pool connection in three ways: create, open or connect,
 * where the last two also take an initial string.
 */
using Gardalor;

internal interface IMessageChannelFactory
{
    IMessageChannel CreateMessageChannel(IReferencedBytesPool connection, IBytesMemoryManager bytesMemoryManager);

    IMessageChannel OpenMessageChannel(IReferencedBytesPool connection, IBytesMemoryManager bytesMemoryManager, string initialString);

    IMessageChannel ConnectMessageChannel(IReferencedBytesPool connection, IBytesMemoryManager bytesMemoryManager, string initialString);
}
