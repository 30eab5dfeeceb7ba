/*
 * Registers archive files and logical drives with a shared ArchiveStorageManager, which holds the
 * drive options and file lists this class reads and writes. AddLogicDrive prepares the drive's
 * base directory and its files subfolder, then stores the drive options. PrepareArchiveFile looks
 * up those options by drive id to create or open a file in that subfolder and add it under
 * ArchiveKey. DeleteArchiveFile finds a file by id, removes it from a drive and flushes it. So a
 * drive must be added before any file on it can be prepared.
 */
using System;
using System.Collections.Generic;
using System.IO;


using Gardalor.Util;
using Gardalor.Archiving;
using Gardalor.NewArchive;
using Gardalor.Diagnostics;
using Gardalor.Common;

/// <summary>
/// Класс логического диска.
/// </summary>

public class ArchiveManager
{
    

    /// <summary>
    /// Subfolder names joined to a drive's ArchiveBaseDirectory; archive files always live in the
    /// FilesFolderName subfolder.
    /// </summary>
    public static string FilesFolderName = "files";
    public static string DbFolderName = "db";
    public static string MediaFolderName = "media";
    private int counter;
    /// <summary>
    /// Initialising from a constant declared further down works because a const is fixed at compile
    /// time, not in field order.
    /// </summary>
    public static int MaxRecordsPerBatch = DefaultBatchSize;
    private const int DefaultBatchSize = 5000;
    public readonly Guid ArchiveKey; // id логического диска.
    private ArchiveQueryService notifier; // Архив, которому принадлежит данный логический диск.
    public ArchiveFileBase CurrentFile;
    private ArchiveStorageManager storageManager;
    /// <summary>
    /// Volatile so that a change made on one thread is seen by threads that poll the flag.
    /// </summary>
    public volatile bool IsRunning; // Флаг, отвечает за остановку логического диска.
    public ArchiveQueryService Notifier { get { return notifier; } set { notifier = value; } }    
    private Dictionary<Guid, int> fileIndexes = new Dictionary<Guid, int>();
    public volatile int RetentionDays = 3650; // срок жизни архивных файлов в МД (дни)

    /// <summary>
    /// Конструктор логического диска.
    /// </summary>
    /// <param name="archiveKey"> Идентификатор логического диска</param>
    /// <param name="notifier"> Архив, которому принадлежит логический диск</param>
    /// <param name="storageManager"> Хранилище логических дисков и архивных файлов</param>
    public ArchiveManager(Guid archiveKey, ArchiveQueryService notifier, ArchiveStorageManager storageManager)
    {
        ArchiveKey = archiveKey; 
        this.notifier = notifier;
        this.storageManager = storageManager; 
    }

