/*
 * Wraps a native FFmpeg decoder handle. Initialize creates the handle from codec-specific init
 * data and can set an output size. TryDecodeFrame feeds one encoded frame, decodes it and copies
 * the converted picture into managed buffers. TryGetDecodedFrame copies the current output again,
 * at an optional new size. Managed arrays are pinned only while each native call runs. Initialize
 * and Release share one static lock, so creation and freeing are serialized across all instances,
 * while the decode and copy methods run without it on a local copy of the handle.
 */
using System;
using System.Runtime.InteropServices;

using Gardalor;
using Gardalor.PlatformInvoke.FFmpeg;

/// <summary>
/// Декодер через ffmpeg.
/// </summary>
class FFmpegFrameDecoder : System.IDisposable
{
    #region fields

    /// <summary>
    /// Static, so every instance shares this one lock object; Initialize and Release on different
    /// decoders also wait for each other.
    /// </summary>
    private static readonly object _syncRoot = new object();

    private readonly Gardalor.PlatformInvoke.FFmpeg.FFmpegCodecId _codecId;
    private readonly Gardalor.McPixelFormats _pixelFormat;
    private readonly Gardalor.IppScaleQuality _scaleQuality;
    /// <summary>
    /// FrameSize.Empty means Initialize sets up no scaling; any other value is sent to the native
    /// decoder as the output size.
    /// </summary>
    private readonly FrameSize _requestedSize;
    /// <summary>
    /// Set by Dispose(bool) so that Release runs only on the first call.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// True only between a successful Initialize (result 0) and the next Release; Release frees the
    /// handle only when this is set.
    /// </summary>
    private bool _isInitialized;

    /// <summary>
    /// Holds the array passed to the last Initialize call, including calls that failed.
    /// </summary>
    private byte[] _specInitData;

    #region internal Properties

    /// <summary>
    /// Получает значение, указывающее, что инициализаркция декодера проведена успешно.
    /// </summary>
    public bool IsInitialized
    {
        get
        {
            return _isInitialized;
        }

        private set
        {
            _isInitialized = value;
        }
    }

    /// <summary>
    /// Получает инициализационные данные первого кадра.
    /// </summary>
    public byte[] SpecInitData
    {
        get
        {
            return _specInitData;
        }

        private set
        {
            _specInitData = value;
        }
    }
    #endregion

    /// <summary>
    /// Дескриптор ресурса NativeCodecInterface.
    /// </summary>
    private IntPtr _decoderHandle = IntPtr.Zero;
    #endregion

    #region ctor

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="FFmpegFrameDecoder" />.
    /// </summary>
    /// <param name="codecId">Идентификатор кодека для декодирования видео потока.</param>
    /// <param name="imagePixelFormat">Качество преобразования цветовой модели имаджа (битовая глубина).</param>
    /// <param name="scaleQuality">Качество масштабирования имаджа.</param>
    /// <param name="requestedImage">Информация о преобразовании видео потока в имадж.</param>
    public FFmpegFrameDecoder(
         FFmpegCodecId codecId,
         McPixelFormats imagePixelFormat,
         IppScaleQuality scaleQuality,
         FrameSize requestedImage)
    {
        _codecId = codecId;
        _pixelFormat = imagePixelFormat;
        _scaleQuality = scaleQuality;
        _requestedSize = requestedImage;
    }

    ~FFmpegFrameDecoder()
    {
        Dispose(false);
    }

    #endregion

    #region internal methods

