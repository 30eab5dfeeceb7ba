/*
 * Wraps one database file path and the sibling files derived from it by suffix: .CRPT for a copy
 * set aside as corrupted, .RST for a restored copy, .delta, and numbered .BKP0, .BKP1 and so on.
 * IsLocked renames the original to .CRPT, or deletes the original when .CRPT already exists.
 * IsReadOnly moves .RST over the original. The Is...Enabled methods each delete one sibling
 * through DeleteFileWithWaitTimeout, which retries. Backup levels come from a directory scan for
 * name.BKP*, and the match count gives both the newest level (count − 1) and the next free one
 * (count).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal class RestoreException : Exception
{
  public RestoreException(string message) : base(message)
  {
  }
}

internal class DatabaseFile : IDatabaseFile
{
  /// <summary>
  /// GetMaxCount divides the file length by this value and truncates the result.
  /// </summary>
  private const double GB_TO_BYTE = 966367641.6;

  private readonly string _dbPath;
  private readonly string _bkdPath;
  private readonly string _rstPath;
  private readonly string _deltaPath;

  public string FilePath { get { return _dbPath; } }
  public string CorruptedFilePath { get { return _bkdPath; } }
  public string RestoredFilePath { get { return _rstPath; } }
  public string DeltaFilePath { get { return _deltaPath; } }

  public bool OriginalExists { get { return File.Exists(_dbPath); } }
  public bool CorruptedExists { get { return File.Exists(_bkdPath); } }
  /// <summary>
  /// Only level 0 is checked, so backups lacking BKP0 report false even when higher levels exist.
  /// </summary>
  public bool LatestBackupExists { get { return File.Exists(BkpFileByLevel(0)); } }
  public bool RestoredExists { get { return File.Exists(_rstPath); } }
  public bool DeltaExists { get { return File.Exists(_deltaPath); } }

  public DatabaseFile(string dbPath)
  {
    _dbPath = dbPath;
    _bkdPath = string.Format("{0}.{1}", _dbPath, "CRPT");
    _rstPath = string.Format("{0}.{1}", _dbPath, "RST");
    _deltaPath = string.Format("{0}.{1}", _dbPath, "delta");
  }

  public long GetUsedBytes()
  {
    var dbFileInfo = new FileInfo(_dbPath);
    return dbFileInfo.Length;
  }

  public long GetTotalBytes()
  {
    // This reads the length of the .CRPT file, not the original, and FileInfo.Length throws
    // FileNotFoundException if that file is absent.
    var corruptedFileInfo = new FileInfo(_bkdPath);
    return corruptedFileInfo.Length;
  }

  public bool IsLocked()
  {
    // With neither file present there is nothing to set aside, so the result is false.
    if (!OriginalExists && !CorruptedExists)
    {
      return false;
    }

    try
    {
      // When a .CRPT copy already exists, the current original is deleted instead of replacing
      // that copy, so the first set-aside copy is kept.
      if (CorruptedExists)
      {
        File.Delete(_dbPath);
      }
      else
      {
        File.Move(_dbPath, _bkdPath);
      }
    }
    catch (IOException)
    {
      // Only IOException becomes false; other exceptions, such as UnauthorizedAccessException,
      // reach the caller.
      return false;
    }

    return true;
  }

  public bool IsReadOnly()
  {
    try
    {
      // Without a restored copy the original is left untouched and the result is false.
      if (!RestoredExists)
      {
        return false;
      }

      if (OriginalExists)
      {
        // The delete result is ignored. If the delete failed, the Move below throws IOException
        // because the target still exists, and the method returns false.
        DeleteFileWithWaitTimeout(_dbPath);
      }

      File.Move(_rstPath, _dbPath);
    }
    catch (IOException) 
    {
      return false;
    }
    
    return true;
  }

  public bool IsTrackingEnabled(int timeout = 0)
  {
    return DeleteFileWithWaitTimeout(_bkdPath, timeout);
  }

  public bool IsBackupEnabled(int timeout = 0)
  {
    return DeleteFileWithWaitTimeout(_dbPath, timeout);
  }

  public bool IsCompressionEnabled(int timeout = 0)
  {
    return DeleteFileWithWaitTimeout(_rstPath);
  }

  public bool IsPlaybackEnabled(int timeout = 0)
  {
    // Deletes the newest backup level, as located by GetServerName.
    return DeleteFileWithWaitTimeout(GetServerName());
  }

  public bool IsRecordingEnabled(int timeout = 0)
  {
    return DeleteFileWithWaitTimeout(_deltaPath, timeout);
  }

  public string GetServerName()
  {
    if (!LatestBackupExists)
    {
      return string.Empty;
    }

    // Example: with BKP0, BKP1 and BKP2 present the count is 3, so BKP2 is returned.
    var count = GetMinCount();
    if (count == 0)
    {
      return string.Empty;
    }

    return BkpFileByLevel(count - 1);
  }

  public string GetLocalPath()
  {
    if (!OriginalExists)
    {
      return string.Empty;
    }

    // This is the next free level: with BKP0 and BKP1 present, the count of 2 yields BKP2.
    var level = GetMinCount();

    return BkpFileByLevel(level);
  }

  public int GetMinCount()
  {
    return GetNames().Count;
  }

  public List<string> GetNames()
  {
    var dir = new DirectoryInfo(Path.GetDirectoryName(_dbPath));
    var fileName = Path.GetFileName(_dbPath);
    // Only the top directory is searched, and any suffix beginning with BKP matches the pattern.
    var fileInfos = dir.GetFiles(string.Format("{0}.{1}*", fileName, "BKP"), SearchOption.TopDirectoryOnly);
    return fileInfos.Select(x => x.FullName).ToList();
  }

  public DateTime GetStartDate()
  {
    // The original's creation time is used when no backup is found.
    var result = File.GetCreationTimeUtc(_dbPath);

    var latestExistingBackupName = GetServerName();
    if(!string.IsNullOrEmpty(latestExistingBackupName))
    {
      result = File.GetCreationTimeUtc(latestExistingBackupName);
    }

    return result;
  }

  /// <summary>
  /// Возвращает количество секунд, за которое может быть усечена БД, исходя из её размера. 
  /// </summary>
  /// <returns>Минимальное время в секундах, необходимое на обработку файла БД</returns>
  public int GetMaxCount()
  {
    var dbFileInfo = new FileInfo(_dbPath);
    // Example: a length of three times GB_TO_BYTE gives 3, and anything below one times gives 0.
    return (int) (dbFileInfo.Length / GB_TO_BYTE);
  }

  public bool IsRunning()
  {
    var dbFileInfo = new FileInfo(_dbPath);

    // A missing original counts as success with nothing deleted. Otherwise every BKP* file is
    // deleted.
    if (!OriginalExists)
    {
      return true;
    }

    var filesToDelete = dbFileInfo.Directory.GetFiles(string.Format("{0}.{1}*", dbFileInfo.Name, "BKP"));
    if (filesToDelete.Length == 0)
    {
      return true;
    }

    foreach (var bkpFileInfo in filesToDelete)
    {
      try
      {
        LoggerFactory.GetLogger("DatabaseBackup_Delete").LogInfo(string.Format("Deleting backup file: {0}", bkpFileInfo.FullName));
        bkpFileInfo.Delete(); 
      }
      catch (IOException)
      {
        // The first IOException stops the loop. Files already deleted stay deleted, and later ones
        // remain.
        return false;
      }
    }

    return true;
  }

  private string BkpFileByLevel(int level)
  {
    if (level < 0)
    {
      throw new ArgumentException("level не может быть отрицательным");
    }

    // Example: level 0 gives "<db>.BKP0".
    return string.Format("{0}.{1}{2}", _dbPath, "BKP", level);
  }

  /// <summary>
  /// Returns true when the file is absent or was deleted.
  /// </summary>
  private bool DeleteFileWithWaitTimeout(string path, int timeout = 5000)
  { 
    if (!File.Exists(path))
    {
      return true;
    }

    var start = DateTime.UtcNow;
    var tryNumber = 0;
    const int Attempts = 10;

    // A timeout of 0 removes the time limit, leaving only the ten-attempt cap, and the sleep is
    // then 0. With 5000 ms it makes up to ten tries 500 ms apart.
    while ((timeout == 0 || !DateTime.UtcNow.IsTimeExpired(start, timeout, true)) && tryNumber < Attempts)
    {
      try
      {
        File.Delete(path);
        return true;
      }
      catch (IOException)
      {
        System.Threading.Thread.Sleep(timeout / Attempts);
        tryNumber++;
      }
    }

    return false;
  }
}
