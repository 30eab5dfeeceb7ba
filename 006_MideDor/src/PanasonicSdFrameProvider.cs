/*
 * Plays back recorded MP4 video from a Panasonic camera's SD card by fetching the files over FTP
 * and decoding them through a native player. OpenSource lists the card's video folders, sets
 * folder and file cursors relative to the requested start time, and starts a worker thread running
 * FindFilesWorker. The worker downloads files one by one, reads each file's start, end and
 * per-frame offsets, and puts it into a bounded queue. ReadFrames dequeues each file, plays it
 * through the native source while pumping its thread's message queue, and then deletes it.
 * OnBitmapReady scales and pushes decoded bitmaps, and OnFrameArrived stamps frames from the
 * file's offsets; the _isStopped flag and FrameAvailableSignal coordinate the two threads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Basic.Queues;
using Basic.Utils.Network;
using MideDor.DevCon.Panasonic.Models.SD;

public class PanasonicSdFrameProvider : FrameProviderBase
{
    private const int AVVIDEOCODECID_H264 = 4;
    /// <summary>
    /// Разрешение потока, если коррекция выкл. и стабилизация выкл
    /// </summary>
    private const int WidthSDVideo0 = 1280;
    private const int HeightSDVideo0 = 960;
    /// <summary>
    /// Разрешение потока, если коррекция вкл. или стабилизация вкл.
    /// </summary>
    private const int WidthSDVideo1 = 640;
    private const int HeightSDVideo1 = 480;

    /// <summary>
    /// Supplies StartTime, which picks the first folder and file and decides which earlier files
    /// and frames are dropped.
    /// </summary>
    private readonly ArchiveSubStreamParameters _archiveSubParams;
    private FtpStorageClient _ftpClient;
    /// <summary>
    /// MP4 root on the card in the form "drive:/folder", built in OpenSource; folder and file names
    /// are appended to it for listing and download.
    /// </summary>
    private string _ftpMP4Folder;
    /// <summary>
    /// Номер обрабатываемого кадра из видео файла
    /// </summary>
    private int _currentFrame;
    /// <summary>
    /// Описание видео файла, который обрабатывается на данный момент
    /// </summary>
    private PendingVideoChunk _currentFtpVideoSegment;
    /// <summary>
    /// Поток загрузки MP4 ftp-файлов из указанного диапазона времени
    /// </summary>
    private ThreadHelper _localFileParserTask;
    /// <summary>
    /// Массив папок, которые есть на камере
    /// </summary>
    private IEnumerable<Tuple<string, DateTime>> _videoFolders;
    /// <summary>
    /// Files of _currentVideoFolder as (name, time) pairs; replaced each time the worker moves to
    /// another folder.
    /// </summary>
    private IEnumerable<Tuple<string, DateTime>> _mp4_files;
    /// <summary>
    /// Folder cursor; the next folder is found by comparing entries of _videoFolders against this
    /// exact instance.
    /// </summary>
    private Tuple<string, DateTime> _currentVideoFolder;
    /// <summary>
    /// File cursor inside _mp4_files; null tells the worker to move on to the next folder.
    /// </summary>
    private Tuple<string, DateTime> _currentMp4File;
    /// <summary>
    /// Кадр-каркас, который мы поставляем в интерфейс
    /// </summary>
    private VideoFrameSource _rawVideoFrame;
    /// <summary>
    /// Сурс для получения кадров из MP4
    /// </summary>
    private IntPtr _source;

    /// <summary>
    /// Created in the constructor for the output size chosen there and applied to every decoded
    /// bitmap.
    /// </summary>
    private readonly FrameScaler _frameScaler;
    private readonly CorrectDistortionMode _correctDistortionMode;
    private readonly StabilizationMode _videoStabilizationMode;
    private const int DelayUntilMp4FoundHAsBeenEmptyInSecs = 1;
    /// <summary>
    /// Holding the delegates in fields keeps them reachable for as long as the provider lives,
    /// which the native source needs in order to call back through them.
    /// </summary>
    private volatile PanasonicCorrectionNative.BitmapReadyCallback _decodeCallback;
    private volatile PanasonicCorrectionNative.ErrorCallback _parseCallback;
    /// <summary>
    /// Raised by the worker's finally block however it ends and cleared in OpenSource; ReadFrames
    /// keeps looping after it is raised only while files remain queued.
    /// </summary>
    private bool _isStopped;
    /// <summary>
    /// Очередь обрабатываемых видео-файлов
    /// </summary>
    private readonly DataQueue<PendingVideoChunk> _processedVideoFileQueue = new DataQueue<PendingVideoChunk>(8, false, false);
    /// <summary>
    /// Буффер очереди для кадра
    /// </summary>
    private readonly CameraSettings _rawFrameBuffer = new FrameBuffer6();
    /// <summary>
    /// While true, the worker skips files ending before StartTime and OnFrameArrived drops earlier
    /// frames. It turns false only when the last available file still ends before StartTime, so
    /// that file is queued and its frames are no longer filtered.
    /// </summary>
    private bool _isOverlappingFileFound = true;

    public PanasonicSdFrameProvider(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _decodeCallback = OnBitmapReady;
        _parseCallback = ParseCallback;
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        _archiveSubParams = subParams;

        // Either correction or stabilization selects the 640x480 output, otherwise 1280x960 is
        // used; both modes are handed to the native source later in ReadFrames.
        bool correctionOrStabilization = conParams.SDVideoCorrectionEnabled || conParams.SDVideoStabilizationEnabled;
        _videoStabilizationMode = conParams.SDVideoStabilizationEnabled ? StabilizationMode.Enabled : StabilizationMode.Disabled;
        _correctDistortionMode = conParams.SDVideoCorrectionEnabled ? CorrectDistortionMode.Enabled : CorrectDistortionMode.Disabled;
        int width, height;
        if (correctionOrStabilization)
        {
            width = WidthSDVideo1;
            height = HeightSDVideo1;
        }
        else
        {
            width = WidthSDVideo0;
            height = HeightSDVideo0;
        }
        _frameScaler = new FrameScaler(width, height, 4);
    }

    /// <summary>
    /// LoadVideoFolders throws when no folder is found or the file listing is null, so in that case
    /// the worker thread is never started.
    /// </summary>
    protected override bool OpenSource(CancellationToken cancelToken)
    {
        base.OpenSource(cancelToken);

        /// получаем список папок, которые у нас есть на камере
        string folder = SdCardFolders.GetVideoFolderName(Credentials2, conParams.Address, VideoStreamFormats.MP4);
        // The FTP port comes from the connection's external port mapping entry for 21.
        _ftpClient = new FtpStorageClient(Credentials2, host, base.ConParams.ExternalNetworkPortStorage[21].PortValue);
        _ftpMP4Folder = string.Format("{0}:/{1}", SdCardFolders.FindSdCardDrive(_ftpClient, folder), folder);

        LoadVideoFolders();

        // Cleared before the worker starts, so ReadFrames does not treat the worker as finished.
        _isStopped = false;

        _localFileParserTask = ThreadHelper.Start(new WorkerCallback(FindFilesWorker), "PanasonicFtpDownloader");
        return true;
    }

    /// <summary>
    /// The worker is stopped first so nothing is enqueued while the queue is drained. Every
    /// downloaded file still queued is deleted, then the native source is destroyed and pending
    /// messages are dispatched.
    /// </summary>
    protected override void ReleaseResources()
    {
        if (_localFileParserTask != null)
        {
            _localFileParserTask.Stop();
            _localFileParserTask = null;
        }
        if (_ftpClient != null)
        {
            _ftpClient.Dispose();
            _ftpClient = null;
        }
        /// Удаляем скачанные файлы
        PendingVideoChunk chunk;
        // The drain ends when Dequeue returns null.
        while ((chunk = _processedVideoFileQueue.Dequeue()) != null)
        {
            DeleteFile(chunk.FilePath);
        }
        if (_source != IntPtr.Zero)
        {
            PanasonicCorrectionNative.Destroy(_source);
            _source = IntPtr.Zero;
            CloseDecoder();
        }
    }

    /// <summary>
    /// Deletion errors are logged and swallowed, so one stuck file cannot abort playback or
    /// release; only OutOfMemoryException is rethrown.
    /// </summary>
    private void DeleteFile(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (OutOfMemoryException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, String.Format("Не удалось удалить файл: {0}", path), "{EC19D295-5F11-4E91-8EDF-69CD4B6E3AEB}");
        }
    }

    /// <summary>
    /// Воспроизведение видеофайлов из указанного диапазона времени.
    /// </summary>
    /// <param name="cancelToken">Токен отмены работы задачи</param>
    protected override void ReadFrames(CancellationToken cancelToken)
    {
        // The frame template and the native source are created on this thread, and it is this
        // thread's message queue that is pumped during playback.
        _rawVideoFrame = new VideoFrameSource(ReferencedBytesFactory)
        {
            VideoFrameReceived = OnFrameArrived
        };
        _source = PanasonicCorrectionNative.Create(_decodeCallback, _parseCallback);
        // задание на коррекцию и стабилизацию
        PanasonicCorrectionNative.SetDistortionMode(_source, _correctDistortionMode);
        PanasonicCorrectionNative.SetStabilizationMode(_source, _videoStabilizationMode);

        // The loop runs while the worker is alive or files are still queued. The 1000 ms dequeue
        // timeout lets it recheck stop and cancellation. However it ends, including stop or
        // cancel, EndOfArchiveException is thrown.
        while (!StopRequested && !cancelToken.IsCancellationRequested && (!_isStopped || _processedVideoFileQueue.Count > 0))
        {
            // если очередь не пуста, то начинаем разбирать mp4 файлы
            _currentFtpVideoSegment = _processedVideoFileQueue.Dequeue(1000);

            if (_currentFtpVideoSegment != null)
            {
                // Each dequeue wakes the worker, which may be waiting for the queue to shrink.
                FrameAvailableSignal.Set();
                // The frame index restarts for each file because OnFrameArrived uses it to index
                // this file's offset table.
                _currentFrame = 0;
                try
                {
                    CloseDecoder();
                    // The file's start time is passed as text in the year/month/day
                    // hour:minute:second:millisecond pattern.
                    PanasonicCorrectionNative.PlayFile(_source, _currentFtpVideoSegment.FilePath, _currentFtpVideoSegment.ChunkStart.ToString("yyyy/MM/dd HH:mm:ss:fff"), 1);
                    DoAfterDecodingClearQueue();
                }
                finally
                {
                    // The finally block stops the source, flushes messages and deletes the local
                    // copy even when playback throws.
                    PanasonicCorrectionNative.Stop(_source);
                    CloseDecoder();
                    DeleteFile(_currentFtpVideoSegment.FilePath);
                }
            }
        }
        throw new EndOfArchiveException("Нет фрагментов для воспроизведения");
    }

    /// <summary>
    /// Dispatches only the messages already waiting and returns as soon as none remain.
    /// </summary>
    private void CloseDecoder()
    {
        NativeMessageQueue.Msg message;
        while (NativeMessageQueue.PeekMessage(out message, IntPtr.Zero, 0u, 0u, 1u))
        {
            NativeMessageQueue.TranslateMessage(ref message);
            NativeMessageQueue.DispatchMessage(ref message);
        }
    }

    /// <summary>
    /// Blocks on GetMessage and dispatches each message until one with id 1025 has been dispatched
    /// or GetMessage returns 0. If neither happens, ReadFrames stays here.
    /// </summary>
    private void DoAfterDecodingClearQueue()
    {
        NativeMessageQueue.Msg message;
        do
        {
            if (NativeMessageQueue.GetMessage(out message, IntPtr.Zero, 0u, 0u) == 0)
            {
                break;
            }
            NativeMessageQueue.TranslateMessage(ref message);
            NativeMessageQueue.DispatchMessage(ref message);
        }
        while (message.Message != 1025u);
    }

    private void ParseCallback(string code, int info)
    {
        // Info value -22171239 is ignored; any other value is logged together with the code text.
        if (info == -22171239)
        {
            return;
        }
        Logger.LogError(String.Format("Ошибка в процессе проигрывания mp4-файла {0}\r\nКод ошибки: {1}", code, info));
    }

    /// <summary>
    /// _currentFrame advances only after scaling and PushFrame both succeed, so a failed frame does
    /// not consume an offset. Exceptions are logged and never rethrown into the native caller.
    /// </summary>
    private void OnBitmapReady(IntPtr bitmap, int size)
    {
        try
        {
            byte[] data = _frameScaler.Scale(bitmap);
            _rawVideoFrame.PushFrame(data, true, _rawFrameBuffer);
            _currentFrame++;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при обработке кадра с SD-карты Panasonic");
        }
    }

    /// <summary>
    /// Layout as traced by the parser: after the "psfm" marker and 4 more bytes come subsections,
    /// each with a 16-bit tag and a 16-bit length that counts those 4 header bytes. The subsection
    /// tagged 16 holds a 32-bit time value and a byte of 10 ms steps for the first frame, then the
    /// same pair for the last frame; both values are read as local time.
    /// </summary>
    private static bool TryGetTimeStampFromMp4(byte[] mp4, out DateTime firstFrameTime, out DateTime lastFrameTime)
    {
        firstFrameTime = DateTime.MinValue;
        lastFrameTime = DateTime.MinValue;
        var headerPos = ByteSearch.IndexOf2(mp4, psfmHeader, 0, mp4.Length);

        // если не нашли заголовок, то выходим
        if (headerPos == -1)
        {
            Logger.LogError("Ошибка поиска заголовка psfm в секции uuid", "{62E96E6A-9B94-459B-81B5-D22595BE5198}");
            return false;
        }

        headerPos += psfmHeader.Length + 4;
        BigEndianReader converter = new BufferCodec();
        // парсим uuid box
        while (headerPos < mp4.Length)
        {
            var size = converter.ReadInt16(mp4, headerPos);
            headerPos += sizeof(Int16);
            // For example, a length field of 12 leaves 8 payload bytes, which are skipped when the
            // tag is not 16. A length below 4 ends the parse with false.
            var sectionLength = converter.ReadInt16(mp4, headerPos) - 4; //длина подсекции без размера заголовка
            if (sectionLength < 0)
            {
                Logger.LogError("Отрицательный размер подсекции в uuid", "{77FCB074-E88D-4D50-9821-FC810659DF6D}");
                return false;
            }
            headerPos += sizeof(Int16);
            if (size == 16)
            {
                var offset = TimeConverter.ToDateTime(converter.ReadInt32(mp4, headerPos), DateTimeKind.Local);
                headerPos += sizeof(Int32);
                // The byte after the time value counts 10 ms steps, so 37 adds 370 ms; the
                // position then moves a full 4 bytes past it.
                firstFrameTime = offset.AddMilliseconds(mp4[headerPos] * 10d);
                headerPos += sizeof(Int32);
                var last = TimeConverter.ToDateTime(converter.ReadInt32(mp4, headerPos), DateTimeKind.Local);
                headerPos += sizeof(Int32);
                lastFrameTime = last.AddMilliseconds(mp4[headerPos] * 10d);
                return true;
            }
            // пропускаем все заложенные размером поля
            headerPos += sectionLength;
        }
        // If no subsection is tagged 16, the method returns false and both times stay MinValue.
        return false;
    }

    /// <summary>
    /// Runs on the downloader thread from the cursors set by LoadVideoFolders until no folders
    /// remain or cancellation is requested. Any exception that escapes is logged, and _isStopped is
    /// raised in every case.
    /// </summary>
    private void FindFilesWorker(WorkerContext context)
    {
        try
        {
            _isOverlappingFileFound = true;
            CancellationToken cancelToken = context.CancellationToken;
            while (!cancelToken.IsCancellationRequested)
            {
                if (_currentMp4File == null)
                {
                    // Moves to the folder after the current one; null means no folders remain and
                    // the worker ends.
                    _currentVideoFolder = CollectionHelper.GetNext(_videoFolders, x => x == _currentVideoFolder);
                    if (_currentVideoFolder == null)
                    {
                        break;
                    }
                    _mp4_files = SdCardFolders.GetFileEntries(_ftpClient, string.Format("{0}/{1}", _ftpMP4Folder, _currentVideoFolder.Item1), ".mp4", false);
                    // An empty folder yields null here, so the next pass moves straight on to the
                    // following folder.
                    _currentMp4File = _mp4_files.FirstOrDefault();
                }
                else
                {
                    string localFilePath = null;
                    try
                    {
                        // The key joins the root, folder and file names with no separators.
                        string cacheKey = _ftpMP4Folder + _currentVideoFolder.Item1 + _currentMp4File.Item1;
                        // The cache is static, so all provider instances share it. The loader
                        // downloads and parses the file only on a cache miss. On a hit
                        // localFilePath stays null and the file is downloaded below, because
                        // playback needs a local copy either way.
                        FileTimeRange range = _resultsCache.Get(cacheKey, (out bool loaded) =>
                        {
                            localFilePath = _ftpClient.DownloadFile(_ftpMP4Folder, _currentVideoFolder.Item1, _currentMp4File.Item1);
                            FileTimeRange fileRange;
                            ReadFileTimeRange(localFilePath, _currentMp4File.Item2, out fileRange);
                            loaded = true;
                            return fileRange;
                        });
                        if (string.IsNullOrEmpty(localFilePath))
                        {
                            localFilePath = _ftpClient.DownloadFile(_ftpMP4Folder, _currentVideoFolder.Item1, _currentMp4File.Item1);
                        }
                        // A file ending before StartTime is deleted and skipped as long as another
                        // file or folder follows. The last such file is kept and the flag is
                        // cleared, so playback still gets something to show.
                        if (_isOverlappingFileFound && range.EndTime < _archiveSubParams.StartTime)
                        {
                            if (CollectionHelper.GetNext(_mp4_files, x => x == _currentMp4File) != null
                                || CollectionHelper.GetNext(_videoFolders, x => x == _currentVideoFolder) != null)
                            {
                                DeleteFile(localFilePath);
                                // Continue still runs the finally block below, which advances the
                                // file cursor.
                                continue;
                            }
                            _isOverlappingFileFound = false;
                        }
                        // With more than four files queued the worker waits for a dequeue or
                        // cancellation, so the queue never grows past five entries.
                        while (_processedVideoFileQueue.Count > 4 && !cancelToken.IsCancellationRequested)
                        {
                            WaitHandle.WaitAny(new WaitHandle[] { FrameAvailableSignal, cancelToken.WaitHandle });
                        }
                        _processedVideoFileQueue.Enqueue(new PendingVideoChunk
                        {
                            ChunkStart = range.StartTime,
                            ChunkEnd = range.EndTime,
                            FrameOffsets = range.FrameOffsets,
                            FilePath = localFilePath
                        });
                    }
                    catch (Exception ex)
                    {
                        // A failed download or parse skips only this file, and its local copy, if
                        // one was made, is removed.
                        Logger.LogError2(ex, "Предположительно ошибка парсинга MP4 файла");
                        if (!string.IsNullOrEmpty(localFilePath))
                        {
                            DeleteFile(localFilePath);
                        }
                    }
                    finally
                    {
                        // Advancing here moves past every file, whether queued, skipped or failed.
                        // Null after the last file sends the next pass to the next folder.
                        _currentMp4File = CollectionHelper.GetNext(_mp4_files, x => x == _currentMp4File);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка в потоке получения MP4 файлов");
        }
        finally
        {
            _isStopped = true;
        }
    }

    /// <summary>
    /// All three fields are set first because an out struct must be fully assigned.
    /// NoNullAllowedException is thrown when the uuid box or its data is missing, and
    /// ParsingException when no timestamps are found.
    /// </summary>
    private static void ReadFileTimeRange(string path, DateTime fileTime, out FileTimeRange range)
    {
        range.StartTime = fileTime;
        range.EndTime = fileTime;
        range.FrameOffsets = null;
        using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read))
        using (Mp4Document document = FrameFactory.Create(stream))
        {
            UuidBox uuidBox = document.GetBoxes().FirstOrDefault(x => x is UuidBox) as UuidBox;
            range.FrameOffsets = document.GetFrameOffsets();
            if (uuidBox == null)
            {
                throw new NoNullAllowedException("uuidBox");
            }
            byte[] uuid = uuidBox.Data;
            if (uuid == null)
            {
                throw new NoNullAllowedException("Uuid");
            }
            DateTime startTime, endTime;
            if (!TryGetTimeStampFromMp4(uuid, out startTime, out endTime))
            {
                throw new ParsingException("Не удалось извлечь временные метки начала и конца файла, точное позиционирование невозможно");
            }
            // When the embedded start hour differs from the listed file time's hour, both ends
            // shift by the difference. For example, listing hour 14 and embedded hour 13 add one
            // hour; minutes and seconds are kept.
            if (startTime.Hour != fileTime.Hour)
            {
                int hours = fileTime.Hour - startTime.Hour;
                startTime = startTime.AddHours(hours);
                endTime = endTime.AddHours(hours);
            }
            // The local times are converted to UTC only after the hour alignment.
            range.StartTime = startTime.ToUniversalTime();
            range.EndTime = endTime.ToUniversalTime();
        }
    }

    /// <summary>
    /// A null or empty folder list and a null file list throw EmptySequenceException. An empty but
    /// non-null file list is not rejected here.
    /// </summary>
    private void LoadVideoFolders()
    {
        _videoFolders = SdCardFolders.GetDirectoryEntries(_ftpClient, _ftpMP4Folder);
        if (_videoFolders == null || !_videoFolders.Any())
        {
            throw new EmptySequenceException("Не найдено ни одной папки с видео файлами");
        }
        _currentVideoFolder = SdCardFolders.GetPreviousFolder(_videoFolders, _archiveSubParams.StartTime);
        _mp4_files = SdCardFolders.GetFileEntries(_ftpClient, string.Format("{0}/{1}", _ftpMP4Folder, _currentVideoFolder.Item1), ".mp4", false);
        if (_mp4_files == null)
        {
            throw new EmptySequenceException("Не найдено ни одного видео файла");
        }
        _currentMp4File = GetPreviousFile(_mp4_files, _archiveSubParams.StartTime);
    }

    /// <summary>
    /// The timestamp is ChunkStart plus the offset at _currentFrame, capped at ChunkEnd; frames
    /// past the offset table get ChunkEnd. For example, start 10:00:00, offset 0.4 s and end
    /// 10:00:59 give 10:00:00.400.
    /// </summary>
    protected void OnFrameArrived(RawFrame rawFrame)
    {
        if (_currentFrame >= _currentFtpVideoSegment.FrameOffsets.Length)
        {
            rawFrame.TimeStamp = _currentFtpVideoSegment.ChunkEnd;
        }
        else
        {
            rawFrame.TimeStamp = _currentFtpVideoSegment.ChunkStart.Add(_currentFtpVideoSegment.FrameOffsets[_currentFrame]);
            if (rawFrame.TimeStamp > _currentFtpVideoSegment.ChunkEnd)
            {
                rawFrame.TimeStamp = _currentFtpVideoSegment.ChunkEnd;
            }
        }
        // While the start is still being looked for, frames earlier than StartTime are dropped and
        // never reach the base class.
        if (_isOverlappingFileFound && rawFrame.TimeStamp < _archiveSubParams.StartTime)
        {
            return;
        }
        base.RawFrameReceived(rawFrame);
    }

    /// <summary>
    /// Marker searched for inside the uuid box data to find the timestamp subsections.
    /// </summary>
    private static readonly byte[] psfmHeader = new byte[] { (byte)'p', (byte)'s', (byte)'f', (byte)'m' };
    /// <summary>
    /// Вспомогательный класс-кэш для временных меток файлов на камере
    /// </summary>
    private static readonly ResultsCache<string, FileTimeRange> _resultsCache = new ResultsCache<string, FileTimeRange>(3600000);

    /// <summary>
    /// One downloaded file in the queue, holding its local path, its UTC time range and its frame
    /// offsets.
    /// </summary>
    private class PendingVideoChunk
    {
        public DateTime ChunkStart { get; set; }
        public DateTime ChunkEnd { get; set; }
        /// <summary>
        /// Offsets from ChunkStart, indexed by decoded frame number.
        /// </summary>
        public TimeSpan[] FrameOffsets { get; set; }
        public string FilePath { get; set; }
    }

    /// <summary>
    /// Parsed time range of one file, which is the value stored per file key in the shared cache.
    /// </summary>
    private struct FileTimeRange
    {
        public DateTime StartTime;
        public DateTime EndTime;
        public TimeSpan[] FrameOffsets;
    }
}
