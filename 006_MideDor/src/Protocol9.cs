using System;
using System.Collections.Generic;
using System.Net;

using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;

using Basic.Utils.Network;
using MideDor.DevCon.GarvoLix.Video;

/// <summary>
/// Этот класс реализует трансляцию сигнала с видео и/или звуком – опрос камеры.
/// </summary>
//
public abstract class Work_Shot_SNL9 : RtspVideoProviderBase
{
	protected StreamSession2 Session;
	protected int _controlPort;
	protected int TcpAvPort;
	protected string Channel;
	protected string StreamIndex;
	protected G711Decoder AudioDecoder = new G711Decoder( RawG711UFrame.Granularity() );
	
	// Конструктор
	//
	public Work_Shot_SNL9 ( ConnectionParameters conParams, SubStreamParameters subParams )
		: base( conParams, subParams )
	{
	}
	
	// Подготовить подключение.
	//
	protected override bool OpenConnection( CancellationToken b )
	{
		// Выполняем базовый код, чтобы инициализировались некоторые переменные.
		base.OpenConnection( b );			

		// Создаем класс, руководящий подключением.
		if( conParams.IsSoundOn ) {
			// With sound on, the session asks for video and audio; otherwise video only. All other
			// arguments are the same, so the ports, channel and stream index must already be set
			// by the derived class.
			Session = new StreamSession2( Credentials2, host, _controlPort, TcpAvPort, conParams.IsNarrow, GarvoLixStreamType.VideoAndAudio, Channel, StreamIndex, AddData_Mode() );
		} else {
			Session = new StreamSession2( Credentials2, host, _controlPort, TcpAvPort, conParams.IsNarrow, GarvoLixStreamType.VideoOnly, Channel, StreamIndex, AddData_Mode() );
		}
		
		// The result of StartStreaming is returned as is; false tells the caller to try connecting
		// again.
		return Session.StartStreaming();
	}
	
	// Действия после окончания трансляции.
	//
	protected override void Release()
	{
		// Session is cleared on success and on failure, so a second Release does not stop the same
		// session again; the exception is still passed on.
		try {
			if( Session != null ) {
				Session.StopStreaming();
				Session = null;
			}
		} catch( Exception ) {
			Session = null;
			throw;
		}
	}
	
	// Получение и разделение потока.
	//
	protected override void SubscribeFrames( CancellationToken b )
	{
		// Video messages go to the first handler and audio messages to the second; the token is
		// passed through to the session.
		Session.ReceiveStream( _OnMessageDecoded, _OnAudioMessageDecoded, b );
	}
	
	// Действие с полным сообщением видео.
	//
	private void _OnMessageDecoded( byte[] data, byte messType )
	{
		if( data == null || data.Length == 0 ) {
			return;
		}
		
		// H.264 start code; each message may hold several units separated by it.
		byte[] MSS = new byte[] { 0, 0, 0, 1 };
		List<byte []> ll = ByteChunkBuffer.SplitFramesOnDelimiter( data, MSS );
		
		if( ll.Count > 0 ) {
			// Every unit except the last is passed with false and the last with true, which marks
			// the end of the message. FrameTimestamp is passed by reference so the assembler can
			// advance it.
			for( int i=0; i<ll.Count-1; i++ ) {
				PayloadAssembler.SeparateStreamByContent( ll[i], 0, ll[i].Length, false, StreamId, ref FrameTimestamp );
			}			
			PayloadAssembler.SeparateStreamByContent( ll[ll.Count-1], 0, ll[ll.Count-1].Length, true, StreamId, ref FrameTimestamp );
		}
	}
	
	// Действие с полным сообщением аудио.
	//
	private void _OnAudioMessageDecoded( byte[] data, byte messType )
	{
		if( data == null || data.Length == 0 ) {
			return;
		}

		RawSoundFrame rawSndFrame = null;
		
		// 103 is handled as G.711 mu-law and decoded; 102 is G.711 A-law and is passed on as received.
		// 107 and 101 are rejected as AMR and G7231, and any other type also throws.
		if( messType == 103 ) {
			byte[] pcmData = AudioDecoder.ProccessBytesFromStreamToPcm( data );
			// When the decoder returns null, nothing is published for this message.
			if( pcmData == null ) {
				return;
			}
			rawSndFrame = new RawG711UFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( pcmData ) );
		} else if( messType == 102 ) {
			rawSndFrame = new RawG711AFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( data ) );
		} else if( messType == 107 ) {
			throw new Exception( "Тип аудиокодека AMR не поддерживается." );
		} else if( messType == 101 ) {
			throw new Exception( "Тип аудиокодека G7231 не поддерживается." );
		} else {
			throw new Exception( "Неизвестный тип аудиокодека: " + messType.ToString() );
		}
		
		// The frame is published first and logged afterwards.
		FrameProviderBase3.PublishRawFrame( rawSndFrame );
		Log_CaptureSoundFrame( rawSndFrame );
	}
}

