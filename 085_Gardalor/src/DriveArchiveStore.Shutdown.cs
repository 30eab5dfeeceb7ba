/// <summary>
/// The other half of <see cref="DriveArchiveStore"/>: whether the drive is being shut down, read by the index generator
/// (Archive/ArchiveIndex.cs), which then starts no work on it. Nothing sets it, so it stays false.
/// </summary>
internal partial class DriveArchiveStore
{
	public bool IsShutdowning { get; }
}
