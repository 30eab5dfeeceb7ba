/*
 * Receives complete MJPEG frames from an MjpegFrameAssembler and pushes them on. The constructor
 * wires the assembler's FrameReceived to OnMjpegFrameReceived, which stamps each frame before
 * PushFrame.
 */
using System;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Базовый класс для провайдера потоковой передачи MJPG
/// </summary>
public abstract class RtspMjpegFrameProviderBase : FrameProviderBase2
{
    protected MjpegFrameAssembler payloadReceiver;
    
    public RtspMjpegFrameProviderBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        payloadReceiver = new MjpegFrameAssembler(memoryManager);            
        payloadReceiver.FrameReceived = new MjpegFrameAssembler.FrameHandler(OnMjpegFrameReceived);
    }

    #region Параметры потокового видео

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        // Each open assigns two separate new Guids, StreamId and streamId, resets both tick
        // counters to zero and always reports success.
        StreamId = Guid.NewGuid();
        startTicks = 0;

        streamId = Guid.NewGuid();
        endTicks = 0;

        return true;
    }
    #endregion

    protected void OnMjpegFrameReceived(RawMJPEGFrame b)
    {            
        FrameProviderBase2.StampFrame(b);
        base.PushFrame(b);
    }
}