    /// <summary>
    /// Returns true only when the file was created, or its existing header checked, and the store
    /// was added to the storage manager. The size comes from size, from the file on disk, or for a
    /// new file from the drive's DataSize. If header is given for an existing file, nothing is read
    /// from disk.
    /// </summary>
    public bool PrepareArchiveFile(string fileName, Guid fileId, Guid logicDriveId, bool createNew, bool isReadOnly, long? size, ArchiveFileHeader header)
    {
        ArchiveFileOptions options = null;
        // An unknown drive id returns false before any file is touched.
        if (!storageManager.TryGetLogicDrive(logicDriveId, out options))
        {
            return false;
        }

        bool result = true;
        if (true)
        {
            long fileSize = options.DataSize;

            if (!createNew)
            {
                // With no size given, the existing file is opened read-only just to read its
                // length. FileShare.ReadWrite lets other handles keep it open. An open failure is
                // logged and returns false.
                if (! size.HasValue)
                {
                    try
                    {
                        using (FileStream stream = new FileStream(Path.Combine(Path.Combine(options.Config.ArchiveBaseDirectory, FilesFolderName), fileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            fileSize = stream.Length;
                        }
                    }
                    catch (Exception ex )
                    {
                        LoggerFactory.LogException(ex, "");
                        return false;
                    }
                }
                else
                {
                    fileSize = size.Value;
                }
            }

            // The store gets its directory and size here; whether it is new or existing is set by
            // the branches below.
            ArchiveStore store = new ArchiveStore(fileId, fileName, Path.Combine(options.Config.ArchiveBaseDirectory, FilesFolderName), fileSize, isReadOnly);

            if (createNew)
            {
                LoggerFactory.GetLogger("ArchiveActions").LogInfo(String.Format("Пытаемся создать новый архивный файл {0}", Path.Combine(store.DirectoryPath, store.Id.ToString("N"))));

                // The drive config check runs only when a notifier is set. A missing or unreadable
                // ArchiveLogicDrive.xml sets result false, as does an archive or drive id that
                // differs from the registered options. The header below is still built, but no
                // prefix or lock is written.
                if (notifier != null)
                {
                    string configPath = Path.Combine(options.Config.ArchiveBaseDirectory, "ArchiveLogicDrive.xml");
                    ArchiveLogicDriveConfig config = ArchiveLogicDriveConfig.Deserialize(configPath, configPath);
                    if (config == null)
                    {
                        LoggerFactory.GetLogger("ArchiveActions").LogInfo(String.Format("Не удалось создать новый архивный файл {0} - отсутствует или поврежден файл конфигурации логического диска.", Path.Combine(store.DirectoryPath, store.Id.ToString("N"))));
                        result = false;
                    }
                    else if (config.ArchiveId != options.Config.ArchiveId || config.ArchiveLogicDriveId != options.Config.ArchiveLogicDriveId)
                    {
                        LoggerFactory.GetLogger("ArchiveActions").LogInfo(String.Format("Не удалось создать новый архивный файл {0} - неверный файл конфигурации логического диска.", Path.Combine(store.DirectoryPath, store.Id.ToString("N"))));
                        result = false;
                    }
                }

                store.Header = new ArchiveFileHeader(fileId, options.Config.ArchiveLogicDriveId);
                store.Header.FilePosition = 1048576;
                // The header records the drive's current CurId as its DbId.
                store.Header.DbId = options.Config.CurId;

                // Because of the else-if, SetLocked runs only after WritePrefix has succeeded.
                // Once result is false, neither call runs.
                if (result && !store.WritePrefix())
                {
                    LoggerFactory.GetLogger("ArchiveActions").LogInfo(String.Format("Не удалось создать новый архивный файл {0} - ошибка при записи префикса.", Path.Combine(store.DirectoryPath, store.Id.ToString("N"))));
                    result = false;
                }
                else if (result && !store.SetLocked(true))
                {
                    LoggerFactory.GetLogger("ArchiveActions").LogInfo(String.Format("Не удалось создать новый архивный файл {0} - ошибка при записи вспомогательного файла.", Path.Combine(store.DirectoryPath, store.Id.ToString("N"))));
                    result = false;
                }

                if (result)
                {
                    LoggerFactory.GetLogger("ArchiveActions").LogInfo(String.Format("Удачно создали новый архивный файл {0}", Path.Combine(store.DirectoryPath, store.Id.ToString("N"))));
                }
            }
            else if (header == null)
            {
                // Existing file with no header supplied: the header is read and checked. A file
                // with no pending data is also locked; a lock failure fails the call.
                if (store.ValidateHeader())
                {
                    if (!store.HasPendingData())
                    {
                        if (!store.SetLocked(true))
                        {
                            result = false;
                        }
                    }
                }
                else
                {
                    result = false;
                }
                // The read handle opened for validation is closed whether or not the header proved
                // valid.
                store.TryCloseRead(true);
            }
            else
            {
                // A caller-supplied header is marked valid without reading the file.
                store.Header = header;
                store.IsHeaderValid = true;
            }

            if (result)
            {
                // The store is added under this manager's ArchiveKey, not under logicDriveId.
                // Failed files are not added.
                storageManager.AddFile(ArchiveKey, store);
            }
        }

        return result;
    }

    /// <summary>
    /// The file is found by id across all drives, but removed only from logicDriveId. A file id
    /// that is not found logs two errors and returns false.
    /// </summary>
    public bool DeleteArchiveFile(Guid fileId, Guid logicDriveId)
    {
        bool result = true;

        #region Удаление архивного файла
        bool removed = false;
        ArchiveFileBase file = storageManager.FindFileById(fileId);
        if (file == null)
        {
            removed = false;
        }
        else
        {
            storageManager.RemoveFile(logicDriveId, fileId);
            // Flush runs after the file has been removed from the storage manager.
            file.Flush();
            removed = true;
        }
        if (!removed)
        {
            LoggerFactory.LogError("Не удалось удалить архивный файл: " + fileId);
            result = false;
        }
        if (!removed)
        {
            LoggerFactory.LogError("Не удалось удалить таблицы, связанные с файлом из БД: " + fileId);
            result = false;
        }
        #endregion

        return result;
    }
    
    /// <summary>
    /// An empty ArchiveBaseDirectory skips all directory work, but the drive options are still
    /// added. A failure to create either directory returns false and adds nothing.
    /// </summary>
    public bool AddLogicDrive(ArchiveLogicDriveConfig config, long capacity, long reserve, bool clearFiles, bool isPrimary, bool withMedia)
    {
        try
        {
            if (!string.IsNullOrEmpty(config.ArchiveBaseDirectory) && !Directory.Exists(config.ArchiveBaseDirectory))
            {
                if (Directory.CreateDirectory(config.ArchiveBaseDirectory) == null)
                {
                    throw new Exception();
                }
            }
        }
        catch (Exception ex)
        {
            LoggerFactory.LogException(ex, "Ошибка при создании директории для хранения архивных файлов.");
            return false;
        }

        // With clearFiles, any existing files subfolder is deleted with its contents. An error
        // there is logged but does not stop the method, and the folder is created again below.
        if (clearFiles)
        {
            try
            {
                if (!string.IsNullOrEmpty(config.ArchiveBaseDirectory) && Directory.Exists(Path.Combine(config.ArchiveBaseDirectory, FilesFolderName)))
                {
                    DirectoryHelper.TryDeleteDirectoryWithFiles(Path.Combine(config.ArchiveBaseDirectory, FilesFolderName));
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.LogException(ex, "Ошибка при удалении директории для хранения архивных файлов (удаление перед началом записи в данную директорию).");
            }
        }

        try
        {
            if (!string.IsNullOrEmpty(config.ArchiveBaseDirectory) && !Directory.Exists(Path.Combine(config.ArchiveBaseDirectory, FilesFolderName)))
            {
                if (Directory.CreateDirectory(Path.Combine(config.ArchiveBaseDirectory, FilesFolderName)) == null)
                {
                    throw new Exception();
                }
            }
        }
        catch (Exception ex)
        {
            LoggerFactory.LogException(ex, "Ошибка при создании директории для хранения архивных файлов.");
            return false;
        }

        // withMedia selects VideoAndMedia, otherwise Video. Drive options are added only after the
        // directories exist.
        ArchiveFileOptions options = new ArchiveFileOptions(config, capacity, reserve, isPrimary, withMedia ? ArchiveTypes.VideoAndMedia : ArchiveTypes.Video);
        storageManager.AddLogicDriveEntry(options);

        return true;
    }


    
}
