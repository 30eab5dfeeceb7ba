/// <summary>
/// Pool contract for acquiring buffers through a memory manager, releasing them, querying the
/// buffer size, and resetting the pool.
/// </summary>
internal interface IBufferPool
{
    Gardalor.IReferencedBytes AcquireBuffer(Gardalor.IBytesMemoryManager memoryManager);
    void ReleaseBuffer(Gardalor.IReferencedBytes buffer);
    int GetBufferSize();
    void Reset();
}
