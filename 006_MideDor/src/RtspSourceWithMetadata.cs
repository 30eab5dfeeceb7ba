/*
 * Runs the base client's RTSP handshake using an RtspResponseParser11, then receives interleaved
 * RTP over TCP. The constructor seeds the parser in SessionData with the caller's settings and the
 * content base URL. Each Check*Response override passes a reply to the parser only after the base
 * check accepts it. StartReceiving builds one receiver per track in SessionData.StreamType and may
 * first send the parser's ConfigBytes to the video callback. It then reads every track from the
 * one TCP connection in a single loop.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using MideDor.DevCon.Acumen.Basic.RTP.Core;

/// <summary>
/// Мажорный конечный автомат, отвечающий за RTSP подключение
/// </summary>
public class RtspSourceWithMetadata: RtspStreamClient
{
  //------------------------------------------------------------------------------------------
  /// <summary>
  /// Мажорный конечный автомат, отвечающий за RTSP подключение
  /// </summary>
  /// <param name="host">Адрес хоста</param>
  /// <param name="user">Имя пользователя</param>
  /// <param name="streamType">Тип потока</param>
  /// <param name="ip">Ip видеокамеры</param>
  /// <param name="port">RTSP порт видеокамеры</param>
  /// <param name="ch_path">Путь к каналу на видеокамере</param>
  /// <param name="useRtcpKeepAlive">Дополнительно проверять живо ли соединение по RTCP каналу?</param>
  /// <param name="disable_send_get_parameters">Отключить отправку SEND GET_PARAMETERS?</param>
  /// <param name="send_udp_keep">Отправлять после SETUP каждый раунд дополнительно UDP пакет с 4 байтами keepalive </param>
  /// <param name="disable_audio_rtcp_receiver_report">Не отправлять Receiver Report для аудио?</param>
  /// <param name="disable_check_ntp">Не контролировать NTP-дату в кадрах видео?</param>
  /// <param name="allowvideoonly">При неработоспособности аудио-потока ссылаться на поток выбранный пользователем</param>
	public RtspSourceWithMetadata(string host, string user, RtspStreamType streamType, string ip, int port, string ch_path, bool useRtcpKeepAlive, bool disable_send_get_parameters, bool send_udp_keep, bool disable_audio_rtcp_receiver_report, bool allowvideoonly, bool disable_check_ntp, bool disable_tcp) : base(host,user,streamType,ip,port,ch_path,useRtcpKeepAlive,disable_tcp)
	{
	  // SessionData is set to an RtspResponseParser11 first. StartReceiving casts it back to read
	  // ConfigBytes, and that cast would throw InvalidCastException for any other parser type.
	  SessionData =
	    new RtspResponseParser11();
	  // HasVideoTrack always starts as false, whatever stream type is requested.
	  SessionData.HasVideoTrack = false;
	  SessionData.PendingControlUrl = host;
	  SessionData.PendingMetadataName = user;
	  // The flags are copied as given, with no inversion: disable_send_get_parameters to
	  // KeepAliveEnabled, disable_check_ntp to RequiresConfig, disable_audio_rtcp_receiver_report
	  // to SupportsTcpInterleaving and send_udp_keep to HasAudioTrack.
	  SessionData.KeepAliveEnabled
	    = disable_send_get_parameters;
	  SessionData.RequiresConfig
	    = disable_check_ntp;
	  SessionData.SupportsTcpInterleaving
	    = disable_audio_rtcp_receiver_report;
	  // RequestedStreamType stores the caller's choice, while the receiver selection in
	  // StartReceiving tests SessionData.StreamType.
	  SessionData.RequestedStreamType
	    = streamType;  
	  SessionData.HasAudioTrack
	    = send_udp_keep;
	  SessionData.Capabilities
	    = new TrackFlags2();
	  SessionData.AllowVideoOnly
	    = allowvideoonly;
	  SessionData.ContentBaseUrl
	    = String.Format("rtsp://{0}:{1}{2}", ip, port, Path);
	  return;
	}

	/// <summary>
	/// Performs no extra check, so the base result is the result.
	/// </summary>
	protected override bool CheckOptionsResponse(string param_error)
	{
	  if (!base.CheckOptionsResponse(param_error)) {
	    return false;
	  }

	  return true;
	}

	/// <summary>
	/// If the base rejects the reply, false is returned without parsing. Otherwise the result of
	/// ParseDescribeResponse is returned, and every parse call here passes false.
	/// </summary>
	protected override bool CheckDescribeResponse(string param_error)
	{
	  if (!base.CheckDescribeResponse(param_error)) {
	    return false;
	  }

	  return SessionData.ParseDescribeResponse(param_error,
			                                                        false);
	}

	/// <summary>
	/// The first SETUP reply is checked by the base, then parsed by ParseSetupResponse.
	/// </summary>
	protected override bool CheckSetupResponse(string param_error)
	{
	  if (!base.CheckSetupResponse(param_error)) {
	    return false;
	  }

	  return SessionData.ParseSetupResponse(param_error,
			                                                        false);
	}

	/// <summary>
	/// The reply goes to ParseAltSetupResponse after the base check. The audio receiver later takes
	/// its channels from AltSetupInterleavedStart and End.
	/// </summary>
	protected override bool CheckSessionSetupResponse(string param_2)
	{
	  if (!base.CheckSessionSetupResponse(param_2)) {
	    return false;
	  }

	  return SessionData.ParseAltSetupResponse(param_2,
			                                                        false);
	}

	/// <summary>
	/// The reply goes to ParseMetaSetupResponse after the base check. The metadata receiver later
	/// takes the MetaSetupInterleaved channels.
	/// </summary>
	protected override bool CheckSecondSetupResponse(string param_2)
	{
	  if (!base.CheckSecondSetupResponse(param_2)) {
	    return false;
	  }

	  return SessionData.ParseMetaSetupResponse(param_2,
			                                                        false);
	}

	//Effects: Принять данные и отправить в устройства прорисовки
	public override void StartReceiving(System.Action<byte[],bool> frameReceivedAction,
		System.Action<byte[], bool> audioFrameReceivedAction,
		System.Action<byte[], bool> metadataFrameReceivedAction,
		System.Action<byte[]> sdpReceivedAction,
		System.Threading.CancellationToken token)
	{
		// The tests below are independent. VideoaAndAudioAndMetadata builds video, audio and
		// metadata receivers, and VideoOnly builds only the video one.
		List< RtpChannelReceiver> clients = new List<RtpChannelReceiver>();
	  if (SessionData.StreamType == RtspStreamType.VideoAndAudio ||
				  SessionData.StreamType == RtspStreamType.VideoOnly ||
				  SessionData.StreamType == RtspStreamType.VideoaAndAudioAndMetadata ||
				  SessionData.StreamType == RtspStreamType.VideoAndMetadata) {

	    // Convert.ToByte throws if a channel value does not fit in a byte. The video receiver
	    // always gets the H265 frame start bytes.
	    RtpChannelReceiver c
	      = new RtpChannelReceiver(Convert.ToByte(SessionData.SetupInterleavedStart),
					                         Convert.ToByte(SessionData.SetupInterleavedEnd),
			                                                         SessionData.VideoPayloadType, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H265),
					                                          false, frameReceivedAction, sdpReceivedAction);
	    clients.Add(c);

	    // ConfigBytes is sent once, with true, before the receive loop starts, and only when it is
	    // non-null and longer than 4 bytes. A 4-byte array is skipped, while a 5-byte one is
	    // delivered.
	    if (((RtspResponseParser11)SessionData).ConfigBytes != null && ((RtspResponseParser11)SessionData).ConfigBytes.Length>4) {
			frameReceivedAction(((RtspResponseParser11)SessionData).ConfigBytes, true);
		}
	  }

	  // The audio receiver is added for VideoAndAudio, VideoaAndAudioAndMetadata and AudioOnly. It
	  // has no start bytes and uses audioFrameReceivedAction.
	  if (SessionData.StreamType == RtspStreamType.VideoAndAudio ||
				  SessionData.StreamType == RtspStreamType.VideoaAndAudioAndMetadata ||
				  SessionData.StreamType == RtspStreamType.AudioOnly) {
	    RtpChannelReceiver c
	      = new RtpChannelReceiver(Convert.ToByte(SessionData.AltSetupInterleavedStart),
					                         Convert.ToByte(SessionData.AltSetupInterleavedEnd),
																		 SessionData.AudioPayloadType, null,
			                                                         false, audioFrameReceivedAction, sdpReceivedAction);
	    clients.Add(c);
	  }

	  // The metadata receiver is added for VideoaAndAudioAndMetadata and VideoAndMetadata only.
	  // Each receiver gets the same sdpReceivedAction.
	  if (SessionData.StreamType == RtspStreamType.VideoaAndAudioAndMetadata ||
				  SessionData.StreamType == RtspStreamType.VideoAndMetadata) {
	    RtpChannelReceiver c
	      = new RtpChannelReceiver(Convert.ToByte(SessionData.MetaSetupInterleavedStart),
					                         Convert.ToByte(SessionData.MetaSetupInterleavedEnd),
																		 SessionData.MetadataPayloadType, null,
			                                                         false, metadataFrameReceivedAction, sdpReceivedAction);

	    clients.Add(c);
	  }

	  // Both stream arguments are the same TCP stream, so every track is read from one connection.
	  // ReceiveLoop blocks this call until it returns.
	  if (clients.Count > 0) {
	    CameraStreaming.InterleavedRtpReader timer
	      = new CameraStreaming.InterleavedRtpReader(TcpConnection.GetStream(),
				                               TcpConnection.GetStream(),clients,
				                               SessionData);
	    timer.ReceiveLoop(token);
	    return;
	  }
	  // Reached when no receiver was added, meaning SessionData.StreamType is none of the five
	  // values tested.
	  throw (new System.ApplicationException("Не удалось запустить прием данных по RTSP"));
	}
}
