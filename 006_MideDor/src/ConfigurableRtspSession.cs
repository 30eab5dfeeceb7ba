using System;
using System.Collections.Generic;
using System.Net.Sockets;
using MideDor.DevCon.CNB.Basic.RTP.Core;

	/// <summary>
	/// Представляет собой управляющий объект верхнего уровня, управляющий чтением видеопотока с DH-камеры photo
	/// используя интерфейсы TCP/IP без UDP и RTSP как управляющий интерфейс.
	/// </summary>
	public class ConfigurableRtspSession : ConfigurableRtspClientBase
	{
		#region Конструкторы
		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		/// <param name="user">Имя пользователя.</param>
		/// <param name="password">Пароль.</param>
		/// <param name="streamType">Тип видеопотока.</param>
		/// <param name="host">Хост устройства.</param>
		/// <param name="port">Порт устройства.</param>
		/// <param name="url">Имя потока.</param>
		/// <param name="createRTCP">True - создавать RTCP - сервер в составе этого класса.</param>
		/// <param name="useMPEG">Использовать MPEG-4.</param>
		/// <param name="test"></param>
		public ConfigurableRtspSession(string user, string password, RtspStreamType streamType,
			string host, int port, string url, bool createRTCP, bool useMPEG,
			bool start, bool test, bool rtspTest, bool mpgTest, bool hackToIncAudioPort) :
			base(user, password, streamType, host, port, url, createRTCP, useMPEG,
				start, test, rtspTest, mpgTest, hackToIncAudioPort)
		{
			// SdpVideoParser is required here, since StartReceiving casts RtspMethods to it to
			// read ConfigData.
			RtspMethods = new SdpVideoParser();

			#region Установка основных параметров
			RtspMethods.IsTeardownSent = false;
			RtspMethods.ProxyAuthorization = user;
			RtspMethods.PublicMethods = password;
			RtspMethods.IsKeepAliveEnabled = useMPEG;
			RtspMethods.AllowSessionReuse = test;
			RtspMethods.ParseConfig = mpgTest;
			RtspMethods.RequestedStreamType = streamType;
			RtspMethods.IsPlaying = start;
			RtspMethods.UseTrackControl = rtspTest;
			RtspMethods.ContentBase = string.Format("rtsp://{0}:{1}{2}", host, port, Path);
			#endregion
		}
		#endregion

		#region Реализация методов абстрактного класса
		/// <summary>
		/// Запускает поток данных.
		/// </summary>
		/// <param name="frameReadCallback"></param>
		/// <param name="audioReadCallback"></param>
		/// <param name="errorCallback"></param>
		public override void StartReceiving(Action<byte[], bool> frameReadCallback, 
			Action<byte[], bool> audioReadCallback, Action<byte[]> errorCallback)
		{
			var list = new List<RtpChannel>();

			if (RtspMethods.StreamType == RtspStreamType.VideoAndAudio ||
				RtspMethods.StreamType == RtspStreamType.VideoOnly)
			{
				var stream = new RtpChannel(
					Convert.ToByte(RtspMethods.VideoInterleavedStart),
					Convert.ToByte(RtspMethods.VideoInterleavedEnd),
					RtspMethods.VideoPayloadType,
					null,
					false, frameReadCallback, errorCallback);

				list.Add(stream);
				// ParseSdp leaves ConfigData null unless ParseConfig is set and pads it to at
				// least 29 bytes. So this test mainly skips the case where no config was parsed.
				if (((SdpVideoParser)RtspMethods).ConfigData != null &&
					((SdpVideoParser)RtspMethods).ConfigData.Length > 4)
					frameReadCallback(((SdpVideoParser)RtspMethods).ConfigData, true);
			}

			if (RtspMethods.StreamType == RtspStreamType.VideoAndAudio ||
				RtspMethods.StreamType == RtspStreamType.AudioOnly)
			{
				// Audio uses no start codes (null), unlike video channels that add them.
				var r = new RtpChannel(
					Convert.ToByte(RtspMethods.AudioInterleavedStart),
					Convert.ToByte(RtspMethods.AudioInterleavedEnd),
					RtspMethods.AudioPayloadType,
					null, false, audioReadCallback, errorCallback);

				list.Add(r);
			}

			// Fails when StreamType allowed neither video nor audio.
			if (list.Count > 0)
			{
				var capture =
					new RtpStreamReceiver(RtspConnection2.GetStream(),
						RtspConnection2.GetStream(), list, RtspMethods);

				capture.StartReceiving();
			}
			else
				throw new ApplicationException("Не удалось запустить прием данных по RTSP");
		}
		#endregion
	}
