/*
 * Factory contract that builds message channels from a buffer pool and a memory manager, either
 * unnamed, by name, or by tag.
 */
using System.IO.Pipes;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Principal;
using Gardalor;
using Gardalor.Config;
using Common.Logging;

internal interface IMessageChannelFactory
{
    IMessageChannel CreateChannel(IBufferPool bufferPool, IBytesMemoryManager memoryManager);
    IMessageChannel CreateNamedChannel(IBufferPool bufferPool, IBytesMemoryManager memoryManager, string name);
    IMessageChannel CreateTaggedChannel(IBufferPool bufferPool, IBytesMemoryManager memoryManager, string tag);
}
