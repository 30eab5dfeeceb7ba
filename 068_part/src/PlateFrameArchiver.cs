using Gardalor;
using Gardalor.Archiving;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using PlateRecognition.Common;
using CommonTools.DataQueue;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Database;
using PlateRecognition.Common.Database;
using PlateRecognition.Common.Export;
using Gardalor.RealTimeFrameProviding;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.Drawing;

internal class PlateFrameArchiver
{
    /// <summary>
    /// Set by Stop and read by both worker threads without a lock or volatile, so a loop may need
    /// another pass before it sees the change.
    /// </summary>
    private bool _stopRequested = false;//остановить сохранение данных

    private const string PlateInfoFileName = "PlateInfo.csv";
    private readonly string _rootFolder;//абсолютный путь к папке, выбранной пользователем для автосохранения
    private readonly int _maxFolderSizeMb;//заданный пользователем максимальный размер в мегабайтах папки для  автосохранения
    private Guid _cameraId;//Идентификатор камеры

    private readonly Thread //в первом потоке сохраняются кадры и номера помещаются в кеш, во втором этот кеш очищается и записывется на диск
            _frameThread,
        _csvThread;
    private string _currentCsvPath;//путь к текущему CSV файлу с номерами
    private DateTime _currentHourTime;//время первого события за текущий час

    private string _currentHourFolder;

    public IArchiveEventsReader ArchiveEventsReader
    {
        get
        {
            return PlateRecognitionCommon.ArchiveEventsReader;
        }
    }
    private readonly object _cacheLock = new object();
    /// <summary>
    /// Maps a CSV path to rows not yet written. Access is guarded by _cacheLock, because the frame
    /// thread adds rows while the CSV thread flushes them.
    /// </summary>
    private readonly Dictionary<string, List<AutoVPRSExportResult>> _pendingRows = new Dictionary<string, List<AutoVPRSExportResult>>();

    private readonly DataQueue<PlateRecognizedEvent> _frameQueue =//очередь на сохранение
        new DataQueue<PlateRecognizedEvent>(25, false, false);

    public PlateFrameArchiver(Guid cameraId,
        string rootFolder, int maxFolderSizeMb)
    {
        this._cameraId = cameraId;
        this._maxFolderSizeMb = maxFolderSizeMb;
        this._rootFolder = rootFolder;

        //поток сохраняет кадр
        this._frameThread = new Thread(this.FrameSaveLoop, 100 * 1024)
        {
            IsBackground = true,
            Name = "SavePlateFrame",
            Priority = Gardalor.SDKCommon.DefaultPluginThreadPriority
        };
        this._frameThread.Start();

        this._csvThread = new Thread(this.CsvWriteLoop, 100 * 1024)
        {
            IsBackground = true,
            Name = "SavePlateScv",
            Priority = Gardalor.SDKCommon.DefaultPluginThreadPriority
        };
        this._csvThread.Start();
    }

    /// <summary>
    /// Вырубить потоки
    /// </summary>
    public void Stop()
    {
        this._stopRequested = true;
        // Each thread gets up to 10 s to finish. Both are background threads, so they cannot keep
        // the process alive after that.
        this._frameThread.Join(10 * 1000);
        this._csvThread.Join(10 * 1000);
    }

    /// <summary>
    /// пихнуть номер в очередь на запись
    /// </summary>
    /// <param name="data"></param>
    public void EnqueueFrame(PlateRecognizedEvent data)
    {
        this._frameQueue.Enqueue(data);
    }

