using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;



using MideDor.DevCon.Caldabex.Basic.RTP.Core;



/// <summary>
/// Обеспечивает работу с данными, получаемыми с видеокамер Linksys по протоколу RTP/TCP.
/// </summary>
public class RtspStreamSession : RtspTcpSession2
{
	#region Общедоступные конструкторы и методы

	/// <summary>
	/// Конструктор - создает новый экземпляр класса <see cref="RtspStreamSession">RtspStreamSession</see>.
	/// </summary>
	/// <param name="ip">Ip-адрес сервера.</param>
	/// <param name="host">Имя сервера.</param>
	/// <param name="streamingType">Тип потока - видео и аудио, только видео или только аудио.</param>
	/// <param name="url">Url для доступа к данным трансляции.</param>
	/// <param name="interleavedPort">Переходный порт технологии 'interleaved'.</param>
	/// <param name="authorizationData">Данные авторизации закодированы по алгоритму Base64.</param>
	/// <param name="useVideoMessageFormatWithRTPExtension">Флаг, указывающий, что данные с камеры приходят в расширенном формате RTP.</param>
	/// <param name="useStreamTransmitOrConnectStrategy">Флаг, указывающий, что необходимо может использоваться способ
	/// установления соединния 'transmit' или 'connect'. По умолчанию используится только способ 'connect'.</param>
	/// <param name="ciscoCamera">Компания-производитель видеокамеры - флаг определяющий, что производитель является Cisco.</param>
	public RtspStreamSession(string ip, string host, RtspStreamType streamingType, string url, int interleavedPort, string authorizationData, bool useVideoMessageFormatWithRTPExtension, bool useStreamTransmitOrConnectStrategy, bool ciscoCamera)
		: base(ip, host, streamingType, url, interleavedPort, authorizationData, useVideoMessageFormatWithRTPExtension, ciscoCamera)
	{
		// The SDP parser replaces whatever state the base constructor set, so the parsing calls
		// below and the cast in StartStreaming work on this type.
		SessionState = new RtspSdpParser2();
		
		// The strategy flag is passed to the base in the position of the ciscoCamera argument and
		// is kept in the session state here.
		SessionState.IsSessionActive = useStreamTransmitOrConnectStrategy;
		SessionState.RequestedStreamType = streamingType;
	}

	#endregion


	#region Запрос видео-данных

	/// <summary>
	/// Проверяет ответ от RTSP-сервера.
	/// </summary>
	/// <param name="result">Результат, полученный от камеры.</param>
	/// <returns>Булевый флаг, показывающий наличие или отсутствие ошибки.</returns>
	protected override bool ValidateOptionsResponse(string result)
	{
		//Делаем разбор ответа от камеры
		if (!base.ValidateOptionsResponse(result))
			return false;

		//Все хорошо - можно дальше работать
		return true;
	}

	#endregion


	#region Установка параметров подключения до начала трансляции

	/// <summary>
	/// Проверяет ответ от RTSP-сервера.
	/// </summary>
	/// <param name="result">Результат, полученный от камеры.</param>
	/// <returns>Булевый флаг, показывающий наличие или отсутствие ошибки.</returns>
	protected override bool ValidateDescribeResponse(string result)
	{
		//Делаем разбор ответа от камеры
		if (!base.ValidateDescribeResponse(result))
			return false;

		//Разбираем SDP-описание трансляции
		return SessionState.ParseSdp(result, false);
	}

	#endregion
	

	#region Запрос видео-данных

	/// <summary>
	/// Проверяет ответ от RTSP-сервера.
	/// </summary>
	/// <param name="result">Результат, полученный от камеры.</param>
	/// <returns>Булевый флаг, показывающий наличие или отсутствие ошибки.</returns>
	protected override bool ValidateSetupVideoResponse(string result)
	{
		//Делаем разбор ответа от камеры
		if (!base.ValidateSetupVideoResponse(result))
			return false;

		//Разбираем заголовки сеанса
		return SessionState.ParseSessionHeaders(result, false);
	}