//=====================================================================================================

public abstract class VideoCameraBase : FrameProviderBase3
{
	protected StreamSession2 Session;
	protected int _controlPort;
	protected int TcpAvPort;
	protected string Channel;
	protected string StreamIndex;
	protected G711Decoder AudioDecoder = new G711Decoder( RawG711UFrame.Granularity() );
	
	// Конструктор
	//
	public VideoCameraBase ( ConnectionParameters conParams, SubStreamParameters subParams )
		: base( conParams, subParams )
	{
	}
	
	// Подготовить подключение.
	//
	protected override bool Initialize( CancellationToken b )
	{
		// Инициализируем идентификаторы потоков и счетчики кадров.
		StreamId = Guid.NewGuid();
		// Each initialization starts new stream ids and resets both timestamps to zero.
		FrameTimestamp = 0L;
		MetadataStreamId = Guid.NewGuid();
		MetadataTimestamp = 0L;

		// Создаем класс, руководящий подключением.
		if( conParams.IsSoundOn ) {
			Session = new StreamSession2( Credentials2, host, _controlPort, TcpAvPort, conParams.IsNarrow, GarvoLixStreamType.VideoAndAudio, Channel, StreamIndex, AddData_Mode() );
		} else {
			Session = new StreamSession2( Credentials2, host, _controlPort, TcpAvPort, conParams.IsNarrow, GarvoLixStreamType.VideoOnly, Channel, StreamIndex, AddData_Mode() );
		}
		
		// The result of StartStreaming is returned as is; false tells the caller to try connecting
		// again.
		return Session.StartStreaming();
	}
	
	// Действия после окончания трансляции.
	//
	protected override void Release()
	{
		// Session is cleared on success and on failure; the exception is still passed on.
		try {
			if( Session != null ) {
				Session.StopStreaming();
				Session = null;
			}
		} catch( Exception ) {
			Session = null;
			throw;
		}
	}
	
	// Получение и разделение потока.
	//
	protected override void SubscribeFrames( CancellationToken b )
	{
		Session.ReceiveStream( _OnMessageDecoded, _OnAudioMessageDecoded, b );
	}
	
	// Действие с полным сообщением видео.
	//
	private void _OnMessageDecoded( byte[] data, byte messType )
	{
		if( data == null || data.Length == 0 ) {
			return;
		}
		
		// FF D8 is the JPEG start-of-image marker. Video messages without it are dropped without
		// notice.
		if( data[0] == 0xFF && data[1] == 0xD8 ) {		// Проверка на признак JPEG

			RawMJPEGFrame rawFrame = new RawMJPEGFrame();
			// The data is attached before the frame is published.
			rawFrame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom( data );
			FrameProviderBase3.PublishRawFrame( rawFrame );

			Log_CaptureVideoFrame( rawFrame );
		}
	}
	
	// Действие с полным сообщением аудио.
	//
	private void _OnAudioMessageDecoded( byte[] data, byte messType )
	{
		if( data == null || data.Length == 0 ) {
			return;
		}

		RawSoundFrame rawSndFrame = null;
		
		// 103 is decoded from mu-law to PCM. 102 is passed on as received, without the decoder.
		// 107 and 101 are ignored, and any other type throws.
		if( messType == 103 ) {
			byte[] pcmData = AudioDecoder.ProccessBytesFromStreamToPcm( data );
			if( pcmData == null ) {
				return;
			}
			rawSndFrame = new RawG711UFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( pcmData ) );
		} else if( messType == 102 ) {
			rawSndFrame = new RawG711AFrame( ReferencedBytesFactory.CreateReferencedBytesFrom( data ) );
		} else if( messType == 107 || messType == 101 ) {
			// Игнорируем
			return;
		} else {
			throw new Exception( "Неизвестный тип аудиокодека: " + messType.ToString() );
		}
		