    /// <summary>
    /// Освобождает ресурсы.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Инициализация декодера.
    /// </summary>
    /// <param name="specInitData">Инициализационный образ первого кадра видео последовательности.</param>
    /// <returns>Код возврата, 0 при успешной инициализации.</returns>
    public int Initialize(byte[] specInitData)
    {
        // Null is rejected before any state is touched, so the previous handle stays in place.
        if (specInitData == null)
        {
            throw new ArgumentNullException("specInitData");
        }

        lock (_syncRoot)
        {
            // Frees any handle from an earlier Initialize, so calling Initialize again replaces
            // the decoder; if the new creation fails, the decoder is left uninitialized.
            Release();

            SpecInitData = specInitData;

            int result = -1;
            IntPtr handle = IntPtr.Zero;
            // Pinned so the native side reads the array at a fixed address; the pin is released in
            // finally even when a native call throws.
            GCHandle pinnedData = GCHandle.Alloc(SpecInitData, GCHandleType.Pinned);
            try
            {
                result = FFmpegDecoderNative.CreateEx(
                    ref handle, _codecId);
                // result is assigned again here, so the code returned and tested below is the one
                // from SetExtradataBuffer.
                result = FFmpegDecoderNative.SetExtradataBuffer(
                    ref handle, pinnedData.AddrOfPinnedObject(), (uint)SpecInitData.Length);

                int scaleResult = 0;
                try
                {
                    // Scaling is set up only when a size was requested; its result code and any
                    // exception are only logged and do not change the returned code.
                    if (FrameSize.AreDifferent(
                        _requestedSize, FrameSize.Empty))
                    {
                        scaleResult = FFmpegDecoderNative.SetScale(
                            ref handle,
                            ScaleQualityMapper.ToFFmpeg(_scaleQuality),
                            PixelFormatMapper.ToFFmpegPixelFormat(_pixelFormat),
            _requestedSize.Width,
            _requestedSize.Height);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Write(ex, string.Format("{0}", scaleResult));
                }
            }
            finally
            {
                pinnedData.Free();
            }

            // On success this instance keeps the handle until Release; on failure a created handle
            // is freed at once and _decoderHandle stays zero.
            if (result == 0)
            {
                IsInitialized = true;

                _decoderHandle = handle;
            }
            else if (handle != IntPtr.Zero)
            {
                FFmpegDecoderNative.FreeDecoder(ref handle);
            }
            
            return result;
        }
    }

    /// <summary>
    /// Освобождает ресурсы, занимаемые декодером.
    /// </summary>
    public void Release()
    {
        lock (_syncRoot)
        {
            if (IsInitialized)
            {
                // Copied to a local because the native call takes the handle by ref; the field is
                // then cleared, so later calls see an uninitialized decoder and repeated Release
                // calls do nothing.
                IntPtr handle = _decoderHandle;
                FFmpegDecoderNative.FreeDecoder(ref handle);
                IsInitialized = false;
                _decoderHandle = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// Декодирует видео кадр
    /// </summary>
    /// <param name="frameData">Исходный видео кадр.</param>
    /// <param name="pictureType">Тип кадра, указывается что хоим получить и что смогли получить для декируемого кадра.</param>
    /// <param name="image">Данные декодируемого кадра.</param>
    /// <param name="frameInfo">Информация о декодируемом кадре.</param>
    /// <param name="pictureScale">Масштабирование декодируемого кадра.</param>
    /// <returns><c>true</c>, если кадр декодирован.</returns>
    public bool TryDecodeFrame(IReferencedBytes frameData,
        ref VideoRequiredTypes pictureType, ref DecodedFrame2 image, ref EncodedPacket frameInfo, FrameSize pictureScale)
    {
        int result;

        // Works on a local copy of the handle and takes no lock, so it does not wait for
        // Initialize or Release.
        IntPtr handle = _decoderHandle;

        VideoRequiredTypes obtainedTypes = 0;

        // For MPEG4 a leading part of the frame is skipped; for other codecs the offset is 0 and
        // the whole frame is passed.
        int offset = GetDataOffset(frameData);

        // Example: a 1000-byte frame with offset 6 sends 994 bytes.
        uint length = (uint)(frameData.Length - offset);

        GCHandle pinnedFrame = GCHandle.Alloc(frameData.Buffer, GCHandleType.Pinned);
        try
        {
            // The native pointer starts at the frame's own Offset into its buffer plus the skipped
            // prefix.
            IntPtr dataPtr = IntPtr.Add(pinnedFrame.AddrOfPinnedObject(), offset + frameData.Offset);

            result = FFmpegDecoderNative.SetInputBuffer(ref handle, dataPtr, length);

            // Only the Decode result decides success; the SetInputBuffer code is overwritten.
            result = FFmpegDecoderNative.Decode(ref handle);
        }
        finally
        {
            pinnedFrame.Free();
        }

        if (result == 0)
        {
            // The output scale is reset only when the caller asks for a size that differs from the
            // decoder's current output width and height; a failure there is logged and the frame
            // still counts as decoded.
            if (!pictureScale.IsEmpty())
            {
                int decodedWidth = FFmpegDecoderNative.GetWidth(ref handle);

                int decodedHeight = FFmpegDecoderNative.GetHeight(ref handle);

                if (FrameSize.AreDifferent(new FrameSize(decodedWidth, decodedHeight), pictureScale))
                {
                    int scaleResult = 0;

                    try
                    {
                        scaleResult = FFmpegDecoderNative.SetScale(
                            ref handle,
                            ScaleQualityMapper.ToFFmpeg(_scaleQuality),
                            PixelFormatMapper.ToFFmpegPixelFormat(_pixelFormat),
                            pictureScale.Width, pictureScale.Height);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.Write(ex, string.Format("FFmpeg-Decode: {0}", scaleResult));
                    }
                }
            }
            #region Формирование информации о декодированном кадре
            // DisplaySize comes from the original dimensions, while Size reads the output
            // dimensions after any SetScale call above.
            image.DisplaySize = new FrameSize(
                FFmpegDecoderNative.GetOriginalWidth(ref handle), FFmpegDecoderNative.GetOriginalHeight(ref handle));

            int width = FFmpegDecoderNative.GetWidth(ref handle);

            int height = FFmpegDecoderNative.GetHeight(ref handle);

            image.Size = new FrameSize(width, height);

            image.PixelFormat =
                PixelFormatMapper.ToMcPixelFormat(FFmpegDecoderNative.GetOutPixelFormat(ref handle));

            // These fields get the output width and height counted in blocks of 8, for example
            // width 100 gives 13; ScalePicture uses them as the target dimensions.
            frameInfo.LineStride = AlignToBlocks(image.Size.Width);

            frameInfo.PlaneStride = AlignToBlocks(image.Size.Height);

            uint bufferSize = (uint)FFmpegDecoderNative.GetOutBufferSize(ref handle);

            // The caller's Payload array is reused when its length already matches the native
            // output size, so repeated calls at a fixed size allocate nothing new.
            if (image.Payload == null || image.Payload.Length != bufferSize)
            {
                image.Payload = new byte[(int)bufferSize];
            }

            GCHandle pinnedImage = GCHandle.Alloc(image.Payload, GCHandleType.Pinned);
            try
            {
                FFmpegDecoderNative.FillOutBuffer(ref handle,
                    pinnedImage.AddrOfPinnedObject(), (uint)image.Payload.Length);

                // Image is reported after every successful decode, whether or not the caller asked
                // for it.
                obtainedTypes |= VideoRequiredTypes.Image;
            }
            finally
            {
                pinnedImage.Free();
            }

            // The scaled copy into frameInfo.Data is made only when the caller asked for
            // PictureParameters.
            if ((pictureType & VideoRequiredTypes.PictureParameters) == VideoRequiredTypes.PictureParameters)
            {
                ScalePicture(image, ref frameInfo);

                obtainedTypes |= VideoRequiredTypes.PictureParameters;
            }
            #endregion
        }

        // pictureType is replaced by the obtained types only on success; on failure it and both
        // output structures keep the caller's values.
        if (result == 0)
        {
            pictureType = obtainedTypes;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Copies the decoded Payload into frameInfo.Data, with LineStride and PlaneStride as the
    /// target dimensions and a source stride computed from the decoded width. image is passed by
    /// value, but its Payload array is the same array, so only frameInfo is changed.
    /// </summary>
    private void ScalePicture(DecodedFrame2 image, ref EncodedPacket frameInfo)
    {
        int pixelSize = PixelFormatInfo.GetBytesPerPixel(image.PixelFormat);

        BufferLayout layout =
            StrideCalculator.EnsureBuffer(
                frameInfo.Data,
                frameInfo.LineStride,
                frameInfo.PlaneStride, pixelSize);

        // Whatever array EnsureBuffer returns becomes frameInfo.Data and reaches the caller
        // through the ref parameter.
        frameInfo.Data = layout.Buffer;


        int stride = layout.Stride;

        BitmapScaler.Scale(
            image.Payload,
            frameInfo.Data,
            0,
            image.Size.Width,
            image.Size.Height,
            StrideCalculator.GetStride(image.Size.Width, pixelSize),
            frameInfo.LineStride,
            frameInfo.PlaneStride,
            stride);
    }

    /// <summary>
    /// Returns how many 8-unit blocks cover value, raised to an even count when value is an exact
    /// multiple of 8 with an odd block count. Examples: 100 gives 12 plus a partial block, so 13;
    /// 64 gives 8; 72 gives 9, raised to 10; 0 gives 0.
    /// </summary>
    private static int AlignToBlocks(int value)
    {
        int blocks = value >> 3;
        if (value % 8 > 0)
        {
            ++blocks;
        }
        else if (blocks % 2 > 0)
        {
            ++blocks;
        }
        return blocks;
    }

    /// <summary>
    /// For MPEG4 only, scans from the start for the first byte equal to 182 and returns its index
    /// minus 4, so the data sent starts four bytes before that byte. Example: a match at index 10
    /// gives 6; a match at index 0 to 4, or no match, gives 0. Other codecs return 0 without
    /// scanning.
    /// </summary>
    private int GetDataOffset(IReferencedBytes frameData)
    {
        int offset = 0;

        if (_codecId == FFmpegCodecId.MPEG4)
        {
            for (int i = 0; i < frameData.Length; i++)
            {
                if (frameData[i] == 182)
                {
                    if (i > 4)
                    {
                        offset = i - 4;
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        return offset;
    }

    /// <summary>
    /// Освобождает ресурсы.
    /// </summary>
    /// <param name="disposing">Дополнительная информация для освобождения.</param>
    private void Dispose(bool disposing)
    {
        // Release runs only once; an exception from it is logged and the object is still marked
        // disposed, so there is no second attempt. disposing is not read, so the finalizer path
        // also calls Release and takes the static lock.
        if (!_disposed)
        {
            try
            {
                Release();
            }
            catch (Exception ex)
            {
                ErrorLog.Write(ex, "Ошибка в очистке ресурсов декодера. Попробуйте выбрать другой (основной/алтернативный) декодер  для данного потока.");
            }

            _disposed = true;
        }
    }

    /// <summary>
    /// Copies the decoder's current output into buffer without calling Decode, after rescaling if
    /// needed, and returns the row stride. requiredFormat must equal the format given to the
    /// constructor, otherwise ArgumentException is thrown. Returns false when there is no handle or
    /// when setting the scale throws.
    /// </summary>
    public bool TryGetDecodedFrame(ref byte[] buffer, ref int stride,
        FrameSize size, McPixelFormats requiredFormat)
    {
        if (requiredFormat != _pixelFormat)
        {
            throw new ArgumentException("requiredFormat");
        }

        IntPtr handle = _decoderHandle;

        if (handle == IntPtr.Zero)
        {
            // декодер сброшен и затерт
            return false;
        }

        // подгоняем размеры имаджа под размер декодированного кадра
        if (!size.IsEmpty())
        {
            // Unlike TryDecodeFrame, an exception while rescaling stops the copy and returns
            // false; the scale uses requiredFormat, which equals _pixelFormat after the check
            // above.
            if (FrameSize.AreDifferent(
                new FrameSize(FFmpegDecoderNative.GetWidth(ref handle), FFmpegDecoderNative.GetHeight(ref handle)), size))
            {
                int scaleResult = 0;

                try
                {
                    scaleResult = FFmpegDecoderNative.SetScale(
                        ref handle, ScaleQualityMapper.ToFFmpeg(_scaleQuality),
                        PixelFormatMapper.ToFFmpegPixelFormat(requiredFormat), size.Width, size.Height);
                }
                catch (Exception ex)
                {
                    ErrorLog.Write(ex, string.Format("{0}", scaleResult));

                    return false;
                }
            }
        }

        uint bufferSize = (uint)FFmpegDecoderNative.GetOutBufferSize(ref handle);

        // A new array is made only when buffer is null or its length differs from the output size,
        // and it reaches the caller through the ref parameter.
        if (buffer == null || buffer.Length != bufferSize)
        {
            buffer = new byte[(int)bufferSize];
        }

        GCHandle pinnedBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);

        try
        {
            FFmpegDecoderNative.FillOutBuffer(ref handle, pinnedBuffer.AddrOfPinnedObject(), (uint)buffer.Length);
        }
        finally
        {
            pinnedBuffer.Free();
        }

        // The stride comes from the requested width, or from the decoder's output width when no
        // size was requested.
        int strideWidth = size.IsEmpty() ? FFmpegDecoderNative.GetWidth(ref handle) : size.Width;
        stride = StrideCalculator.GetStride(strideWidth, PixelFormatInfo.GetBytesPerPixel(requiredFormat));

        return true;
    }

    #endregion
}
