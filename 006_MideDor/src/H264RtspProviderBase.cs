using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System;

public abstract class H264RtspProviderBase : FrameProviderBase3
{
    /// <summary>
    /// Сборщик кадров H.264 из принятых фрагментов потока
    /// </summary>
    protected H264FrameAssembler13 FrameAssembler = new H264FrameAssembler13();
    /// <summary>
    /// Конструктор наследуемого драйвера.
    /// </summary>
    /// <param name="conParams">Параметры соединения с камерой полученные из процесса, котрый запустил драйвер.</param>
    /// <param name="subParams">Параметры подпотока данных запрашиваемого при соединении.</param>
    public H264RtspProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        this.FrameAssembler.FrameReady = new H264FrameAssembler13.FrameReadyHandler(this.OnH264FrameReceived);
    }
    /// <summary>
    /// Обработчик соединения с устройством
    /// </summary>
    /// <param name="b">Marker for connection cancellation.</param>
    /// <returns>true - connection estabilished succesfully.</returns>
    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        this.FrameAssembler.Reset();
        this.StreamId = Guid.NewGuid();
        this.FrameTimestamp = 0;

        this.MetadataStreamId = Guid.NewGuid();
        this.MetadataTimestamp = 0;

        return true;
    }
    /// <summary>
    /// Обработчик собранного видеокадра полученного из потока с камеры согласно протоколом RTSP и RTP
    /// </summary>
    /// <param name="b">Полученный кадр.</param>
    protected void OnH264FrameReceived(RawH264Frame b)
    {
        FrameProviderBase3.PublishRawFrame(b);
        base.PushFrame(b);
    }
}
