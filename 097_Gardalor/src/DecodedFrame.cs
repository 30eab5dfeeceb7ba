/*
 * Represents a media frame that keeps its undecoded bytes and decodes them on demand through up to
 * six decoding routes, each indexed by its FrameDecodings value into parallel route and state
 * arrays. A subclass registers routes with RegisterDecoder, a caller attaches a session with
 * SetDecoder, and TryDecode then runs the route's delegate through Decode. Two locks guard a
 * decode: a stop-request handshake on the busy session, and per-route wait counters on the frame.
 * Decoded output may come from pooled buffers. A consumer count decides when those buffers are
 * returned, and a return is deferred while any decode is still running.
 */
using Gardalor;
using CommonTools;
using System;
using System.Threading;

using QuabeTec.DecodingSystem;
using Gardalor.RealTimeFrameProviding;



public abstract class DecodableFrame : FrameBase, IFrameLogging
{
    #region Static Members

    /// <summary>
    /// Shared by all frames and returned through the explicit IFrameLogging.LoggerInstance
    /// property.
    /// </summary>
    private static IMcLogger logger;

    /// <summary>
    /// Runs once per type. It throws GardalorException if a Guid's byte form is not 16 bytes long,
    /// and otherwise creates the shared logger.
    /// </summary>
    static DecodableFrame()
    {
        if (Guid.NewGuid().ToByteArray().Length != 16)
            throw new GardalorException("JDX. Ошибка платформы. Несоответствия типов.");
        logger = ErrorLog.GetLogger("Frame");
    }

    #endregion


    #region Virtual filds & properties
    public FrameId id;
    public Guid SourceId;
    public DateTime TimeStamp;
    public DateTime ReceivedTime;
    public int DependenciesCount;

    /// <summary>
    /// The base class reports no frame type and MJPEG encoding; subclasses override both.
    /// </summary>
    public virtual FrameTypes FrameType
    {
        get
        {
            return FrameTypes.NoFrame;
        }
    }

    public virtual FrameEncodingFormats EncodingFormat
    {
        get
        {
            return FrameEncodingFormats.MJPEG;
        }
    }

    #endregion


    #region Filds
    /// <summary>
    /// Set after the first successful pooled decode, so any later successful decode of the same
    /// frame is logged as a repeat.
    /// </summary>
    private volatile bool wasDecoded = false;
    /// <summary>
    /// Read only in Decode, where it suppresses the repeat-decoding log message.
    /// </summary>
    public volatile bool IsDecodingStopped = false;


    /// <summary>
    /// Optional pool for decoded data. When it is null, Decode leaves filling decodedData to the
    /// delegate and skips every acquire, update and release call.
    /// </summary>
    public DataBuffers<object> DecodedDataBuffers
    {
        get { return _decodedDataBuffers; }
        set { _decodedDataBuffers = value; }
    }

    [NonSerialized]
    DataBuffers<object> _decodedDataBuffers;

    public BytesBuffers BuffBgr
    {
        get { return _buffBgr; }
        set { _buffBgr = value; }
    }

    [NonSerialized]
    BytesBuffers _buffBgr;

    public BytesBuffers BuffYCbCr
    {
        get { return _buffYCbCr; }
        set { _buffYCbCr = value; }
    }

    [NonSerialized]
    BytesBuffers _buffYCbCr;

    public BytesBuffers BuffRawYCbCr
    {
        get { return _buffRawYCbCr; }
        set { _buffRawYCbCr = value; }
    }

    [NonSerialized]
    BytesBuffers _buffRawYCbCr;

    /// <summary>
    /// Reads and writes under the frame lock. After buffers are released the value is -1, not 0.
    /// </summary>
    public int ConsumerCount
    {
        get
        {
            lock (this)
            {
                return consumerCount;
            }
        }
        set
        {
            lock (this)
            {
                consumerCount = value;
            }
        }
    }

    /// <summary>
    /// Ignored once the frame is inactive, so consumers cannot be added to a frame that has been
    /// retired.
    /// </summary>
    public virtual void AddConsumers(int cnt)
    {
        if (!IsActive)
            return;
        lock (this)
        {
            consumerCount += cnt;
        }
    }

