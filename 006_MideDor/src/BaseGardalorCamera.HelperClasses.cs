using System;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Помощник работы с командами камер Gardalor
/// </summary>
public class CameraConfigReader2
{
	#region Закрытые поля и константы.
	/// Параметры подключения камеры
	private readonly ConnectionParameters _conParameters;
	/// Реализация взаимодействия с камерой
	private readonly IGardalorCommandExecutor _commandExecutor = new CgiWebClient(false);
	/// Параметры (настройки)  RTSP из ответа
	private static readonly Regex _rtspRegex = new Regex(@"root.Network.RTSP.Stream\d+.Accessname=(\S+)");
	#endregion
	#region Открытые константы.
	/// Параметр КАМЕРЫ (НЕ ПОДКЛЮЧЕНИЯ)
	public const Int32 PATTERN_CONNECTION_PORT = 5656;
	#endregion

	#region Инициализация.
	/// Основной конструктор
	/// <summary>
	/// Конструирует помощник с заданными параметрами подключения
	/// </summary>
	/// <param name="connectionParameters">Параметры подключения к камере</param>
	public CameraConfigReader2(ConnectionParameters connectionParameters)
	{
		// Запоминаем параметры подключения
		_conParameters = connectionParameters;
	}
	/// <summary>
	/// Конструирует помощника с заданной реализацией взаимодействия с камерой и заданными параметрами подключения
	/// </summary>
	/// <param name="commandExecutor">Реализация взаимодействия с камерой</param>
	/// <param name="connectionParameters">Параметры подключения к камере</param>
	public CameraConfigReader2(IGardalorCommandExecutor commandExecutor, ConnectionParameters connectionParameters)
		// Запоминаем параметры подключения
		: this(connectionParameters)
	{
		// Сохраняем реализацию взаимодействия с камерой
		_commandExecutor = commandExecutor;
	}
	#endregion

	#region Учет звука камер.
	/// <summary>
	/// Определяет звуковой кодек камеры для отправки звука
	/// </summary>
	/// <returns>Звуковой кодер используемый камерой для отправки звука</returns>
	public OutputSoundCodec DefineAudioOutputCodecIPCameras()
	{
		// Создаем URL запрос к камере
		const String f_url = "/cgi-bin/admin/param.cgi?action=list&group=AudioSource";
	
		// Создаем запрос
		var f_request =
			WebRequestFactory.CreateGetRequest(
				new RequestSettings(_conParameters, f_url));
		
		// Получаем ответ с параметрами звука
		var f_responce =
			_commandExecutor.DownloadString(
				f_request, null, null, null);
		// An empty reply is logged and falls back to G.711 u-law at its default settings, so audio
		// output still starts.
		if (String.IsNullOrEmpty(f_responce))
		{
			// The fixed identifier tags this log entry so it can be found in the logs.
			ErrorLogger.LogError(
				"Ошибка при опеределении звукового кодека",
				"3E3B07C6-4457-4383-B32C-572A8C075C94");
			// Если возникли проблемы с определением звукового кодека, используем G.711 u-law
			return new G711UOutputSoundCodec();
		}

		// Получаем тип кодека из строки ответа
		var f_type = Regex.Match(
			f_responce,
			@"(?<=BitRate=)(\w+)").ToString();
		// 64 kbps
		if (f_type == "ulaw")
			return new G711UOutputSoundCodec(512);
		// 64 kbps
		else if (f_type == "alaw")
			return new G711AOutputSoundCodec(512);
		// 16 kbps
		else if (f_type == "16000")
			return new G726OutputSoundCodec(16000, GBitOrder.LittleEndian, 8000, 128);
		// 24 kbps
		else if (f_type == "24000")
			return new G726OutputSoundCodec(24000, GBitOrder.LittleEndian, 8000, 192);
		// 32 kbps
		else if (f_type == "32000")
			return new G726OutputSoundCodec(32000, GBitOrder.LittleEndian, 8000, 256);
	
		// 40 kbps
		return new G726OutputSoundCodec(40000, GBitOrder.LittleEndian, 8000, 320);
	}
	#endregion

