/*
 * Plays back recorded video for one channel of a recorder. OpenStream connects the downloader,
 * starts a worker thread and opens the recording stream. PlaybackLoop then parses framed chunks,
 * decodes each one and queues the decoded frames with the time from their header. The worker
 * thread drains that queue into a FramePacer, which hands frames on at the requested speed.
 * _curTime is shared between the parse step and the frame handler, and the decoder must exist
 * before chunks arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;


using Basic.Data;
using Basic.Queues;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel.Custom;

public class ArchivePlaybackProvider2 : CameraStreamBase
{
    Stream _stream;
    CgiRecordingDownloader _ftsClient;
    VideoStreamDecoder _streamCore;
    DateTime _curTime;

    /// <summary>
    /// Validator passed to the decoder on every chunk.
    /// </summary>
    readonly VideoCodec2 _settings;

    /// <summary>
    /// Capacity of the queue of decoded frames.
    /// </summary>
    const int _KADR_COUNT = 60;
    /// <summary>
    /// Dequeue wait in the worker; it bounds how long a stop request goes unseen.
    /// </summary>
    const int _MIN_FRAGMENT_LENGTH_IN_MS = 500;

    readonly FramePacer _framePacer;
    DataQueue<RawVideoFrame> _okQueue; // очередь для готовых кадров
    ThreadHelper _extractThread;    // разобратель потока в очереди
    readonly ArchiveSubStreamParameters _archiveSubParams;

    public ArchivePlaybackProvider2(
                             ConnectionParameters conParams,
                             ArchiveSubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _settings = new NalUnitValidator(false);
        SetDesiredDecompressFps(80);
        // Paced frames are delivered through base.CreateArchiveCoreStream at subParams.Speed.
        _framePacer = new FramePacer(subParams.Speed, new FramePacer.FrameDelivery(base.CreateArchiveCoreStream));
        _archiveSubParams = subParams;
    }

    protected override bool OpenStream(CancellationToken stoken)
    {
        _ftsClient = new CgiRecordingDownloader(credentials, conParams.Address, conParams.ChannelNum);
        if (!_ftsClient.TryConnect())
            return false;

        // инит очереди
        _okQueue = new DataQueue<RawVideoFrame>(_KADR_COUNT, false, false);

        // инит раскрутчика
        _extractThread = ThreadHelper.Run(new WorkerCallback(ExtractMethod));

        // инит потока
        _stream = _ftsClient.OpenStream(
                                    _archiveSubParams.StartTime,
                                    CreateStopTimeOfStream());

        // On this or any later false return the extract thread is already running; ClearSources is
        // what stops it.
        if (_stream == null)
            return false;

        // Only when Forward is set to false (reverse playback) does the downloader also need its
        // write channel; a null Forward counts as forward.
        if (_archiveSubParams.Forward.HasValue && !_archiveSubParams.Forward.Value)
            if (!_ftsClient.TryOpenWrite())
                return false;

        return true;
    }

    protected override void ClearSources()
    {
        // Nulling the stream lets a second call skip the close.
        if (_stream != null)
        {
            _stream.Close();
            _stream = null;
        }

        _extractThread?.Stop();
    }

    protected override void PlaybackLoop(CancellationToken stoken)
    {
        // The decoder and its handler must be set up before reading starts, since FrameRendered
        // sends every chunk straight to it.
        _streamCore = new VideoStreamDecoder(memoryManager);
        _streamCore.FrameRendered += new Action<RawVideoFrame>(OnFrameReceived);
        HeaderChannel channel = ServiceLocator.Resolve<HeaderChannel>(ChannelContext);
        channel.FrameHeadersReceived += new ChunkHandler(FrameRendered);
        // Reads chunks with this header type until the channel stops returning data or stoken is
        // cancelled.
        channel.ReadFullsizeChunks<LtvNvr6_ArchiveHeader>(stoken);

        // Any return from reading counts as the end of the archive and is reported by throwing.
        throw new EndOfArchiveException("Нет фрагментов для воспроизведения");
    }

    protected override ParserParameters CreateRtpParser()
    {
        return new CustomStreamParser(_stream, (ParseStateFlag)null);
    }

    // обработчик кадров потока с сервера
    void FrameRendered(CustomHeaderBase headerBase, ByteDataChunk dataChunk)
    {
        if (headerBase is LtvNvr6_ArchiveHeader header)
        {
            // Stored here so OnFrameReceived can stamp the frame this chunk decodes to; chunks
            // with other headers are ignored.
            _curTime = header.FrameTimeStamp;

            SendChunk(dataChunk);
        }
    }

    // обработчик кадров потока
    protected virtual void SendChunk(ByteDataChunk b)
    {
        _streamCore.DecompressMatrixToFrame(b, true, _settings);
    }

    // обработчик кадров потока
    protected void OnFrameReceived(RawVideoFrame b)
    {
        // The stamp is the latest header time seen, converted to UTC.
        b.TimeStamp = _curTime.ToUniversalTime();
        _okQueue.Enqueue(b);
    }

    // метод раскрутчика, разбирает очередь готовых кадров _okQueue
    void ExtractMethod(WorkerContext b)
    {
        try
        {
            var stopToken = b.StopToken;
            while (!stopToken.IsCancellationRequested)
            {
                // A null result, when no frame arrived in time, is skipped so the stop token is
                // checked again.
                var frame = _okQueue.Dequeue(_MIN_FRAGMENT_LENGTH_IN_MS);
                if (frame != null)
                {
                    _framePacer.Enqueue(frame);
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception ends the worker loop after it is logged.
            ErrorLogger.LogError(ex, "348CAB78-8E7E-4050-966E-C7D7E6AEBF8D");
        }
    }

    /// <summary>
    /// Static, so fragment lists can be queried without a provider instance; it builds its own
    /// credential and client from conParams.
    /// </summary>
    public static List<ArchiveFragment> GetArchiveFragments(
        ConnectionParameters conParams,
        DateTime starttime,
        DateTime endtime)
    {
        NetworkCredential nwcred = new NetworkCredential(conParams.Login, conParams.Password);
        CgiArchiveProvider fSClient = new CgiArchiveProvider(nwcred, conParams.Address, conParams.ChannelNum);
        return fSClient.GetArchiveFragments(starttime, endtime);
    }
}
