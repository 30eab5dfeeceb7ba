/// <summary>
/// Pairs a chunk start key with a numeric weight in public mutable fields.
/// </summary>
class WeightedChunk
{
    public ChunkStartKey Key;
    public double Weight;
}