    /// <summary>
    /// Запись номера на диск
    /// </summary>
    private void CsvWriteLoop()
    {
        while (this._stopRequested == false)
        {
            try
            {
                this.FlushCsvCache();
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "Не удалось записать данные из автосохранения на диск ");
            }
            // Cached rows are written at most every 10 seconds. Rows still cached when Stop is
            // called are written by a final flush after the loop ends.
            Thread.Sleep(10 * 1000);
        }
        try
        {
            this.FlushCsvCache();
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, "Не удалось записать данные из автосохранения на диск ");
        }
    }

    /// <summary>
    /// поток сохраняет кадр на диск
    /// </summary>
    private void FrameSaveLoop()
    {
        while (this._stopRequested == false)
        {
            try
            {
                // Count is checked first so that Dequeue is only called when an item is available.
                // Each pass saves at most one frame and then sleeps 20 ms.
                if (this._frameQueue.Count > 0)
                {
                    var p = this._frameQueue.Dequeue();
                    this.SaveFrame(p);
                }
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "Не удалось добавить кадр в очередь на автосохранение");
            }
            Thread.Sleep(20);
        }
    }

    /// <summary>
    /// Обновляет пути к текущему дню и часу
    /// </summary>
    private void UpdateCurrentPaths()
    {
        // Both the day folder and the hour folder come from the time of saving, not from the event
        // time, so a frame saved after the hour boundary goes into the new hour's folder.
        _currentHourTime = DateTime.Now;
        string dayFolder = Path.Combine(_rootFolder, _cameraId.ToString(), 
            _currentHourTime.ToLocalTime().ToString("dd_MM_yyyy"));//абсолютный путь к папке сегодняшнего дня
        this._currentHourFolder = Path.Combine(dayFolder, 
            _currentHourTime.ToLocalTime().ToString("dd_MM_yyyy_HH"));//абсолютный путь к папке текущего часа
        this._currentCsvPath = Path.Combine(_currentHourFolder, PlateInfoFileName);//абсолютный путь к Файлу с номерами за этот час

        if (Directory.Exists(dayFolder) == false)
        {
            Directory.CreateDirectory(dayFolder);
        }

        if (Directory.Exists(this._currentHourFolder) == false)
        {
            Directory.CreateDirectory(this._currentHourFolder);
        }
    }

    /// <summary>
    /// осуществляет выгрузку данных на диск
    /// </summary>
    /// <param name="data"></param>
    private void SaveFrame(PlateRecognizedEvent data)
    {
        int width = 0, height = 0, canvasWidth = 0, actualImageWidth = 0;
        byte[] frameData = null;
        DateTime? nextFrameTime = null;
        MemoryStream ms = null;
        System.Drawing.Image img = null;
        try
        {
            this.UpdateCurrentPaths();//обновим пути сегодняшнего дня и текущего часа
            // Cleanup runs before every frame. If the limits still cannot be met, the frame is
            // dropped and no CSV row is written for it.
            bool spaceFreed = this.FreeSpaceIfNeeded();//зачищаем диск если надо
            if (!spaceFreed)
            {//не удалось освободить место
                PlateRecognitionCommon.Logger.LogDebug("Размер папки для автосохранения перешел максимальную границу либо кончилось место на диске. Не удалось зачистить самые старые данные. Не удалось сохранить новый кадр");
                return;
            }
            // Paths are computed again because the cleanup may have deleted the day or hour folder
            // that the first call had just created.
            this.UpdateCurrentPaths();//обновим пути сегодняшнего дня и текущего часа на случай если папки после зачистки не были созданы

            // Looks up the archived frame nearest to the event time, not the live frame, so the
            // saved image matches the moment the plate was recognized. Width, height, stride and
            // pixel data come back through the ref arguments.
            this.ArchiveEventsReader.FindVideoFrameNearest(_cameraId, data.EventTime,
                ref width, ref height, ref canvasWidth, ref actualImageWidth, ref frameData, ref nextFrameTime,
                default(FrameSearchDirection));//поиск кадра
            //сохранение кадра
            WriteableBitmap writeableBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr24, null);
            // canvasWidth is passed as the stride, so frameData must hold at least canvasWidth *
            // height bytes of Bgr24 pixels. A smaller buffer makes WritePixels throw, and the
            // frame is then only logged.
            writeableBitmap.WritePixels(new Int32Rect(0, 0, width, height), frameData, canvasWidth, 0);
            //выполняем обрезку
            CroppedBitmap croppedBitmap =
                new CroppedBitmap(writeableBitmap, new Int32Rect(0, 0, width, height));
            ms = new MemoryStream();
            JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
            jpegEncoder.Frames.Add(BitmapFrame.Create(croppedBitmap));//add the Bitmap to the Encoder
            jpegEncoder.QualityLevel = 75;//set the quality level
            jpegEncoder.Save(ms);//save the JPEG bitmap
            // The JPEG is encoded through WPF and then saved through System.Drawing. Image.Save
            // picks the format from the file name's extension, which here is always .jpg.
            img = System.Drawing.Image.FromStream(ms);
            // '*' is not allowed in Windows file names, so it is replaced with '-' before the
            // plate text is used in a file name.
            string PlateMumberreplace = data.PlateText.Replace("*", "-");
            string PlateMumber = PlateMumberreplace + ".jpg";
            // The file name starts with the event time down to milliseconds. Two events with the
            // same plate in the same millisecond would get the same name.
            img.Save(Path.Combine(_currentHourFolder, data.EventTime.ToLocalTime().ToString("dd_MM_yyyy HH.mm.ss.fff") + " " + PlateMumber));
            // The row is keyed by the hour CSV that was current when the frame was saved, so late
            // flushes still go to that hour's file.
            this.CacheCsvRow(data, this._currentCsvPath);//сохраняем строку в кеш, который после записывется в файл
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogError("Не удалось автоматически выгрузить картинку  \n" + ex);
        }
        finally
        {
            if (img != null)
            {
                img.Dispose();
            }
            if (ms != null)
            {
                ms.Dispose();
            }
        }
    }
    /// <summary>
    /// Записывает строки из кеша на диск
    /// </summary>
    private void FlushCsvCache()
    {
        lock (this._cacheLock)
        {
            var keysToRemove = new List<string>();//список заполнится ключами которые надо удалить в основном списке списков
            foreach (var pair in this._pendingRows)
            {
                // The second argument, and the one passed to ExportCsvToFile, appear to set append
                // behaviour, so each flush adds rows to the existing hour file.
                var exporter = new AutoVPRSExportCsvAndXls<AutoVPRSExportResult>(pair.Value, true);

                // Strips the file name to get the hour folder. If cleanup has already deleted that
                // folder, the rows are dropped from the cache.
                if (Directory.Exists(pair.Key.Replace(PlateInfoFileName, "")))
                {
                    // Rows are removed only after a successful export. A failed export keeps them
                    // for the next 10-second cycle.
                    if (exporter.ExportCsvToFile(pair.Key, true))
                    {//успешно выгрузилось, чистим этот ключ
                        keysToRemove.Add(pair.Key);
                    }
                }
                else
                {
                    PlateRecognitionCommon.Logger.LogDebug("Не существует папки для автосохранения номеров");
                    keysToRemove.Add(pair.Key);
                }
            }
            foreach (var key in keysToRemove)
            {
                this._pendingRows.Remove(key);
            }
        }
    }

    /// <summary>
    /// проверяет диск на свободное открытое место
    /// </summary>
    /// <returns>True-свободное место есть</returns>
    private bool HasFreeDiskSpace()
    {
        DirectoryInfo d = new DirectoryInfo(_rootFolder);
        DriveInfo drive = new System.IO.DriveInfo(d.Root.Name);
        // Free space is measured in whole MB, so the disk counts as full once 2000 MB or less is
        // available to the user.
        if (drive.AvailableFreeSpace / 1024 / 1024 > 2000)//проверяем на доступное пользовательское место на диске в Мегабайтах
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Возвращает размер директории с учетом вложенных папок и файлов
    /// </summary>
    /// <param name="directoryinfo"></param>
    /// <returns></returns>
    private float RecursiveSize(DirectoryInfo directoryinfo)
    {
        // The size is summed as a float, so very large folders lose precision, but the result is
        // only compared against a limit in MB.
        float b = 0;
        foreach (FileInfo file in directoryinfo.GetFiles())
        {
            b += file.Length;
        }
        foreach (DirectoryInfo di in directoryinfo.GetDirectories())
            b += RecursiveSize(di);
        return b;
    }

    /// <summary>
    /// проверяет лимиты по размеру папки на диске
    /// </summary>
    /// <returns>True-лимит достигнут или превышен</returns>
    private bool IsFolderLimitExceeded(int b)
    {
        DirectoryInfo d = new DirectoryInfo(Path.Combine(_rootFolder,this._cameraId.ToString()));

        // Example: 5 368 709 120 bytes / 1024 / 1024 = 5120 MB. Only this camera's subfolder is
        // counted, not the whole root folder.
        float pb = RecursiveSize(d) / 1024 / 1024;
        if (pb >= b)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Удаляет самые старые данные от текущей даты
    /// </summary>
    private void DeleteOldestHourFolder(DirectoryInfo directoryInfo_tmp)
    {
        DateTime datetime = DateTime.MaxValue;
        DirectoryInfo oldestFolder = null;//самая старая папка почасовых данных
        //Ищем папку с самым маленьким временем
        foreach (var folder in directoryInfo_tmp.GetDirectories())
        {
            DateTime datetimeTmp;
            // Only folders named like "25_12_2023_14" count. The CSV file and any other entries
            // are ignored.
            if (DateTime.TryParseExact(folder.Name,
                "dd'_'MM'_'yyyy_HH", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out datetimeTmp))
            {//нашли подходящую паку с номерами за час
                if (datetimeTmp < datetime)
                {//нашли папку с данными самого раннего времени
                    datetime = datetimeTmp;
                    oldestFolder = folder;
                }
            }
        }

        // If no hour folder parses, nothing is deleted. The caller then sees that no subfolder
        // was removed and deletes the day folder itself.
        if (datetime != DateTime.MaxValue && oldestFolder != null)
        {//папка нашлась, зачищаем
            oldestFolder.Delete(true);
            PlateRecognitionCommon.Logger.LogDebug("Удалены данные из папки: " + oldestFolder.FullName);
        }
    }

    private void DeleteOldestDayData(DirectoryInfo directoryInfo_tmp)
    {
        DateTime datetime = DateTime.MaxValue;
        DirectoryInfo oldestFolder = null;//самая старая папка суточных данных
        //Ищем папку с самым маленьким временем
        foreach (var folder in directoryInfo_tmp.GetDirectories())
        {
            DateTime datetimeTmp;
            // Day folders are parsed as dates, so the oldest one is picked by the real date rather
            // than by its name, whose dd_MM_yyyy order would sort wrongly.
            if (DateTime.TryParseExact(folder.Name,
                "dd'_'MM'_'yyyy", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out datetimeTmp))
            {//нашли подходящую папку
                if (datetimeTmp < datetime)
                {//нашли папку с данными самого раннего времени
                    datetime = datetimeTmp;
                    oldestFolder = folder;
                }
            }
        }

        // No parsable day folder means nothing can be freed here. The caller then sees that no
        // subfolder of d was removed and stops.
        if (datetime == DateTime.MaxValue || oldestFolder == null)
        {
            return;
        }

        bool done = false;
        // Hour folders are removed one at a time, oldest first, until both limits are met again.
        // The day folder itself is removed only once it has no hour folders left.
        while (done == false)
        {//до тех пор пока не будет найдено место или папка не опустеет
            if (oldestFolder.GetDirectories().Length != 0)
            {//в подпапках есть еще данные
                int countBefore = oldestFolder.GetDirectories().Length;
                this.DeleteOldestHourFolder(oldestFolder);
                if (oldestFolder.GetDirectories().Length == countBefore)
                {
                    oldestFolder.Delete(true);
                    PlateRecognitionCommon.Logger.LogDebug("Удалены данные из папки: " + oldestFolder.FullName);
                    done = true;
                }
                else if (IsFolderLimitExceeded(_maxFolderSizeMb) == false &&
                    HasFreeDiskSpace())
                {//получилось однако место найти
                    done = true;
                }
            }
            else
            {//в подпапках все чисто удаляем эту папку
                oldestFolder.Delete(true);
                PlateRecognitionCommon.Logger.LogDebug("Удалены данные из папки: " + oldestFolder.FullName);
                done = true;
            }
        }
    }

    /// <summary>
    /// Зачищает старые данные за сутки, если они есть
    /// </summary>
    private bool FreeSpaceIfNeeded()
    {
        if ((IsFolderLimitExceeded(_maxFolderSizeMb) == false) && //заполнение папки не перешло за грани лимита
            HasFreeDiskSpace())//есть свободное место на диске
        {
            return true;
        }
        DirectoryInfo d = new DirectoryInfo(Path.Combine(_rootFolder, this._cameraId.ToString()));


        //нет нужно зачистить пару часовых файлов
        bool done = false;
        // Whole days are cleared one after another, oldest first. The method returns false only
        // after every deletable subfolder is gone and the limits are still not met, for example
        // when the disk is filled by other data.
        while (done == false)
        {//до тех пор пока не будет найдено место или папка не опустеет
            if (d.GetDirectories().Length != 0)
            {//в подпапках есть еще данные суточные данные
                int countBefore = d.GetDirectories().Length;
                this.DeleteOldestDayData(d);
                if (IsFolderLimitExceeded(_maxFolderSizeMb) == false &&
                    HasFreeDiskSpace())
                {//получилось однако место найти
                    return true;
                }
                if (d.GetDirectories().Length == countBefore)
                {
                    done = true;
                }
            }
            else
            {//в подпапках все чисто
                if (IsFolderLimitExceeded(_maxFolderSizeMb) == false &&
                    HasFreeDiskSpace())
                {
                    return true;
                }
                done = true;
            }
        }

        return false;
    }

    /// <summary>
    /// Сохраняет строку в кеш, который после записывется в файл
    /// </summary>
    /// <param name="data"></param>
    private void CacheCsvRow(PlateRecognizedEvent data, string csvPath)
    {
        AutoVPRSPlugin.Database.DbFilter filter = new AutoVPRSPlugin.Database.DbFilter
        {
            PlateString = data.PlateText
        };
        string Groups = "";
        if (PlateRecognitionCommon.HostToolSet != null)
        {
            // A filter on the plate reloads the car list from the database, but the car's plate
            // string is then compared with the exact text, so only an identical plate contributes
            // groups.
            DbClient.CarsReInitialize(filter, 0, 0);
            DbClient.GroupsReInitialize();
            foreach (AutoVPRSPlugin.Database.DbCar car in DbClient.GetCars())
            {
                if (car.SourcePlateString == data.PlateText)
                {
                    foreach (DBGroup group in car.GetGroups())
                    {
                        // Group names are joined with spaces and keep a trailing space. Without a
                        // host tool set, the Groups field stays empty.
                        Groups += group.Name + " ";
                    }
                }
            }
        }
        var row = new AutoVPRSPlugin.AutoVPRSExportResult
        {
            TimeUtc = data.EventTime.ToLocalTime(),
            PlateText = data.PlateText,
            Groups = Groups
        };
        lock (this._cacheLock)
        {
            if (this._pendingRows.ContainsKey(csvPath))
            {
                this._pendingRows[csvPath].Add(row);
            }
            else
            {
                this._pendingRows.Add(csvPath,
                    new List<AutoVPRSPlugin.AutoVPRSExportResult>() { row });
            }
        }
    }
}
