using System;
using System.Threading;
using Gardalor.MultithreadingHelpers;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Reporting;
using Gardalor.ErrorHandling;

/// <summary>
//////////////////////////////////////////////////////////////////////////  
// Базовый класс D1b. для MP4 видео без аудио дорожки
//////////////////////////////////////////////////////////////////////////  
/// </summary>
public abstract class Mpeg4StreamProviderBase2 : FrameProviderBase3
{
	/// <summary>
	/// Детектор границ фреймов в MPEG4 потоке
	/// </summary>
    protected Mpeg4FrameDetector FrameDetector = new Mpeg4FrameDetector();

    /// <summary>
    /// конструктор
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    public Mpeg4StreamProviderBase2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        FrameDetector.FrameReceived = new Mpeg4FrameDetector.FrameReceivedHandler( OnMpeg4Frame );
    }

    /// <summary>
    /// Для MPEG4 не нужно устанавливать никакой управляющей сессии
    /// </summary>
    /// <returns></returns>
    protected override bool Connect( System.Threading.CancellationToken token )
    {
        FrameDetector.Reset();
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;

        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;

        return true;
    }

	/// <summary>
	/// Обработчик собранного MPEG4 фрейма: публикует его и передаёт дальше.
	/// </summary>
	/// <param name="frame"></param>
    protected void OnMpeg4Frame( RawMPEG4Frame frame )
    {
        FrameProviderBase3.PublishRawFrame( frame );
        base.OnVideoFrameReceived( frame );
    }
}
