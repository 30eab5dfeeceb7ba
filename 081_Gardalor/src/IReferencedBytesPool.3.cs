/// <summary>
/// Declares a pool that hands out and takes back IReferencedBytes, and has count and reset.
/// </summary>
internal interface IReferencedBytesPool
{
  int GetCount();
  Gardalor.IReferencedBytes Acquire(Gardalor.IBytesMemoryManager memoryManager);
  void Release(Gardalor.IReferencedBytes bytes);
  void Reset();
}
