#pragma warning disable 0108
using System;
using System.Threading;
using System.Web;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Base for MJPEG providers: the assembler hands each finished frame to OnMjpegFrame, which
/// publishes it and passes it to the base pipeline.
/// </summary>
public abstract class MjpegFrameProvider : LegacyFrameProvider
{
	protected MjpegFrameAssembler FrameSink;

	public MjpegFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
		FrameSink = new MjpegFrameAssembler(memoryManager);
		FrameSink.FrameReceived = new MjpegFrameAssembler.FrameHandler(OnMjpegFrame);
	}
			
	/// <summary>
	/// Выполняет подключение к устройству.
	/// </summary>
	/// <param name="cancellationToken">Объект, уведомляющий о запросе на раннее завершение работы.</param>
	/// <returns>Возвращает значение, показывающее, выполнено ли подключение к видеоадаптеру.</returns>
	protected override bool OpenStream(CancellationToken cancellationToken)
	{
		// Создаём новые GUID чтобы данные в FM не были объединены в общий кадр
		sessionId = Guid.NewGuid();
		// Timestamps restart at zero together with the new stream ids, so every session begins a
		// fresh sequence.
		startTicks = 0L;
		
		streamId = Guid.NewGuid();
		endTicks = 0L;
		
		return true;
	}

	/// <summary>
	/// Обрабатывает входящий поток видео-кадров формата JPEG.
	/// </summary>
	/// <param name="frame">Сырые данные видеопотока.</param>
	protected void OnMjpegFrame(RawMJPEGFrame frame)
	{
		// Publishing happens before base handling, so both see the same frame object.
		LegacyFrameProvider.StampFrame(frame);
		base.PushFrame(frame);
	}
}
