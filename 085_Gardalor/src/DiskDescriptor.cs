/// <summary>
/// The disk a FileHandleRecord's handle belongs to; written from its callers, which name it only.
/// </summary>
internal class DiskDescriptor
{
}
