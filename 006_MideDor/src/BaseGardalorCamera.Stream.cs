using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
// CameraConfigReader2 is the built CameraConfig; this file's base (GetRtspPort/GetMediaPath, frames through
// ProcessAudioChunk) is the built RtspFrameProvider (GetTcpPort/GetMediaPath, frames through OnVideoData).
using CameraConfigReader2 = CameraConfig;

/// <summary>
/// Подпоток RTSP камер Gardalor
/// </summary>
public class RtspSubStream2 : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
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
		StreamOptions4.UseVideo = true;
		// Задаем помощника
		_helper = new CameraConfigReader2(conParams);
	}
	#endregion

	#region Переопределяемые.
	// Получает rtsp-порт камеры
	protected override int GetTcpPort()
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
	protected override void OnVideoData(ByteDataChunk data, bool keyFrame, double timestamp)
	{
		// Данных нет
		if (data == null)
		{
			// Если формат потока не картинки, сообщаем об отсутствии данных
			if (base.SubParams.StreamFormat != VideoStreamFormats.Jpeg)
				base.OnVideoData(null, keyFrame, timestamp);
			// For JPEG streams a missing chunk is skipped silently; other formats report an empty
			// frame.
			return;
		}
		// Передаем фрейм дальше
		base.OnVideoData(
			data,
			keyFrame,
			timestamp);
	}

	// Обработчик пропуска фрейма
	protected void OnFrameDropped(ByteDataChunk data, bool keyFrame, double timestamp)
	{
	}
	#endregion
}
