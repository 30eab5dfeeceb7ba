/*
 * Abstract provider: Start opens a StreamSession on portNumber, InitializeSources builds a
 * MotionVideoFrameAssembler with the motion detector, routes its frames to a base handler and
 * registers the chunk callbacks, and Stop closes the session. Each received chunk goes into the
 * assembler with one shared H264 context. Subclasses set portNumber and decide whether to
 * initialise the detector.
 */
#region

using System.Windows;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Surveon.Detection;

#endregion

/// <summary>
///     Этот класс содержит имплементации публичных методов, которыми
///     пользуется монитор при открытии видеопотока (а также соответствующие
///     им protected virtual-методы).
/// </summary>
public abstract class MotionDetectingStreamBase :
    FrameProviderBase9
{
    #region Поля.

    /// <summary>
    /// Read only when Start builds the session, so subclasses set it before base.Start; otherwise
    /// it stays 0.
    /// </summary>
    protected int portNumber;

    protected SurveonMotionDetectionHelper
        motionDetector;

    private readonly IFrameContext
        frameContext =
            new H264VideoCodec(false);

    protected FrameAssembler3
        videoSource;

    protected StreamSession
        streamSession;

    #endregion

    #region Конструктор.

    protected MotionDetectingStreamBase(
        ConnectionParameters conParams,
        SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Created for every instance; subclasses call Initialize on it themselves.
        motionDetector = new SurveonMotionDetectionHelper(
            conParams, _vDyzCHW8BgVfNFGJQyOv1zGVxmJ,
            _Dx1sF8f83doT9TsPqJX6CAgDhqM);
    }

    #endregion

    #region Инициалиализация / Освобождение ресурсов (пока открываем потоки).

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
        // Lets Stop run when Start never did; clearing the field turns a second Stop into a no-op.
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
        videoSource =
            new MotionVideoFrameAssembler(
                ReferencedBytes,
                motionDetector);

        // Subscribed before the callbacks are registered so frames from the first chunks have a
        // handler; streamSession must already be set by Start.
        videoSource.FrameReceived +=
            base._85uLHNyqMPn5N9FXccbjGDPx7kH;
        streamSession._xleyuemLetrypSACwpyt4Qqm4DA(
            OnChunkReceived,
            OnChunkDiscarded);
    }

    #endregion

    #region Обработчик данных (сжатых видеоданных).

    protected virtual void OnChunkReceived(
        Basic.Data.ByteDataChunk chunk,
        ChunkContext context)
    {
        videoSource.Submit(
            chunk, true, frameContext);
    }

    /// <summary>
    /// Discarded chunks are ignored.
    /// </summary>
    protected void OnChunkDiscarded(
        Basic.Data.ByteDataChunk chunk,
        ChunkContext context)
    {
        // можно ничего не делать... из за того, если не нажимать при открытии
        // видеопотока кнопку Play, потоки не закрываются...
    }

    #endregion
}
