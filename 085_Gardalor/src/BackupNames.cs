/// <summary>
/// Two folder-name constants, the second being the first with a "_Delete" suffix.
/// </summary>
internal static class BackupNames
{
    public const string BackupFolderName = "DatabaseBackup";
    public const string BackupDeleteFolderName = "DatabaseBackup_Delete";
}
