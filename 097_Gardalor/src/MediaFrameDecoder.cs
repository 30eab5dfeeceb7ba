/*
 * Wraps one native decoder handle, driven through NativeDecoderApi, for a fixed codec, pixel
 * format, scale quality and output size. Initialize creates the handle, passes the codec init data
 * and, for a non-empty output size, sets scaling. TryDecode then feeds one encoded unit, decodes
 * it and copies the picture into a packet and, if asked, a frame buffer. TryGetFrame copies the
 * latest output into a caller's buffer. Initialize and ReleaseDecoder serialize on a lock shared
 * by all instances, whereas TryDecode and TryGetFrame read decoderHandle without locking; Dispose
 * or the finalizer releases the handle.
 */
using Gardalor.PlatformInvoke.FFmpeg;
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.Diagnostics;
using Gardalor.IpDevices;
using Gardalor.Log;
using Gardalor.Concurrency.Local;
using Gardalor.Proxies.PlatformInvoke.FFmpeg;
using Gardalor.ServicePlatformInvoke.IppScale;
using Gardalor.RealTimeFrameProviding;


internal class MediaFrameDecoder : IDisposable
{
    private readonly FFmpegCodecId codecId;
    private readonly McPixelFormats pixelFormat;
    private readonly IppScaleQuality scaleQuality;
    private readonly FrameSize outputSize;

    private bool disposed = false;
    /// <summary>
    /// Static, so every instance shares it: initializing or releasing any decoder waits on all
    /// others.
    /// </summary>
    private static readonly object syncRoot = new object();

    /// <summary>
    /// True only while decoderHandle holds a handle stored by a successful Initialize;
    /// ReleaseDecoder destroys a handle only when this is set.
    /// </summary>
    private bool isInitialized;

    public bool IsInitialized
    {
        get => isInitialized;
        private set => isInitialized = value;
    }

    /// <summary>
    /// Keeps the last init data passed to Initialize, even when that initialization failed.
    /// </summary>
    private byte[] specInitData;

    public byte[] SpecInitData
    {
        get => specInitData;
        private set => specInitData = value;
    }

    private IntPtr decoderHandle = IntPtr.Zero;

    public MediaFrameDecoder(FFmpegCodecId codecId, McPixelFormats pixelFormat, IppScaleQuality scaleQuality, FrameSize outputSize)
    {
        this.codecId = codecId;
        this.pixelFormat = pixelFormat;
        this.scaleQuality = scaleQuality;
        this.outputSize = outputSize;
    }

    ~MediaFrameDecoder()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Returns the status of the last native call, SetExtraData, and 0 counts as success. A scaling
    /// failure is only logged and leaves that status unchanged.
    /// </summary>
    public int Initialize(byte[] initData)
    {
        if (initData == null)
        {
            // Null is rejected before the lock and before ReleaseDecoder, so an existing handle
            // survives the call.
            throw new ArgumentNullException("specInitData");
        }

        lock (syncRoot)
        {
            // Any earlier handle is destroyed first, so on failure the decoder stays uninitialized
            // rather than keeping the old handle.
            ReleaseDecoder();

            SpecInitData = initData;

            int result = -1;
            IntPtr handle = IntPtr.Zero;

            // Pinned so the native calls get a stable address for the init bytes; the finally
            // block frees the pin however the calls end.
            var pinnedInitData = System.Runtime.InteropServices.GCHandle.Alloc(SpecInitData, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                result = NativeDecoderApi.CreateDecoder(ref handle, codecId);

                result = NativeDecoderApi.SetExtraData(ref handle, pinnedInitData.AddrOfPinnedObject(), (UInt32)SpecInitData.Length);

                int scaleResult = 0;
                try
                {
                    // No scaling call is made when the configured output size equals
                    // FrameSize.Empty.
                    if (FrameSize.AreDifferent(
                            outputSize,
                            FrameSize.Empty))
                        scaleResult = NativeDecoderApi.SetScaling(ref handle, ScaleQualityMapper.ToNative(scaleQuality), PixelFormatMapper.ToNative(pixelFormat), outputSize.Width, outputSize.Height);
                }
                catch (Exception ex)
                {
                    // If SetScaling throws, scaleResult is still 0, so the log shows 0 with the
                    // exception.
                    DecoderLog.Error(ex, string.Format("{0}", scaleResult));
                }
            }
            finally
            {
                pinnedInitData.Free();
            }

            // A created handle is stored only on success; otherwise it is destroyed here, because
            // ReleaseDecoder would not see an unstored handle.
            if (result == 0)
            {
                IsInitialized = true;
                decoderHandle = handle;
            }
            else if (handle != IntPtr.Zero)
            {
                NativeDecoderApi.DestroyDecoder(ref handle);
            }

            return result;
        }
    }

