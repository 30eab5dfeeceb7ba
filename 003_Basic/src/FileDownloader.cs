using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor;
using Basic.Data;
using Basic.Device.Storage.SD;
using Basic.Exceptions;
using Basic.Queues;

/// <summary>
/// Класс, отвечающий за закачку данных 
/// </summary>
public abstract class FileDownloader
{
    /// <summary>
    /// Budget for queued downloads; the queue's item count is derived from this divided by the size
    /// of the first downloaded file.
    /// </summary>
    private const int MaxQueueSizeInBytes = 32 * 1024 * 1024;

    private IBytesMemoryManager _memoryManager;
    private Thread _downloadingThread;
    private ByteBuffer _wrapper;
    /// <summary>
    /// Starts with room for one item; the real limit is set after the first file arrives (see
    /// UpdateMaxQueueSize).
    /// </summary>
    private readonly DataQueue<DownloadedFile> _dataQueue = new DataQueue<DownloadedFile>(1, false, false);
    private readonly ManualResetEvent _addedDataQueueEvent = new ManualResetEvent(false);
    private readonly ManualResetEvent _noMoreFilesEvent = new ManualResetEvent(false);
    /// <summary>
    /// Order matters for WaitAny: index 0 is the queue handle, index 1 signals the end of files or
    /// an error.
    /// </summary>
    private readonly WaitHandle[] _waiters;

    private bool _isInitalDownload;
    private bool _noMoreFiles;
    private bool _exitInitiated;
    private bool _isDownloadingFinishedWithError;
    /// <summary>
    /// Read buffer reused for every file; only the download thread touches it.
    /// </summary>
    private readonly byte[] _buffer = new byte[4096 * 1024]; // Размер буфера 4 Мбайт

    protected FileDownloader()
    {
        _waiters = new WaitHandle[]
        {
            _dataQueue.GetWaitHandle(),
            _noMoreFilesEvent
        };
    }

    /// <summary>
    /// Закачивает файлы в соответствии с массивом fileNames в очереди для загрузки
    /// </summary>
    /// <param name="fileNames">Имена файлов для закачки</param>
    private void DownloadFiles(IEnumerable<DownloadItem> fileNames)
    {
        // Runs on the download thread. After each enqueue it blocks while the queue is more than
        // half full, until a consumer dequeues or Stop is called.
        foreach (DownloadItem fileName in fileNames)
        {
            // Поток закрывается при закрытии сабстрима
            if (_exitInitiated)
            {
                return;
            }

            IReferencedBytes downloadedBytes;
            try
            {
                downloadedBytes = DownloadFile(fileName);

                // downloadedBytes не может быть нулом, так как в этом случае сабсрим прекратит работу
                if (downloadedBytes == null)
                {
                    throw new NoNullAllowedException("Метод закачки файла вернул null");
                }

            }
            catch (FileUnavailableException ex)
            {
                // Если файл не существует - пропускаем его
                Logger.WriteExceptionInfo(ex, string.Format("Произошла ошибка при скачивании файла: {0} - файл недоступен", fileName.Name));
                // An unavailable file is skipped, not fatal; other exceptions escape to ThreadProc
                // and end downloading with an error.
                continue;
            }

            // Обновляем максимальный размер очереди, если это первый закачанный файл
            if (_isInitalDownload)
            {
                _isInitalDownload = false;
                // Sizing uses only the first file, so later files of a different size can make the
                // byte total differ from MaxQueueSizeInBytes.
                UpdateMaxQueueSize(downloadedBytes);
            }

            // Disposed after Enqueue, so the DownloadedFile is expected to hold its own reference
            // to the bytes.
            using (downloadedBytes)
            {
                _dataQueue.Enqueue(new DownloadedFile(fileName, downloadedBytes));
            }

            // Reset before checking the count, so a Set that comes after the check still wakes the thread.
            // Stop sets the event after clearing the queue, which ends the loop.
            _addedDataQueueEvent.Reset();
            while (_dataQueue.Count > _dataQueue.MaxSize / 2)
            {
                _addedDataQueueEvent.WaitOne();
                _addedDataQueueEvent.Reset();
            }
        }
    }

