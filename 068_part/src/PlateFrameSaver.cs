/*
 * Saves a JPEG of the video frame nearest each recognized plate event into hourly folders and
 * collects CSV rows for them. EnqueueFrame only queues the event. One background thread dequeues
 * events, frees disk space by deleting the oldest day and hour folders, fetches and encodes the
 * frame, then adds a row to a dictionary keyed by CSV path. A second thread writes that dictionary
 * to CSV files every 10 seconds. The dictionary is shared between the threads under _locker. Stop
 * sets _wasClosed, which both loops check between sleeps.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using AutoVPRSPlugin;
using CommonTools.DataQueue;
using PlateRecognition.Common;
using PlateRecognition.Export;
using Image = System.Drawing.Image;

class PlateFrameSaver
{
    readonly object _locker = new object();
    /// <summary>
    /// Maps each hour folder's CSV path to rows not yet written. An entry is removed only after its
    /// export succeeds, so failed rows are retried on the next pass.
    /// </summary>
    readonly Dictionary<string, List<AutoVPRSExportResult>> _avprsExportResult = new Dictionary<string, List<AutoVPRSExportResult>>();

    private const string FileNameExportCsv = "PlateInfo.csv";
    readonly string _pathExportFolder;
    readonly int _maxSizeAutoExportDataMByte;
    readonly DataQueue<PlateRecognizedEvent> _queue = new DataQueue<PlateRecognizedEvent>(25, false, false);

    readonly ICarDataGateway _listOfCars;
    readonly IArchiveEventsReader _ipServer;
    readonly Guid _idPlugin;
    /// <summary>
    /// Written by Stop and read by both worker threads as their loop condition.
    /// </summary>
    bool _wasClosed;
    readonly string _nameFolderPlugin;
    readonly Thread _tsaveFrames;
    readonly Thread _tsaveStatistics;
    /// <summary>
    /// This field, _currentExportTime and _pathFolderHour are set by InitPaths and used only on the
    /// SaveFrames thread.
    /// </summary>
    private string _pathWithCsv;
    private DateTime _currentExportTime;
    private string _pathFolderHour;

    public PlateFrameSaver(string pathExportFolderPlugins, string pathExportFolder, int maxSizeAutoExportDataMByte, ICarDataGateway listOfCars, IArchiveEventsReader ipServer, Guid idPlugin)
    {
        _nameFolderPlugin = PathFactory.WithoutInvalidPath(pathExportFolderPlugins);
        _maxSizeAutoExportDataMByte = maxSizeAutoExportDataMByte;
        _listOfCars = listOfCars;
        _ipServer = ipServer;
        _idPlugin = idPlugin;
        _pathExportFolder = pathExportFolder;

        _tsaveFrames = new Thread(SaveFrames) { IsBackground = true, Name = "SavePlateFrame", Priority = SDKCommon.DefaultPluginThreadPriority };
        _tsaveFrames.Start();

        _tsaveStatistics = new Thread(SaveStatistics) { IsBackground = true, Name = "SavePlateScv", Priority = SDKCommon.DefaultPluginThreadPriority };
        _tsaveStatistics.Start();
    }

    public void Stop()
    {
        _wasClosed = true;
        // Each thread notices the flag only after its current sleep, which can last up to 10
        // seconds for the statistics loop. Each join therefore waits at most 10 seconds, and
        // because both threads are background threads they will not keep the process alive.
        _tsaveFrames.Join(10 * 1000);
        _tsaveStatistics.Join(10 * 1000);
    }

    public void EnqueueFrame(PlateRecognizedEvent evnt)
    {
        _queue.Enqueue(evnt);
    }

    private void SaveStatistics()
    {
        while (!_wasClosed)
        {
            try
            {
                ExportToFile();
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, "Не удалось записать данные из автосохранения на диск ");
            }
            Thread.Sleep(10 * 1000);//10 sec
        }
    }

    private void SaveFrames()
    {
        while (!_wasClosed)
        {
            try
            {
                // Handles at most one event per 20 ms pass, so a burst of events drains over
                // several passes.
                if (_queue.Count > 0)
                {
                    var frame = _queue.Dequeue();
                    SaveFrame(frame);
                }
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, "Не удалось добавить кадр в очередь на автосохранение");
            }
            Thread.Sleep(20);//20 mls
        }
    }

    /// <summary>
    /// Builds the paths &lt;export folder&gt;\&lt;plugin
    /// folder&gt;\dd_MM_yyyy\dd_MM_yyyy_HH\PlateInfo.csv from the current local time, creating the
    /// day and hour folders if they are missing.
    /// </summary>
    private void InitPaths()
    {
        _currentExportTime = DateTime.Now;
        var pathWithDate = Path.Combine(_pathExportFolder, _nameFolderPlugin, _currentExportTime.ToLocalTime().ToString("dd_MM_yyyy"));
        _pathFolderHour = Path.Combine(pathWithDate, _currentExportTime.ToLocalTime().ToString("dd_MM_yyyy_HH"));
        _pathWithCsv = Path.Combine(_pathFolderHour, FileNameExportCsv);

        if (!Directory.Exists(pathWithDate))
            Directory.CreateDirectory(pathWithDate);
        if (!Directory.Exists(_pathFolderHour))
            Directory.CreateDirectory(_pathFolderHour);
    }

    private void SaveFrame(PlateRecognizedEvent recognizedEvent)
    {
        try
        {
            InitPaths();

            if (!IsEnOutOfMemory())
            {
                PlateRecognitionCommon.Logger.LogDebug("Размер папки для автосохранения перешел максимальную границу либо кончилось место на диске. Не удалось зачистить самые старые данные. Не удалось сохранить новый кадр");
                return;
            }

            // The cleanup above may have deleted the current hour folder, so the paths are rebuilt
            // and the folders recreated before the frame is written there.
            InitPaths();

            int width;
            int height;
            int stride;
            int stream;
            byte[] data;
            DateTime? finishTimeUtc;
            // The nearest frame is read as raw pixel data with its stride; WritePixels below
            // treats it as 24-bit BGR.
            _ipServer.FindVideoFrameNearest(_idPlugin, recognizedEvent.EventTime, out width, out height, out stride, out stream, out data, out finishTimeUtc, default(FrameSearchDirection)); //запрос на получение изображения из сервера.

            var videoView = new System.Windows.Media.Imaging.WriteableBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr24, null);//создание изображения для кадра
            videoView.WritePixels(new System.Windows.Int32Rect(0, 0, width, height), data, stride, 0);
            //---------сначала нужно закодировать кадр:

            var view = new System.Windows.Media.Imaging.CroppedBitmap(videoView, new System.Windows.Int32Rect(0, 0, width, height));

            MemoryStream image = new MemoryStream();
            var encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(view));
            encoder.QualityLevel = 75;

            encoder.Save(image);

            // The JPEG stream is reloaded as a System.Drawing image so it can be saved to a file
            // path.
            System.Drawing.Image img = System.Drawing.Image.FromStream(image);


            // '*' is replaced with '-' in the plate text before it becomes part of the file name.
            // For example, plate "A*12" is saved as "<dd_MM_yyyy HH.mm.ss.fff> A-12.jpg" in the
            // hour folder.
            string nameImage = recognizedEvent.PlateText.Replace("*", "-") + ".jpg";
            img.Save(Path.Combine(_pathFolderHour, recognizedEvent.EventTime.ToLocalTime().ToString("dd_MM_yyyy HH.mm.ss.fff") + " " + nameImage));

            // The CSV row is only queued here; SaveStatistics writes it later.
            AddDataToExportcsv(recognizedEvent, _pathWithCsv);
        }
        catch (Exception e)
        {
            PlateRecognitionCommon.Logger.LogError("Не удалось автоматически выгрузить картинку  \n" + e);
        }
    }

    private void ExportToFile()
    {
        lock (_locker)
        {
            var pathsValue = new List<string>();
            foreach (var item in _avprsExportResult)
            {
                var exportCsvAndXls = new AutoVPRSExportCsvAndXls<AutoVPRSExportResult>(item.Value, true, false);
                //Может случиться, что папку почистили и мы попытаемся сделать экспорт в пустую папку
                if (Directory.Exists(item.Key.Replace(FileNameExportCsv, "")))
                {
                    if (exportCsvAndXls.ExportCsvToFile(item.Key, true))
                    {
                        pathsValue.Add(item.Key);
                    }
                }
                else
                {
                    PlateRecognitionCommon.Logger.LogDebug("Не существует папки для автосохранения номеров");
                }
            }

            foreach (var path in pathsValue)
            {
                _avprsExportResult.Remove(path);
            }
        }
    }

    private bool IsEnsDrive()
    {
        DirectoryInfo directoryInfo = new DirectoryInfo(_pathExportFolder);
        DriveInfo driveInfo = new DriveInfo(directoryInfo.Root.Name);

        // Integer division truncates to whole megabytes, so 2000.9 MB free counts as 2000 and
        // fails the check; more than 2000 MB must be free.
        if (driveInfo.AvailableFreeSpace / 1024 / 1024 > 2000)
        {
            return true;
        }

        return false;
    }
    /// <summary>
    /// Sums file lengths in bytes recursively over all subfolders and returns the total as a float.
    /// </summary>
    private float GetFileSize(DirectoryInfo dir)
    {
        float sizeFile = 0f;

        foreach (var file in dir.GetFiles())
        {
            sizeFile += file.Length;
        }

        foreach (var dr in dir.GetDirectories())
        {
            sizeFile += GetFileSize(dr);
        }

        return sizeFile;
    }
    private bool PathPluginIsOutOfMemory(int maxSizeAutoExportDataMByte)
    {
        DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(_pathExportFolder, _nameFolderPlugin));

        var tempSize = GetFileSize(directoryInfo) / 1024 / 1024;
        // For example, 1,572,864,000 bytes is 1500 MB, which counts as full when the limit is
        // 1500.
        if (tempSize >= maxSizeAutoExportDataMByte)
        {
            return true;
        }

        return false;
    }

    private void FindAndRemoveFolderHours(DirectoryInfo di)
    {
        var tempTime = DateTime.MaxValue;
        DirectoryInfo dirToDelete = null;

        foreach (var item in di.GetDirectories())
        {
            DateTime timeFolder;
            // Only subfolders whose names parse as an hour stamp are considered; the one with the
            // earliest time is deleted with everything inside it.
            if (DateTime.TryParseExact(item.Name, "dd'_'MM'_'yyyy_HH", CultureInfo.InvariantCulture, DateTimeStyles.None, out timeFolder))
            {
                if (timeFolder < tempTime)
                {
                    tempTime = timeFolder;
                    dirToDelete = item;
                }
            }
        }

        if (tempTime != DateTime.MaxValue && dirToDelete != null)
        {
            dirToDelete.Delete(true);
            PlateRecognitionCommon.Logger.LogDebug("Удалены данные из папки: " + dirToDelete.FullName);
        }
    }

    private void FindAndRemoveFolderDays(DirectoryInfo dayDir)
    {
        var tempTime = DateTime.MaxValue;
        DirectoryInfo dirDayToDelete = null;


        foreach (var item in dayDir.GetDirectories())
        {
            DateTime timeDayDirectory;
            if (DateTime.TryParseExact(item.Name, "dd'_'MM'_'yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out timeDayDirectory))
            {
                if (timeDayDirectory < tempTime)
                {
                    tempTime = timeDayDirectory;
                    dirDayToDelete = item;
                }
            }
        }

        if (tempTime == DateTime.MaxValue || dirDayToDelete == null)
        {
            return;
        }

        // Deletes the oldest hour folders one at a time until the plugin folder is under the limit
        // and the drive has enough free space. When the day folder has no subfolders left, the day
        // folder itself is deleted.
        bool isClearedFolders = false;
        while (!isClearedFolders)
        {
            if (dirDayToDelete.GetDirectories().Length != 0)
            {
                FindAndRemoveFolderHours(dirDayToDelete);

                if (!PathPluginIsOutOfMemory(_maxSizeAutoExportDataMByte) && IsEnsDrive())
                {
                    isClearedFolders = true;
                }
            }
            else
            {
                dirDayToDelete.Delete(true);
                PlateRecognitionCommon.Logger.LogDebug("Удалены данные из папки: " + dirDayToDelete.FullName);
                isClearedFolders = true;
            }
        }
    }

    /// <summary>
    /// Returns true when the plugin folder is under its size limit and the drive has more than 2000
    /// MB free. Otherwise it deletes data from the oldest day folder, one day at a time, and
    /// re-checks after each. It returns false once no subfolders remain and the limits are still
    /// not met.
    /// </summary>
    private bool IsEnOutOfMemory()
    {
        if (!PathPluginIsOutOfMemory(_maxSizeAutoExportDataMByte) && IsEnsDrive())
        {
            return true;
        }

        var di = new DirectoryInfo(Path.Combine(_pathExportFolder, _nameFolderPlugin));
        bool isDriveNowOutOfMemory = false;
        while (!isDriveNowOutOfMemory)
        {
            if (di.GetDirectories().Length != 0)
            {
                FindAndRemoveFolderDays(di);

                if (!PathPluginIsOutOfMemory(_maxSizeAutoExportDataMByte) && IsEnsDrive())
                {
                    return true;
                }
            }
            else
            {
                if (!PathPluginIsOutOfMemory(_maxSizeAutoExportDataMByte) && IsEnsDrive())
                {
                    return true;
                }

                isDriveNowOutOfMemory = true;
            }
        }

        return false;
    }

    private void AddDataToExportcsv(PlateRecognizedEvent e, string pathExportWithCsv)
    {
        string groups = string.Empty;
        if (_listOfCars != null)
        {
            // Records must match the plate text case-insensitively and also pass carRecord.Like.
            // Each matching group name is followed by a space in the resulting string.
            foreach (var carRecord in _listOfCars.GetRecords().Where(x => String.Equals(x.LicensePlateNumber, e.PlateText, StringComparison.InvariantCultureIgnoreCase)).ToList())
            {
                if (carRecord.Like(e.PlateText))
                {
                    foreach (var group in carRecord.Groups)
                    {
                        groups += (group.Name + " ");
                    }
                }
            }
        }

        var export = new AutoVPRSExportResult
        {
            TimeUtc = e.EventTime.ToLocalTime(),
            PlateText = e.PlateText,
            Groups = groups
        };
        // Takes the same lock as ExportToFile, so a row is never added while the export pass reads
        // or prunes the dictionary.
        lock (_locker)
        {
            if (_avprsExportResult.ContainsKey(pathExportWithCsv))
            {
                _avprsExportResult[pathExportWithCsv].Add(export);
            }
            else
            {
                _avprsExportResult.Add(pathExportWithCsv, new List<AutoVPRSExportResult> { export });
            }
        }
    }
}
