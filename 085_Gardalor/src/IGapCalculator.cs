/// <summary>
/// Computes a long gap value from an archive context and one storage.
/// </summary>
internal interface IGapCalculator
{
    long CalculateGap(ArchiveContext context, IArchiveStorage storage);
}
