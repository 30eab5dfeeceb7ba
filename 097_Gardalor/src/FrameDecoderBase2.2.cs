using System;

using Gardalor;

/// <summary>
/// Декодер видео кадра на основе Ipp.
/// </summary>
public abstract class FrameDecoderBase2 : DecoderSession
{
    /// <summary>
    /// The base implementation always returns false; derived decoders override it.
    /// </summary>
    public virtual bool TryDecode(ref byte[] buffer, ref int stride, FrameSize size)
    {
        return false;
    }
}

public abstract class FrameDecoderAdapter : FrameDecoderBase2
{}

/// <summary>
/// Декодер видео кадра на основе Ipp.
/// </summary>
public abstract class ScaledFrameDecoder : FrameDecoderBase2
{
    /// <summary>
    /// Ширина выделенного под видео в памяти.
    /// </summary>
    protected int width;

    /// <summary>
    /// Высота выделенного под видео в памяти.
    /// </summary>
    protected int height;

    /// <summary>
    /// Ширина декодируемого кадра.
    /// </summary>
    protected int sourceWidth;

    /// <summary>
    /// Высота декодируемого кадра.
    /// </summary>
    protected int sourceHeight;

    /// <summary>
    /// Формат пикселей выходного имаджа.
    /// </summary>
    protected McPixelFormats pixelFormat = McPixelFormats.Rgb24;

    #region внутренние свойства

    /// <summary>
    /// Получает информацию выходного имаджа.
    /// </summary>
    private DecodedFrameBase _outputSink;

    #region abstract

    /// <summary>
    /// The initialization data that was passed to the last Initialize call.
    /// </summary>
    public abstract byte[] SpecInitData { get; }

    /// <summary>
    /// Получает значение, указывающее, что инициализаркция декодера проведена успешно.
    /// </summary>
    public abstract bool IsAvailable { get; }
    #endregion
    #endregion

    #region abstract method

    /// <summary>
    /// Returns the native result code, 0 on success.
    /// </summary>
    public abstract int Initialize(byte[] specInitData);

    /// <summary>
    /// Декодирует видео кадр
    /// </summary>
    /// <param name="frameData">Исходный видео кадр.</param>
    /// <param name="pictureType">Тип кадра, указывается что хоим получить и что смогли получить для декируемого кадра.</param>
    /// <param name="image">Данные декодируемого кадра.</param>
    /// <param name="frameInfo">Информация о декодируемом кадре.</param>
    /// <param name="pictureScale">Масштабирование декодируемого кадра.</param>
    /// <returns><c>true</c>, если кадр декодирован.</returns>
    public abstract bool TryDecodeFrame(IReferencedBytes frameData,
        ref VideoRequiredTypes pictureType, ref DecodedFrame2 image, ref EncodedPacket frameInfo, FrameSize pictureScale);
    public abstract bool TryDecodeFrameRaw(IReferencedBytes frameData,
        ref VideoRequiredTypes pictureType, ref DecodedFrame2 image, ref EncodedPacket frameInfo, FrameSize pictureScale);

    /// <summary>
    /// Получает информацию выходного имаджа.
    /// </summary>
    public DecodedFrameBase OutputSink
    {
        get
        {
            return _outputSink;
        }

        set
        {
            _outputSink = value;
        }
    }

    /// <summary>
    /// Always reports busy for every scaled decoder.
    /// </summary>
    public override bool IsBusy
    {
        get { return true; }
    }
    #endregion

    /// <summary>
    /// Same as the per-frame version, but uses the sizes held in this object's fields instead of
    /// the frameInfo strides.
    /// </summary>
    protected void ScalePicture(DecodedFrame2 image, ref EncodedPacket frameInfo)
    {
        int pixelSize = PixelFormatInfo.GetBytesPerPixel(pixelFormat);

        BufferLayout layout =
            StrideCalculator.EnsureBuffer(
            frameInfo.Data, width, height, pixelSize);

        frameInfo.Data = layout.Buffer;


        int stride = layout.Stride;
        BitmapScaler.Scale(
            image.Payload,
            frameInfo.Data,
            0,
            sourceWidth,
            sourceHeight,
            StrideCalculator.GetStride(sourceWidth, pixelSize),
            width,
            height,
            stride);
    }
}
