/// <summary>
/// Written from its callers (issue 25, part arch25h): a drive's space for writing as the storage layer's space tracker
/// (IIndexStore.FindIndex) answers it: whether the drive's free space could be read, and the bytes that may be written
/// there (0 when fewer than asked). The same class stands in out ChunksWriter.cs.
/// </summary>
internal class FlaggedValue
{
    public readonly bool Enabled;
    public readonly long Position;

    public FlaggedValue(bool enabled, long position)
    {
        Enabled = enabled;
        Position = position;
    }
}