		FrameProviderBase3.PublishRawFrame( rawSndFrame );
		Log_CaptureSoundFrame( rawSndFrame );
	}
}

//======================================================================================================

/// <summary>
/// Этот класс реализует подключение опросом посредством SNL9 протокола.
/// </summary>
//
public class SnlLiveCameraStream : RtspAudioVideoProvider
{
	protected string Channel;
	
	// Конструктор.
	//
	public SnlLiveCameraStream( ConnectionParameters conParams, SubStreamParameters subParams ) : base( conParams, subParams )
	{
		// Only the IP part of the address is kept as the host; the whole address is the fallback.
		host = NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Ip, conParams.Address );
		KeepAliveEnabled = false;

		Channel = conParams.ChannelNum.ToString();
		// Channel 0 is treated as channel 1.
		if( conParams.ChannelNum == 0 ) {
			Channel = "1";
		}
	}
	
	// Открытие канала
	//
	protected override bool OpenConnection( CancellationToken b )
	{
		string ret = "";
		
		// Если под главный поток.
		if( subParams.StreamType == StreamTypes.MainStream ) {
			ret = GetVideoPath();
			
		// Если под дополнительный поток.
		} else if( subParams.StreamType == StreamTypes.AdditionalStream ) {
			ret = GetAudioPath();
		}
		
		// A null or empty result returns false, which leads to a reconnect attempt.
		if( String.IsNullOrEmpty( ret ) ) {			// Если не задан авторизованный адрес, то попытка переподключения.
			return false;
		}
		
		return base.OpenConnection( b );
	}
	
	// Проверка, повторная проверка valid адреса видеопотока.
	//
	protected override string GetVideoPath()
	{
		// The main stream uses index 1 in the path and the additional stream uses index 2.
		Path2 = String.Format( "/snl/live/{0}/{1}", Channel, 1 );
		// If the text is null or not a number, TryParse leaves 0, so the check below rejects it.
		int.TryParse( GetPorts(), out _devicePort );
	
		if( _devicePort <= 0 ) {
			return null;
		}
		// Callers only test this value for being non-empty.
		return "OK";
	}
	
	// Проверка, повторная проверка valid адреса дополнительного видеопотока.
	//
	protected override string GetAudioPath()
	{
		Path2 = String.Format( "/snl/live/{0}/{1}", Channel, 2 );
		int.TryParse( GetPorts(), out _devicePort );
	
		if( _devicePort <= 0 ) {
			return null;
		}
		return "OK";
	}
	
	// Получаем от камеры порты для подключения и сразу же инициализируем результат.
	//
	private string GetPorts()
	{
		// The /asppage path is tried first. IsFail becomes true only when that request succeeds.
		// Otherwise the /english path is requested without a catch, so its exception reaches the
		// caller.
		string str = String.Format( "http://{0}{1}", conParams.Address, "/asppage/english/deviceportparam.asp?ret=1" );
		string[] s = null;
		bool IsFail = false;
		try {
			s = CameraHttpClient3.DoGetRequest( Credentials2, str );
			IsFail = true;
		} catch( Exception ) {
		}
		if( !IsFail ) {
			str = String.Format( "http://{0}{1}", conParams.Address, "/english/deviceportparam.asp?ret=1" );
			s = CameraHttpClient3.DoGetRequest( Credentials2, str );
		}
		
		Logger.Log( "Определение портов для подключения." + Environment.NewLine + "Запрос: " + str + Environment.NewLine + "Ответ: " + String.Join( "\n", s ) );
		
		// The port text comes back as the return value; null means no line held the field.
		_devicePort = -1;
		for( int i=0; i<s.Length; i++ ) {
			if( s[i].Contains( "form1.RtsPort.value" ) ) {
				// The text between '=' and ';' is taken, with spaces trimmed: "form1.RtsPort.value
				// = 554;" gives "554".
				return ToolsStrings.GetFieldValue( s[i], "=", new char[] { ' ' }, new char[] { ';' } );
			}
		}
		
		return null;
	}
	
	// Установка или переустановка настроек.
	//
	public static void SetCameraSettings( ConnectionParameters conParams, SubStreamParameters subParams )
	{
		var cred = new NetworkCredential( conParams.Login, conParams.Password );
		string deviceUri = NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Ip, conParams.Address );
		int port = int.Parse( NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Port, "80" ) );
		
		// Выбор качества
		if( subParams.IsUsingCamResolutionSetting == true ) {

		}
		
		// Выбор компрессии
		if( subParams.IsUsingCamCompressionSetting == true ) {

		}
		
		// Выбор fps
		if( subParams.IsUsingCamFrameRateSetting == true ) {

		}
	}
}

