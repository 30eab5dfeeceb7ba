/*
 * A pool that hands out and takes back referenced byte buffers, reports a reference count and can
 * be reset.
 */
using Gardalor;

internal interface IReferencedBytesPool
{
    IReferencedBytes Allocate(IBytesMemoryManager bytesMemoryManager);

    void Release(IReferencedBytes referencedBytes);

    int GetReferenceCount();
    void Reset();
}
