/// <summary>
/// An archive chunk an IRecordValidator judges; written from its callers, which name it only.
/// </summary>
internal class ArchiveChunkRef
{
}
