#pragma warning disable 0108
using System;
using System.Threading;
using System.Web;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Settings;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Base for MPEG-4 providers; the parser is created once per provider and reused across sessions.
/// </summary>
public abstract class Mpeg4FrameProvider : FrameProviderBase3
{
	protected Mpeg4FrameParser4 FrameParser = new Mpeg4FrameParser4();
		
	public Mpeg4FrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
		FrameParser.FrameReceived = new Mpeg4FrameParser4.FrameReceivedHandler(OnMpeg4Frame);
	}

	/// <summary>
	/// Выполняет подключение к устройству.
	/// </summary>
	/// <param name="cancellationToken">Объект, уведомляющий о запросе на раннее завершение работы.</param>
	/// <returns>Возвращает значение, показывающее, выполнено ли подключение к видеоадаптеру.</returns>
	protected override bool StartSession(CancellationToken cancellationToken)
	{
		// The parser is reset before new stream ids are issued, so leftover bytes from an earlier
		// session never reach the new stream.
		FrameParser.Reset();
			
		// Создаём новые GUID чтобы данные в FM не были объединены в общий кадр
		StreamId = Guid.NewGuid();
		FrameTimestamp = 0L;
		
		MetadataStreamId = Guid.NewGuid();
		MetadataTimestamp = 0L;
		
		return true;
	}

	/// <summary>
	/// Обрабатывает входящий поток видео-кадров формата MPEG-4.
	/// </summary>
	/// <param name="frame">Сырые данные видеопотока.</param>
	protected void OnMpeg4Frame(RawMPEG4Frame frame)
	{
		// Same order as the MJPEG provider: publish first, then hand to the base pipeline.
		FrameProviderBase3.PublishRawFrame(frame);
		base.HandleRawFrame(frame);
	}
}
