using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Net;

using Gardalor.IpDevices;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

using Basic.Parsing.TransportLevel.Custom;
using Basic.Exceptions;
using Basic.Queues;
using Basic.Data;

/// <summary>
/// Поток для воспроизведения архива
/// </summary>
public class ArchiveFrameProvider2 : FrameProviderBase9
{
    // буфер для сохранения байтов потока
    private readonly IFrameContext _frameContext;

    // парсер
    private FrameAssembler3 _frameAssembler;

    // вместимость очереди кадров
    private const int QueueCapacity = 60;

    // таймаут для чтения кадра из очереди
    private const int DequeueTimeout = 500;

    // http-поток
    private Stream _httpStream;
    // для создания http-потока
    private NvrArchiveDownloader _downloader;

    // текущий таймстамп
    private DateTime _currentTimeStamp;

    // контролирует скорость воспроизведения на основе таймстамов кадров
    private readonly FrameRatePacer _pacer;

    // очередь кадров - данные из потока помещаются в очередь, 
    // отсюда же первый кадр уходит подписчику
    private DataQueue<RawVideoFrame> _frameQueue;

    // поток для вложения кадров в очередь
    private Thread _queueThread;

    // параметры воспроизведения
    private readonly ArchiveSubStreamParameters _archiveSubParams;

    /// <param name="conParams">Параметры подключения</param>
    /// <param name="subParams">Параметры подпотока архива</param>
    public ArchiveFrameProvider2(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _frameContext = new H264VideoCodec(false);
        MaxPacketSize = 80;

        // The pacer reads the timestamp through a callback, so it always sees the value from the
        // latest frame header.
        _pacer = new FrameRatePacer(subParams.Speed, GetCurrentTimeStamp);
        _archiveSubParams = subParams;
    }

    /// <summary>
    /// Подготовка к началу воспроизведения
    /// </summary>
    protected override bool OpenStream()
    {
        // создание сессии
        _downloader = new NvrArchiveDownloader(CameraCredentials, conParams.Address, conParams.ChannelNum);
        if (!_downloader.CheckConnection())
        {
            return false;
        }

        // создание потоков данных
        _frameQueue = new DataQueue<RawVideoFrame>(QueueCapacity, false, false);
        // The consumer starts before the download. It waits on Dequeue with a timeout, so it idles
        // until frames arrive. As a background thread, it does not keep the process alive.
        _queueThread = new Thread(ProcessFrameQueue);
        _queueThread.IsBackground = true;
        _queueThread.Start();

        // If this fails, the queue thread is already running; CloseStream is what stops it.
        _httpStream = _downloader.StartDownload(_archiveSubParams.StartTime, ReadSimultaneousPlayBackTcpData());
        if (_httpStream == null)
        {
            return false;
        }

        // A rewind happens only when Forward is explicitly false; null or true plays forward from
        // StartTime. It needs the session id set by StartDownload, hence this order.
        if (_archiveSubParams.Forward.HasValue && !_archiveSubParams.Forward.Value &&
            !_downloader.RewindSession())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Завершение чтения из потока
    /// </summary>
    protected override void CloseStream()
    {
        if (_httpStream != null)
        {
            // The HTTP stream is closed before the consumer thread is aborted.
            _httpStream.Close();
            _httpStream = null;
        }

        if (_queueThread != null)
        {
            _queueThread.Abort();
        }
    }

    protected override void BeginPlayback()
    {
        _frameAssembler = new FrameAssembler3(ReferencedBytes);
        _frameAssembler.FrameReceived += EnqueueFrame;
        FrameCallbackSlot headerReader = ServiceLocator.CreateBorderReader<FrameCallbackSlot>(PacketSource);
        headerReader.CustomHeaderReaded += OnCustomHeaderRead;
        headerReader.WaitHeader<MideDor.DevCon.CALLEVEL.NVR.NVR_6.Archive.LtvNvr6_ArchiveHeader>();

        // The method never returns normally: once WaitHeader returns, playback ends with an
        // end-of-archive exception.
        throw new EndOfArchiveException("Нет фрагментов для воспроизведения");
    }

    protected override ChunkParser CreateFrameReader()
    {
        return new ArchiveFrameReader(_httpStream, null);
    }

    /// <summary>
    /// Обработка получения заголовка кадра
    /// </summary>
    private void OnCustomHeaderRead(CustomHeaderBase customHeader, ByteDataChunk data)
    {
        if (customHeader is MideDor.DevCon.CALLEVEL.NVR.NVR_6.Archive.LtvNvr6_ArchiveHeader)
        {
            MideDor.DevCon.CALLEVEL.NVR.NVR_6.Archive.LtvNvr6_ArchiveHeader h = customHeader as MideDor.DevCon.CALLEVEL.NVR.NVR_6.Archive.LtvNvr6_ArchiveHeader;
            // This must be set before ProcessFrameData, because EnqueueFrame stamps each assembled
            // frame with the most recent header time.
            _currentTimeStamp = h.FrameTimeStamp;
            ProcessFrameData(data);
        }
    }

    /// <summary>
    /// Обработка получения данных кадра (от underlying data)
    /// </summary>
    protected virtual void ProcessFrameData(ByteDataChunk data)
    {
        _frameAssembler.Submit(data, true, _frameContext);
    }

    /// <summary>
    /// Помещаем кадр в очередь
    /// </summary>
    protected void EnqueueFrame(RawVideoFrame frame)
    {
        frame.TimeStamp = _currentTimeStamp.ToUniversalTime();
        _frameQueue.Enqueue(frame);
    }

    /// <summary>
    /// Читаем кадр из очереди, контролируем воспроизведение кадра
    /// </summary>
    private void ProcessFrameQueue()
    {
        try
        {
            while (true)
            {
                // The 500 ms timeout wakes the loop even when no frames arrive; null means the
                // wait timed out. The loop ends only through an exception, such as the Abort from
                // CloseStream.
                RawVideoFrame frame = _frameQueue.Dequeue(DequeueTimeout);
                if (frame != null)
                {
                    _pacer.Pace(frame);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "348CAB78-8E7E-4050-966E-C7D7E6AEBF8D");
        }
    }

    /// <summary>
    /// Получить список фрагментов в интервале.
    /// </summary>
    public static List<ArchiveFragment> GetArchiveFragments(ConnectionParameters conParams,
        DateTime starttime, DateTime endtime)
    {
        NetworkCredential networkCredential = new NetworkCredential(conParams.Login, conParams.Password);
        // This returns null when the query fails or is interrupted, not only an empty list.
        NvrArchiveQuery guarder = new NvrArchiveQuery(networkCredential, conParams.Address, conParams.ChannelNum);
        return guarder.ReadArchiveFragments(starttime, endtime);
    }
}