	#region Методы работы с rtsp-портом.
	/// <summary>
	/// Получает rtsp-порт камеры
	/// </summary>
	/// <returns></returns>
	public Int32 GetRtspPort()
	{
		// Создаем запрос для камер Gardalor

		var f_request =
			WebRequestFactory.CreateGetRequest(
				new RequestSettings(_conParameters, "/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port"));

		// Получаем ответ с параметрами (настройками)  RTSP
		var f_responce =
			_commandExecutor.DownloadString(
				f_request, null, null, null);
		// Any failure here ends in the default RTSP port 554 after logging, so the caller always
		// gets a port number.
		if (!String.IsNullOrEmpty(f_responce))
		{
			// Ищем число в строке ответа
			var f_settingsStrings = Regex.Match(f_responce, @"(?<value>\d+)");
			// The first run of digits anywhere in the reply is taken as the port, so a digit
			// earlier in the parameter name would be read instead.
			Int32 f_value;
			// Пробуем извлечь значение
			if (Int32.TryParse(f_settingsStrings.Groups["value"].Value, out f_value))
			{
				// Возвращаем значение в случае успеха
				return f_value;
			}
			// Ошибка при извлечении значения
			ErrorLogger.LogError(
				$"Не удалось извлечь RTSP-порт из строки: {f_responce}",
				"{59DAF34B-C44C-4767-A8D4-C1BB4A661FE4}");
		}
		else
		{
			// An empty reply is logged separately from an unparsable one.
			ErrorLogger.LogError(
				"Не удалось получить RTSP-порт",
				"{9C7E7F15-0D06-4D8B-BCF1-C6D604E4AF46}");
		}
		// Вернем обычное значение
		return 554;
	}
	/// <summary>
	/// Получает пороговое значение детекции движения
	/// </summary>
	/// <returns></returns>
	public int GetMotionSensitivity()
	{
		// Sensitivity is read from the camera and inverted below, so a higher camera value gives a
		// lower threshold.
		const string s_gardalorMotionSensitivityUrl = "/cgi-bin/admin/param.cgi?action=list&group=Motion.Sensitivity";
		// Создаем запрос для камер Gardalor
		var f_request =
			WebRequestFactory.CreateGetRequest(
				new RequestSettings(_conParameters, s_gardalorMotionSensitivityUrl));

		// The reply is expected to contain a line with "Sensitivity=" followed by digits.
		var f_responce =
			_commandExecutor.DownloadString(
				f_request, null, null, null);
		// An empty reply falls through to the default threshold of 15.
		if (!String.IsNullOrEmpty(f_responce))
		{
			// Without a match the value is empty and IntParser falls back to 0, so the result is
			// 100.
			var match = Regex.Match(f_responce, @"(?<=Sensitivity=)(\d+)").Value;
			// Example: a camera sensitivity of 80 becomes a threshold of 20.
			return 100 - Basic.ConvertHelper.StringToInt(match, 0);
		}
		// Default threshold used when the camera gives no reply.
		return 15;
	}

	/// <summary>
	/// Получает путь медиа потока
	/// </summary>
	/// <param name="streamType"></param>
	/// <param name="streamFormat"></param>
	/// <returns></returns>
	public string GetMediaPath(StreamTypes streamType, VideoStreamFormats streamFormat)
	{
		// Получаем список путей медиа потока по ip камере
		var settings = HttpRequestExecutor.ExecuteGetRequest(_commandExecutor, _conParameters, "cgi-bin/admin/param.cgi?action=list&group=Network.RTSP");

		// Если не нашли путь, берем путь по умолчанию
		string targetStreamPath;
		// A missing or short Accessname list falls back to a path built from the stream format.
		if (!TryGetMediaPath(settings, streamType, out targetStreamPath))
			targetStreamPath = GetDefaultMediapath(streamType, streamFormat);

		// The path always starts with a slash, from either source.
		return targetStreamPath;
	}

	// Пытается получить имя потока для rtsp запроса из ответа
	private static bool TryGetMediaPath(string settings, StreamTypes streamType, out string targetStreamPath)
	{
		// The out value is empty whenever false is returned.
		targetStreamPath = string.Empty;

		// Если не получили ничего, вернем false
		if (string.IsNullOrEmpty(settings))
			return false;

		// Получаем коллекции строк, а именно Accesses
		var accesses = _rtspRegex.Matches(settings);

		// Если не получилось вытащить строки Accesses, вернем false
		if (accesses.Count < 1)
			return false;

		// Есть два потока, но некоторые камеры передают только один поток
		if (streamType == StreamTypes.Alternative && accesses.Count < 2)
			return false;


		// Основному потоку отвечает первая строка Access, дополнительному – вторая
		var index = (streamType == StreamTypes.Main) ? 0 : 1;

		// The Accessname value is taken as is and prefixed with a slash, for example "stream1"
		// becomes "/stream1".
		targetStreamPath = $"/{accesses[index].Groups[1].Value}";
		return true;
	}

	// Получает путь медиа потока по умолчанию
	private static string GetDefaultMediapath(StreamTypes streamType, VideoStreamFormats streamFormat)
	{
		// Any stream type other than Main gets the "_2" path.
		if (streamFormat == VideoStreamFormats.H264)
		{
			// Определяем тип медиа-источника при H.264
			if (streamType == StreamTypes.Main)
				return "/h264";
			else
				return "/h264_2";
		}

		// Same rule as H.264: Main uses the base name and every other type gets "_2".
		if (streamFormat == VideoStreamFormats.H265)
		{
			// Определяем тип медиа-источника при H.265
			if (streamType == StreamTypes.Main)
				return "/h265";
			else
				return "/h265_2";
		}

		// Определяем тип медиа-источника при JPEG
		if (streamFormat == VideoStreamFormats.Jpeg)
			return "/jpeg";

		// Все остальные форматы – это MPEG4
		return "/mpeg4";
	}
	#endregion
}
