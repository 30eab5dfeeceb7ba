/// <summary>
/// String constants naming a database backup and its delete counterpart.
/// </summary>
static class BackupNames
{
	public const string DatabaseBackupName = "DatabaseBackup";
	public const string DatabaseBackupDeleteName = "DatabaseBackup_Delete";
}
