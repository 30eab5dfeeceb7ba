/*
 * Produces an IMessageChannel from a handle manager and a memory manager; CreateNamed and
 * CreateTagged take the same two arguments plus a name string.
 */
using Gardalor;

internal interface IPayloadFactory
{
    IMessageChannel Create(IBytesHandleManager handleManager, IBytesMemoryManager memoryManager);
    IMessageChannel CreateNamed(IBytesHandleManager handleManager, IBytesMemoryManager memoryManager, string name);
    IMessageChannel CreateTagged(IBytesHandleManager handleManager, IBytesMemoryManager memoryManager, string name);
}
