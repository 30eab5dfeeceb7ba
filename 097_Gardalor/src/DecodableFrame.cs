/*
 * Holds a frame's encoded source bytes and runs the decodings registered for it, keeping decoded
 * output in per-frame buffers taken from stream-level pools. Derived frames call RegisterDecoding
 * for each decoding, callers attach a decoder with SetInput, and Decode then runs the pipeline.
 * Decode serialises use of a shared decoder, BeginDecoding and EndDecoding coordinate a decoding
 * with the decodings it requires, and DecodeCore runs the callback and stores its result. Consumer
 * counting through AddConsumers and DelConsumers calls Release at zero, which frees decoded data;
 * freeing DecodeBuffers waits while a DecodeCore is still running. Mutable state is guarded by
 * lock(this).
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using Gardalor;
using QuabeTec;
using QuabeTec.DecodingSystem;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.Frames;
using Gardalor.RealTimeFrameProviding;
using Common;
using Common.Tools;
using MacroscopSDK;

public abstract class DecodableFrame : FrameBase, IFrameLog
{
    /// <summary>
    /// One logger shared by all frames, created in the static constructor and also returned through
    /// IFrameLog.LoggerInstance.
    /// </summary>
    private static IMcLogger logger;
    /// <summary>
    /// Sequence identity filled by InitFromRawFrame; its SeqId and NumInSeq appear in log and error
    /// messages.
    /// </summary>
    public FrameId id;

    public Guid SourceId;
    public DateTime TimeStamp;
    public DateTime ReceivedTime;
    public int DependenciesCount;

    /// <summary>
    /// Item taken from DecodeBuffers when DecodeCore starts; DecodedItem returns it only while the
    /// Bmp decoding is marked decoded, and a release sets it to null.
    /// </summary>
    [NonSerialized]
    protected object acquiredItem;
    [NonSerialized]
    protected IReferencedBytes SourceBytes;

    /// <summary>
    /// Becomes true after a successful decode whose result is committed to DecodeBuffers; a later
    /// successful decode then logs a repeated-decoding message unless IsRedecodeAllowed is true.
    /// </summary>
    private volatile bool wasDecoded = false;
    public volatile bool IsRedecodeAllowed = false;
    /// <summary>
    /// These per-frame buffer wrappers are created by SetupBuffers. They are disposed and set to
    /// null on release, and DecodeBuffers also on decode failure; a null wrapper means there is
    /// nothing to store into or free.
    /// </summary>
    [NonSerialized]
    private ItemDataBuffer<Object> decodeBuffers;
    [NonSerialized]
    private ItemDataBuffer<byte[]> blocksBuffers;
    [NonSerialized]
    private ItemDataBuffer<byte[]> bgrBuffers;
    [NonSerialized]
    private ItemDataBuffer<byte[]> yCbCrBuffers;
    [NonSerialized]
    private ItemDataBuffer<byte[]> rawYCrCbBuffers;
    /// <summary>
    /// число зависимых кадров для данного кадра. 
    /// Если -1 значит кадр более не нужен    
    /// </summary>
    [NonSerialized]
    private volatile int consumerCount = 0;
    /// <summary>
    /// Number of DecodeCore calls currently running their decoder callback; while it is above zero,
    /// ReleaseDecodedData defers freeing DecodeBuffers and acquiredItem.
    /// </summary>
    [NonSerialized]
    private int decodeCoreCount = 0;
    /// <summary>
    /// Set when a release arrives while DecodeCore is running; ReleasePendingDecodeBuffers
    /// completes that release once the last DecodeCore finishes.
    /// </summary>
    [NonSerialized]
    private bool decodeReleasePending = false;

    /// <summary>
    /// Returns the enum's default value unless a derived frame overrides it; EncodingFormat below
    /// follows the same rule.
    /// </summary>
    public virtual FrameTypes FrameType
    {
        get
        {
            FrameTypes frameType = default(FrameTypes);
            return frameType;
        }
    }
    public virtual FrameEncodingFormats EncodingFormat
    {
        get
        {
            FrameEncodingFormats encodingFormat = default(FrameEncodingFormats);
            return encodingFormat;
        }
    }
    /// <summary>
    /// Checks that a Guid serialises to 16 bytes; if not, the GardalorException thrown here makes
    /// every later use of the type fail with a TypeInitializationException.
    /// </summary>
    static DecodableFrame()
    {
        if (System.Guid.NewGuid().ToByteArray().Length != 16)
        {
            throw new GardalorException("QTR. Ошибка платформы. Несоответствия типов.");
        }
        DecodableFrame.logger = ErrorLogger.GetLogger("Frame");
    }
    /// <summary>
    /// Returns false and attaches nothing when the decoding was never registered; otherwise the
    /// decoder becomes the input that Decode passes to the callback.
    /// </summary>
    public bool SetInput(FrameDecodings decoding, DecoderBase decoder)
    {
        lock (this)
        {
            if (this.DecodingStates[(int)decoding] == null)
            {
                return false;
            }
            this.DecodingStates[(int)decoding].Input = decoder;
        }
        return true;
    }
    /// <summary>
    /// Returns null for an unregistered decoding as well as for a registered one with no input yet,
    /// which is what CanDecode relies on.
    /// </summary>
    public DecoderBase GetInput(FrameDecodings decoding)
    {
        lock (this)
        {
            if (this.DecodingStates[(int)decoding] == null)
            {
                return null;
            }
            return this.DecodingStates[(int)decoding].Input;
        }
    }
    /// <summary>
    /// The decoding is registered and has its decoder, so the frame can be decoded that way.
    /// </summary>
    public bool CanDecode(FrameDecodings decoding)
    {
        return this.GetInput(decoding) != null;
    }

    /// <summary>
    /// Shorthand for the Bmp decoding, the default used by IsDecoded, IsDecodingFailed() and
    /// DecodedItem.
    /// </summary>
    public DecoderBase GetInput()
    {
        return this.GetInput(KnownFrameDecodings.BmpFrameDecoding);
    }
    /// <summary>
    /// Only this wrapper has a private setter, so outside code can replace the other four buffers
    /// but not DecodeBuffers.
    /// </summary>
    public ItemDataBuffer<Object> DecodeBuffers
    {
        get { return this.decodeBuffers; }
        private set { this.decodeBuffers = value; }
    }
    public ItemDataBuffer<byte[]> BlocksBuffers
    {
        get { return this.blocksBuffers; }
        set { this.blocksBuffers = value; }
    }
    public ItemDataBuffer<byte[]> BgrBuffers
    {
        get { return this.bgrBuffers; }
        set { this.bgrBuffers = value; }
    }
    public ItemDataBuffer<byte[]> YCbCrBuffers
    {
        get { return this.yCbCrBuffers; }
        set { this.yCbCrBuffers = value; }
    }
    public ItemDataBuffer<byte[]> RawYCrCbBuffers
    {
        get { return this.rawYCrCbBuffers; }
        set { this.rawYCrCbBuffers = value; }
    }
    /// <summary>
    /// число зависимых кадров для данного кадра. 
    /// Если -1 значит кадр более не нужен    
    /// </summary>
    public int ConsumerCount
    {
        get
        {
            lock (this)
            {
                return this.consumerCount;
            }
        }
        set
        {
            lock (this)
            {
                this.consumerCount = value;
            }
        }
    }
    /// <summary>
    /// Does nothing when IsReferenceCounted is false; the count is raised by cnt as given, with no
    /// check on its sign.
    /// </summary>
    public virtual void AddConsumers(int cnt)
    {
        if (this.IsReferenceCounted)
        {
            lock (this)
            {
                this.consumerCount += cnt;
            }
        }
    }

    /// <summary>
    /// Subtracts only while the count is positive and calls Release when the result is exactly
    /// zero. For example, 2 goes to 1 and then to 0, which releases and sets the count to -1; later
    /// calls leave -1 unchanged. Overshooting, such as 1 minus 2, gives -1 without calling Release
    /// here. Release takes lock(this) again, which Monitor allows on the same thread.
    /// </summary>
    public virtual void DelConsumers(int cnt)
    {
        if (this.IsReferenceCounted)
        {
            lock (this)
            {
                if (this.consumerCount > 0)
                {
                    this.consumerCount -= cnt;
                }
                if (this.consumerCount == 0)
                {
                    this.Release();
                }
            }
        }
    }

    /// <summary>
    /// Each decoding slot can be registered once; a second rule for the same decoding returns false
    /// and keeps the first. The new state has no Input, so CanDecode stays false until SetInput.
    /// </summary>
    protected bool RegisterDecoding(FrameDecodingRule rule, DecodeCallback decoder)
    {
        lock (this)
        {
            int index = (int)rule.Decoding;
            if (this.DecodingInfos[index] != null)
            {
                return false;
            }
            this.DecodingInfos[index] = rule;
            DecodableFrame.DecodingState state = new DecodableFrame.DecodingState { Decoder = decoder };
            this.DecodingStates[index] = state;
            return true;
        }
    }

    /// <summary>
    /// Precondition: the decoding must be registered, otherwise its state is null and this throws a
    /// NullReferenceException; IsDecodingFailed has the same requirement.
    /// </summary>
    public bool IsDecodedAs(FrameDecodings decoding)
    {
        return this.DecodingStates[(int)decoding].IsDecoded;
    }

    public bool IsDecoded
    {
        get
        {
            return this.IsDecodedAs(KnownFrameDecodings.BmpFrameDecoding);
        }
    }

    public bool IsDecodingFailed(FrameDecodings decoding)
    {
        return this.DecodingStates[(int)decoding].IsFailed;
    }

    public bool IsDecodingFailed()
    {
        return this.IsDecodingFailed(KnownFrameDecodings.BmpFrameDecoding);
    }

    /// <summary>
    /// Per-decoding slot. activeCount counts the threads holding this decoding through
    /// BeginDecoding, plus holders of decodings that require it. waitEvent is created lazily by the
    /// first waiter and set by EndDecoding.
    /// </summary>
    public class DecodingState
    {
        public DecoderBase Input;
        public volatile bool IsDecoded;
        public volatile bool IsFailed = false;
        public int activeCount = 0;
        public System.Threading.ManualResetEvent waitEvent;
        public DecodeCallback Decoder;
    }
    /// <summary>
    /// When false, AddConsumers, DelConsumers and TryReleaseData do nothing, and DecodeCore keeps
    /// its buffers whatever the consumer count.
    /// </summary>
    public volatile bool IsReferenceCounted = true;
    /// <summary>
    /// Both arrays are indexed by casting a FrameDecodings value to int, so only values 0 to 5 fit;
    /// other values throw an IndexOutOfRangeException.
    /// </summary>
    protected FrameDecodingRule[] DecodingInfos = new FrameDecodingRule[6];
    protected DecodingState[] DecodingStates = new DecodingState[6];
    protected byte[] blocksData;
    protected McPixelFormats PixelFormat;
    protected byte[] bgrData;
    protected byte[] yCbCrData;
    protected byte[] rawYCrCbData;
    /// <summary>
    /// Defaults of 4:2:0 chroma sampling and three colour components, which derived frames can
    /// change through these protected fields.
    /// </summary>
    protected Ipp_JPEG_SAMPLING ChromaSampling = Ipp_JPEG_SAMPLING.IPP_JPEG_SS420;
    protected int ComponentCount = 3;

    /// <summary>
    /// Stores the given reference as the source that Bytes returns and whose Length
    /// GetFormattedLogStr reports.
    /// </summary>
    public DecodableFrame(IReferencedBytes somewhere)
    {
        SourceBytes = somewhere;
    }

    protected DecodableFrame()
    {
    }

    /// <summary>
    /// Null until the Bmp decoding succeeds, and null again after a release clears that decoded
    /// flag.
    /// </summary>
    public object DecodedItem
    {
        get
        {
            if (this.DecodingStates[(int)KnownFrameDecodings.BmpFrameDecoding].IsDecoded)
            {
                return this.acquiredItem;
            }
            return null;
        }
    }

    public IReferencedBytes Bytes
    {
        get
        {
            return this.SourceBytes;
        }
    }

    /// <summary>
    /// Acquires a buffer item and raises decodeCoreCount under the lock, then runs the callback
    /// outside the lock, so other frame methods are not blocked during the decode. On success it
    /// marks this decoding and its optional decodings as decoded and commits the item with Update.
    /// On failure it marks the decoding failed and disposes DecodeBuffers. If the callback throws,
    /// this method only undoes the counter and rethrows; Decode's catch blocks mark the failure.
    /// </summary>
    protected DecodeStatus DecodeCore(FrameDecodings decoding)
    {
        lock (this)
        {
            if (DecodeBuffers != null)
                this.acquiredItem = this.DecodeBuffers.Acquire();
            this.decodeCoreCount++;
        }
        // Read outside the lock; Decode has already checked that this decoding is registered.
        DecodableFrame.DecodingState state = this.DecodingStates[(int)decoding];
        DecodeStatus status;
        try
        {
            status = state.Decoder(state.Input);
        }
        catch
        {
            lock (this)
            {
                this.decodeCoreCount--;
                this.ReleasePendingDecodeBuffers();
            }
            throw;
        }
        lock (this)
        {
            this.decodeCoreCount--;
            if (status == DecodeStatus.Success)
            {
                state.IsDecoded = true;
                FrameDecodingRule rule = this.DecodingInfos[(int)decoding];
                // Optional decodings come from the same pass, so their states must be registered.
                // Example: if decoding A lists B, then after A succeeds, Decode(B) returns Success
                // without calling B's decoder.
                for (int i = 0; i < rule.OptionalDecodings.Length; i++)
                {
                    // Устанавливаем признак IsDecoded (Декодировано) для тех декодеров, которым тот же самый фрейм нужен
                    this.DecodingStates[(int)rule.OptionalDecodings[i]].IsDecoded = true;
                }
                // А вот тут происходит копирование самого фрейма - в выделенные буфера
                if (this.DecodeBuffers != null)
                {
                    if (wasDecoded && !IsRedecodeAllowed)
                    {
                        logger.LogInfo($"***Повторное декодирование кадра: NumInSeq={id.NumInSeq}, srcId={SourceId}");
                    }
                    wasDecoded = true;
                    this.DecodeBuffers.Update(this.acquiredItem);
                }
            }
            else
            {
                state.IsFailed = true;
                ErrorLogger.GetLogger("ErrorDecoder").LogInfo("Не удалось продекодировать кадр " + id.NumInSeq + ".");
                if (this.DecodeBuffers != null)
                {
                    this.DecodeBuffers.Dispose();
                    this.DecodeBuffers = null;
                }
            }
            // Runs before the consumer check. If a release came in during the decode, this
            // disposes the buffers and clears the Bmp decoded flag that was just set.
            this.ReleasePendingDecodeBuffers();

            // Добавляем чтобы не оставались декодированные буфера в DecodeBuffers
            // если она больше не содержит потребителей
            if (this.DecodeBuffers != null && this.IsReferenceCounted && this.ConsumerCount <= 0)
            {
                this.DecodeBuffers.Dispose();
                this.DecodeBuffers = null;
            }
        }
        return status;
    }

    /// <summary>
    /// Called under lock(this), and acts only when a release was deferred and no DecodeCore is
    /// still running. Example: two DecodeCore calls are running and Release comes in; the first to
    /// finish lowers the count to 1 and does nothing, and the second lowers it to 0 and frees the
    /// buffers.
    /// </summary>
    private void ReleasePendingDecodeBuffers()
    {
        if (this.decodeReleasePending && this.decodeCoreCount == 0)
        {
            this.decodeReleasePending = false;
            if (this.DecodeBuffers != null)
            {
                this.DecodeBuffers.Dispose();
                this.DecodeBuffers = null;
            }
            this.acquiredItem = null;
            this.DecodingStates[(int)KnownFrameDecodings.BmpFrameDecoding].IsDecoded = false;
        }
    }

    /// <summary>
    /// Waits until nobody holds this decoding, then claims it and each required decoding by raising
    /// their activeCount. Only this decoding's own count is tested, so claiming A with required B
    /// blocks Decode(B) until A ends, while A may start while B is held.
    /// </summary>
    protected void BeginDecoding(FrameDecodings decoding)
    {
        bool acquired = false;
        while (!acquired)
        {
            lock (this)
            {
                if (this.DecodingStates[(int)decoding].activeCount == 0)
                {
                    acquired = true;
                    this.DecodingStates[(int)decoding].activeCount++;
                    FrameDecodingRule rule = this.DecodingInfos[(int)decoding];
                    FrameDecodings[] required = rule.RequiredDecodings;
                    for (int j = 0; j < required.Length; j++)
                    {
                        this.DecodingStates[(int)required[j]].activeCount++;
                    }
                    if (this.DecodingStates[(int)decoding].waitEvent != null)
                    {
                        // Resetting on claim makes threads that arrive later block until
                        // EndDecoding sets the event.
                        this.DecodingStates[(int)decoding].waitEvent.Reset();
                    }
                    int i = 0;
                    while (i < this.DecodingInfos[(int)decoding].RequiredDecodings.Length)
                    {
                        if (this.DecodingStates[(int)rule.RequiredDecodings[i]].waitEvent != null)
                        {
                            this.DecodingStates[(int)rule.RequiredDecodings[i]].waitEvent.Reset();
                        }
                        i++;
                    }
                }
                else
                {
                    // The event is created under the lock but waited on outside it, so EndDecoding
                    // can take the lock and set it. The loop tests again because a manual-reset
                    // event wakes all waiters and only one can claim.
                    if (this.DecodingStates[(int)decoding].waitEvent == null)
                    {
                        this.DecodingStates[(int)decoding].waitEvent = new System.Threading.ManualResetEvent(false);
                    }
                }
            }
            if (!acquired)
            {
                this.DecodingStates[(int)decoding].waitEvent.WaitOne();
            }
        }
    }

    /// <summary>
    /// Undoes BeginDecoding's counts and sets the events of this decoding and its required
    /// decodings so blocked threads try again. It must be paired with each BeginDecoding, which
    /// Decode does in a finally block.
    /// </summary>
    protected void EndDecoding(FrameDecodings decoding)
    {
        lock (this)
        {
            DecodableFrame.DecodingState state = this.DecodingStates[(int)decoding];
            state.activeCount--;
            FrameDecodingRule rule = this.DecodingInfos[(int)decoding];
            for (int i = 0; i < rule.RequiredDecodings.Length; i++)
            {
                DecodableFrame.DecodingState requiredState = this.DecodingStates[(int)rule.RequiredDecodings[i]];
                requiredState.activeCount--;
                if (requiredState.waitEvent != null)
                {
                    requiredState.waitEvent.Set();
                }
            }
            if (state.waitEvent != null)
            {
                state.waitEvent.Set();
            }
        }
    }

    /// <summary>
    /// Checks that the decoding is registered, has an input and has not failed before, in that
    /// order. It then takes the shared decoder if it is shared, checks that the decoder is open,
    /// and claims the decoding with BeginDecoding. Last it tests again for an earlier result, runs
    /// DecodeCore and OnDecoded, and lets go in finally blocks. An earlier result is returned as it
    /// stands, and the decoder is not run again.
    /// </summary>
    public DecodeStatus Decode(FrameDecodings decoding)
    {
        DecodeStatus status = DecodeStatus.Fail;
        DecodeStatus result;
        try
        {
            if (this.DecodingInfos[(int)decoding] == null)
            {
                result = DecodeStatus.Fail;
            }
            else
            {
                DecoderBase decoder = this.DecodingStates[(int)decoding].Input;
                if (decoder == null)
                {
                    result = DecodeStatus.Fail;
                }
                else if (this.IsDecodingFailed(decoding))
                {
                    result = DecodeStatus.Fail;
                }
                else
                {
                    // В случае, если изображение для этого фильтра еще не декодировалось но еще декодируется в другом потоке - подождем когда оно декодируется в другом фильтре
                    if (decoder.IsShared)
                    {
                        bool acquired = false;
                        while (!acquired)
                        {
                            // Locking the decoder object serialises frames that share it, with
                            // IsBusy and BusyEvent following the same claim-and-wait pattern as
                            // BeginDecoding.
                            lock (decoder)
                            {
                                if (!decoder.IsBusy)
                                {
                                    decoder.IsBusy = true;
                                    acquired = true;
                                    if (decoder.BusyEvent != null)
                                    {
                                        decoder.BusyEvent.Reset();
                                    }
                                }
                                else
                                {
                                    if (decoder.BusyEvent == null)
                                    {
                                        decoder.BusyEvent = new ManualResetEvent(false);
                                    }
                                }
                            }
                            if (!acquired)
                            {
                                decoder.BusyEvent.WaitOne();
                            }
                        }
                    }
                    try
                    {
                        if (decoder.IsClosed)
                        {
                            result = DecodeStatus.Fail;
                        }
                        else
                        {
                            this.BeginDecoding(decoding);
                            try
                            {
                                // Tested again after claiming, because another thread, or a
                                // decoding that lists this one as optional, may have finished
                                // while this thread waited.
                                if (this.IsDecodedAs(decoding))
                                {
                                    status = DecodeStatus.Success;
                                }
                                else if (this.IsDecodingFailed(decoding))
                                {
                                    status = DecodeStatus.Fail;
                                }
                                else
                                {
                                    if (decoder.IsClosed)
                                    {
                                        result = DecodeStatus.Fail;
                                    }
                                    else
                                    {
                                        status = this.DecodeCore(decoding);
                                        if (status == DecodeStatus.Success)
                                        {
                                            this.OnDecoded(decoding);
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                this.EndDecoding(decoding);
                            }
                        }
                    }
                    finally
                    {
                        if (decoder.IsShared)
                        {
                            lock (decoder)
                            {
                                decoder.IsBusy = false;
                                if (decoder.BusyEvent != null)
                                {
                                    decoder.BusyEvent.Set();
                                }
                            }
                        }
                    }
                    result = status;
                }
            }
        }
        catch (ThreadAbortException)
        {
            throw;
        }
        catch (OutOfMemoryException ex)
        {
            ErrorLogger.LogException(ex, "Сбрасываем.");
            result = status;
        }
        catch (FrameException ex)
        {
            status = DecodeStatus.Fail;
            this.DecodingStates[(int)decoding].IsFailed = true;
            ErrorReporter.LogException(this, ex, "");
            result = DecodeStatus.Fail;
        }
        catch (Exception ex)
        {
            status = DecodeStatus.Fail;
            this.DecodingStates[(int)decoding].IsFailed = true;
            ErrorReporter.LogException(this, ex, "Неизвестная ошибка при декодировании кадра.");
            result = DecodeStatus.Fail;
        }
        return result;
    }

    /// <summary>
    /// Hook for derived frames, run after a successful DecodeCore while the BeginDecoding claim and
    /// any shared decoder are still held.
    /// </summary>
    protected virtual void OnDecoded(FrameDecodings decoding)
    {
    }

    /// <summary>
    /// Releases when the count is zero, or when it is already negative but some decoded data is
    /// still held. The count is then set to -1. Example: with the count at -1 and bgrData still
    /// set, the data is freed again. A positive count releases nothing.
    /// </summary>
    private void TryReleaseData()
    {
        lock (this)
        {
            if (this.IsReferenceCounted)
            {
                if (this.consumerCount == 0 || (this.consumerCount < 0 &&
                    (this.acquiredItem != null || this.blocksData != null ||
                    this.bgrData != null || this.yCbCrData != null || this.rawYCrCbData != null)))
                {
                        this.consumerCount = -1;
                        this.ReleaseDecodedData();
                }
            }
        }
    }
    /// <summary>
    /// Runs under lock(this) from TryReleaseData. Only DecodeBuffers and acquiredItem wait for
    /// running DecodeCore calls to finish; the blocks, BGR and YCbCr buffers and arrays are always
    /// freed at once.
    /// </summary>
    protected virtual void ReleaseDecodedData()
    {
        if (this.decodeCoreCount > 0)
        {
            this.decodeReleasePending = true;
        }
        else
        {
            if (this.DecodeBuffers != null)
            {
                this.DecodeBuffers.Dispose();
                this.DecodeBuffers = null;
            }
            this.acquiredItem = null;
            this.DecodingStates[(int)KnownFrameDecodings.BmpFrameDecoding].IsDecoded = false;
        }

        if (this.BlocksBuffers != null)
        {
            this.BlocksBuffers.Dispose();
            this.BlocksBuffers = null;
        }
        this.blocksData = null;

        if (this.BgrBuffers != null)
        {
            this.BgrBuffers.Dispose();
            this.BgrBuffers = null;
        }
        this.bgrData = null;

        if (this.YCbCrBuffers != null)
        {
            this.YCbCrBuffers.Dispose();
            this.YCbCrBuffers = null;
        }
        this.yCbCrData = null;

        if (this.RawYCrCbBuffers != null)
        {
            this.RawYCrCbBuffers.Dispose();
            this.RawYCrCbBuffers = null;
        }
        this.rawYCrCbData = null;
        return;
    }

    /// <summary>
    /// Public entry for releasing; it has no effect while consumers remain.
    /// </summary>
    public void Release()
    {
        lock (this)
        {
            this.TryReleaseData();
        }
    }
    /// <summary>
    /// Reports the runtime type name and an undecoded length of 0 when there are no source bytes,
    /// followed by the caller's info on a new line.
    /// </summary>
    string IFrameLog.GetFormattedLogStr(string info)
    {
        int undecodedLength = (this.SourceBytes == null) ? 0 : this.SourceBytes.Length;
        return String.Format("SrcId = {0}, FrameType = {1}, UndecodedLength = {2} SeqId = {3} NumInSeq = {4}\n{5}", this.SourceId.ToString(), base.GetType().Name, undecodedLength, id.SeqId, id.NumInSeq, info);
    }
    IMcLogger IFrameLog.LoggerInstance => DecodableFrame.logger;



    /// <summary>
    /// Copies identity, timestamps and the dependency count from the raw frame; the source bytes
    /// and buffers are left as they are.
    /// </summary>
    public void InitFromRawFrame(RawFrameWrapper rawFrame)
    {
        this.id.SeqId = rawFrame.Id.SeqId;
        this.id.NumInSeq = rawFrame.Id.NumInSeq ;
        this.TimeStamp = rawFrame.TimeStamp;
        this.ReceivedTime = rawFrame.ReceivedTime;
        this.DependenciesCount = rawFrame.DependenciesCount;
    }

    /// <summary>
    /// Wraps each stream-level pool in a new per-frame buffer. It must run before Decode for
    /// results to be stored, since with a null DecodeBuffers DecodeCore decodes but acquires and
    /// commits nothing.
    /// </summary>
    public void SetupBuffers(DataBuffers<object> streamDecodeBuffers, BytesBuffers streamDecodeBlocksBuffers, BytesBuffers streamDecodeBgrBuffers, BytesBuffers streamDecodeYCbCrBuffers, BytesBuffers streamDecodeRawYCrCbBuffers)
    {
        this.DecodeBuffers = new ItemDataBuffer<object>(streamDecodeBuffers);
        this.BlocksBuffers = new ItemDataBuffer<byte[]>(streamDecodeBlocksBuffers);
        this.BgrBuffers = new ItemDataBuffer<byte[]>(streamDecodeBgrBuffers);
        this.YCbCrBuffers = new ItemDataBuffer<byte[]>(streamDecodeYCbCrBuffers);
        this.RawYCrCbBuffers = new ItemDataBuffer<byte[]>(streamDecodeRawYCrCbBuffers);
    }
}
