using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

/// <summary>
/// Подпоток RTSP камер Gardalor
/// </summary>
public class RtspSubStream2 : RtspStreamBase2
{
	#region Закрытые поля.
	/// Помощник работы с командами камеры
	private readonly CameraConfigReader2 _helper;
	#endregion

	#region Инициализация.
	/// <summary>
	/// Конструирует подпоток
	/// </summary>
	/// <param name="conParams">Параметры подключения</param>
	/// <param name="subParams">Параметры выбранного для работы подпотока</param>
	public RtspSubStream2(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		// The stream options are enabled before the helper is created, as the base constructor has
		// already run.
		StreamOptions4.SetEnabled(true);
		// Задаем помощника
		_helper = new CameraConfigReader2(conParams);
	}
	#endregion

	#region Переопределяемые.
	// Получает rtsp-порт камеры
	protected override int GetRtspPort()
	{
		// A port is always returned; on failure the helper falls back to 554.
		return _helper.GetRtspPort();
	}

	// Получает путь медиа потока
	protected override string GetMediaPath()
	{
		// The path comes from the camera's Accessname list or, failing that, from the format
		// defaults.
		string mediaPath = _helper.GetMediaPath(subParams.StreamType, subParams.StreamFormat);
		return mediaPath;
	}
	#endregion
	#region Обработчики событий.
	// Обработчик получения фрейма
	protected override void ProcessAudioChunk(ByteDataChunk data, bool keyFrame, double timestamp)
	{
		// Данных нет
		if (data == null)
		{
			// Если формат потока не картинки, сообщаем об отсутствии данных
			if (base.SubParams.StreamFormat != VideoStreamFormats.Jpeg)
				FrameDispatcher2.SendEmptyFrame();
			// For JPEG streams a missing chunk is skipped silently; other formats report an empty
			// frame.
			return;
		}
		// Передаем фрейм дальше
		FrameDispatcher2.SendFrame(
			data,
			keyFrame,
			AudioClock.GetInstance().GetTimestamp());
	}

	// Обработчик пропуска фрейма
	protected override void OnFrameDropped(ByteDataChunk data, bool keyFrame, double timestamp)
	{
	}
	#endregion
}
