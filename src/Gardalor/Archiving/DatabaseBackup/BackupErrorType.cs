/*
 * Error categories for backups, with Unknown as the first member and so the default zero value.
 */
namespace Gardalor.Archiving.DatabaseBackup
{
    internal enum BackupErrorType
    {
        Unknown,
        LevelMissing,
        DeltaMissing,
        WinApiError
    }
}
