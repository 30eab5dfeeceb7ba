/// <summary>
/// A stream's write item an IStreamRegistry registers; written from its callers, which name it only.
/// </summary>
internal class ArchiveWriteItem
{
}
