/*
 * Builds event packets from a bytes pool and a memory manager, either plain or carrying an extra
 * message or source string.
 */
using Gardalor;

internal interface IEventPacketBuilder
{
    EventPacket BuildEvent(IReferencedBytesPool pool, IBytesMemoryManager memoryManager);

    EventPacket BuildEventWithMessage(IReferencedBytesPool pool, IBytesMemoryManager memoryManager, string message);

    EventPacket BuildEventWithSource(IReferencedBytesPool pool, IBytesMemoryManager memoryManager, string source);
}
