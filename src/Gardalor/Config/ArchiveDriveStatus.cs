namespace Gardalor.Config
{
	/// <summary>
	/// The state of an archive drive: Unknown until the drive has been checked; Alive (Correct, as the archive's drive
	/// loader names it) once its logic drive config was found, the Error states say why it was not; only an Alive
	/// drive takes the server's configuration backups.
	/// </summary>
	public enum ArchiveDriveStatus
	{
		Unknown,
		Alive,
		Correct = Alive,
		ErrorArchiveDriveDublicateId,
		ErrorArchiveDriveNotFound,
		ErrorArchiveDriveNameDublicate,
		ErrorArchiveDriveConfigFilesNotMatch,
		ErrorArchiveDriveConfigFilesBlockedOrCorrupted,
		ErrorArchiveDriveConfigFilesNotExists
	}
}
