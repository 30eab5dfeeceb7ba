/*
 * A tunnel client like the plain one, except that VideoStreamSettings holds the parsed session
 * state and the video channel gets the H.264 frame-start bytes. In the video branch,
 * GetVideoStream also pushes the settings' TestVideoStream and TestAudioStream buffers through the
 * video callback before the receiver starts. A consumer therefore sees them ahead of any media
 * read from the GET connection.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Net.Sockets;
using System.Collections.Generic;

using MideDor.DevCon.ZalraRex.Basic.RTP.Core;

using Gardalor.Config;

public class TunnelRtspClientFramed : HttpTunnelRtspClientBase
{
	#region Конструктор
	public TunnelRtspClientFramed ( string _messageId , string _identifier , RtspStreamType _videoStreamType1 , string _cameraHost , int _httpPort , string _videoSource , bool _isGardalorServerKyrgyzstan , bool _isGardalorServerKazakhstan )
		:
		base( _messageId , _identifier , _videoStreamType1 , _cameraHost , _httpPort , _videoSource , _isGardalorServerKyrgyzstan , _isGardalorServerKazakhstan )
	{
		// GetVideoStream casts RtspRequest to VideoStreamSettings, so assigning another settings
		// type here breaks that cast.
		RtspRequest = new VideoStreamSettings();
		RtspRequest.videoStreamType = _videoStreamType1;
		RtspRequest.StreamURL = string.Format( "rtsp://{0}:{1}{2}" , _cameraHost , _httpPort , _videoSource );
	}
	#endregion

	#region Если пришёл правильный ответ на DESCRIBE команду, то обработать его
	/// <summary>
	/// A reply other than 200 is rejected before the settings object parses it; both SETUP checks
	/// follow the same order.
	/// </summary>
	protected override bool CheckDescribeResponse ( string ans )
	{
		if( !base.CheckDescribeResponse( ans ) ) return false;
		return RtspRequest.IsAnswerToRTSPDescribeRequestHasBeenReceived( ans , true );
	}
	#endregion

	#region Если пришёл правильный ответ на SETUP команду для аудиопотока, то обработать его
	protected override bool CheckSetupResponse ( string ans )
	{
		if( !base.CheckSetupResponse( ans ) ) return false;
		return RtspRequest.IsAnswerToRTSPSetupAudioRequestHasBeenReceived( ans , true );
	}
	#endregion

	#region Если пришёл правильный ответ на SETUP команду для видеопотока, то обработать его
	protected override bool CheckSessionSetupResponse ( string ans )
	{
		if( !base.CheckSessionSetupResponse( ans ) ) return false;
		return RtspRequest.IsAnswerToRTSPSetupVideoRequestHasBeenReceived( ans , true );
	}
	#endregion

	#region Для пробы
	public override void GetVideoStream ( Action<byte[] , bool> receiveDataWithRTSPHeader , Action<byte[] , bool> receiveDataWithoutRTSPHeader )
	{
		List<RtpChannel> rtpPackets = new List<RtpChannel>();

		// Создать класс для чтения видео потока
		if( RtspRequest.streamType == RtspStreamType.VideoAndAudio || RtspRequest.streamType == 0 )
		{
			// The video channel gets the H.264 frame-start bytes, while the audio channel below
			// gets null.
			RtpChannel videoListener = new RtpChannel( Convert.ToByte( RtspRequest.rtpVideoInterleaved ) , Convert.ToByte( RtspRequest.rtcpVideoInterleaved ) , RtspRequest.VideoSSRC , FrameFormatHelper.GetFrameStartBytes( VideoStreamFormats.H264 ) , false , receiveDataWithRTSPHeader );
			rtpPackets.Add( videoListener );
			
			// Both buffers go to the video callback with the flag true, test video first. Both are
			// sent before the receiver starts, so they precede live data.
			receiveDataWithRTSPHeader( ( ( VideoStreamSettings )RtspRequest ).TestVideoStream , true );
			receiveDataWithRTSPHeader( ( ( VideoStreamSettings )RtspRequest ).TestAudioStream , true );
		}

		// Создать класс для чтения аудио потока
		if( RtspRequest.streamType == RtspStreamType.VideoAndAudio || RtspRequest.streamType == RtspStreamType.AudioOnly )
		{
			RtpChannel audioListener = new RtpChannel( Convert.ToByte( RtspRequest.rtpAudioInterleaved ) , Convert.ToByte( RtspRequest.rtcpAudioInterleaved ) , RtspRequest.AudioSSRC , null , false , receiveDataWithoutRTSPHeader );
			rtpPackets.Add( audioListener );
		}

		// Запустить прослушивание порта для приёма TCP потоков
		if( rtpPackets.Count > 0 )
		{
			// Reads interleaved media from the GET connection, so OpenTunnel must have set
			// commandSocket before this call.
			InterleavedReceiver udpServer = new InterleavedReceiver( commandSocket.GetStream() , rtpPackets );
			udpServer.StartProcessing();
		}
		else
		{
			// Reached when the stream type selects neither video nor audio.
			throw new ApplicationException( "Failed to start receiving data on RTSP" );
		}

	}
	#endregion
}