    /// <summary>
    /// Decrements only while the count is positive, and requests a release only when the count
    /// lands exactly on zero. For example, 2 then DelConsumers(1) gives 1 and keeps the buffers; a
    /// second DelConsumers(1) gives 0, releases them and leaves -1.
    /// </summary>
    public virtual void DelConsumers(int cnt)
    {
        if (!IsActive)
            return;
        lock (this)
        {
            if (consumerCount > 0)
            {
                consumerCount -= cnt;
            }

            if (consumerCount == 0)
            {
                ReleaseIfUnused();
            }
        }
    }

    /// <summary>
    /// Этот объект может занимать достаточно много памяти и поэтому очищается по первому требованию.
    /// </summary>
    [NonSerialized]
    protected object decodedData;

    /// <summary>
    /// Этот объект освобождается при декодировании.
    /// </summary>
    [NonSerialized]
    protected IReferencedBytes undecodedBytes;

    /// <summary>
    /// 0 means unused and eligible for release, and -1 marks buffers that TryReleaseBuffers has
    /// already handled.
    /// </summary>
    [NonSerialized]
    private volatile int consumerCount;

    /// <summary>
    /// Number of Decode calls currently inside their delegate. While it is above zero, a release
    /// only sets releasePending.
    /// </summary>
    [NonSerialized]
    private int decodingCount;

    /// <summary>
    /// Set when a release was requested during a decode. The last decode to finish performs it
    /// through ReleaseBuffersIfPending.
    /// </summary>
    [NonSerialized]
    private bool releasePending;

    /// <summary>
    /// When false, AddConsumers, DelConsumers and TryReleaseBuffers do nothing, and Decode skips
    /// its no-consumer buffer return.
    /// </summary>
    public volatile bool IsActive = true;

    /// <summary>
    /// Six slots indexed by (byte)FrameDecodings. A slot stays null until RegisterDecoder fills it,
    /// and any value of 6 or more would index past the arrays.
    /// </summary>
    protected DecodingRoute[] decodingRoutes = new DecodingRoute[6];

    /// <summary>
    /// Данные для каждого из возможных способов декодирования.
    /// </summary>
    protected DecoderState[] decoderStates = new DecoderState[6];

    #endregion


    #region Functions

    /// <summary>
    /// Keeps the bytes until a subclass decodes them; the parameterless constructor leaves
    /// undecodedBytes null.
    /// </summary>
    public DecodableFrame(IReferencedBytes ent)
    {
        undecodedBytes = ent; // Инициализация временных структур
    }

    public DecodableFrame()
    {
        ;
    }

    #endregion


    #region Виртуальные свойства

    /// <summary>
    /// Returns data only while the base decoding is marked ready, and ReleaseBuffers clears that
    /// flag. The base decoding must be registered, because its state slot is dereferenced without a
    /// null check.
    /// </summary>
    public Object CurrentDecodedData // Готовый кадр, если декодирован. В общем случае не является байтами.
    {
        get
        {
            if (decoderStates[(byte)DecodingBase.BaseDecoding].IsReady)
                return decodedData;

            return null;
        }
    }

    public IReferencedBytes ReferencedBytes // Нераскодированный кадр в двоичном виде
    {
        get
        {
            return undecodedBytes;
        }
    }

    /// <summary>
    /// Идентификатор для пула данных.
    /// </summary>
    public Guid BufferId
    {
        get
        {
            lock (this)
            {
                return bufferId;
            }
        }
        set
        {
            lock (this)
            {
                bufferId = value;
            }
        }
    }

    private Guid bufferId;

    /// <summary>
    /// Идентификатор для пула данных кадра Rgb.
    /// </summary>
    public Guid BgrBufferId
    {
        get
        {
            lock (this)
            {
                return bgrBufferId;
            }
        }
        set
        {
            lock (this)
            {
                bgrBufferId = value;
            }
        }
    }

    protected Guid bgrBufferId;

    /// <summary>
    /// Идентификатор для пула данных кадра в формате YCbCr.
    /// </summary>
    public Guid YCbCrBufferId
    {
        get
        {
            lock (this)
            {
                return yCbCrBufferId;
            }
        }
        set
        {
            lock (this)
            {
                yCbCrBufferId = value;
            }
        }
    }

    protected Guid yCbCrBufferId;

    /// <summary>
    /// Идентификатор для пула данных кадра для алгоритмов детекции и распознавания.
    /// </summary>
    public Guid RawYCbCrBufferId
    {
        get
        {
            lock (this)
            {
                return rawYCbCrBufferId;
            }
        }
        set
        {
            lock (this)
            {
                rawYCbCrBufferId = value;
            }
        }
    }

