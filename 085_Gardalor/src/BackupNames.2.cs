using System;

/// <summary>
/// Архив
/// </summary>
internal static class BackupNames
{
    /// <summary>
    /// Поток архивации базы данных
    /// </summary>
    public const String DatabaseBackupName = "DatabaseBackup";

    /// <summary>
    /// Поток удаления заархивированных данных
    /// </summary>
    public const String DatabaseBackupDeleteName = "DatabaseBackup_Delete";
}
