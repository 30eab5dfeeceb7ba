/*
 * Writes an index of child archive ids for one folder to its repository. SaveIndex returns false
 * when an index file for the folder already exists. Otherwise it builds the index from the
 * repository's child ids for the folder's media description and serializes it into a buffer. It
 * writes that buffer through a stream the repository opens. A failed existence check is logged and
 * the build goes on anyway, while a failed write is logged and reported as false.
 */
using System;
using System.IO;
using System.Linq;
using Archive;



internal class ArchiveIndexBuilder : ISegmentAccessPolicy
{
  private readonly IArchiveRepository drive;



  internal ArchiveIndexBuilder(IArchiveRepository drive)
  {
    if (drive == null)
    {
      throw new ArgumentNullException("drive");
    }
    this.drive = drive;
  }

  public bool SaveIndex(ArchiveIndexEntry folder)
  {
    ArchiveIndex index;
    try
    {
      // An existing index file ends the call with false, without rebuilding or overwriting it.
      if (File.Exists(_YRXASJJWsoiAfAN7qpzPPLBCWCx._9htKgoNbUjHCNRFccvMp8VQyWY0(folder, drive._ga7fCo2zVOFhD5bm24Kf6wfBwo.StoragePath)))
      {
        return false;
      }
    }
    catch (Exception ex)
    {
      ArchiveLoggers.ErrorLogger.LogInfoException(ex, "Не удалось проверить наличие уже существующего индекса для папки.");
    }
    index = BuildIndex(folder);
    // An index with no entries counts as success and nothing is written.
    if (index._Yd6Y2cOTN28GaKAHcdQJInlmwiK.Length == 0)
    {
      return true;
    }
    try
    {
      using (IRandomAccessStream stream = drive.SaveArchiveState(index._Iam5A7CztQpD2EDpJwQnSgSqO6b, index._Z6lRzrPut2QdIfhUbjhfzmhAnTN))
      {
        // The buffer takes its size from the same length value passed when opening the stream, is
        // filled from offset 0, and is written in one call.
        byte[] array = new byte[index._Z6lRzrPut2QdIfhUbjhfzmhAnTN];
        _MfcVjkM7m1dVjSaqEdLD0QCbWLI._0cq33EmP665Esr2Cvyy2i4DzvCf(index, array, 0);
        stream.Write(array, 0, array.Length);
      }
    }
    catch (Exception ex)
    {
      ArchiveLoggers.ErrorLogger.LogInfoException(ex, string.Format("Не удалось сохранить индекс для папки с архивными файлами на диск.", new object[0]));
      return false;
    }
    return true;
  }

  public bool ContainsArchive(ArchiveIndexEntry folder)
  {
    return drive.IsArchiveReady(folder);
  }

  /// <summary>
  /// Asks the repository for child archive ids, using fields of the container's media description
  /// and the entry's drive id. It then wraps the resulting array together with the entry.
  /// </summary>
  private ArchiveIndex BuildIndex(ArchiveIndexEntry folder)
  {
    MediaDescription slimQueueInfo = folder.container._zxVg15cyaX4ckEVab2cUgB5vQlo;
    return new ArchiveIndex(drive.GetChildArchiveIds(slimQueueInfo._Frazq6Ywo44v2ndFTu3aEUIdwM, slimQueueInfo._VPpsNqEaMMg8ThNvnr5jvbeF2ZN, new _V8Kcti77qMJXZkMswwhCIghxa9I(slimQueueInfo._7tqRvC1UE114GRFBH7E2xnHMInI, folder.container._cug0LE6xUonOeAX5TDLogNUIXOi), folder.driveId).ToArray(), folder);
  }
}
