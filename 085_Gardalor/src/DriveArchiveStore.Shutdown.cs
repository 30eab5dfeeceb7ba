/// <summary>
/// The other half of <see cref="DriveArchiveStore"/>, written from its callers: whether the drive is being
/// shut down, read by the index generator (Archive/ArchiveIndex.cs), which then starts no work on it. Nothing in the
/// first commit sets it, so it stays false.
/// </summary>
internal partial class DriveArchiveStore
{
	public bool IsShutdowning { get; }
}