    /// <summary>
    /// Поток закачки файлов
    /// </summary>
    /// <param name="archiveStartTime">Таймпоинт, начиная с которого следует закачивать файлы</param>
    private void ThreadProc(object archiveStartTime)
    {
        try
        {
            // The start time moves forward to the EndTime of the last file of each batch, so the
            // next request continues from there.
            DateTime currentStartTime = (DateTime)archiveStartTime;

            if (_memoryManager == null)
            {
                // Размер элементов хранимых в памяти 
                int size = GetMaxSecondSizeInBytes();
                // Pool of four of the largest expected seconds, one second per block; for example,
                // size 500000 gives a 2000000-byte pool.
                _memoryManager = MediaServices.MemoryPool.CreateBytesMemoryManager(4 * size, size);
                _wrapper = new ByteBuffer(size);
            }

            // Пока не встретили ошибку или запрошен выход
            while (!_exitInitiated)
            {
                List<DownloadItem> filenamesToFetch = GetDownloadedFilesInfo(currentStartTime);
                if (filenamesToFetch == null)
                {
                    throw new NoNullAllowedException("Метод получения списка файлов для закачки вернул null");
                }
                
                // An empty list is the normal end of the archive. Set _noMoreFiles before the
                // event, because GetNextFile reads the flag after waking.
                if (filenamesToFetch.Count == 0)
                {
                    _noMoreFiles = true;
                    _noMoreFilesEvent.Set();
                    break;
                }
                else
                {
                    DownloadFiles(filenamesToFetch);
                    currentStartTime = filenamesToFetch.Last().EndTime;
                }
            }
        }
        catch (Exception ex)
        {
            // Ожидаемым завершением может быть только эксепшн о закрытии потока, все остальное - ошибки
            if (!(ex is ThreadAbortException))
            {
                // An abort from Stop is expected and does not count as an error; any other
                // exception wakes the consumer, which then throws.
                _isDownloadingFinishedWithError = true;
                _noMoreFilesEvent.Set();
            }

            Logger.WriteExceptionInfo(ex, "Произошла ошибка в потоке скачивания файлов");
        }
    }

    private void UpdateMaxQueueSize(IReferencedBytes bytes)
    {
        // For example, 32 MiB / 2 MiB per file = 16 items. A file larger than 32 MiB gives 0,
        // which is raised to 1.
        _dataQueue.MaxSize = MaxQueueSizeInBytes / bytes.Length;
        if (_dataQueue.MaxSize == 0)
        {
            _dataQueue.MaxSize = 1;
        }
    }

    /// <summary>
    /// Закачивает файл
    /// </summary>
    /// <param name="downloadedFile">Информация о закачке</param>
    /// <returns>Закаченные данные</returns>
    private IReferencedBytes DownloadFile(DownloadItem downloadedFile)
    {
        ByteDataChunk chunk;
        using (Stream stream = CreateStreamProvider(downloadedFile).OpenStream())
        {
            if (stream == null)
            {
                throw new NoNullAllowedException("GetResponseStream вернул null");
            }

            int readCount;
            while ((readCount = stream.Read(_buffer, 0, _buffer.Length)) != 0)
            {
                // Data builds up in _wrapper across reads and is taken out only by TakeChunk
                // below.
                _wrapper.Write(_buffer, 0, readCount);
            }

            // A stream with no data is treated like a missing file, so DownloadFiles skips it.
            if (_wrapper.WrittenCount == 0)
            {
                throw new FileUnavailableException();
            }

            // With the default size of -1, this check never fires.
            if (_wrapper.WrittenCount < downloadedFile.SizeInBytes)
            {
                throw new ConnectionException("Произошел разрыв соединения при закачке файла");
            }
        }

        chunk = _wrapper.TakeChunk();
        return _memoryManager.CreateReferencedBytesFrom(chunk.Buffer, chunk.BeginOffset, chunk.Length);
    }

    #region Интерфейс

