/*
 * Decodes H.264 through a native IPP decoder held as four handles: decoder, info, output buffer
 * and output buffer size. Initialize creates the handles from stream init data, DecodeFrame feeds
 * packets to them, and ReleaseDecoder frees them. These three methods lock the same _syncRoot, so
 * on one instance they do not overlap. Each Initialize first releases any earlier handles, then
 * reads the frame size from the info handle. DecodeFrame returns only Fail or
 * WaitingForDependencies, and Dispose and the finalizer both end in a single ReleaseDecoder that
 * logs any error.
 */
using System;
using Gardalor;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.PlatformInvoke;

internal partial class AlternativeH264IppDecoder : BFrameData, IDisposable
{
    /// <summary>
    /// Passed to the native initializer on every Initialize call and fixed for the life of the
    /// instance.
    /// </summary>
    private readonly IppDeinterlacingMethod _deinterlacingMethod;
    private bool _isInitialized;
    private bool _disposed;
    /// <summary>
    /// Holds the last array given to Initialize, stored before initialization is tried, so
    /// SpecInitData reports it even when native initialization fails.
    /// </summary>
    private byte[] _specInitData;
    private int _imageSize;
    private int _quarterImageSize;

    public override bool IsInitialized => _isInitialized;

    public override byte[] SpecInitData => _specInitData;

    /// <summary>
    /// The native handles are created together by Initialize and freed together by ReleaseDecoder;
    /// they stay IntPtr.Zero until the first successful Initialize.
    /// </summary>
    private IntPtr _decoder = IntPtr.Zero;
    private IntPtr _info = IntPtr.Zero;
    private IntPtr _outputBuffer = IntPtr.Zero;
    private IntPtr _outputBufferSize = IntPtr.Zero;
    private readonly object _syncRoot = new object();

    /// <param name="deinterlacingMethod">Дилинтерлейсинг</param>
    public AlternativeH264IppDecoder(IppDeinterlacingMethod deinterlacingMethod = IppDeinterlacingMethod.NoDeinterlacing)
    {
        _deinterlacingMethod = deinterlacingMethod;
        PixelFormat = McPixelFormats.Format32bppArgb;
    }

    public override unsafe int Initialize(byte[] data)
    {
        lock (_syncRoot)
        {
            _specInitData = data;

            // Frees handles left by a previous call; this works inside the lock because C# locks
            // are reentrant on the same thread. If the native call below fails, the instance is
            // left uninitialized.
            ReleaseDecoder();

            // The native functions write handles through pointers, and a field of a managed object
            // cannot have its address taken without pinning, so locals receive them and are copied
            // into the fields only on success.
            var dec = IntPtr.Zero;
            var info = IntPtr.Zero;
            var obuff = IntPtr.Zero;
            var obuffSize = IntPtr.Zero;

            int result;
            // An empty array pins as a null pointer, so the native call then gets a null pointer
            // with length 0.
            fixed (byte* initBytes = data)
                result = IppH264Native.InitilizeH264DecoderEx(initBytes, (uint)data.Length, &dec, &info, &obuff, &obuffSize, _deinterlacingMethod);
            if (result == 0)
            {
                // Stride receives the frame width and FrameCount the frame height; Width and
                // Height are those values passed through BitMath.AlignUp with 8.
                Stride = IppH264Native.GetFrameWidth(&info);
                FrameCount = IppH264Native.GetFrameHeight(&info);
                Width = BitMath.AlignUp(Stride, 8);
                Height = BitMath.AlignUp(FrameCount, 8);
                _imageSize = Width * Height; //кол-во байт на изображение
                // For example, 640 by 480 gives 307200, and shifting right by two gives 76800.
                _quarterImageSize = _imageSize >> 2;

                _decoder = dec;
                _info = info;
                _outputBuffer = obuff;
                _outputBufferSize = obuffSize;

                // Set after every handle is stored, so IsInitialized turns true only once the
                // fields hold the new handles.
                _isInitialized = true;
            }

            return result;
        }
    }

    /// <summary>
    /// Runs under _syncRoot, so a concurrent ParseHeader or Release cannot free the handles copied
    /// below while this runs.
    /// </summary>
    public override unsafe DecodeStatus DecodeFrame(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        lock (_syncRoot)
        {
            // The handles are copied into locals so their addresses can be passed; this call does
            // not write the fields.
            var dec = _decoder;
            var info = _info;
            var obuff = _outputBuffer;
            var obuffSize = _outputBufferSize;
            byte* obuffPointer;
            uint obuffLength;
            var referenceBytes = packet.Data;

            int result;
            // Pins the packet's array at its Offset, so the native decoder reads from the start of
            // the packet's bytes rather than from the start of the whole buffer.
            fixed (byte* initBytes = &referenceBytes.Buffer[referenceBytes.Offset])
            {
                result = IppH264Native.DecodeFrame(initBytes, (uint)referenceBytes.Length, &dec, &info, &obuff, &obuffSize, &obuffPointer, &obuffLength);
            }

            if (result != 0)
            {
                // Any nonzero native result maps to Fail, and frameData is left untouched.
                return DecodeStatus.Fail;
            }

            //Ipp дилинтерлесит кадр в рамках обработки B кадра. По этому, на момент возврата, декодированного кадра может и не быть.
            //Считаем, что кадра нет и за одно предотвращаем затирание обработанного ранее кадра.
            frameData.RequiredType = VideoRequiredTypes.None;
            return DecodeStatus.WaitingForDependencies;
        }
    }

    ~AlternativeH264IppDecoder()
    {
        Dispose(false);
    }

    public override unsafe void ReleaseDecoder()
    {
        lock (_syncRoot)
        {
            // Repeated calls do nothing until Initialize succeeds again, so Dispose after
            // ReleaseDecoder does not free twice.
            if (_isInitialized)
            {
                var memBuff = _decoder;
                var info = _info;
                var obuff = _outputBuffer;
                var obuffSize = _outputBufferSize;
                // The native free gets the addresses of the handles, and whatever it leaves in
                // them is written back to the fields.
                IppH264Native.FreeH264Decoder(&memBuff, &info, &obuff, &obuffSize);
                _decoder = memBuff;
                _info = info;
                _outputBuffer = obuff;
                _outputBufferSize = obuffSize;

                _isInitialized = false;
            }
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The disposing flag is not checked, so both Dispose and the finalizer release the native
    /// handles. A release error is logged rather than thrown, and _disposed is set either way, so
    /// release is not tried again.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            try
            {
                ReleaseDecoder();
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, "Ошибка в очистке ресурсов альтернативноего H264 декодера. Попробуйте выбрать основной декодер для данного потока.");
            }
            _disposed = true;
        }
    }
}
