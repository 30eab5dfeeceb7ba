using System;
using Gardalor;
using QuabeTec.Decoders.Video.Common;
using Gardalor.PlatformInvoke.FFmpeg;

/// <summary>
/// MS Mpeg4 декодер
/// </summary>
internal class FfmpegStreamDecoder : VideoDecoder, IDisposable
{
    private readonly NativeVideoDecoder _decoder;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="pixelFormat">Целевой формат раскодированных данных</param>
    /// <param name="scaleQuality">Качество растягивания кадра</param>
    public FfmpegStreamDecoder(McPixelFormats pixelFormat, IppScaleQuality scaleQuality, Int32Size bufferSize)
    {
        // Created and set up with default parameters right away, so this decoder is ready without
        // any stream header.
        _decoder = new NativeVideoDecoder(FFmpegCodecId.MS_MPEG4, pixelFormat, scaleQuality, bufferSize);
        _decoder.InitializeDefault();
    }

    public override byte[] SpecInitData => _decoder.SpecInitData;

    /// <summary>
    /// Готов к декодированию
    /// </summary>
    public override bool IsInitialized => _decoder.IsInitialized;

    /// <summary>
    /// Метод инициализации
    /// </summary>
    /// <param name="data">Закодированные данные</param>
    public override int Initialize(byte[] data)
    {
        // Initialization data is ignored; the state set in the constructor is kept and 0 is always
        // returned.
        return 0;
    }

    /// <summary>
    /// Декодирование кадра
    /// </summary>
    /// <param name="packet">Закодированные данные</param>
    /// <param name="formatInfo">Раскодированные данные</param>
    public override DecodeStatus Decode(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        return _decoder.Decode(packet, formatInfo, ref frameData);
    }

    public override DecodeStatus DecodeFrame(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        return _decoder.Decode(packet, formatInfo, ref frameData);
    }

    public override DecodeStatus DecodeAndFlush(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        // This path is not supported and always throws.
        throw new InvalidOperationException("Decode_B");
    }

    public override bool TryDecodeFrame(ref byte[] buffer, ref int length, Int32Size size)
    {
        // Copies as Format32bppPArgb regardless of the format passed to the constructor.
        return _decoder.TryCopyFrame(ref buffer, ref length, size, McPixelFormats.Format32bppPArgb);
    }

    /// <summary>
    /// Метод освобождения ресурсов
    /// </summary>
    public override void ReleaseDecoder()
    {
        // After this IsInitialized is false, and Initialize does not set the decoder up again.
        _decoder.ReleaseDecoder();
    }

    /// <summary>
    /// Очистка ресурсов
    /// </summary>
    public void Dispose()
    {
        _decoder.Dispose();
    }
}
