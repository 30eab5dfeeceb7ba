using System;
using Gardalor;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Предназначен для преобразования RawFrameWrapper в MediaChunk.
/// </summary>
internal class RawFrameToChunkConverter : IChunkConverter
{
    /// <summary>
    /// Описание потока.
    /// </summary>
    private readonly StreamDescription streamDescription;

    /// <summary>
    /// Фабрика архивных чанков.
    /// </summary>
    private readonly MediaChunkFactory mediaChunkFactory;

    /// <summary>
    /// Создает экземпляр RawFrameToChunkConverter.
    /// </summary>
    /// <param name="frameDecodingService">Сервис декодирования.</param>
    /// <param name="description">Описание потока.</param>
    public RawFrameToChunkConverter(FrameDecodingService frameDecodingService, StreamDescription description)
    {
        // Without a decoding service no chunk factory can be built.
        if (frameDecodingService == null)
            throw new ArgumentNullException("frameDecodingService");

        streamDescription = description;
        mediaChunkFactory = new MediaChunkFactory(frameDecodingService);
    }

    /// <summary>
    /// Пытается получить архивный чанк из кадра.
    /// </summary>
    /// <param name="frame">Исходный кадр.</param>
    /// <param name="chunk">Архивный чанк.</param>
    /// <returns>В случае успеха - true, в случае неудачи - false.</returns>
    public bool TryConvert(RawFrameWrapper frame, out MediaChunk chunk)
    {
        chunk = null;

        try
        {
            // Any exception, including a dependency validation error, is logged and gives false
            // with chunk left null.
            chunk = mediaChunkFactory.CreateMediaChunk(frame, streamDescription);
            return true;
        }
        catch (Exception ex)
        {
            ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка в RawFrameToMediaChunkConverter.TryCreate");
        }

        return false;
    }
}
