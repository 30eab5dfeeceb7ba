/*
 * Runs a camera session through an RtspSessionState2 parser. The constructor copies the connection
 * settings onto that parser. StartReceiving reads the parser's stream type, interleaved channels
 * and payload types, builds one RtpChannel per medium, and starts one RtpStreamReceiver on the
 * RTSP connection's stream.
 */
using System;
using System.Collections.Generic;
using MideDor.DevCon.CNB.Basic.RTP.Core;

	/// <summary>
	/// Управляющий объект верхнего уровня: читает видео- и аудиопоток с камеры по RTP поверх RTSP-соединения.
	/// </summary>
	public class StandardRtspSession : RtpOverTcpSession3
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
		public StandardRtspSession(string user, string password, RtspStreamType streamType,
			string host, int port, string url, bool createRTCP, bool useMPEG,
			bool start, bool test, bool rtspTest, bool mpgTest, bool hackToIncAudioPort) :
			base(user, password, streamType, host, port, url, createRTCP, useMPEG,
				start, test, rtspTest, mpgTest, hackToIncAudioPort)
		{
			// The base constructor has already run, so this replaces any RtspMethods it set; every
			// setting below goes to the new parser.
			RtspMethods = new RtspSessionState2();

			#region Установка основных параметров
			RtspMethods.IsTeardownSent = false;
			RtspMethods.ProxyAuthorization = user;
			RtspMethods.PublicMethods = password;
			RtspMethods.IsKeepAliveEnabled = useMPEG;
			RtspMethods.ParseConfig = mpgTest;
			RtspMethods.AllowSessionReuse = test;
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
			var readers = new List<RtpChannel>();

			// Video and audio are checked separately, so VideoAndAudio yields two channels;
			// Convert.ToByte throws if an interleaved channel number does not fit in a byte.
			if (RtspMethods.StreamType == RtspStreamType.VideoAndAudio ||
				RtspMethods.StreamType == RtspStreamType.VideoOnly)
			{
				var stream = new RtpChannel(
					Convert.ToByte(RtspMethods.VideoInterleavedStart),
					Convert.ToByte(RtspMethods.VideoInterleavedEnd),
					RtspMethods.VideoPayloadType,
					FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264),
					false, frameReadCallback, errorCallback);

				readers.Add(stream);
				// The parser's SPS and PPS frames are passed to the frame callback, flagged true,
				// before the receiver starts, so they arrive ahead of any RTP video data.
				frameReadCallback(((RtspSessionState2)RtspMethods).SpsFrame, true);
				frameReadCallback(((RtspSessionState2)RtspMethods).PpsFrame, true);
			}

			if (RtspMethods.StreamType == RtspStreamType.VideoAndAudio ||
				RtspMethods.StreamType == RtspStreamType.AudioOnly)
			{
				var r = new RtpChannel(
					Convert.ToByte(RtspMethods.AudioInterleavedStart),
					Convert.ToByte(RtspMethods.AudioInterleavedEnd),
					RtspMethods.AudioPayloadType,
					null, false, audioReadCallback, errorCallback);

				readers.Add(r);
			}

			// One connection stream fills both stream arguments; if no channel was built, because
			// StreamType is none of the handled values, an ApplicationException is thrown.
			if (readers.Count > 0)
			{
				var receiver = new RtpStreamReceiver(RtspConnection2.GetStream(),
					RtspConnection2.GetStream(), readers, RtspMethods);

				receiver.StartReceiving();
			}
			else
				throw new ApplicationException("Не удалось запустить прием данных по RTSP");
		}
		#endregion
	}
