using System;
using System.Collections.Generic;
using System.Net.Sockets;
using MideDor.DevCon.CNB.Basic.RTP.Core;

	/// <summary>
	/// Представляет собой управляющий объект верхнего уровня, управляющий чтением видеопотока с DH-камеры photo
	/// используя интерфейс RTP для аудио и для видео данных и RTSP как управляющий интерфейс.
	/// </summary>
	public class AuthenticatedRtspSession : AuthenticatedRtspClientBase
	{
		#region Конструкторы
		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		/// <param name="user">Имя пользователя.</param>
		/// <param name="password">Пароль.</param>
		/// <param name="streamType">Тип видеопотока.</param>
		/// <param name="host">IP-адрес устройства.</param>
		/// <param name="port">Порт устропйства.</param>
		/// <param name="url">Имя потока.</param>
		/// <param name="createRTCP">True - создавать RTCP - сервер в составе этого класса.</param>
		/// <param name="useMPEG">Использовать MPEG-4.</param>
		/// <param name="test"></param>
		public AuthenticatedRtspSession(string user, string password, RtspStreamType streamType, 
			string host, int port, string url, bool createRTCP, bool useMPEG,
			bool start, bool test,bool rtspTest,bool mpgTest,bool hackToIncAudioPort) :
			base(user, password, streamType, host, port, url, createRTCP, useMPEG, start, test, rtspTest, mpgTest,hackToIncAudioPort)
		{
			// The parser must exist before the settings below are copied into it.
			RtspMethods = new AuthenticatedRtspParser();

			#region Установка основных параметров
			RtspMethods.IsTeardownSent = false;
			// User and password are kept in ProxyAuthorization and PublicMethods. The flags map as
			// follows: useMPEG to IsKeepAliveEnabled, test to AllowSessionReuse, mpgTest to
			// ParseConfig, start to IsPlaying, rtspTest to UseTrackControl.
			RtspMethods.ProxyAuthorization = user;
			RtspMethods.PublicMethods = password;
			RtspMethods.IsKeepAliveEnabled = useMPEG;
			RtspMethods.AllowSessionReuse = test;
			RtspMethods.ParseConfig = mpgTest;
			RtspMethods.RequestedStreamType = streamType;
			RtspMethods.IsPlaying = start;
			RtspMethods.UseTrackControl = rtspTest;
			// Default base address built from host, port and Path. Content-Base from DESCRIBE may
			// replace it.
			RtspMethods.ContentBase = string.Format("rtsp://{0}:{1}{2}", host, port, Path);
			#endregion
		}
		#endregion

		#region Реализация методов абстрактного класса
		/// <summary>
		/// Обрабатывает ответ на OPTIONS.
		/// </summary>
		/// <param name="message">Входное сообщение.</param>
		/// <returns></returns>
		protected override bool CheckOptionsResponse(string message)
		{
			if (!base.CheckOptionsResponse(message))
				return false;

			return true;
		}

		/// <summary>
		/// Вытаскивает необходимую информацию из SDP-сообщения.
		/// </summary>
		/// <param name="message">SDP-сообщение.</param>
		/// <returns>True - сообщение обработано корректно.</returns>
		protected override bool CheckDescribeResponse(string message)
		{
			// The base check runs first, and a failure there rejects the response before SDP
			// parsing.
			if (!base.CheckDescribeResponse(message))
				return false;
			return RtspMethods.ParseSdp(message, false);
		}

		/// <summary>
		/// Обрабатывает ответ на SETUP.
		/// </summary>
		/// <param name="message">Входное сообщение.</param>
		/// <returns>True - сообщение обработано корректно.</returns>
		protected override bool CheckSetupResponse(string message)
		{
			if (!base.CheckSetupResponse(message))
				return false;
			return RtspMethods.ParseSetupResponse(message, false);
		}

		/// <summary>
		/// Обрабатывает ответ на SETUP аудиопотока.
		/// </summary>
		protected override bool CheckAudioSetupResponse(string message)
		{
			if (!base.CheckAudioSetupResponse(message))
				return false;
			return RtspMethods.ParseAudioSetupResponse(message, false);
		}

		/// <summary>
		/// Запускает поток данных.
		/// </summary>
		/// <param name="frameReadCallback"></param>
		/// <param name="audioReadCallback"></param>
		/// <param name="ex"></param>
		public override void StartReceiving(Action<byte[], bool> frameReadCallback, 
			Action<byte[], bool> audioReadCallback, Action<byte[]> ex)
		{
			// Channels follow StreamType as set by SDP parsing, not the requested type, so a
			// missing audio description means no audio channel.
			var readers = new List<RtpChannel>();

			if (RtspMethods.StreamType == RtspStreamType.VideoAndAudio ||
				RtspMethods.StreamType == RtspStreamType.VideoOnly)
			{
				// Convert.ToByte throws OverflowException if an interleaved channel number is
				// outside 0..255.
				var stream = new RtpChannel(
					Convert.ToByte(RtspMethods.VideoInterleavedStart), 
					Convert.ToByte(RtspMethods.VideoInterleavedEnd),
					RtspMethods.VideoPayloadType,
					null,
					false, frameReadCallback, ex);

				readers.Add(stream);
			}

			if (RtspMethods.StreamType == RtspStreamType.VideoAndAudio ||
				RtspMethods.StreamType == RtspStreamType.AudioOnly)
			{
				var r = new RtpChannel(
					Convert.ToByte(RtspMethods.AudioInterleavedStart),
					Convert.ToByte(RtspMethods.AudioInterleavedEnd),
					RtspMethods.AudioPayloadType,
					null,
					false,
					audioReadCallback, ex);

				readers.Add(r);
			}

			// With no channel built there is nothing to receive, so startup fails with an
			// exception.
			if (readers.Count > 0)
			{
				// Every channel reads from the one RTSP connection stream, because RTP arrives
				// interleaved on it.
				var tcr = new RtpStreamReceiver(RtspConnection2.GetStream(),
					RtspConnection2.GetStream(), readers, RtspMethods);

				tcr.StartReceiving();
			}
			else
				throw new ApplicationException("Не удалось запустить прием данных по RTSP");
		}
		#endregion
	}
