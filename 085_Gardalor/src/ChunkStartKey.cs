/// <summary>
/// The key of a chunk by its start (UsageTally, WeightedChunk); written from its callers, which compare it by reference and with null only.
/// </summary>
internal class ChunkStartKey
{
}
