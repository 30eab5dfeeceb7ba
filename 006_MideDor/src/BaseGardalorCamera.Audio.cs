using System;
using System.Net.Sockets;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Basic.Queues;

/// <summary>
/// Класс отправки звука на камеры Gardalor
/// </summary>
internal class GardalorAudioEmulator : CameraStreamBase
{
	#region Закрытые поля и константы.
	/// Клиент UDP
	private UdpClient _udpClient;
	/// Интервал отправки пакетов и ожидания фрейма, мс
	private const int PacketIntervalMs = 64;
	/// Тип полезной нагрузки RTP
	private byte _payloadType;
	/// Помощник работы с командами камеры
	private readonly CameraConfigReader2 _helper;
	/// Очередь звуковых фреймов
	private readonly OutputSoundQueue _soundQueue = new OutputSoundQueue(20);
	/// Преобразователь чисел в байты
	private readonly BufferCodec _bufferCodec = new BufferCodec();
	/// Заголовок RTP
	private readonly byte[] _rtpHeader = new byte[] { 128, 0, 0, 1, 0, 0, 2, 0, 0, 0, 0, 0 };
	#endregion

	#region Инициализация.
	/// <summary>
	/// Конструирует экземпляр отправителя звука
	/// </summary>
	/// <param name="conParams">Параметры подключения</param>
	/// <param name="subParams">Параметры выбранного для работы подпотока</param>
	public GardalorAudioEmulator(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		// Задаем помощника
		_helper = new CameraConfigReader2(conParams);
	}
	#endregion

	#region Получение данных.
	/// <summary>
	/// Передает звуковой фрейм на обработку
	/// </summary>
	/// <param name="rawSoundFrame">Необработанный звуковой фрейм</param>
	protected override void PushSoundFrame(RawSoundFrame rawSoundFrame)
	{
		// Добавляем фрейм в очередь
		_soundQueue.Enqueue(rawSoundFrame);
	}
	#endregion

	#region Подключение к UDP потоку.
	#region Переопределяемые.
	/// <summary>
	/// Пытается перезапустить работу с потоком данных
	/// </summary>
	/// <param name="cancel">Токен отмены заданий</param>
	/// <returns>Успех перезапуска</returns>
	/// <remarks>
	/// Вызывается из потока работы потока данных
	/// </remarks>
	protected override bool OpenStream(CancellationToken cancel)
	{
		// Задаем интервал чтения
		SetSleepBetweenReadFrame(80);
		// The codec is read from the camera on each restart, so a change of codec on the camera
		// takes effect after reconnecting.
		var codec = _helper.DefineAudioOutputCodecIPCameras();
		
		// G711A is checked by type before G711U, and any other codec, including every G.726 rate,
		// gets dynamic payload type 98.
		if (codec is G711AOutputSoundCodec)
		{
			// 8 означает формат PCMA(G.711)
			_payloadType = 8;
		}
		else if (codec is G711UOutputSoundCodec)
		{
			// 0 означает формат PCMU(G.711)
			_payloadType = 0;
		}
		else
		{
			// Для прочих кодеков – динамический тип 98
			_payloadType = 98;
		}

		// Создаем UDP-клиент
		_udpClient =
			SocketFactory2.CreateUdpClient(
				null,
				null,
				false,
				false,
				GetToken(),
				false);
		// Соединяемся
		_udpClient.Connect(
			ipAddress,
			7878);
		// «Выбрасываем» все в очереди, чтобы новое соединение начать с "чистого" листа.
		_soundQueue.Clear();
		// Соединение создалось
		return true;
	}
	/// <summary>
	/// Закрывает UDP
	/// </summary>
	/// <remarks>
	/// Вызывается из потока работы потока данных
	/// </remarks>
	protected override void ClearSources()
	{
		// Close and null the client together so a repeated stop does nothing.
		if (_udpClient != null)
		{
			// Закрываем
			_udpClient.Close();
			// Обнуляем
			_udpClient = null;
		}
	}
	/// <summary>
	/// Отправляет звуковые фреймы на камеру
	/// </summary>
	/// <param name="cancel">Токен отмены выполнения метода</param>
	/// <remarks>
	/// Вызывается из потока работы потока данных
	/// </remarks>
	protected override void PlaybackLoop(CancellationToken cancel)
	{
		// The sequence number is a signed 16-bit counter; past 32767 it wraps to -32768, which
		// still gives two bytes in the header.
		Int16 f_frameCounter = 0;

		// Задает темп отправки пакетов
		var f_pacer = new FramePacer2(PacketIntervalMs);

		// Тип полезной нагрузки
		_rtpHeader[1] = _payloadType;

		// Работаем в самом потоке
		while (!cancel.IsCancellationRequested)
		{
			// Новый фрейм
			var f_frame =
				_soundQueue.Dequeue(
					PacketIntervalMs);
			// Данные получены
			if (f_frame != null)
			{
				// Заполняем счетчик кадров в заголовке
				var f_counterBytes = _bufferCodec.GetBytes(f_frameCounter);
				// Bytes 2 and 3 of the RTP header hold the sequence number; the byte order comes
				// from BufferCodec.
				Buffer.BlockCopy(
					f_counterBytes,
					0,
					_rtpHeader,
					2,
					2);

				// Создаем финальный UDP-пакет
				byte[] f_finalUdpPacket =
					ByteArrayJoiner.Concat2(
						_rtpHeader,
						f_frame.UndecodedRefData.Buffer);

				// Выдерживаем интервал
				f_pacer.WaitNextFrame();

				// Отправляем фрейм
				UdpSender.Send(
					_udpClient,
					f_finalUdpPacket,
					f_finalUdpPacket.Length);
				
				// Инкрементируем счетчик
				f_frameCounter++;
			}
		}
	}
	#endregion
	#endregion
}
