/*
 * Streams one channel's video, and optionally its sound, as a multipart JPEG HTTP push, either
 * live or from the archive from a given start time and speed. Run checks the query parameters,
 * server state, channel and user rights. AttachQueues then connects the live channel or an
 * ArchivePlayback to a shared frame queue, and the loop waits on that queue, prefixes each frame
 * with a part header and hands it to an asynchronous writer. m_IdleRequestTimeout is the shared
 * stop flag, set by the archive stop signal, by a failed write or by too many empty waits. Run
 * depends on InitializeResponse having already created the queue and its reader.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.IpDevices;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using CommonTools.DataQueue;

/// <summary>
/// Прототип для не HTML сервиса старого формата для RT
/// </summary>
[Obsolete("Устарело от 11.07.2012. Для совместимости")]
[RawRequestProcessorRegInfoAttribute(RequestName = "mjpeg", RequestProcessorType = typeof(MjpegRequestProcessor),
    NeedAuth = true)]
internal class MjpegRequestProcessor : RequestProcessorBase
{
    /// <summary>
    /// Milliseconds per wait on the queue. Multiplied by MaxBufferedWaits it also gives the writer
    /// timeout: 1000 * 25 = 25000.
    /// </summary>
    private const int C_QueueWaitTime = 1000;
    /// <summary>
    /// Every part header begins with this line.
    /// </summary>
    private const string CBoundary = "--myboundary";

    /// <summary>
    /// Shared by all instances and changed only through Interlocked in Run; ActiveRequestsCount
    /// reads it.
    /// </summary>
    static int WatchDogRequestsCounter;

    private readonly PlatformServicesProvider m_PlatformServicesProvider;
    private readonly ArchiveFramesReceiverFabric m_ArchiveFramesReceiverFabric;
    private readonly IAuthorizator m_Authorizator;
    private readonly IChannelsConfigReader m_ChannelsConfigReader;
    private readonly FrameDecodingSession _frameDecodingServiceSession;
    /// <summary>
    /// Connection key used both to attach and to detach the live channel's queues, so detaching
    /// removes only this request's queues.
    /// </summary>
    private readonly Guid m_ConnectionLocalId = Guid.NewGuid();

    /// <summary>
    /// Set to 1 in InitializeResponse and passed to the writer factory.
    /// </summary>
    private byte sessionId;
    protected IResponseState Context;
    protected IFrameStore Settings;
    /// <summary>
    /// Volatile because the archive callback sets it on another thread while the Run loop reads it.
    /// </summary>
    private volatile bool m_IdleRequestTimeout;
    protected IQueueReader<FrameRef> QueueReader;
    /// <summary>
    /// Sources write into this queue and the loop reads it through QueueReader; DetachQueues clears
    /// it.
    /// </summary>
    private DependentFrameQueue queue;
    private IPlaybackSession m_ArchiveRetrieveFramesChainElement;
    private User m_CurrentUser;
    private Guid m_ChannelId;
    /// <summary>
    /// Becomes true only when the client asked for sound=on and the channel has sound enabled.
    /// </summary>
    private bool m_RequestSound;
    private bool IsArchiveMode;
    /// <summary>
    /// Stored in UTC after parsing.
    /// </summary>
    private DateTime m_ArchiveStartTime;
    private double m_ArchiveSpeed;

    /// <summary>
    /// Число выполняющихся запросов
    /// </summary>
    public static int ActiveRequestsCount
    {
        get
        {
            return WatchDogRequestsCounter;
        }
    }

    /// <summary>
    /// Допустимое число ожиданий, при которых в очереди остаются непрочитанные кадры
    /// </summary>
    protected int MaxBufferedWaits = 25;
    /// <summary>
    /// Допустимое число ожиданий без поступления кадров
    /// </summary>
    protected int MaxIdleWaits = 50;

    /// <summary>
    /// Конструктор обработчика запросов HTTP к устаревшему сервису
    /// </summary>
    /// <param name="platformServicesProvider">Поставщик базовых сервисов системы</param>
    /// <param name="frameDecodingService">Поставщик сервиса декодирования кадров</param>
    /// <param name="archiveFramesReceiverFabric">Фабрика загрузчиков архивных фреймов с сервера</param>
    /// <param name="authorizator">Компонент авторизации пользователей</param>
    /// <param name="channelsConfigReader">Получатель информации о видеоканалах из системной конфигурации</param>
    public MjpegRequestProcessor(PlatformServicesProvider platformServicesProvider,
        FrameDecodingService frameDecodingService,
        ArchiveFramesReceiverFabric archiveFramesReceiverFabric,
        IAuthorizator authorizator, IChannelsConfigReader channelsConfigReader)
    {
        m_PlatformServicesProvider = platformServicesProvider;
        m_ArchiveFramesReceiverFabric = archiveFramesReceiverFabric;
        m_Authorizator = authorizator;
        m_ChannelsConfigReader = channelsConfigReader;

        // Each processor opens its own decoding session, used to turn sound frames into sendable
        // fragments.
        _frameDecodingServiceSession = frameDecodingService.NewSession();
    }

    /// <summary>
    /// Инициализирует экземпляр
    /// </summary>
    protected override void InitializeResponse()
    {
        sessionId = 1;
        queue = new DependentFrameQueue(10, 5000, false);
        QueueReader = queue;

        // Chunked transfer is used because the stream has no known length.
        HttpResponse.SendChunked = true;
        HttpResponse.ContentType = MimeTypes.MultipartCompliantJpeg;
        // These headers stop clients and proxies from caching the pushed stream.
        HttpResponse.AddHeader("Cache-Control", "no-cache,no-store,max-age=0,must-revalidate");
        HttpResponse.AddHeader("Pragma", "no-cache");
        HttpResponse.AddHeader("Expires", "Sat, 26 Jul 1997 05:00:00 GMT");
    }

    /// <summary>
    /// Создает цепочки отдачи фреймов из устройств в буфер, из буфера клиентам
    /// </summary>
    protected void AttachQueues()
    {
        // In live mode the queue is attached to the channel's video, and to its sound if
        // requested. In archive mode frames arrive instead through the playback callback.
        if (!IsArchiveMode)
        {
            var rtserver = GatewayResolverFactory.GetServerRealTimeCameraChannel(m_ChannelId);

            rtserver.AttachFrameQueue(ChannelStreamTypes.Video, m_ConnectionLocalId, queue);

            if (m_RequestSound)
                rtserver.AttachFrameQueue(ChannelStreamTypes.Sound, m_ConnectionLocalId, queue);
        }
        else
        {
            m_ArchiveRetrieveFramesChainElement = new ArchivePlayback(m_ArchiveFramesReceiverFabric, m_ChannelId, m_CurrentUser, null, false);
            // The callback routes each archive frame to EnqueueArchiveFrame.
            m_ArchiveRetrieveFramesChainElement.SetCallback(UserAccessForArchiveInfoResponsePacketRetrieved);
            // The speed value is also used to derive the seventh argument, which is true only from
            // 2.0 upward: speed 1.5 gives false and speed 4 gives true.
            m_ArchiveRetrieveFramesChainElement.Play(true,
                m_ArchiveSpeed,
                true,
                false,
                MimeTypes.MjpegRepeatPlay,
                m_ArchiveStartTime,
                m_ArchiveSpeed >= 2.0,
                false,
                false,
                SearchTypes.None);
        }
    }

    /// <summary>
    /// Receives archive frames on the playback's thread and puts copies of them in the queue.
    /// Outside the stop case, only video frames are queued, so archive mode sends no sound.
    /// Exceptions are logged and not passed back to the playback.
    /// </summary>
    private void EnqueueArchiveFrame(FrameEventArgs frm)
    {
        try
        {
            if (frm.StopReason.HasValue)
            {
                // The flag is raised before the final frame is queued, so when the loop wakes for
                // it the condition fails and that frame is not sent.
                m_IdleRequestTimeout = true;
                ((DataQueueBase<FrameRef>)queue).Enqueue(((ArchiveFrameEventArgs)frm).frame.GetCopy());
                return;
            }

            if (RawFramesExtensions.IsVideoFrame(((ArchiveFrameEventArgs)frm).frame.FrameWrapper))
            {
                ((DataQueueBase<FrameRef>)queue).Enqueue(((ArchiveFrameEventArgs)frm).frame.GetCopy());
            }
        }
        catch (Exception ex)
        {
            LoggerFactory.LogException(ex, "Error in recieving frames from archive");
        }
    }

    /// <summary>
    /// Признак прерывания отдачи потока
    /// </summary>
    protected bool IsAborted
    {
        get
        {
            // Always false, so the loop ends only through m_IdleRequestTimeout or an exception.
            return false;
        }
    }

    /// <summary>
    /// Отключается от получения кадров и страхует отключение
    /// </summary>
    protected void DetachQueues()
    {
        // Runs in both modes. The null check covers a channel that does not resolve.
        var rtserver = GatewayResolverFactory.GetServerRealTimeCameraChannel(m_ChannelId);

        if (rtserver != null)
        {
            rtserver.DetachFrameQueue(ChannelStreamTypes.Video, m_ConnectionLocalId);
            if (m_RequestSound)
                rtserver.DetachFrameQueue(ChannelStreamTypes.Sound, m_ConnectionLocalId);
        }

        if (m_ArchiveRetrieveFramesChainElement != null)
        {
            // Playback is stopped before disposal and the field is cleared, so a second call skips
            // this block.
            m_ArchiveRetrieveFramesChainElement.Stop();
            m_ArchiveRetrieveFramesChainElement.Dispose();
            m_ArchiveRetrieveFramesChainElement = null;
        }

        queue = null;
    }

    #region WriteFrameOrTermConnection на основе кадров
    /// <summary>
    /// Builds only the part header: the boundary line, content type, timestamp as the default
    /// DateTime string, and the payload length. A 1234-byte frame gives "Content-Length: 1234". Run
    /// appends the payload itself.
    /// </summary>
    static byte[] BorrowMjpegContentFrame(IReferencedBytes Frame, DateTime time)
    {
        byte[] hdr = Encoding.Default.GetBytes(string.Format("{0}\r\nContent-Type: image/jpeg\r\nTimestamp: {1}\r\nContent-Length: {2}\r\n\r\n", CBoundary, time, Frame.Length));

        return hdr;
    }

    /// <summary>
    /// Same layout as the video header, with an audio content type.
    /// </summary>
    static byte[] BorrowMjpegContentSound(IReferencedBytes Frame, DateTime time)
    {
        byte[] hdr = Encoding.Default.GetBytes(string.Format("{0}\r\nContent-Type: audio, PCMU\r\nTimestamp: {1}\r\nContent-Length: {2}\r\n\r\n", CBoundary, time, Frame.Length));

        return hdr;
    }

    #endregion WriteFrameOrTermConnection на основе кадров

    /// <summary>
    /// Выполняет запрос Mjpeg push  
    /// </summary>
    public override void Run()
    {
        // Holds the channel name when the channel is given by name, and null otherwise.
        var pars = new Tuple<string>(null);

        // A request without a query string is rejected before any parameter is read. Every
        // rejection here goes through SendAccessDenied with its own message.
        if (HttpRequestContext.RawUrl.IndexOf('?') == -1)
        {
            SendAccessDenied("Params required");
            return;
        }

        if (QueryParameters.ContainsKey("mode"))
        {
            // The comparison ignores case, and any other mode value keeps live mode.
            if (string.Compare(QueryParameters["mode"], "archive", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                IsArchiveMode = true;
            }
        }

        if (IsArchiveMode)
        {
            double ss = 1.0;
            if (QueryParameters.ContainsKey("speed"))
            {
                try
                {
                    // The en-US culture makes the dot the decimal separator, so "2.5" parses to
                    // 2.5. A missing speed stays 1.0, and an unparsable one rejects the request.
                    ss = Double.Parse(QueryParameters["speed"], new System.Globalization.CultureInfo("en-US"));
                }
                catch
                {
                    SendAccessDenied("Parsing Speed parameter has failed");
                    return;
                }
            }

            if (!QueryParameters.ContainsKey("starttime"))
            {
                SendAccessDenied("Parameter StartTime should be determined in URL query");
                return;
            }

            // The start time is required in archive mode and is parsed with the current culture.
            // It is then converted to UTC, with an unspecified kind treated as local.
            if (!DateTime.TryParse(QueryParameters["starttime"], out m_ArchiveStartTime))
            {
                SendAccessDenied("Parsing StartTime parameter has failed");
                return;
            }

            m_ArchiveStartTime = m_ArchiveStartTime.ToUniversalTime();

            m_ArchiveSpeed = ss;
        }

        pars = new Tuple<string>(null);

        if (!QueryParameters.ContainsKey("channel") && !QueryParameters.ContainsKey("channelid"))
        {
            SendAccessDenied("Channel name or id should be determined in URL query");
            return;
        }

        // When both channel and channelid are present, channelid wins and the name is ignored.
        if (QueryParameters.ContainsKey("channelid"))
        {
            try
            {
                m_ChannelId = Guid.Parse(QueryParameters["channelid"]);
            }
            catch
            {
                SendAccessDenied("Parsing Channelid parameter has failed");
                return;
            }
        }
        else
        {
            pars = new Tuple<string>(QueryParameters["channel"]);
        }

        // Kept local until the channel is known, so sound is enabled only for a channel that has
        // it.
        bool RequestSound = false;
        if (QueryParameters.ContainsKey("sound"))
        {
            RequestSound = string.Compare(QueryParameters["sound"], "on", StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        if (GatewayResolverFactory.GetCurrentServerState() != ServerStates.Active)
        {
            SendAccessDenied("Server state is not active. State is: " + EnumLocalizer.EnumToString(GatewayResolverFactory.GetCurrentServerState()));
            return;
        }

        SecChannel channdef = null;

        if (pars.Item1 != null && m_ChannelId == Guid.Empty)
        {
            // Name lookup is ordinal and case-sensitive and takes the first match.
            channdef = m_ChannelsConfigReader.SecChannels.FirstOrDefault(channel => string.CompareOrdinal(channel.Name, pars.Item1) == 0);
            if (channdef != null)
            {
                m_ChannelId = channdef.Id;
            }
        }
        else
        {
            channdef = m_ChannelsConfigReader.FindChannelConfig(m_ChannelId).ChDef;
        }

        if (channdef == null)
        {
            SendAccessDenied("Channel is not found");
            return;
        }

        if (channdef.IsDisabled)
        {
            SendAccessDenied("Channel is disabled. Check your configuration");
            return;
        }

        bool access_is_denied = false;

        // Archive streaming needs archive rights and live streaming needs real-time rights for the
        // same channel.
        if (IsArchiveMode)
        {
            if (!m_Authorizator.IsGrantedArchiveForUser(ChannelAccessContext, m_ChannelId))
            {
                access_is_denied = true;
            }
        }
        else
        {
            if (!m_Authorizator.IsGrantedRtForUser(ChannelAccessContext, m_ChannelId))
            {
                access_is_denied = true;
            }
        }

        if (access_is_denied)
        {
            SendAccessDenied("Access denied");
            return;
        }

        if (RequestSound && channdef.IsSoundOn)
        {
            m_RequestSound = true;
        }

        // The request body is not used, so the input stream is closed before streaming starts.
        HttpRequestContext.InputStream.Close();

        QueueReader.IsClientServerQueue = true;

        var handle = QueueReader.GetWaitHandle();
        using (var asynchrnonousWriter = m_PlatformServicesProvider.GetAsyncWriterFabric().NewAsyncBufferWriter(HttpResponse.OutputStream, sessionId, C_QueueWaitTime * MaxBufferedWaits))
        {
            int idle = 0;

            // The counter goes up before the try, so the decrement in finally always pairs with
            // it.
            Interlocked.Increment(ref WatchDogRequestsCounter);
            try
            {
                // Attaching happens inside the try, so a failure here still reaches the detach in
                // finally.
                AttachQueues();  // AttachFrameQueue // start play

                int emptyActiveFrames = 0;
                while (!IsAborted && !m_IdleRequestTimeout)
                {
                    // A signalled wait resets both counters. A null dequeue is skipped without
                    // counting as idle.
                    if (handle.WaitOne(C_QueueWaitTime) && !m_IdleRequestTimeout)
                    {
                        emptyActiveFrames = 0;
                        idle = 0;

                        var frameref = QueueReader.Dequeue();

                        if (frameref == null)
                        {
                            continue;
                        }

                        IReferencedBytes bmp;
                        
                        // Sound frames go through the decoding session, and a null fragment is
                        // skipped. Video bytes are sent as stored, without decoding.
                        if (frameref.FrameWrapper.IsSoundFrame())
                        {
                            bmp = _frameDecodingServiceSession.GetSoundFragment(frameref);
                            if (bmp == null)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            bmp = frameref.FrameWrapper.UndecodedRefData;
                        }

                        // Any frame that is not video gets the audio header.
                        var header = frameref.FrameWrapper.IsVideoFrame()
                            ? BorrowMjpegContentFrame(bmp, frameref.FrameWrapper.TimeStamp)
                            : BorrowMjpegContentSound(bmp, frameref.FrameWrapper.TimeStamp);

                        // Header and payload are joined into one buffer so that each part needs a
                        // single write. The payload is copied from its Offset within the shared
                        // Buffer.
                        var bufToTransfer = new byte[header.Length + bmp.Length];
                        Buffer.BlockCopy(header, 0, bufToTransfer, 0, header.Length);
                        Buffer.BlockCopy(
                            bmp.Buffer, bmp.Offset, bufToTransfer, header.Length, bmp.Length);

                        // A failed write stops the stream through the same flag as a timeout.
                        if (!asynchrnonousWriter.Write(bufToTransfer, 0, bufToTransfer.Length, false))
                        {
                            m_IdleRequestTimeout = true;
                        }
                    }
                    else
                    {
                        // After a timed-out wait, idle always grows, and emptyActiveFrames grows
                        // only if frames are still queued. With 1000 ms waits, 50 timeouts in a
                        // row (about 50 s) or 25 timeouts with unread data end the request.
                        if (QueueReader.HasData)
                        {
                            emptyActiveFrames++;
                        }
                        idle++;
                    }

                    if (!m_IdleRequestTimeout)
                    {
                        if (emptyActiveFrames >= MaxBufferedWaits)
                        {
                            m_IdleRequestTimeout = true;
                        }

                        if (idle >= MaxIdleWaits)
                        {
                            m_IdleRequestTimeout = true;
                        }
                    }
                }

            }
            catch (System.Net.HttpListenerException)
            {
                // Only these two exception types are caught and logged at debug level; any other
                // exception propagates after finally runs.
                ErrorLogger.WriteDebugLog(this, "BeginWrite HttpListenerException.");
            }
            catch (NullReferenceException)
            {
                ErrorLogger.WriteDebugLog(this, "BeginWrite NullReferenceException.");
            }
            finally
            {
                // The reader is disposed before DetachQueues, which then clears the queue field.
                Interlocked.Decrement(ref WatchDogRequestsCounter);

                QueueReader.Dispose();
                DetachQueues();
            }
        }
    }

    /// <summary>
    /// The playback id is ignored; only the frame is forwarded.
    /// </summary>
    private void UserAccessForArchiveInfoResponsePacketRetrieved(Guid id, FrameEventArgs frm)
    {
        EnqueueArchiveFrame(frm);
    }
}
