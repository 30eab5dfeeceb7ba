#region

using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

#endregion

/// <summary>
///     Этот класс содержит имплементации публичных методов, которыми
///     пользуется монитор при открытии видеопотока (а также соответствующие
///     им protected virtual-методы).
/// </summary>
public abstract class SurveonStreamProviderBase :
    FrameProviderBase9
{
    private FrameAssembler3
        frameAssembler;

    #region Поля.

    protected int portNumber;

    protected StreamSession
        streamSession;

    /// <summary>
    /// One context instance is shared by every chunk this provider receives.
    /// </summary>
    private readonly IFrameContext
        frameContext =
            new PlainVideoCodec();

    #endregion

    #region Конструктор.

    public SurveonStreamProviderBase(
        ConnectionParameters conParams,
        SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    #endregion

    #region Инициалиализация / Освобождение ресурсов (пока открываем потоки).

    /// <summary>
    /// Subclasses must set portNumber before calling this, because it is passed to the session only
    /// here. Start reports whatever _4bLbU4zuyKcSJg2K23v5eJmBNgb returns.
    /// </summary>
    protected override bool Start()
    {
        streamSession =
            new StreamSession(
                CameraCredentials, Host,
                portNumber,
                subParams.StreamType,
                conParams.IsSoundOn,
                conParams.IsIpv6Enabled);

        return streamSession._4bLbU4zuyKcSJg2K23v5eJmBNgb
            ();
    }

    protected override void Stop()
    {
        // The null check means Stop does nothing if called twice or before Start.
        if (streamSession != null)
        {
            streamSession.
                _Glmu9ic5fAlUSvex51E5ihJvlAf();

            streamSession = null;
        }
    }

    #endregion

    #region Получение кадров (после открытия потоков).

    protected override void InitializeSources()
    {
        frameAssembler =
            new FrameAssembler3(
                ReferencedBytes);

        // The output handler is attached before the chunk callbacks are registered, so no
        // assembled frame is produced with nobody listening.
        frameAssembler.FrameReceived +=
            base._85uLHNyqMPn5N9FXccbjGDPx7kH;

        // This needs the session created by Start. After Stop the session is null and this call
        // throws.
        streamSession._xleyuemLetrypSACwpyt4Qqm4DA(
            OnChunkReceived,
            OnChunkDiscarded);
    }

    #endregion

    #region Обработчик данных (сжатых видеоданных).

    protected virtual void OnChunkReceived(ByteDataChunk chunk,
        ChunkContext context)
    {
        frameAssembler.Submit(
            chunk, true, frameContext);
    }

    protected void OnChunkDiscarded(ByteDataChunk chunk,
        ChunkContext context)
    {
    }

    #endregion
}