    protected Guid rawYCbCrBufferId;

    /// <summary>
    /// Данные кадра Rgb.
    /// </summary>
    protected byte[] bgrBytes;

    /// <summary>
    /// Данные кадра в формате YCbCr.
    /// </summary>
    protected byte[] yCbCrBytes;

    /// <summary>
    /// Данные кадра для алгоритмов детекции и распознавания.
    /// </summary>
    protected byte[] rawYCbCrBytes;

    #endregion


    #region Protected methods

    /// <summary>
    /// Вызывает метод для декодирования кадра.
    /// </summary>
    protected bool Decode(FrameDecodings decoding)
    {
        lock (this)
        {
            // A fresh id is assigned first so BufferId is never left holding a previous buffer's
            // id. When a pool exists, the id the pool returns through the ref argument replaces
            // it.
            BufferId = Guid.NewGuid();
            if (_decodedDataBuffers != null)
            {
                Guid guid2 = Guid.Empty;
                decodedData = _decodedDataBuffers.AcquireBuffer(ref guid2);
                BufferId = guid2;
            }
            // Counted under the lock before the delegate runs, so a concurrent TryReleaseBuffers
            // defers instead of freeing the buffer being filled.
            decodingCount++;
        }
        DecoderState bstatus = decoderStates[(byte)decoding];

        bool bl;
        try
        {
            // The delegate runs outside the frame lock, so consumer and release calls from other
            // threads are not blocked during a long decode.
            bl = bstatus.DecodeDelegate(bstatus.Decoder);
        }
        catch
        {
            // On an exception the decode count is still restored and any deferred release is
            // performed before the exception propagates.
            lock (this)
            {
                decodingCount--;
                ReleaseBuffersIfPending();
            }
            throw;
        }
        lock (this)
        {
            decodingCount--;
            if (bl)
            {
                bstatus.IsReady = true;
                DecodingRoute bs = decodingRoutes[(byte)decoding];
                // A successful primary decoding also marks each secondary decoding of its route as
                // ready, without running their delegates.
                for (int len = 0; len < bs.SecondaryDecodings.Length; len++)
                {
                    decoderStates[(byte)(bs.SecondaryDecodings[len])].IsReady = true;
                }
                if (_decodedDataBuffers != null)
                {
                    if (wasDecoded && !IsDecodingStopped)
                    {
                        logger.LogInfo(String.Format("***Повторное декодирование кадра: NumInSeq={0}, srcId={1}", id.NumInSeq, this.SourceId));
                    }

                    wasDecoded = true;
                    // Hands the filled decodedData back to the pool under the id acquired above.
                    _decodedDataBuffers.UpdateBuffer(BufferId, decodedData);
                }
            }
            else
            {
                bstatus.IsFailed = true;
                ErrorLog.GetLogger("ErrorDecoder").LogInfo("Не удалось продекодировать кадр " + id.NumInSeq + ".");
                if (_decodedDataBuffers != null)
                {
                    _decodedDataBuffers.ReleaseBuffer(BufferId);
                }
            }
            // When no consumer is registered, the pooled buffer is returned right after decoding.
            // decodedData still references the object here.
            if (_decodedDataBuffers != null && IsActive && ConsumerCount <= 0)
            {
                _decodedDataBuffers.ReleaseBuffer(BufferId);
            }
            // Runs last, so a release requested during this decode happens only after the result
            // has been recorded.
            ReleaseBuffersIfPending();
        }

        return bl;
    }

