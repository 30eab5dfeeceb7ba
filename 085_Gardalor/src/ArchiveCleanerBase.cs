/// <summary>The base of the archive's space cleaners (DriveSpaceCleaner).</summary>
abstract class ArchiveCleanerBase
{
}
