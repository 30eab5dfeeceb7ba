namespace Gardalor.Config
{
	/// <summary>
	/// The state of an archive drive: Unknown until the drive has been checked; only an Alive drive takes
	/// the server's configuration backups.
	/// </summary>
	public enum ArchiveDriveStatus
	{
		Unknown,
		Alive
	}
}