    /// <summary>
    /// Implements a per-route lock with WaitCount as the counter. The decoding is taken only when
    /// its own count is 0, and taking it also raises the count of every primary decoding in its
    /// route. For example, with route A whose primaries are [B], acquiring A leaves A=1 and B=1, so
    /// a thread asking for B waits until A is released.
    /// </summary>
    protected void AcquireDecodingLock(FrameDecodings decoding)
    {
        bool acquired = false;
        while (!acquired)
        {
            DecoderState bstatus = decoderStates[(byte)decoding];
            lock (this)
            {
                if (bstatus.WaitCount == 0)
                {
                    bstatus.WaitCount++;
                    DecodingRoute bs = decodingRoutes[(byte)decoding];
                    FrameDecodings[] fds = bs.PrimaryDecodings;
                    for (int len = 0; len < fds.Length; len++)
                    {
                        decoderStates[(byte)fds[len]].WaitCount++;
                    }

                    acquired = true;
                    // Events are reset while the lock is held, so threads that arrive later block
                    // until ReleaseDecodingLock sets them again.
                    if (bstatus.WaitEvent != null)
                    {
                        bstatus.WaitEvent.Reset();
                    }

                    for (int len = 0; len < decodingRoutes[(byte)decoding].PrimaryDecodings.Length; len++)
                    {
                        if (decoderStates[(byte)bs.PrimaryDecodings[len]].WaitEvent != null)
                        {
                            decoderStates[(byte)bs.PrimaryDecodings[len]].WaitEvent.Reset();
                        }
                    }
                }
                else
                {
                    // The event is created lazily, only once a thread actually has to wait.
                    if (bstatus.WaitEvent == null)
                    {
                        bstatus.WaitEvent = new ManualResetEvent(false);
                    }
                }
            }

            if (!acquired)
            {
                // Waits outside the frame lock, then loops and rechecks WaitCount, because another
                // thread may take the decoding first after the event is set.
                bstatus.WaitEvent.WaitOne();
            }
        }
    }

    /// <summary>
    /// Reverses AcquireDecodingLock by decrementing the same counters and setting every existing
    /// event. Woken threads recheck their counts themselves.
    /// </summary>
    protected void ReleaseDecodingLock(FrameDecodings decoding)
    {
        lock (this)
        {
            DecoderState bstatus = decoderStates[(byte)decoding];
            bstatus.WaitCount--;

            DecodingRoute bs = decodingRoutes[(byte)decoding];
            for (int len = 0; len < bs.PrimaryDecodings.Length; len++)
            {
                DecoderState bds = decoderStates[(byte)bs.PrimaryDecodings[len]];
                bds.WaitCount--;
                if (bds.WaitEvent != null)
                {
                    bds.WaitEvent.Set();
                }
            }
            if (bstatus.WaitEvent != null)
            {
                bstatus.WaitEvent.Set();
            }
        }
    }

