/// <summary>
/// An archive chunk an IRecordValidator judges; its callers only name it.
/// </summary>
internal class ArchiveChunkRef
{
}
