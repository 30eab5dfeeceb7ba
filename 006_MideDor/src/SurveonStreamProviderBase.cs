/*
 * Abstract provider: OpenStream builds and opens a TcpStreamSession on portNumber, PlaybackLoop
 * makes a fresh FrameAssembler3 whose frames go to PushFrame and starts streaming with the chunk
 * callbacks and token, and ClearSources disconnects and drops the session. Each chunk passes into
 * the assembler with one shared plain-video context. PlaybackLoop relies on OpenStream having set
 * streamSession.
 */
#region

using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using System.Threading;
using ChunkContext = MediaFrame;

#endregion

/// <summary>
///     Этот класс содержит имплементации публичных методов, которыми
///     пользуется монитор при открытии видеопотока (а также соответствующие
///     им protected virtual-методы).
/// </summary>
public abstract class SurveonStreamProviderBase :
    FrameProviderBase9
{
    /// <summary>
    /// Null until PlaybackLoop runs; OnChunkReceived uses it, so chunks must not arrive earlier.
    /// </summary>
    private FrameAssembler3
        frameAssembler;

    #region Поля.

    protected int portNumber;

    protected TcpStreamSession
        streamSession;

    /// <summary>
    /// One context instance is shared by every Submit.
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
    /// here. OpenStream reports whatever the session's Open returns.
    /// </summary>
    protected override bool OpenStream(CancellationToken token)
    {
        streamSession =
            new TcpStreamSession(
                credentials, ipAddress,
                portNumber,
                subParams.StreamType,
                conParams.IsSoundOn,
                conParams.IsIpv6Enabled);

        return streamSession.Open
            ();
    }

    protected override void ClearSources()
    {
        // Skips the disconnect when no session was opened; clearing the field makes a repeat call
        // do nothing.
        if (streamSession != null)
        {
            streamSession.
                Disconnect();

            streamSession = null;
        }
    }

    #endregion

    #region Получение кадров (после открытия потоков).

    protected override void PlaybackLoop(CancellationToken token)
    {
        frameAssembler =
            new FrameAssembler3(
                memoryManager);

        // Hooked before StartStreaming so the earliest frames reach PushFrame.
        frameAssembler.FrameReceived +=
            base.PushFrame;

        streamSession.StartStreaming(
            OnChunkReceived,
            OnChunkDiscarded, token);
    }

    #endregion

    #region Обработчик данных (сжатых видеоданных).

    /// <summary>
    /// Virtual so a subclass can change how chunks reach the assembler.
    /// </summary>
    protected virtual void OnChunkReceived(ByteDataChunk chunk,
        ChunkContext context)
    {
        frameAssembler.Submit(
            chunk, true, frameContext);
    }

    /// <summary>
    /// Discarded chunks are dropped.
    /// </summary>
    protected void OnChunkDiscarded(ByteDataChunk chunk,
        ChunkContext context)
    {
    }

    #endregion
}
