using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;

/// <summary>
/// <para>
/// Класс протокола потокового передачи видео (MJPEG) от камер LTV.
/// </para>
/// </summary>
public abstract class RtpFrameStreamBase : FrameProviderBase9
{
    protected MjpegFrameAssembler MjpegRelay;

    /// <summary>
    /// Конструктор класса протокола.
    /// </summary>
    /// <param name="conParams">
    /// Параметры подключения.
    /// </param>
    /// <param name="subParams">
    /// Параметры потоковой передачи данных.
    /// </param>
    public RtpFrameStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // The relay is created once per instance over ReferencedBytes, and its FrameReady is wired
        // here, before any stream is opened.
        MjpegRelay = new MjpegFrameAssembler(memoryManager);
        MjpegRelay.FrameReceived = new MjpegFrameAssembler.FrameHandler(OnMjpegFrame);
    }

    /// <summary>
    /// Базовое подключение всегда считается успешным.
    /// </summary>
    /// <returns></returns>
    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        // Derived classes call this first and then connect, so this step never fails by itself.
        return true;
    }

    /// <summary>
    /// Здесь кадру устанавливается текущая метка времени (UTC).
    /// </summary>
    /// <param name="_RawMJPEGFrame"></param>
    public static void _UpdateUTCNow(RawFrame _RawMJPEGFrame)
    {
        // The stamp is the local UTC time when the frame is handled, not a time carried by the
        // camera.
        _RawMJPEGFrame.TimeStamp = DateTime.UtcNow;
    }

    /// <summary>
    /// Обработка кадра, пришедшего от MjpegRelay:
    /// обновляется метка времени, и кадр передаётся дальше.
    /// </summary>
    /// <param name="_RawMJPEGFrame"></param>
    protected void OnMjpegFrame(RawMJPEGFrame _RawMJPEGFrame)
    {
        // The stamp is set first so the frame already has its time when the base handlers receive
        // it.
        _UpdateUTCNow(_RawMJPEGFrame);
        base.PushFrame(_RawMJPEGFrame);
    }
}