    /// <summary>
    /// Начинает закачивать видеопоток. Множественные вызовы данной функции работать не будут.
    /// Если сабстрим закрылся и нужно закачать данные заново - то необходимо создать новый наследник
    /// этого класса
    /// </summary>
    public void Start(DateTime archiveStartTimeUtc)
    {
        // Resets state so the flags from an earlier run do not leak into this one.
        _isDownloadingFinishedWithError = false;
        _isInitalDownload = true; // Нужна для закачки первого файла и установки максимального размера коллекции
        _noMoreFiles = false;
        _noMoreFilesEvent.Reset();
        _exitInitiated = false;

        _downloadingThread = ThreadFactory.CreateThread("FileDownloader", ThreadProc);
        _downloadingThread.Start(archiveStartTimeUtc);
    }
    
    /// <summary>
    /// Завершает поток закачивания видеопотока
    /// </summary>
    public void Stop()
    {
        if (_exitInitiated)
        {
            return;
        }

        // Set before clearing the queue and waking the thread, so the download loop sees it and
        // returns instead of downloading more.
        _exitInitiated = true;

        _dataQueue.Clear();
        _addedDataQueueEvent.Set();

        // Waits up to 15 s, then aborts; the memory manager is disposed only after the thread is
        // gone.
        if (_downloadingThread != null && !_downloadingThread.Join(15000))
        {
            _downloadingThread.Abort();
        }

        // Освобождаем память после потока!
        if (_memoryManager != null)
        {
            _memoryManager.Dispose();
            _memoryManager = null;
        }
    }

    /// <summary>
    /// Скачивает данные из потока данных для закачки и возвращает их в возвращаемом параметре.
    /// Метод блокирует вызвавший его поток. Если в данный момент нет данных для закачки,
    /// а закачка данных еще не завершена - ждет до одной минуты, если данных все еще нет - 
    /// выбрасывает исключение.
    /// </summary>
    public DownloadStatus GetNextFile(out DownloadedFile downloadedFile)
    {
        return GetNextFile(60000, out downloadedFile);
    }

    /// <summary>
    /// Скачивает данные из потока данных для закачки и возвращает их в возвращаемом параметре.
    /// В случае ошибки выбрасывает исключение.
    /// Метод блокирует вызвавший его поток. Если за время ожидания данных нет - выбрасывает исключение.
    /// </summary>
    public DownloadStatus GetNextFile(int timeout, out DownloadedFile downloadedFile)
    {
        downloadedFile = null;

        // Returns when data is queued or when the end/error event is set; the event stays set, so
        // later calls do not block.
        if (WaitHandle.WaitAny(_waiters, timeout) == WaitHandle.WaitTimeout)
        {
            throw new TimeoutException("Не удалось получить следующий файл");
        }

        if (_isDownloadingFinishedWithError)
        {
            throw new FileDownloaderException("Произошла ошибка в потоке закачки файлов");
        }

        // Queued files are still delivered after the end signal; NoMoreFiles is returned only when
        // the queue is empty.
        if (_dataQueue.Count == 0 && _noMoreFiles)
        {
            return DownloadStatus.NoMoreFiles;
        }

        downloadedFile = _dataQueue.Dequeue();
        if (downloadedFile == null)
        {
            throw new NullReferenceException("Прочитали нулевой элемент из очереди");
        }

        // Wakes the download thread in case it is waiting for space in the queue.
        _addedDataQueueEvent.Set();
        return DownloadStatus.Success;
    }

    #endregion

    #region Методы для переопределения класа наследника

    /// <summary>
    /// Возвращает источник потока данных для закачки файла
    /// </summary>
    /// <param name="downloadedFile">Информация о закачке</param>
    /// <returns>Источник потока данных</returns>
    protected abstract IStreamProvider CreateStreamProvider(DownloadItem downloadedFile);

    /// <summary>
    /// Метод для реализации в классе-наследнике, возвращает список файлов для закачки. 
    /// </summary>
    /// <param name="startTime">С какого момента следует запросить доступные файлы</param>
    /// <returns>Список файлов для закачки</returns>
    protected abstract List<DownloadItem> GetDownloadedFilesInfo(DateTime startTime);

    /// <summary>
    /// Возвращает количество байт в максимальной закачанной секунде
    /// </summary>
    /// <returns>Количество байт в максимальной закачанной секунде</returns>
    protected abstract int GetMaxSecondSizeInBytes();

    #endregion
}
