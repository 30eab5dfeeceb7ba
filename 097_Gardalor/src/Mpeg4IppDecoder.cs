/*
 * Decodes MPEG-4 through a native IPP decoder held as six handles: decoder, info, output buffer,
 * output buffer size, time stamp and flags. Initialize releases any earlier handles, creates new
 * ones from the stream init data and reads the frame size from the info handle. ReleaseDecoder
 * frees all six handles in one native call and writes back what that call leaves. Both methods run
 * under _syncRoot, and Dispose and the finalizer each release once and log errors instead of
 * throwing.
 */
using System;
using Gardalor;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.PlatformInvoke;

/// <summary>
/// Декодер Mpeg4 с использованием библиотеки ipp.
/// </summary>
internal partial class Mpeg4IppDecoder : VideoDecoderBase, IDisposable
{
    private byte[] _streamHeader;
    private byte[] _specInitData;
    private IntPtr _decoder = IntPtr.Zero;
    private IntPtr _info = IntPtr.Zero;
    private IntPtr _outputBuffer = IntPtr.Zero;
    private IntPtr _outputBufferSize = IntPtr.Zero;
    /// <summary>
    /// Created by the native initializer and freed by the native free together with the other four
    /// handles.
    /// </summary>
    private IntPtr _timeStamp = IntPtr.Zero;
    private IntPtr _flags = IntPtr.Zero;

    private int _imageSize;
    private int _quarterImageSize;
    private bool _isInitialized;
    private volatile bool _isBusy;
    private bool _disposed;
    private byte[] _frameBuffer;
    private byte _state;
    public override byte[] SpecInitData { get { return _specInitData; } }
    public override bool IsInitialized { get { return _isInitialized; } }

    private readonly object _syncRoot = new object();

    /// <summary>
    /// Конструктор
    /// </summary>
    public Mpeg4IppDecoder()
    {
        PixelFormat = McPixelFormats.Format32bppArgb;
    }

    ~Mpeg4IppDecoder()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Инициализация ресурсов декодера
    /// </summary>
    /// <param name="data">Данные инициализации</param>
    public override unsafe int Initialize(byte[] data)
    {
        lock (_syncRoot)
        {
            // Stored before the release and the native call, so SpecInitData shows this array even
            // when initialization fails.
            _specInitData = data;

            ReleaseDecoder();

            var dec = IntPtr.Zero;
            var info = IntPtr.Zero;
            var obuff = IntPtr.Zero;
            var obuffSize = IntPtr.Zero;
            var ts = IntPtr.Zero;
            var flags = IntPtr.Zero;

            int result;
            fixed (byte* initBytes = data)
                result = Mpeg4DecoderInterop.InitializeMpeg4Decoder(initBytes, (uint)data.Length, &dec, &info, &obuff, &obuffSize, &ts, &flags);

            // On failure the instance stays uninitialized, because ReleaseDecoder above has
            // already cleared _isInitialized, and the nonzero native code is returned.
            if (result != 0)
            {
                return result;
            }

            Stride = Mpeg4DecoderInterop.GetFrameWidth(&info);
            FrameCount = Mpeg4DecoderInterop.GetFrameHeight(&info);
            Width = BitMath.AlignUp(Stride, 8);
            Height = BitMath.AlignUp(FrameCount, 8);
            // Takes the address of the obuffSize local, so any value written there is what gets
            // stored in _outputBufferSize below.
            Mpeg4DecoderInterop.GetRenderBytesPerPixel(&obuffSize);
            _imageSize = Width * Height; //кол-во байт на изображение
            // For example, Width 720 and Height 576 give 414720, and shifting right by two gives
            // 103680.
            _quarterImageSize = _imageSize >> 2;

            _decoder = dec;
            _info = info;
            _outputBuffer = obuff;
            _outputBufferSize = obuffSize;
            _timeStamp = ts;
            _flags = flags;
            _isInitialized = true;

            return result;
        }
    }

    /// <summary>
    /// Освобождение ресурсов декодера
    /// </summary>
    public override unsafe void ReleaseDecoder()
    {
        lock (_syncRoot)
        {
            // Does nothing when not initialized, so a second release or a Dispose after
            // ReleaseDecoder does not call the native free again.
            if (!_isInitialized)
                return;

            var memBuff = _decoder;
            var info = _info;
            var obuff = _outputBuffer;
            var obuffSize = _outputBufferSize;
            var ts = _timeStamp;
            var flags = _flags;
            Mpeg4DecoderInterop.FreeMpeg4Decoder(&memBuff, &info, &obuff, &obuffSize, &ts, &flags);
            _decoder = memBuff;
            _info = info;
            _outputBuffer = obuff;
            _outputBufferSize = obuffSize;
            _timeStamp = ts;
            _flags = flags;

            _isInitialized = false;
        }
    }

    /// <summary>
    /// Dispose and the finalizer both release the native handles, since disposing is not checked.
    /// _disposed is set even if release threw, so release is not retried.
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
                ErrorLogger.LogError(ex, "Ошибка в очистке ресурсов Mpeg4 декодера. Попробуйте для данного потока использовать альтернативный декодер");
            }
            _disposed = true;
        }
    }
}
