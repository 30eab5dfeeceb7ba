using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;

/// <summary>
/// Общий для всех ONVIF-менеджеров класс
/// </summary>
public abstract class RtpStreamProviderBase: FrameProviderBase2
{
    /// <summary>
    /// Парсер Video Payload
    /// </summary>
    protected H264FrameAssembler FrameAssembler = new H264FrameAssembler();
    public RtpStreamProviderBase( ConnectionParameters conParams, SubStreamParameters subParams ) : base( conParams, subParams )
    {
        // The handler is wired once here, and Reset in ConnectCamera keeps it.
        FrameAssembler.FrameReceived = new H264FrameAssembler.FrameReceivedHandler( OnH264FrameReceived );
    }

    /// <summary>
    /// Выполняет попытку подключения и возвращает успешность операции
    /// </summary>
    protected override bool OpenStream( System.Threading.CancellationToken token )
    {
        // Each connect discards partial assembler state and starts new identifiers with zero
        // counters, so frames from two connections never mix.
        FrameAssembler.Reset();
        StreamId = Guid.NewGuid();
        startTicks = 0L;
        streamId = Guid.NewGuid();
        endTicks = 0L;
        return true;
    }
    protected void OnH264FrameReceived( RawH264Frame frame )
    {
        FrameProviderBase2.StampFrame( frame );
        base.PushFrame( frame );
    }
}
