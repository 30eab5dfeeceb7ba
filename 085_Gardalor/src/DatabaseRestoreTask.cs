/*
 * Runs the restore steps for a single database file through an IDbFileManager within a budget in
 * milliseconds. The order matters: the adapter's validity and restorability checks come first,
 * then the original is set aside as .CRPT, the time is checked, the adapter restores with the
 * remaining time, .RST is moved over the original, the result is verified, .CRPT is deleted, and
 * the adapter finalizes. Failures throw RestoreException or TimeoutException. On a failed restore
 * or a corrupted result, the file at the original path is deleted first.
 */
using System;

using Gardalor;

internal class DatabaseRestoreTask
{
  private readonly DatabaseFile _originalFile;
  private readonly IDbFileManager _nBackupAdapter;
  private readonly IMcLogger _logger;
  
  public DatabaseRestoreTask(DatabaseFile originalFile, IDbFileManager backupAdapter)
  {
    _originalFile = originalFile;
    _nBackupAdapter = backupAdapter;
    _logger = LoggerFactory.GetLogger("DatabaseBackup");
  }

  public void PerformBackup(int timeout)
  {
    var beginDateTime = DateTime.UtcNow;
    if (_nBackupAdapter.HasValidBackup(_originalFile))
    {
      _nBackupAdapter.UnlockFile(_originalFile, 0);
    }

    if (!_nBackupAdapter.IsFileRestorable(_originalFile))
    {
      _logger.LogInfo(string.Format("Файл не требует восстановления: {0}", _originalFile.FilePath));
      return;
    }

    // False from IsLocked while the original still exists means setting it aside failed. When no
    // original exists, the task continues.
    if (!_originalFile.IsLocked() && _originalFile.OriginalExists)
    {
      _logger.LogInfo(string.Format("Не удалось отметить файл как поврежденный: {0}", _originalFile.FilePath));
      throw new RestoreException("Failed to mark original file as corrupted");
    }

    // Time is checked only once, after the preparatory steps and before the restore itself.
    if (DateTime.UtcNow.IsTimeExpired(beginDateTime, timeout, true))
    {
      _logger.LogError(string.Format("Не успели пройти весь цикл проверки. Остановились на {0}", _originalFile.FilePath));
      throw new TimeoutException();
    }

    var availableTime = CalculateAvailableRestoreTime(timeout, beginDateTime);

    try
    {
      _nBackupAdapter.RestoreFile(_originalFile, availableTime);
    }
    catch(Exception)
    { 
      _logger.LogInfo(string.Format("Не удалось восстановить файл: {0}", _originalFile.FilePath));
      // Deletes whatever sits at the original path, making ten quick tries with no sleep because
      // the timeout is 0, and then rethrows.
      _originalFile.IsBackupEnabled(0);
      throw;
    }
    
    // The result is ignored, and the IsBackupNeeded check below runs either way.
    _originalFile.IsReadOnly();

    if (!_nBackupAdapter.IsBackupNeeded(_originalFile))
    {
      _logger.LogInfo(string.Format("Файл восстановлен с повреждениями: {0}", _originalFile.FilePath));
      // This removes the restored file that was just moved into place, so .CRPT is left as the
      // remaining copy.
      _originalFile.IsBackupEnabled(0);
      throw new RestoreException("Restored file was corrupted");
    }

    // .CRPT is deleted only after the restored file has passed the check.
    _originalFile.IsTrackingEnabled(0);
    if (!_nBackupAdapter.FinalizeFileRestore(_originalFile)) 
    {
      _logger.LogInfo(string.Format("Не удалось финализировать востановление для файла {0}", _originalFile.FilePath));
      throw new RestoreException("Failed to finalize backup");
    }

    _logger.LogInfo(string.Format("Файл успешно восстановлен: {0}", _originalFile.FilePath));
  }

  /// <summary>
  /// Example: a timeout of 10000 ms with 2500 ms already spent gives 7500. Duration keeps the
  /// elapsed time non-negative, and Convert.ToInt32 rounds to the nearest whole number.
  /// </summary>
  private int CalculateAvailableRestoreTime(int timeout, DateTime beginDateTime)
  {
    var restTimeInMs = (double)timeout;
    var performedTimeInNow = DateTime.UtcNow - beginDateTime;
    performedTimeInNow = performedTimeInNow.Duration();
    return Convert.ToInt32(restTimeInMs - performedTimeInNow.TotalMilliseconds);
  }
}