//======================================================================================================

/// <summary>
/// Этот класс реализует подключение опросом посредством HTTP протокола.
/// </summary>
//
public class SnlLiveSimpleCameraStream : RtspFrameProvider5
{
	protected string Channel;
	
	// Конструктор.
	//
	public SnlLiveSimpleCameraStream( ConnectionParameters conParams, SubStreamParameters subParams ) : base( conParams, subParams )
	{
		host = NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Ip, conParams.Address );
		EnableRetransmission = false;
		
		Channel = conParams.ChannelNum.ToString();
		if( conParams.ChannelNum == 0 ) {
			Channel = "1";
		}
	}
	
	// Открытие канала
	//
	protected override bool Connect( CancellationToken b )
	{
		string ret = "";
		
		// Если под главный поток.
		if( subParams.StreamType == StreamTypes.MainStream ) {
			ret = GetVideoPath();
			
		// Если под дополнительный поток.
		} else if( subParams.StreamType == StreamTypes.AdditionalStream ) {
			ret = GetAudioPath();
		}
		
		if( String.IsNullOrEmpty( ret ) ) {			// Если не задан авторизованный адрес, то попытка переподключения.
			return false;
		}
		
		return base.Connect( b );
	}
	
	// Проверка, повторная проверка valid адреса видеопотока.
	//
	protected override string GetVideoPath()
	{
		// Both stream types use index 3. Only the emptiness of the returned port text is checked.
		Path2 = String.Format( "/snl/live/{0}/{1}", Channel, 3 );
		return GetPorts();
	}
	
	// Проверка, повторная проверка valid адреса дополнительного видеопотока.
	//
	protected override string GetAudioPath()
	{
		Path2 = String.Format( "/snl/live/{0}/{1}", Channel, 3 );
		return GetPorts();
	}
	
	// Получаем от камеры порты для подключения и сразу же инициализируем результат.
	//
	private string GetPorts()
	{
		// The /asppage path is tried first; if it throws, the /english path is requested without a
		// catch.
		string str = String.Format( "http://{0}{1}", conParams.Address, "/asppage/english/deviceportparam.asp?ret=1" );
		string[] s = null;
		bool IsFail = false;
		try {
			s = CameraHttpClient3.DoGetRequest( Credentials2, str );
			IsFail = true;
		} catch( Exception ) {
		}
		if( !IsFail ) {
			str = String.Format( "http://{0}{1}", conParams.Address, "/english/deviceportparam.asp?ret=1" );
			s = CameraHttpClient3.DoGetRequest( Credentials2, str );
		}
		
		Logger.Log( "Определение портов для подключения." + Environment.NewLine + "Запрос: " + str + Environment.NewLine + "Ответ: " + String.Join( "\n", s ) );
		
		_devicePort = -1;
		for( int i=0; i<s.Length; i++ ) {
			if( s[i].Contains( "form1.RtsPort.value" ) ) {
				// The text between '=' and ';' is taken, with spaces trimmed.
				return ToolsStrings.GetFieldValue( s[i], "=", new char[] { ' ' }, new char[] { ';' } );
			}
		}
		
		return null;
	}
	
	// Установка или переустановка настроек.
	//
	public static void SetCameraSettings( ConnectionParameters conParams, SubStreamParameters subParams )
	{
		var cred = new NetworkCredential( conParams.Login, conParams.Password );
		string deviceUri = NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Ip, conParams.Address );
		int port = int.Parse( NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Port, "80" ) );
		
		// Выбор качества
		if( subParams.IsUsingCamResolutionSetting == true ) {

		}
		
		// Выбор компрессии
		if( subParams.IsUsingCamCompressionSetting == true ) {

		}
		
		// Выбор fps
		if( subParams.IsUsingCamFrameRateSetting == true ) {

		}
	}
}
