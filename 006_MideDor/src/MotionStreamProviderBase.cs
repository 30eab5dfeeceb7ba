#region

using System.Windows;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

#endregion

/// <summary>
///     Этот класс содержит имплементации публичных методов, которыми
///     пользуется монитор при открытии видеопотока (а также соответствующие
///     им protected virtual-методы).
/// </summary>
public abstract class MotionStreamProviderBase :
    FrameProviderBase9
{
    #region Поля.

    protected int portNumber;

    protected StreamSession
        streamSession;

    protected MideDor.DevCon.Surveon.Detection.SurveonMotionDetectionHelper
        motionDetector;

    private readonly IFrameContext
        frameContext =
            new RawVideoCodec();

    private FrameAssembler3
        frameAssembler;

    #endregion

    #region Конструктор.

    protected MotionStreamProviderBase(
        ConnectionParameters conParams,
        SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // The detector is always created, even with camera motion detection off. Whether
        // Initialize is called is left to subclasses.
        motionDetector = new
            MideDor.DevCon.Surveon.Detection.SurveonMotionDetectionHelper(
            conParams, _vDyzCHW8BgVfNFGJQyOv1zGVxmJ,
            _Dx1sF8f83doT9TsPqJX6CAgDhqM
        );
    }

    #endregion

    #region Инициалиализация / Освобождение ресурсов (пока открываем потоки).

    /// <summary>
    /// portNumber must already be set by the subclass, since it is handed to the session only here.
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
        // The assembler gets the same detector instance that subclasses initialize and free.
        frameAssembler =
            new MotionVideoFrameAssembler(
                ReferencedBytes,
                motionDetector);

        frameAssembler.FrameReceived +=
            base._85uLHNyqMPn5N9FXccbjGDPx7kH;

        // These bytes go into the assembler once, flagged false instead of the true used for live
        // chunks. This happens before the chunk callbacks are registered, so they precede all
        // camera data.
        byte[] sequenceHeader = new byte[]{0, 0, 1, 0xb0, 1};
        byte[] visualObjectHeader = new byte[]{0, 0, 1, 0xb5, 137, 19};

        // The visual object header is fed first, then the sequence header; the frame parser keeps
        // each header by its start code and joins them sequence header first, so the order fed
        // does not change the frames.
        frameAssembler.Submit(
            visualObjectHeader, false, frameContext
        );

        frameAssembler.Submit(
            sequenceHeader, false, frameContext
        );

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
        frameAssembler.Submit(
            chunk, true, frameContext);
    }

    /// <summary>
    /// Left empty, so a discarded chunk is simply dropped.
    /// </summary>
    protected void OnChunkDiscarded(ByteDataChunk chunk,
        ChunkContext context)
    {
        // можно ничего не делать... из за того, если не нажимать при открытии
        // видеопотока кнопку Play, потоки не закрываются...
    }

    #endregion
}