    /// <summary>
    /// Safe to repeat: a second call finds IsInitialized false and does nothing.
    /// </summary>
    public void ReleaseDecoder()
    {
        lock (syncRoot)
        {
            if (IsInitialized)
            {
                // DestroyDecoder takes the handle by ref, so a local copy is passed and the field
                // is cleared explicitly.
                IntPtr handle = decoderHandle;
                NativeDecoderApi.DestroyDecoder(ref handle);
                IsInitialized = false;
                decoderHandle = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// Relies on a prior successful Initialize, since it uses decoderHandle as it stands. On Decode
    /// status 0 it fills packet with frame and output sizes, pixel format and output bytes, and
    /// with Frame in requiredTypes also fills frame. Only then is requiredTypes overwritten with
    /// the kinds produced, Data plus Frame if asked; on failure it returns false and leaves
    /// requiredTypes unchanged.
    /// </summary>
    public bool TryDecode(IReferencedBytes data, ref VideoRequiredTypes requiredTypes, ref EncodedPacket packet, ref FrameBuffer frame, FrameSize requiredSize)
    {
        int result;

        IntPtr handle = decoderHandle;

        VideoRequiredTypes producedTypes = 0;

        int payloadOffset = GetPayloadOffset(data);
        // Leading bytes skipped by GetPayloadOffset are excluded: with data.Length 100 and an
        // MPEG-4 match at index 10, offset is 6 and length 94.
        uint payloadLength = (UInt32)(data.Length - payloadOffset);

        var pinnedData = System.Runtime.InteropServices.GCHandle.Alloc(data.Buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
        try
        {
            // data.Offset places this slice inside data.Buffer, and the payload skip is added on
            // top of it.
            IntPtr dataPointer = IntPtr.Add(pinnedData.AddrOfPinnedObject(), payloadOffset + data.Offset);
            result = NativeDecoderApi.PutData(ref handle, dataPointer, payloadLength);

            // Success is judged on Decode's status alone.
            result = NativeDecoderApi.Decode(ref handle);
        }
        finally
        {
            pinnedData.Free();
        }

        if (result == 0)
        {
            // Rescaling is requested only for a non-empty required size that differs from the
            // current output size; if setting it throws, the error is logged and decoding still
            // counts as successful.
            if (!requiredSize.IsEmpty())
            {
                int decodedWidth = NativeDecoderApi.GetOutputWidth(ref handle);
                int decodedHeight = NativeDecoderApi.GetOutputHeight(ref handle);

                if (FrameSize.AreDifferent(new FrameSize(decodedWidth, decodedHeight), requiredSize))
                {
                    int scaleResult = 0;
                    try
                    {
                        scaleResult = NativeDecoderApi.SetScaling(ref handle, ScaleQualityMapper.ToNative(scaleQuality), PixelFormatMapper.ToNative(pixelFormat), requiredSize.Width, requiredSize.Height);
                    }
                    catch (Exception ex)
                    {
                        DecoderLog.Error(ex, string.Format("FFmpeg-Decode: {0}", scaleResult));
                    }
                }
            }

            // frameDimensions takes the native frame size, while payloadDimensions takes the
            // output size of the bytes copied into payload.
            packet.frameDimensions = new FrameSize(NativeDecoderApi.GetFrameWidth(ref handle), NativeDecoderApi.GetFrameHeight(ref handle));

            int outputWidth = NativeDecoderApi.GetOutputWidth(ref handle);
            int outputHeight = NativeDecoderApi.GetOutputHeight(ref handle);
            packet.payloadDimensions = new FrameSize(outputWidth, outputHeight);

            packet.pixelFormat = PixelFormatMapper.FromNative(NativeDecoderApi.GetOutputPixelFormat(ref handle));

            // CopyToFrameBuffer uses these two values as the frame buffer's width and height; for
            // a 1920 by 1080 output they become 240 and 136.
            frame.bitCount = GetBlockCount(packet.payloadDimensions.Width);
            frame.byteCount = GetBlockCount(packet.payloadDimensions.Height);

            uint outputLength = (UInt32)NativeDecoderApi.GetOutputSize(ref handle);
            // The existing payload array is reused only when its length already equals the native
            // output size.
            if (packet.payload == null || packet.payload.Length != outputLength)
            {
                packet.payload = new byte[(int)outputLength];
            }
            var pinnedPayload = System.Runtime.InteropServices.GCHandle.Alloc(packet.payload, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                NativeDecoderApi.CopyOutput(ref handle, pinnedPayload.AddrOfPinnedObject(), (uint)packet.payload.Length);
                producedTypes |= VideoRequiredTypes.Data;
            }
            finally
            {
                pinnedPayload.Free();
            }

            if ((requiredTypes & VideoRequiredTypes.Frame) == VideoRequiredTypes.Frame)
            {
                CopyToFrameBuffer(packet, ref frame);
                producedTypes |= VideoRequiredTypes.Frame;
            }
        }

        if (result == 0)
        {
            requiredTypes = producedTypes;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Treats frame.bitCount and frame.byteCount as destination width and height, sizes frame.data
    /// for them, and copies payload rows whose source stride comes from the payload width.
    /// </summary>
    private void CopyToFrameBuffer(EncodedPacket packet, ref FrameBuffer frame)
    {
        int bytesPerPixel = PixelFormatInfo.GetBytesPerPixel(packet.pixelFormat);
        BufferRange range = BufferMath.EnsureCapacity(frame.data, frame.bitCount, frame.byteCount, bytesPerPixel);
        frame.data = range.Buffer;
        int stride = range.Stride;

        ImageCopier.CopyFrame
            (
            packet.payload,
            frame.data,
            0,
            packet.payloadDimensions.Width,
            packet.payloadDimensions.Height,
            BufferMath.GetStride(packet.payloadDimensions.Width, bytesPerPixel),
            frame.bitCount,
            frame.byteCount,
            stride);
    }

    /// <summary>
    /// Divides by 8 rounding up, and adds one when the division is exact but odd: 17 gives 3, 16
    /// gives 2, and 24 gives 4. A rounded-up result can therefore be odd.
    /// </summary>
    private static int GetBlockCount(int value)
    {
        int blocks = value >> 3;
        if (value % 8 > 0)
        {
            blocks++;
        }
        else if (blocks % 2 > 0)
        {
            blocks++;
        }
        return blocks;
    }

    /// <summary>
    /// Only for MPEG-4, scans for the first byte equal to 182 and starts the payload four bytes
    /// before it. A match at index 4 or lower, no match, or any other codec gives offset 0; a first
    /// match at index 10 gives 6.
    /// </summary>
    private int GetPayloadOffset(IReferencedBytes data)
    {
        int offset = 0;

        if (codecId == FFmpegCodecId.Mpeg4)
        {
            for (int index = 0; index < data.Length; index++)
            {
                if (data[index] == 182)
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
    /// Runs once. disposing is not consulted, so the finalizer path also releases the native handle
    /// and takes the static lock. A release error is logged rather than thrown, and disposed is set
    /// either way.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!disposed)
        {
            try
            {
                ReleaseDecoder();
            }
            catch (Exception ex)
            {
                DecoderLog.Error(ex, "Ошибка в очистке ресурсов декодера. Попробуйте выбрать другой (основной/алтернативный) декодер  для данного потока.");
            }
            disposed = true;
        }
    }

    /// <summary>
    /// Only the constructor's pixel format is accepted; any other throws. Returns false when there
    /// is no handle or when setting a required scale throws. Otherwise it copies the current output
    /// into buffer, reallocating the buffer when its length differs from the native output size,
    /// and sets stride.
    /// </summary>
    public bool TryGetFrame(ref byte[] buffer, ref int stride, FrameSize requiredSize, McPixelFormats requiredFormat)
    {
        if (requiredFormat != pixelFormat)
        {
            throw new ArgumentException("requiredFormat");
        }

        IntPtr handle = decoderHandle;

        if (handle == IntPtr.Zero)
        {
            return false;
        }

        if (!requiredSize.IsEmpty() &&
            FrameSize.AreDifferent(
                new FrameSize(NativeDecoderApi.GetOutputWidth(ref handle), NativeDecoderApi.GetOutputHeight(ref handle)),
                requiredSize))
        {
            int scaleResult = 0;
            try
            {
                scaleResult = NativeDecoderApi.SetScaling(ref handle, ScaleQualityMapper.ToNative(scaleQuality), PixelFormatMapper.ToNative(requiredFormat), requiredSize.Width, requiredSize.Height);
            }
            catch (Exception ex)
            {
                DecoderLog.Error(ex, string.Format("{0}", scaleResult));
                // Unlike TryDecode, a scaling exception here aborts the copy and reports failure.
                return false;
            }
        }


        uint outputLength = (UInt32)NativeDecoderApi.GetOutputSize(ref handle);
        if (buffer == null || buffer.Length != outputLength)
        {
            buffer = new byte[(int)outputLength];
        }

        var pinnedBuffer = System.Runtime.InteropServices.GCHandle.Alloc(buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
        try
        {
            NativeDecoderApi.CopyOutput(
                ref handle,
                pinnedBuffer.AddrOfPinnedObject(),
                (uint)buffer.Length);
        }
        finally
        {
            pinnedBuffer.Free();
        }

        // The stride comes from the required width, or from the native output width when the
        // required size is empty.
        int strideWidth = requiredSize.IsEmpty() ? NativeDecoderApi.GetOutputWidth(ref handle) : requiredSize.Width;
        stride = BufferMath.GetStride(strideWidth, PixelFormatInfo.GetBytesPerPixel(requiredFormat));

        return true;
    }
}
