/// <summary>
/// A stream's write item an IStreamRegistry registers; its callers only name it.
/// </summary>
internal class ArchiveWriteItem
{
}
