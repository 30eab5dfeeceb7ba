/*
 * Hands out and takes back referenced byte buffers, reports a reference count, and compacts.
 */
using Gardalor;

internal interface IReferencedBytesPool
{
    IReferencedBytes AcquireBytes(IBytesMemoryManager memoryManager);

    void ReleaseBytes(IReferencedBytes bytes);

    int GetReferenceCount();

    void Compact();
}