    /// <summary>
    /// Вызывает метод для раскодирования кадра
    /// </summary>
    public bool TryDecode(FrameDecodings decoding)
    {
        bool bs = false;
        bool stopRequested = false;
        DecoderSession session;
        try
        {
            // These checks return false before any lock is taken: the route is unregistered, no
            // session is attached, or an earlier attempt already failed.
            if (decodingRoutes[(byte)decoding] == null)
                return false;

            session = decoderStates[(byte)decoding].Decoder;

            if (session == null)
                return false;

            if (IsDecodingFailedIn(decoding))
                return false;

            // When the session is busy, the caller claims it by setting IsStopRequested under a
            // Monitor on the session. A second claimant creates FrameReadySignal and waits until
            // the first clears the flag in the finally block below.
            if (session.IsBusy)
            {
                bool acquired = false;
                while (!acquired)
                {
                    DecoderSession sessionLock = session;
                    bool lockTaken = false;
                    try
                    {
                        System.Threading.Monitor.Enter(sessionLock, ref lockTaken);
                        if (!session.IsStopRequested)
                        {
                            session.IsStopRequested = true;
                            stopRequested = true;
                            acquired = true;
                            if (session.FrameReadySignal != null)
                            {
                                session.FrameReadySignal.Reset();
                            }
                        }
                        else
                        {
                            if (session.FrameReadySignal == null)
                            {
                                session.FrameReadySignal = new System.Threading.ManualResetEvent(false);
                            }
                        }
                    }
                    finally
                    {
                        if (lockTaken) System.Threading.Monitor.Exit(sessionLock);
                    }

                    if (!acquired)
                    {
                        session.FrameReadySignal.WaitOne();
                    }
                }
            }
            try
            {
                // Returning here still passes through the finally block, so a stop request taken
                // above is always cleared.
                if (session.IsDisposed)
                    return false;

                AcquireDecodingLock(decoding);
                try
                {
                    // Rechecked after the route lock is taken, because another thread may have
                    // finished or failed this decoding while this one waited.
                    if (IsDecodedIn(decoding))
                    {
                        bs = true; // Уже декодирован другим потоком.
                    }
                    else if (IsDecodingFailedIn(decoding))
                    {
                        bs = false; // Ошибка декодирования в другом потоке.
                    }
                    else
                    {
                        if (session.IsDisposed)
                            return false;

                        // Only this branch calls Decode, and OnFrameDecoded runs only when Decode
                        // returns true.
                        bs = Decode(decoding);
                        if (bs)
                            OnFrameDecoded(decoding);
                    }
                }
                finally
                {
                    ReleaseDecodingLock(decoding);
                }
            }
            finally
            {
                // Clears the stop request and sets the signal so a waiting claimant can retry.
                // This runs even when the body above returns early.
                if (stopRequested)
                {
                    DecoderSession sessionLock = session;
                    bool lockTaken = false;
                    try
                    {
                        System.Threading.Monitor.Enter(sessionLock, ref lockTaken);
                        session.IsStopRequested = false;
                        if (session.FrameReadySignal != null)
                        {
                            session.FrameReadySignal.Set();
                        }
                    }
                    finally
                    {
                        if (lockTaken) System.Threading.Monitor.Exit(sessionLock);
                    }
                }
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            throw;
        }
        catch (System.OutOfMemoryException ex)
        {
            ErrorLog.LogException(ex, "Сбрасываем.");
        }
        catch (Gardalor.FrameException ex)
        {
            bs = false;
            decoderStates[(byte)decoding].IsFailed = true;
            ErrorReporter.LogException(this, ex, "");
        }
        catch (Exception ex)
        {
            bs = false;
            decoderStates[(byte)decoding].IsFailed = true;
            ErrorReporter.LogException(this, ex, "Неизвестная ошибка при декодировании кадра.");
        }
        return bs;
    }

    /// <summary>
    /// Shorthand that decodes through the base decoding route.
    /// </summary>
    public bool TryDecode()
    {
        return TryDecode(DecodingBase.BaseDecoding);
    }

    /// <summary>
    /// Hook called after each successful decode performed by this thread; it is not called when
    /// another thread's result is reused.
    /// </summary>
    protected virtual void OnFrameDecoded(FrameDecodings decoding)
    {
        ;
    }

    /// <summary>
    /// Releases when the count is 0, or when it is negative and some data is still held. Setting
    /// the count to -1 keeps a second call from releasing again once all the data fields are null.
    /// </summary>
    private void TryReleaseBuffers()
    {
        lock (this)
        {
            if (!IsActive)
                return;

            if (consumerCount == 0 ||
                (consumerCount < 0 &&
                 (decodedData != null || 
                  bgrBytes != null ||
                  yCbCrBytes != null ||
                  rawYCbCrBytes != null)))
            {
                consumerCount = -1;
                if (decodingCount > 0)
                    releasePending = true;
                else
                    ReleaseBuffers();
            }
        }
    }

    /// <summary>
    /// Callers hold the frame lock. The deferred release runs only after the last running decode
    /// has finished.
    /// </summary>
    private void ReleaseBuffersIfPending()
    {
        if (releasePending && decodingCount == 0)
        {
            releasePending = false;
            ReleaseBuffers();
        }
    }

    /// <summary>
    /// Returns each pooled buffer whose pool is set, then drops the references. Only the base
    /// decoding's ready flag is cleared, so CurrentDecodedData returns null afterwards.
    /// </summary>
    protected virtual void ReleaseBuffers()
    {
        if (_decodedDataBuffers != null)
        {
            _decodedDataBuffers.ReleaseBuffer(BufferId);
        }

        decodedData = null;
        decoderStates[(byte)DecodingBase.BaseDecoding].IsReady = false;

        if (_buffBgr != null)
        {
            _buffBgr.ReleaseBuffer(bgrBufferId);
        }
        bgrBytes = null;

        if (_buffYCbCr != null)
        {
            _buffYCbCr.ReleaseBuffer(yCbCrBufferId);
        }
        yCbCrBytes = null;

        if (_buffRawYCbCr != null)
        {
            _buffRawYCbCr.ReleaseBuffer(rawYCbCrBufferId);
        }
        rawYCbCrBytes = null;
    }

    /// <summary>
    /// The lock is re-entrant, so calling this from DelConsumers, which already holds it, is
    /// allowed.
    /// </summary>
    public void ReleaseIfUnused()
    {
        lock (this)
        {
            this.TryReleaseBuffers();
        }
    }
    #endregion



    /// <summary>
    /// Fails with false when the decoding was never registered; otherwise it replaces any earlier
    /// session.
    /// </summary>
    public bool SetDecoder(FrameDecodings decoding, DecoderSession session)
    {
        lock (this)
        {
            if (decoderStates[(byte)decoding] == null) // Декодер – не включен.
                return false;
            decoderStates[(byte)decoding].Decoder = session;
            return true;
        }
    }

    [Obsolete("Используй явно переопределение метода с указанием типом декодирования")]
    public bool SetDecoder(DecoderSession session)
    {
        return SetDecoder(DecodingBase.BaseDecoding, session);
    }

    public DecoderSession GetDecoder(FrameDecodings decoding)
    {
        lock (this)
        {
            if (decoderStates[(byte)decoding] == null) // Декодер – не включен.
                return null;
            return decoderStates[(byte)decoding].Decoder;
        }
    }

    public DecoderSession GetDecoder()
    {
        return GetDecoder(DecodingBase.BaseDecoding);
    }

    /// <summary>
    /// Each slot accepts one route. A second registration for the same decoding returns false and
    /// keeps the first route and its state.
    /// </summary>
    protected bool RegisterDecoder(DecodingRoute route, DecoderPredicate predicate) // Подключить метод декодирования данных
    {
        lock (this)
        {
            int index = (byte)route.Decoding;
            if (decodingRoutes[index] != null)
                return false;
            decodingRoutes[index] = route;
            decoderStates[index] = new DecoderState() { DecodeDelegate = predicate, };
            return true;
        }
    }

    /// <summary>
    /// Является ли данный тип декодирования данных уже декодированным.
    /// </summary>
    public bool IsDecodedIn(FrameDecodings decoding)
    {
        // Throws if the decoding is unregistered, because its state slot is null.
        return decoderStates[(byte)decoding].IsReady;
    }

    /// <summary>
    /// Проверяет является ли кадр декодированным.
    /// </summary>
    public bool IsDecoded
    {
        get
        {
            return IsDecodedIn(DecodingBase.BaseDecoding);
        }
    }

    public bool IsDecodingFailedIn(FrameDecodings decoding)
    {
        return decoderStates[(byte)decoding].IsFailed;
    }

    /// <summary>
    /// Была ли ошибка декодирования 
    /// </summary>
    public bool IsDecodingFailed()
    {
        return IsDecodingFailedIn(DecodingBase.BaseDecoding);
    }

    /// <summary>
    /// Holds the per-decoding status: the ready and failed flags, the wait counter and its event
    /// used by the route lock, and the delegate that Decode invokes with the session.
    /// </summary>
    public class DecoderState //  Номер при этом это индекс в массиве декодеров
    {
        public DecoderSession Decoder;
        public volatile bool IsReady;
        public volatile bool IsFailed;
        public int WaitCount;
        public ManualResetEvent WaitEvent;
        public DecoderPredicate DecodeDelegate;
    }


    /// <summary>
    /// Prefixes the given text with the frame's source, type and sequence ids. A missing byte
    /// buffer is reported as length 0.
    /// </summary>
    string IFrameLogging.GetFormattedLogStr(string info)
    {
        int undecodedLength = undecodedBytes == null ? 0 : undecodedBytes.Length;
        return String.Format("SrcId = {0}, FrameType = {1}, UndecodedLength = {2} SeqId = {3} NumInSeq = {4}\n{5}", SourceId, GetType().Name, undecodedLength, id.SeqId, id.NumInSeq, info);
    }

    IMcLogger IFrameLogging.LoggerInstance
    {
        get
        {
            return logger;
        }
    }


    /// <summary>
    /// Copies the sequence id, the timestamps and the dependency count from the raw frame. SourceId
    /// and the decoding state are left unchanged.
    /// </summary>
    public void InitFromRawFrame(RawFrameWrapper rawFrame)
    {
        this.id.SeqId = rawFrame.Id.SeqId;
        this.id.NumInSeq = rawFrame.Id.NumInSeq;
        this.TimeStamp = rawFrame.TimeStamp;
        this.ReceivedTime = rawFrame.ReceivedTime;
        this.DependenciesCount = rawFrame.DependenciesCount;
    }
}



internal abstract class RealTimeFrameBase : FrameBasePartImpl
{
    /// <summary>
    /// Passes the frame bytes straight to the base constructor and adds no state of its own.
    /// </summary>
    protected RealTimeFrameBase(IReferencedBytes frameBytes)
        : base(frameBytes)
    {
        ;
    }
}
