/*
 * Wraps a native libav decoder handle for one codec, output pixel format and scale quality.
 * Initialize creates the handle with extradata and stores it only on success. Decode then pushes a
 * packet, pulls a frame and copies the frame's sizes, pixel format and pixel bytes into a
 * FrameTransferData, rescaling when the requested size differs. TryCopyFrame copies the current
 * output frame into a caller buffer. Initialize and release are serialized by a lock shared by all
 * instances, and the handle is freed on Dispose or finalization.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using QuabeTec.Decoders.Video.Common;
using Gardalor.PlatformInvoke.FFmpeg;

internal class NativeVideoDecoder : IDisposable
{
    /// <summary>
    /// InitializeDefault passes this shared three-byte array as the extradata, and Initialize then
    /// keeps that same array as SpecInitData.
    /// </summary>
    private static readonly byte[] _defaultSpecInitData = new byte[3];
    /// <summary>
    /// The lock is static, so Initialize and ReleaseDecoder calls on all instances are serialized,
    /// while Decode and TryCopyFrame take no lock.
    /// </summary>
    private static readonly object _syncRoot = new object();

    private readonly FFmpegCodecId _codecId;
    private readonly McPixelFormats _pixelFormat;
    private readonly IppScaleQuality _scaleQuality;
    private readonly Int32Size _outputSize;
    private bool _disposed;

    private bool _isInitialized;
    public bool IsInitialized
    {
        get { return _isInitialized; }
        private set { _isInitialized = value; }
    }

    private byte[] _specInitData;
    public byte[] SpecInitData
    {
        get { return _specInitData; }
        private set { _specInitData = value; }
    }

    /// <summary>
    /// Stays zero until an Initialize call returns 0, and returns to zero in ReleaseDecoder;
    /// TryCopyFrame returns false while it is zero.
    /// </summary>
    private IntPtr _decoderHandle = IntPtr.Zero;

    public NativeVideoDecoder(FFmpegCodecId codecId, McPixelFormats pixelFormat, IppScaleQuality scaleQuality, Int32Size outputSize)
    {
        _codecId = codecId;
        _pixelFormat = pixelFormat;
        _scaleQuality = scaleQuality;
        _outputSize = outputSize;
    }

    // Методы
    ~NativeVideoDecoder()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public int InitializeDefault()
    {
        return Initialize(_defaultSpecInitData);
    }

    /// <summary>
    /// Returns the native result code, where 0 means the decoder was created and stored. A null
    /// argument throws before any state changes.
    /// </summary>
    public int Initialize(byte[] specInitData)
    {
        if (specInitData == null)
        {
            throw new ArgumentNullException("specInitData");
        }
        lock (_syncRoot)
        {
            // Frees any previously created decoder first, so calling Initialize again replaces the
            // handle instead of leaking it; the lock is reentrant, so this nested call does not
            // block.
            ReleaseDecoder();

            SpecInitData = specInitData;
            var result = -1;
            var decoder = IntPtr.Zero;

            // The extradata is pinned so the native call gets a fixed address, and the finally
            // block unpins it even if a native call throws.
            var handle = GCHandle.Alloc(SpecInitData, GCHandleType.Pinned);
            try
            {
                result = LibavNative.CreateEX(ref decoder, _codecId);
                result = LibavNative.SetExtradataBuffer(ref decoder, handle.AddrOfPinnedObject(), (uint)SpecInitData.Length);

                var formatResult = 0;
                try
                {
                    // With an empty output size no output format is set here, and FillTransferData
                    // or TryCopyFrame set one later from the size requested per call.
                    if (_outputSize != Int32Size.Empty)
                    {
                        formatResult = LibavNative.SetOutFrameFormat(ref decoder, CodecMapper.ToSwsFlags(_scaleQuality), PixelFormatMapper.ToFFmpegPixelFormat(_pixelFormat), _outputSize.Width, _outputSize.Height);
                    }
                }
                catch (Exception exception)
                {
                    // An exception from setting the output format is only logged, so
                    // initialization still succeeds or fails on the result value alone.
                    ErrorLogger.LogError(exception, string.Format("{0}", formatResult));
                }
            }
            finally
            {
                handle.Free();
            }
            // On a nonzero result the created decoder pointer is freed rather than stored, and
            // IsInitialized stays false.
            if (result == 0)
            {
                IsInitialized = true;
                _decoderHandle = decoder;
            }
            else if (decoder != IntPtr.Zero)
            {
                LibavNative.FreeDecoder(ref decoder);
            }
            return result;
        }
    }

    /// <summary>
    /// Does nothing when not initialized, so it is harmless to call repeatedly, including from
    /// Initialize and Dispose.
    /// </summary>
    public void ReleaseDecoder()
    {
        lock (_syncRoot)
        {
            if (IsInitialized)
            {
                // The field is copied to a local because FreeDecoder takes the pointer by ref; the
                // field is cleared explicitly afterwards.
                var decoder = _decoderHandle;
                LibavNative.FreeDecoder(ref decoder);
                IsInitialized = false;
                _decoderHandle = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// Sends the packet, then receives a frame, and returns the first non-success status unchanged.
    /// The transfer data is touched only when both steps succeed.
    /// </summary>
    public DecodeStatus Decode(VideoPacket packet, VideoFormatInfo format, ref FrameTransferData transferData)
    {
        var status = SendPacket(packet.Data);
        if (status != DecodeStatus.Success)
        {
            return status;
        }
        status = ReceiveFrame();
        if (status != DecodeStatus.Success)
        {
            return status;
        }
        FillTransferData(format, ref transferData);
        return DecodeStatus.Success;
    }

    private DecodeStatus SendPacket(IReferencedBytes data)
    {
        var decoder = _decoderHandle;
        int result;

        // The offset trims leading bytes before the payload, and the length shrinks by the same
        // amount. For example, Length 100 with offset 6 sends 94 bytes.
        var payloadOffset = GetPayloadOffset(data);
        var length = (uint)(data.Length - payloadOffset);

        var handle = GCHandle.Alloc(data.Buffer, GCHandleType.Pinned);
        try
        {
            // The native pointer starts at the array base plus the view's Offset plus the payload
            // offset; for example, Offset 10 and payload offset 6 give byte 16.
            var pointer = IntPtr.Add(handle.AddrOfPinnedObject(), payloadOffset + data.Offset);
            result = LibavNative.SendPacket(ref decoder, pointer, length);
        }
        finally
        {
            handle.Free();
        }

        // A native result of -4 maps to WaitingForDependencies, any other negative value to Fail,
        // and zero or above to Success.
        if (result == -4)
        {
            return DecodeStatus.WaitingForDependencies;
        }
        if (result < 0)
        {
            return DecodeStatus.Fail;
        }
        return DecodeStatus.Success;
    }

    /// <summary>
    /// Uses the same result mapping as SendPacket: -4 gives WaitingForDependencies, other negatives
    /// give Fail.
    /// </summary>
    private DecodeStatus ReceiveFrame()
    {
        var decoder = _decoderHandle;
        var result = LibavNative.ReceiveFrame(ref decoder);
        if (result == -4)
        {
            return DecodeStatus.WaitingForDependencies;
        }
        if (result < 0)
        {
            return DecodeStatus.Fail;
        }
        return DecodeStatus.Success;
    }

    /// <summary>
    /// Fills the transfer data from the decoder's current frame. RequiredType is cleared first, and
    /// then only the flags for work actually done here are set on it.
    /// </summary>
    private void FillTransferData(VideoFormatInfo format, ref FrameTransferData transferData)
    {
        var decoder = _decoderHandle;
        var requestedSize = format.Size;
        transferData.RequiredType = (VideoRequiredTypes)0;
        if (!requestedSize.IsEmpty)
        {
            var currentWidth = LibavNative.GetWidth(ref decoder);
            var currentHeight = LibavNative.GetHeight(ref decoder);
            // The output format is reset only when the decoder's current output size differs from
            // the requested one. A failure is logged, and the sizes read below then reflect
            // whatever the decoder reports.
            if (new Int32Size(currentWidth, currentHeight) != requestedSize)
            {
                var formatResult = 0;
                try
                {
                    formatResult = LibavNative.SetOutFrameFormat(ref decoder, CodecMapper.ToSwsFlags(_scaleQuality), PixelFormatMapper.ToFFmpegPixelFormat(_pixelFormat), requestedSize.Width, requestedSize.Height);
                }
                catch (Exception exception)
                {
                    ErrorLogger.LogError(exception, string.Format("FFmpeg-Decode: {0}", formatResult));
                }
            }
        }
        // InputSize takes the decoder's original frame dimensions, while OutputSize takes the
        // current output dimensions, which may be scaled.
        transferData.InputSize = new Int32Size(LibavNative.GetOriginalWidth(ref decoder), LibavNative.GetOriginalHeight(ref decoder));
        var width = LibavNative.GetWidth(ref decoder);
        var height = LibavNative.GetHeight(ref decoder);
        transferData.OutputSize = new Int32Size(width, height);
        transferData.InputPixelFormat = PixelFormatMapper.ToMcPixelFormat(LibavNative.GetOutPixelFormat(ref decoder));
        var bufferSize = (uint)LibavNative.GetOutBufferSize(ref decoder);
        // The existing byte array is reused when its length equals the native output buffer size;
        // otherwise a new one of exactly that size is allocated.
        if (transferData.InputData == null || transferData.InputData.Length != (long)(ulong)bufferSize)
        {
            transferData.InputData = new byte[(int)bufferSize];
        }
        var requiredTypes = format.RequiredTypes;
        // Flag 1 also forces the output buffer to be filled when FeatureFlags.IsEnabled is set,
        // because the direct SetupFrame path below depends on flag 2 having been produced.
        var fillForConversion = FeatureFlags.IsEnabled && requiredTypes.HasFlag((VideoRequiredTypes)1);

        if (requiredTypes.HasFlag((VideoRequiredTypes)2) | fillForConversion)
        {
            var handle = GCHandle.Alloc(transferData.InputData, GCHandleType.Pinned);
            try
            {
                LibavNative.FillOutBuffer(ref decoder, handle.AddrOfPinnedObject(), (uint)transferData.InputData.Length);
                transferData.RequiredType |= (VideoRequiredTypes)2;
            }
            finally
            {
                handle.Free();
            }
        }

        if (requiredTypes.HasFlag((VideoRequiredTypes)1))
        {
            // SetupFrame is used only when the input pixel format is (McPixelFormats)1, no size
            // was requested and the buffer was filled above. Every other case converts from the
            // decoder's back buffer.
            if (transferData.InputPixelFormat == (McPixelFormats)1 && requestedSize.IsEmpty && transferData.RequiredType.HasFlag((VideoRequiredTypes)2))
            {
                FrameConverter.SetupFrame(ref transferData);
            }
            else
            {
                PixelFormatHelper2.ConvertBackBuffer(ref transferData, decoder);
            }
            transferData.RequiredType |= (VideoRequiredTypes)1;
        }
    }

    /// <summary>
    /// Only for codec id 13, finds the first 0xB6 byte and starts the payload four bytes before it.
    /// For example, 0xB6 at index 9 gives offset 5; a match at index 4 or less, or no match, gives
    /// 0.
    /// </summary>
    private int GetPayloadOffset(IReferencedBytes data)
    {
        var offset = 0;
        if (_codecId == (FFmpegCodecId)13)
        {
            for (int index = 0; index < data.Length; index++)
            {
                if (data[index] == 0xB6)
                {
                    if (index <= 4)
                    {
                        break;
                    }
                    offset = index - 4;
                    break;
                }
            }
        }
        return offset;
    }

    /// <summary>
    /// Runs the release only once. Exceptions are logged instead of thrown, so a native failure
    /// cannot escape from Dispose or from the finalizer.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            try
            {
                ReleaseDecoder();
            }
            catch (Exception exception)
            {
                ErrorLogger.LogError(exception, "Ошибка в очистке ресурсов декодера. Попробуйте выбрать другой (основной/алтернативный) декодер  для данного потока.");
            }

            _disposed = true;
        }
    }

    /// <summary>
    /// Throws when the format differs from the constructor's, and returns false with no handle or
    /// when reformatting throws. Otherwise it fills the buffer, reallocating it to the native size,
    /// sets the stride and returns true.
    /// </summary>
    public bool TryCopyFrame(ref byte[] buffer, ref int stride, Int32Size size, McPixelFormats requiredFormat)
    {
        if ((requiredFormat != _pixelFormat))
        {
            throw new ArgumentException("requiredFormat");
        }
        var decoder = _decoderHandle;
        if (IntPtr.Zero == decoder)
        {
            return false;
        }

        // The output is rescaled only for a non-empty size that differs from the current output
        // size; an empty size keeps the decoder's current dimensions.
        if (!size.IsEmpty && new Int32Size(LibavNative.GetWidth(ref decoder), LibavNative.GetHeight(ref decoder)) != size)
        {
            var formatResult = 0;
            try
            {
                formatResult = LibavNative.SetOutFrameFormat(ref decoder, CodecMapper.ToSwsFlags(_scaleQuality), PixelFormatMapper.ToFFmpegPixelFormat(requiredFormat), size.Width, size.Height);
            }
            catch (Exception exception)
            {
                ErrorLogger.LogError(exception, string.Format("{0}", formatResult));
                return false;
            }
        }

        var bufferSize = (uint)LibavNative.GetOutBufferSize(ref decoder);
        if ((buffer == null) || (buffer.Length != (long)(ulong)bufferSize))
        {
            buffer = new byte[(int)bufferSize];
        }
        var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            LibavNative.FillOutBuffer(ref decoder, handle.AddrOfPinnedObject(), (uint)buffer.Length);
        }
        finally
        {
            handle.Free();
        }

        // The stride is computed from the requested width, or from the native width when the
        // size is empty.
        stride = BitMath.CalculateStride(size.IsEmpty ? LibavNative.GetWidth(ref decoder) : size.Width, PixelFormatHelper.GetBitsPerPixel(requiredFormat));
        return true;
    }
}
