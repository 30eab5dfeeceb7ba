using System;
using Gardalor;
using Gardalor.Frames;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Storage.Archive;
using Basic.Device.Storage.SD;
using Basic.Exceptions;
using Basic.Parsing.ContentLevel;

/// <summary>
/// Базовый класс потока, скачивающего файлы
/// </summary>
public abstract class ArchivePlaybackStream : CameraStreamBase
{
    #region Приватные поля

    /// <summary>
    /// Frames leave at subParams.Speed through DeliverFrame, after timestamps are rebuilt in
    /// RawVideoFrameCameFromArchiveHandler.
    /// </summary>
    private readonly FrameThrottle _sleepHelper;
    private DateTime _realStartTime;
    private TimeSpan _deltaTs;
    private FileDownloader _downloader;
    private VideoFrameDecoder _streamParser;
    private ArchiveFragmentSource _filesInfoProvider;
    private ArchivePlayTimeHelper<ArchiveFragment> _archiveInfoProvider;
    private ArchiveParametersValidator _archiveParamsValidator;
    private readonly ArchiveSubStreamParameters _archiveSubStreamParams;
    #endregion

    #region Защищенные поля

    protected bool IsFirstPacket;
    protected DateTime StartPlayCommandTime;

    #endregion

    #region Защищенные абстрактные методы

    /// <summary>
    /// Показывает, является ли текущий пакет первым после перемотки
    /// </summary>
    /// <returns>true, если пакет первый после перемотки</returns>
    protected abstract bool IsFirstPacketAfterJump();

    /// <summary>
    /// Создает загрузчик файлов
    /// </summary>
    /// <returns>Загрузчик файлов</returns>
    public abstract FileDownloader CreateFileDownloader();

    /// <summary>
    /// Возвращает объект, отвечающий за получение информации об архиве
    /// </summary>
    /// <returns>Объект, отвечающий за получение информации об архиве</returns>
    protected abstract ArchiveFragmentSource GetArchiveFilesInfoProvider();

    /// <summary>
    /// Возвращает объект, отвечающий за проверку истории архива на непрерывность
    /// </summary>
    /// <returns>Объект, отвечающий за проверку истории архива на непрерывность</returns>
    protected abstract ArchiveParametersValidator GetArchiveParametersValidator();

    /// <summary>
    /// Возвращает поток кадров из закачанных данных
    /// </summary>
    /// <returns>Поток кадров</returns>
    protected abstract IFrameStream CreateStreamParser(IReferencedBytes bytes);

    #endregion

    protected ArchivePlaybackStream(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _sleepHelper = new FrameThrottle(subParams.Speed, DeliverFrame);
        _archiveSubStreamParams = subParams;
    }

    /// <summary>
    /// Запускает закачку архива с актуального момента времени
    /// </summary>
    /// <returns>true, в случае успешного выполнения</returns>
    protected override bool TryOpenConnection()
    {
        CreateHelperObjects();
        // Must follow CreateHelperObjects, which creates _archiveInfoProvider and _downloader.
        StartPlayCommandTime = _archiveInfoProvider.GetActualStartTime();
        // The first file after a start is moved forward to StartPlayCommandTime in ParseFile.
        IsFirstPacket = true;
        _downloader.Start(StartPlayCommandTime);
        return true;
    }

    /// <summary>
    /// Создает все необходимые потоку для работы классы
    /// </summary>
    protected void CreateHelperObjects()
    {
        if (_downloader == null)
        {
            _downloader = CreateFileDownloader();   
        }
        if (_filesInfoProvider == null)
        {
            _filesInfoProvider = GetArchiveFilesInfoProvider();
        }

        if (_archiveParamsValidator == null)
        {
            _archiveParamsValidator = GetArchiveParametersValidator();
        }

        // Rebuilt on every open, unlike the objects above, which are created once and reused.
        _archiveInfoProvider = new ArchivePlayTimeHelper<ArchiveFragment>(_archiveSubStreamParams,_filesInfoProvider.GetArchiveFragments);
    }

    /// <summary>
    /// Освобождает все связанные с потоком ресурсы
    /// </summary>
    protected override void CloseConnection()
    {
        _downloader.Stop();
    }

    /// <summary>
    /// Содержит основную логику работы потока
    /// </summary>
    protected override void ReceiveFrames()
    {
        _streamParser = new VideoFrameDecoder(MemoryManager);
        _streamParser.FrameDecoded += RawVideoFrameCameFromArchiveHandler;
        while (!StopRequested)
        {
            DownloadedFile downloadedFile;
            // Blocks up to one minute and throws on timeout or download error; the end of the
            // archive is reported as an exception.
            if (_downloader.GetNextFile(out downloadedFile) == DownloadStatus.NoMoreFiles)
            {
                throw new EndOfArchiveException("Нет фрагментов для воспроизведения");
            }

            using (downloadedFile)
            {
                _realStartTime = downloadedFile.Info.StartTime;
                if (!IsFirstPacketAfterJump())
                {
                    // Outside a jump, the cutoff follows each file's start, so no frames of the
                    // file are dropped by the timestamp filter.
                    StartPlayCommandTime = downloadedFile.Info.StartTime;
                }

                ParseFile(downloadedFile);
            }
        }

        throw new EndOfArchiveException("Нет фрагментов для воспроизведения");
    }

    /// <summary>
    /// Передает пакет кадров на парсинг и отдает результат в метод <see cref="RawVideoFrameCameFromArchiveHandler"/>
    /// </summary>
    /// <param name="downloadedFile">Закачанный пакет кадров</param>
    protected void ParseFile(DownloadedFile downloadedFile)
    {
        using (IFrameStream remainingBuffer = CreateStreamParser(downloadedFile.Bytes))
        {
            if (IsFirstPacket)
            {
                // For example, a file starting at 10:00:00 with a command at 10:00:07 skips 7 s
                // into the file.
                TimeSpan startTimeDifference = StartPlayCommandTime - downloadedFile.Info.StartTime;
                if (startTimeDifference != TimeSpan.Zero)
                {
                    remainingBuffer.WaitForFrame(startTimeDifference);
                }
                IsFirstPacket = false;
            }

            Frame packet;
            while (remainingBuffer.ReadFrame(out packet) != ReadFrameStatus.EndOfFile)
            {
                DoProcessDataWork(packet.Bytes, packet.Offset, true);
            }
        }
    }

    protected void DoProcessDataWork(byte[] buffer, TimeSpan deltaTs, bool needTsCorrection)
    {
        _deltaTs = deltaTs;
        _streamParser.DoProcessDataWork(buffer, true, _archiveParamsValidator);
    }

    protected void DoProcessDataWork(ByteDataChunk buffer, TimeSpan deltaTs, bool needTsCorrection)
    {
        _deltaTs = deltaTs;
        _streamParser.DoProcessDataWork(buffer, true, _archiveParamsValidator);
    }

    private void RawVideoFrameCameFromArchiveHandler(RawFrame frame)
    {
        // Timestamp = file start + offset of the current packet, taken from the last
        // DoProcessDataWork call. Frames before StartPlayCommandTime are dropped.
        frame.TimeStamp = _realStartTime + _deltaTs;
        if (frame.TimeStamp < StartPlayCommandTime)
        {
            return;
        }
        _sleepHelper.ProcessFrame(frame);
    }
}
