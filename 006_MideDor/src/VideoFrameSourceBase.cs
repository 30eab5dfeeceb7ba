using System;

using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Перекрываемый объект захвата фрейма
/// </summary>
public abstract class VideoFrameSourceBase : FrameProviderBase2
{
    #region Переменные

    /// <summary>
    /// Объект сборки фреймов MPEG4
    /// </summary>
    protected RtpReassembler Reassembler = new RtpReassembler();

    #endregion

    #region Конструктор

    /// <summary>
    /// Конструктор с параметрами
    /// </summary>        
    /// <param name="conParams">Параметры подключения</param>
    public VideoFrameSourceBase(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
        Reassembler.FrameReady = new RtpReassembler.FrameReadyHandler(OnMpeg4Frame);
    }

    #endregion

    #region Методы

    /// <summary>
    /// Выполняется при начале захвата
    /// Override проводить стартовую инициализацию данных
    /// </summary>
    /// <returns>Возвращает true – если код инициализации выполнен успешно</returns>
    protected override bool OpenStream()
    {
        Reassembler.Reset();
        StreamId = Guid.NewGuid();
        FrameIndex = 0;

        ChannelId = Guid.NewGuid();
        ChannelSequence = 0;

        return true;
    }

    /// <summary>
    /// Выполняется при приходе собранного фрейма видео
    /// </summary>
    /// <param name="frame">Объект фрейма</param>
    protected void OnMpeg4Frame(RawMPEG4Frame frame)
    {
        FrameProviderBase2.OnRawFrameArrived(frame);
        base.AddFrame2Queues(frame);
    }

    #endregion
}
