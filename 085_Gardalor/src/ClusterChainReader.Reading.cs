using System.Linq;

/// <summary>
/// MediaContinuousReader asks whether a block read at the start of a file reaches the end of its chain
/// there, so that the chunks it still lacks lie in the file before.
/// </summary>
internal partial class ClusterChainReader
{
    /// <summary>
    /// True when the block's oldest chunk read (its first item read, or its head when it holds none) links back to no
    /// record of its file (UpdatedTicks -1, where ReadChain stops with NeedDependens).
    /// </summary>
    public static bool IsChunkLast(RecordBatch block)
    {
        var oldest = block.items.FirstOrDefault(item => item != null) ?? block.Head;
        return oldest != null && oldest.Record.UpdatedTicks == -1;
    }
}
