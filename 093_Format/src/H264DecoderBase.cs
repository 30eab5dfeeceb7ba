/*
 * Wraps a codec from the fabric and serializes every public operation on one instance through
 * _lock. The static _sync additionally serializes Init and every teardown across all instances,
 * always acquired after _lock. _isSpecDecSet is true after construction and after each teardown,
 * and Decode clears it, so TryDecode refuses until Decode has run after an init. Subclasses supply
 * InitDecoder and DecodeCore and use TryConsumeFlag and CopyFrame to handle zero frames.
 */
using System;
using System.Runtime.CompilerServices;
using Gardalor;
using QuabeTec.CodecWrapper;

internal abstract class H264DecoderBase : DecoderBase, IDisposable
{
    /// <summary>
    /// Volatile so that Dispose can skip the lock on its fast path; the flag is checked again under
    /// _lock.
    /// </summary>
    private volatile bool _isDisposed;
    protected readonly ICodecWrapperH264HwDecoder Codec;

    /// <summary>
    /// Static, so Init and teardown never run concurrently in any two decoders of this type.
    /// </summary>
    private static readonly object _sync = new object();


    private readonly object _lock = new object();
    protected readonly McPixelFormats PixelFormat = McPixelFormats.Yuv;
    /// <summary>
    /// Starts true so that TryDecode returns false before the first Decode call.
    /// </summary>
    private bool _isSpecDecSet = true;

    protected H264DecoderBase(ICodecWrapperDecoderFabric decoderFabric,
        DecodingSubscriberParams decodingSubscriberParams)
    {
        if (decodingSubscriberParams == null) { throw new ArgumentNullException("decodingSubscriberParams"); }
        Codec = decoderFabric.CreateDecoderInstance(decodingSubscriberParams);
    }

    protected abstract int InitDecoder(byte[] specInitData);

    protected abstract bool DecodeCore(IReferencedBytes buffer, ref VideoRequiredTypes videoRequiredTypes,
        ref DecodedFrame decodingResult, ref BlockCounts blockCounts, FrameSize outputSize);

    [SpecialName]
    public override byte[] InitData()
    {
        lock (_lock)
        {
            return Codec.SpecInitData;
        }
    }

    [SpecialName]
    public override bool IsReady()
    {
        lock (_lock)
        {
            return Codec.IsInit;
        }
    }

    /// <summary>
    /// An already initialized codec is torn down before reinitializing. The _lock-then-_sync order
    /// matches Release and Dispose; changing it in one place risks deadlock.
    /// </summary>
    public override int Init(byte[] specInitData)
    {
        if (specInitData == null) { throw new ArgumentException("SpecInitData"); }
        lock (_lock)
        {
            lock (_sync)
            {
                if (Codec.IsInit)
                {
                    DisposeDecoder();
                }
                return InitDecoder(specInitData);
            }
        }
    }

    public override bool Decode(IReferencedBytes buffer, ref VideoRequiredTypes videoRequiredTypes,
        ref DecodedFrame decodingResult, ref BlockCounts blockCounts, FrameSize outputSize)
    {
        lock (_lock)
        {
            _isSpecDecSet = false;
            return DecodeCore(buffer, ref videoRequiredTypes, ref decodingResult, ref blockCounts, outputSize);
        }
    }

    /// <summary>
    /// Refuses with false after construction or teardown until Decode has been called again, so it
    /// never drives a codec that has not been started by Decode.
    /// </summary>
    public override bool TryDecode(IReferencedBytes buffer, ref VideoRequiredTypes videoRequiredTypes,
        ref DecodedFrame decodingResult, ref BlockCounts blockCounts, FrameSize outputSize)
    {
        lock (_lock)
        {
            if (_isSpecDecSet)
            {
                return false;
            }
            return DecodeCore(buffer, ref videoRequiredTypes, ref decodingResult, ref blockCounts, outputSize);
        }
    }

    public override void Release()
    {
        lock (_lock)
        {
            lock (_sync)
            {
                DisposeDecoder();
            }
        }
    }

    /// <summary>
    /// Repeated calls return early; teardown runs at most once because the flag is checked again
    /// under _lock.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }
        lock (_lock)
        {
            if (_isDisposed)
            {
                return;
            }
            lock (_sync)
            {
                DisposeDecoder();
            }
            _isDisposed = true;
        }
    }

    protected virtual void ReleaseResources()
    {
    }

    /// <summary>
    /// Example: for flags IsZeroFrame|X, it returns true and leaves flags as X; for X alone, it
    /// returns false and flags is unchanged.
    /// </summary>
    protected bool TryConsumeFlag(ref VideoRequiredTypes flags)
    {
        var isNeedNGetZeroFrame = ((flags & VideoRequiredTypes.IsZeroFrame) == VideoRequiredTypes.IsZeroFrame);
        if (isNeedNGetZeroFrame)
        {
            flags = flags & ~VideoRequiredTypes.IsZeroFrame;
        }
        return isNeedNGetZeroFrame;
    }
    protected void CopyFrame(ref VideoRequiredTypes flags,
        ref byte[] source, ref byte[] decodingResult)
    {
        var me = PixelFormatHelper.GetPixelSize(PixelFormat);
        // Row strides come from MathHelper.GetStride with the Yuv pixel size, one for the block
        // grid and one for the frame width. The target length is the block-row stride times
        // Blcounty.
        var mkbs = MathHelper.GetStride(Codec.Blcountx, me);
        var fw = MathHelper.GetStride(Codec.FrameWidth, me);
        var lenBuffer = mkbs * Codec.Blcounty;
        // Если распаковщик не трогал буффер, то мы его размещаем..
        if (decodingResult == null || decodingResult.Length != lenBuffer)
            decodingResult = new byte[lenBuffer];
        PlaneConverter.ConvertToBlocks(source, decodingResult, 0, Codec.FrameWidth,
            Codec.FrameHeight, fw, Codec.Blcountx, Codec.Blcounty, mkbs);
        flags = flags | VideoRequiredTypes.IsZeroFrame;
    }

    private void DisposeDecoder()
    {
        try
        {
            // Set first so that TryDecode refuses even if FreeUnmanaged throws. A throw there also
            // skips ReleaseResources, and the exception is only logged.
            _isSpecDecSet = true;
            Codec.FreeUnmanaged();
            ReleaseResources();
        }
        catch (Exception e)
        {
            DecoderLog.LogWarning(e,
                "Ошибка в процессе очистки ресурсов  декодера H264. Попробуйте использовать альтернативный декодер для данного потока.");
        }
    }
}
