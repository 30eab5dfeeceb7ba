using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Фабрика создания декодера
/// </summary>
class DecodingService : IService, IDecodingService
{
    #region Поля

    /// <summary>
    /// Сервис кадров
    /// </summary>
    private readonly IFrameDecodingService _frameDecodingService;
    #endregion

    /// <summary>
    /// Конструктор фабрики создания декодера
    /// </summary>
    public DecodingService(IFrameDecodingService frameDecodingService)
    {
        if (frameDecodingService == null) throw new ArgumentNullException("frameDecodingService");

        _frameDecodingService = frameDecodingService;
    }

    /// <summary>
    /// Создать декодер видео кадров
    /// </summary>
    public IRawFramesSubscriber CreateRawFramesSubscriber(IRawFramesProviderSource rawFramesProviderSource)
    {
        if (rawFramesProviderSource == null) throw new ArgumentNullException("rawFramesProviderSource");
        // The consumer is created only so it can be disposed together with the provider; nothing
        // else in this method uses it.
        var frameProvider = new RawFramesConsumer();
        var mediaDecodeMediaFrameHub = new FrameSink();
        var windowsDecoder = new RawFramesProvider(_frameDecodingService, mediaDecodeMediaFrameHub, rawFramesProviderSource);

        // Событие закрытия декодера
        windowsDecoder.Disposed += (unboundSender, frameProviderEventArgs) =>
            {
                // Отписаться от декодера
                frameProvider.Dispose();
            };

        return windowsDecoder;
    }

    /// <summary>
    /// Создать декодер видео кадров без источника кадров
    /// </summary>
    public IRawFramesSubscriber CreateDefaultSubscriber()
    {
        var mediaDecodeMediaFrameHub = new NullRawFramesSource();
        // With no source given, frames come only from the placeholder source, so this subscriber
        // receives no camera data.
        var videoCardDecoder = new RawFramesProvider(_frameDecodingService, mediaDecodeMediaFrameHub, null);

        return videoCardDecoder;
    }
}
