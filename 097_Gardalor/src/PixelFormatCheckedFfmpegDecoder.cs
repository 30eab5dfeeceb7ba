using System;
using Gardalor;
using QuabeTec.Decoders.Video.Common;
using Gardalor.PlatformInvoke.FFmpeg;

internal class PixelFormatCheckedFfmpegDecoder : BFrameData, IDisposable
{
    private readonly NativeVideoDecoder _decoder;

    public override byte[] SpecInitData => _decoder.SpecInitData;

    /// <summary>
    /// Готов к декодированию
    /// </summary>
    public override bool IsInitialized => _decoder.IsInitialized;

    /// <param name="pixelFormat">Целевой формат раскодированных данных</param>
    /// <param name="scaleQuality">Качество растягивания кадра</param>
    /// <param name="bufferSize">
    /// Размер выходного буфера после декодирования, если надо растянуть кадр.
    /// Устанавливается только расширение от предыдущего размера кадра.
    /// </param>
    public PixelFormatCheckedFfmpegDecoder(McPixelFormats pixelFormat, IppScaleQuality scaleQuality, Int32Size bufferSize)
    {
        // Only these three output formats are accepted; any other one throws before the native
        // decoder is created.
        if (pixelFormat != McPixelFormats.Format32bppArgb
            && pixelFormat != McPixelFormats.Format16bppRgb555
            && pixelFormat != McPixelFormats.Format32bppPArgb)
        {
            throw new ArgumentException(string.Format("use pixel formats: {0} or {1} or {2}",
                McPixelFormats.Format32bppArgb,
                McPixelFormats.Format16bppRgb555,
                McPixelFormats.Format32bppPArgb));
        }

        // Nothing is initialized here; the decoder stays not ready until Initialize passes it the
        // stream header.
        _decoder = new NativeVideoDecoder(FFmpegCodecId.H264, pixelFormat, scaleQuality, bufferSize);
    }

    public override int Initialize(byte[] data)
    {
        return _decoder.Initialize(data);
    }

    /// <summary>
    /// Декодирование кадра
    /// </summary>
    /// <param name="packet">Закодированные данные</param>
    /// <param name="formatInfo">Раскодированные данные</param>
    /// <returns>Признак готовности кадра</returns>
    public override DecodeStatus Decode(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        return _decoder.Decode(packet, formatInfo, ref frameData);
    }

    /// <summary>
    /// The main, alternative and fallback paths all run the same native decode.
    /// </summary>
    public override DecodeStatus DecodeFrame(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        return _decoder.Decode(packet, formatInfo, ref frameData);
    }

    public override DecodeStatus DecodeAndFlush(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        return _decoder.Decode(packet, formatInfo, ref frameData);
    }

    /// <summary>
    /// The frame is always copied as Format32bppPArgb, whatever format was given to the
    /// constructor.
    /// </summary>
    public override bool TryDecodeFrame(ref byte[] buffer, ref int length, Int32Size size)
    {
        return _decoder.TryCopyFrame(ref buffer, ref length, size, McPixelFormats.Format32bppPArgb);
    }

    /// <summary>
    /// Освобождение ресурсов декодера
    /// </summary>
    public override void ReleaseDecoder()
    {
        // Frees the native decoder state but not the wrapper; Dispose is still needed to free it.
        _decoder.ReleaseDecoder();
    }

    public void Dispose()
    {
        _decoder.Dispose();
    }
}