	#endregion


	#region Запуск процесса приема данных с камеры

	/// <summary>
	/// Проверяет ответ от RTSP-сервера.
	/// </summary>
	/// <param name="result">Результат, полученный от камеры.</param>
	/// <returns>Булевый флаг, показывающий наличие или отсутствие ошибки.</returns>
	protected override bool ValidateSetupAudioResponse(string result)
	{
		//Делаем разбор ответа от камеры
		if (!base.ValidateSetupAudioResponse(result))
			return false;

		//Разбираем параметры транспорта
		return SessionState.ParseTransportPorts(result, false);
	}

	#endregion


	#region Методы управления передачей данных

	/// <summary>
	/// Открывает TCP канал а затем начинает прием данных с камеры.
	/// </summary>
	/// <param name="videoAsyncCallback">Метод обратного вызова, через который высылает данные видео-потока.</param>
	/// <param name="audioAsyncCallback">Метод обратного вызова, через который высылает данные аудио-потока.</param>
	/// <param name="token">Идентификатор нити процесса получения данных с видеокамер.</param>
	public override void StartStreaming(Action<byte[], bool> videoAsyncCallback, Action<byte[], bool> audioAsyncCallback, CancellationToken token)
	{
		//Составляем список дескрипторов нитей видео и аудио потоков

		var dList = new List<InterleavedPacket>();

		// StreamType is read from the parsed session state, not from the requested type, so tracks
		// the camera did not describe are not opened.
		if (SessionState.StreamType == RtspStreamType.VideoAndAudio ||
			SessionState.StreamType == RtspStreamType.VideoOnly)
		{
			//Создаем дескриптор нити данных видео-потока
			var videoStreamWrapper =
					new InterleavedPacket(
								   Convert.ToByte(SessionState.PrimaryInterleavedStart),
								   Convert.ToByte(SessionState.PrimaryInterleavedEnd),
								   SessionState.VideoPayloadType, null, false, videoAsyncCallback);

			//Список дескрипторов потоков
			dList.Add(videoStreamWrapper);

			//Передаем конфигурационные данные видео-потока
			var sdpParser = SessionState as RtspSdpParser2;
			// Config data of four bytes or fewer is not sent; when sent, the true flag marks it as
			// configuration rather than a frame, before any packet is read.
			if (sdpParser.ConfigBytes != null && sdpParser.ConfigBytes.Length > 4)
				videoAsyncCallback(sdpParser.ConfigBytes, true);
		}

		if (SessionState.StreamType == RtspStreamType.VideoAndAudio ||
			SessionState.StreamType == RtspStreamType.AudioOnly)
		{
			//Создаем дескриптор нити данных аудио-потока
			var audioStreamWrapper =
					new InterleavedPacket(
								   Convert.ToByte(SessionState.SecondaryInterleavedStart),
								   Convert.ToByte(SessionState.SecondaryInterleavedEnd),
								   SessionState.AudioPayloadType, null, false, audioAsyncCallback);

			//Список дескрипторов потоков
			dList.Add(audioStreamWrapper);
		}

		//Запускаем нить клиента видео и аудио-потоков
		if (dList.Count > 0)
		{
			// The same network stream is passed for both arguments because video and audio share
			// one TCP connection, split by interleaved channel numbers.
			var tc = new InterleavedStreamReader4(
											  Socket.GetStream(),
											  Socket.GetStream(),
											  dList, SessionState, false);
			//Запускаем процесс приема данных с камер
			tc.ReadInterleavedFrames(token);
		}
		//Нитей для работы нет - выводим сообщение об ошибке в работе
		else
		{
			// Reached only when the state's stream type matches none of the cases above, so no
			// channel would be read.
			throw new ApplicationException("Не удалось запустить прием данных по RTSP");
		}
	}

	#endregion

}
