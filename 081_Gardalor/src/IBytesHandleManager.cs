/*
 * Declares a contract that yields IReferencedBytes from a given memory manager, accepts them back
 * through Release, and reports an integer count and a remote endpoint string.
 */
using Gardalor;

internal interface IBytesHandleManager
{
    IReferencedBytes Acquire(IBytesMemoryManager memoryManager);
    void Release(IReferencedBytes bytes);
    int GetReferenceCount();
    void Reset();
    string GetRemoteEndPoint();
}
