/*
 * Carries an RTSP session to a camera over two HTTP connections. The GET connection receives every
 * reply and, in the subclasses, the media; the POST connection carries the commands. OpenTunnel
 * must run first: it pairs both sockets with one x-sessioncookie and needs a 200 on the GET before
 * it opens the POST. After that, the builders return Base64-encoded RTSP requests, SendCommand
 * writes them to the POST socket, and ReadResponse reads replies from the GET socket. The Check
 * methods accept only status 200, and CloseConnections releases both sockets.
 */
using System;
using System.Net;
using System.Net.Sockets;

using MideDor.DevCon.ZalraRex.Basic.RTP.Core;

using Gardalor.Config;

public abstract class HttpTunnelRtspClientBase : RtspProtocolBase
{
	#region Ссылка на сокет, используемый для получения данных
	/// <summary>
	/// The GET connection: SendCommand writes only the Init1 request here, ReadResponse reads every
	/// reply from it, and the subclasses read interleaved media from its stream.
	/// </summary>
	protected TcpClient commandSocket;
	#endregion
	
	#region Ссылка на сокет, используемый для отправки данных
	/// <summary>
	/// The POST connection: every command type other than Init1 is written here, and nothing is
	/// read back from it.
	/// </summary>
	protected TcpClient dataSocket;
	#endregion
	
	#region Пакет
	
	/// <summary>
	/// Only the prefix is stored: request lines append "1" to make "HTTP/1.1", and the bare prefix
	/// is what the GET reply's status code is parsed after.
	/// </summary>
	protected string httpVersion = "HTTP/1.";
	#endregion
	
	#region Конструктор
	
	public HttpTunnelRtspClientBase ( string _messageId , string _identifier , RtspStreamType _videoStreamType1 , string _cameraHost , int _httpPort , string _videoSource , bool _isGardalorServerKyrgyzstan , bool _isGardalorServerKazakhstan )
		:
		base( _messageId , _identifier , _videoStreamType1 , _cameraHost , _httpPort , _videoSource , _isGardalorServerKyrgyzstan , _isGardalorServerKazakhstan )
	{
	}
	#endregion
	
	#region Остановить принимающие потоки
	/// <summary>
	/// Closes the base first, then each socket in its own try, so a failure on one still lets the
	/// other close. Returns false if the base or either close fails; errors are logged, not thrown.
	/// The 1 ms timeouts keep a pending call from holding up Close, and nulling makes a repeated
	/// call skip the socket.
	/// </summary>
	public override bool CloseConnections ()
	{
		bool returnValue = base.CloseConnections();
		try
		{
			if( commandSocket != null )
			{
				commandSocket.SendTimeout = 1;
				commandSocket.ReceiveTimeout = 1;
				commandSocket.Close();
				commandSocket = null;
			}
		}
		catch ( Exception ex )
		{
			Logger.Save( ex , "" );
			returnValue = false;
		}

		try
		{
			if( dataSocket != null )
			{
				dataSocket.SendTimeout = 1;
				dataSocket.ReceiveTimeout = 1;
				dataSocket.Close();
				dataSocket = null;
			}
		}
		catch ( Exception ex )
		{
			Logger.Save( ex , "" );
			returnValue = false;
		}

		return returnValue;
	}
	#endregion
	
	#region Получив необходимые параметры, начать поиск видеопотоков
	/// <summary>
	/// Returns true as soon as the POST headers are sent; no reply to the POST is read. Any
	/// exception, including a non-numeric status code, is logged and gives false, and sockets
	/// already created stay in the fields for CloseConnections.
	/// </summary>
	protected override bool OpenTunnel ()
	{
		try
		{
#region Отправить GET запрос
			// A new Guid gives each tunnel its own cookie. The GET and the POST both carry this same
			// value, which pairs the two connections as one tunnel.
			string sessioncookie = Guid.NewGuid().ToString("N");
			commandSocket = SocketFactory.Create( localAddress , localPort );
			// The Authorization header is added only when Login or Password is non-empty; argument
			// {6} is still passed, and string.Format ignores it when the header text is absent.
			string getRequest = string.Format( "GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}:{5}\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\n" + ( String.IsNullOrEmpty( Login ) && String.IsNullOrEmpty( Password ) ? "" : "Authorization: Basic {6}\r\n" ) + "\r\n" , VideoSource , httpVersion , sessioncookie , QueryStringBuilder.UserAgent , IPAddress , controlPort , Base64Encoder.Encode( String.Format( "{0}:{1}" , Login , Password ) ) );
			dataSocket = SocketFactory.Create( localAddress , localPort );
			// Content-Length is a fixed value rather than the size of a body, because the commands
			// follow later on this same connection; unlike the GET, Host here has no port.
			string postRequest = string.Format( "POST {0} {1}1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: {2}\r\nContent-Length: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\n" + ( String.IsNullOrEmpty( Login ) && String.IsNullOrEmpty( Password ) ? "" : "Authorization: Basic {6}\r\n" ) + "\r\n" , VideoSource , httpVersion , sessioncookie , "32767 " , QueryStringBuilder.UserAgent , IPAddress , Base64Encoder.Encode( String.Format( "{0}:{1}" , Login , Password ) ) );
			// Only the GET side connects now; the POST socket connects after the GET has been
			// answered with 200, so a rejected GET never opens the POST side.
			commandSocket.Connect( IPAddress , controlPort );
			Logger.Debug( "Getting started by the GET request."+Environment.NewLine+"Request: "+ HideCredentials( getRequest ) );
			if( !SendCommand( getRequest , RtspCommandType.Init1 ) )
			{
				Logger.Debug( "Failure when sending the GET request to the camera." );
				return false;
			}
			string responseGet;
			if( ( responseGet = ReadResponse( responseTimeout , RtspCommandType.Init1 ) ) == null )
			{
				Logger.Debug( "Error reading a response to a get request." );
				return false;
			}
			Logger.Debug( "Accepted the answer to the GET request."+Environment.NewLine+"Answer: "+responseGet );
			string statusCodeGet = ResponseParser.ParseAnswerValue( responseGet , httpVersion , new char[] { ' ' } , new char[] { ' ' } );
			// An empty status or any code other than 200 ends the attempt before the POST
			// connection is made.
			if( statusCodeGet == string.Empty || Convert.ToInt32( statusCodeGet ) != 200 )
			{
				return false;
			}
#endregion

#region Отправить POST запрос
			dataSocket.Connect( IPAddress , controlPort );
			Logger.Debug( "The post request begins."+Environment.NewLine+"Request: "+ HideCredentials( postRequest ) );
			if( !SendCommand( postRequest , RtspCommandType.Init2 ) )
			{
				Logger.Debug( "Failure when sending a POST request to the camera." );
				return false;
			}
			return true;
#endregion
		}
		catch ( Exception ex )
		{
			Logger.Save( ex , "" );
			return false;
		}
	}
	#endregion

	/// <summary>
	/// Replaces the Base64 credential text with asterisks so logged requests do not show it.
	/// </summary>
	private string HideCredentials ( string request )
	{
		return request.Replace( Base64Encoder.Encode( String.Format( "{0}:{1}" , Login , Password ) ) , "*****" );
	}
	
	#region Отослать данные
	/// <summary>
	/// Init1, the GET, goes to the command socket and every other type to the data socket. A null
	/// socket gives false; GetStream on an unconnected socket throws, which is logged and also
	/// gives false.
	/// </summary>
	protected override bool SendCommand ( string request , RtspCommandType rtspCommandType )
	{
		try
		{
			if( rtspCommandType == RtspCommandType.Init1 )
			{
				if( commandSocket != null && commandSocket.GetStream() != null )
					return RtspProtocolBase.SendDataViaRTSP( commandSocket.GetStream() , request , rtspCommandType );
			}
			else
			{
				if( dataSocket != null && dataSocket.GetStream() != null )
					return RtspProtocolBase.SendDataViaRTSP( dataSocket.GetStream() , request , rtspCommandType );
			}
			return false;
		}
		catch ( Exception ex )
		{
			Logger.Save( ex , "Error when sending data to the camera when establishing a connection." );
			return false;
		}
	}
	#endregion
	
	#region Принять данные
	/// <summary>
	/// The command type is ignored: replies to commands sent over the POST connection also come
	/// back on the GET connection and are read into the base's receiveData buffer. Returns null on
	/// a missing socket or any exception.
	/// </summary>
	protected override string ReadResponse ( int timeout , RtspCommandType rtspCommandType )
	{
		try
		{
			if( commandSocket != null && commandSocket.GetStream() != null )
				return RtspProtocolBase.ReceiveDataViaRTSP( commandSocket.GetStream() , receiveData , timeout , rtspCommandType );
			return null;
		}
		catch ( Exception ex )
		{
			Logger.Save( ex , "Error reading data from the Camera via the RTSP protocol when establishing a connection." );
			return null;
		}
	}
	#endregion
	
	#region Выполнить DESCRIBE RTSP команду
	/// <summary>
	/// Every builder takes its CSeq from rtspRequestSetupMovie with a post-increment, so numbers
	/// follow build order: with the counter at 2, DESCRIBE gets 2 and the next build 3. The result
	/// is Base64-encoded, the form the tunnel carries.
	/// </summary>
	protected override string BuildDescribeRequest ()
	{
		string rtspDescribe = string.Format( "DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n" + ( String.IsNullOrEmpty( Login ) && String.IsNullOrEmpty( Password ) ? "" : "Authorization: Basic {4}\r\n" ) + "\r\n" , IPAddress , VideoSource , rtspRequestSetupMovie++ , QueryStringBuilder.UserAgent , Base64Encoder.Encode( String.Format( "{0}:{1}" , Login , Password ) ) );
		return Base64Encoder.Encode( rtspDescribe );
	}
	#endregion
	/// <summary>
	/// Accepts only 200 after "RTSP/1.0". An empty code gives false, but a non-numeric one makes
	/// Convert.ToInt32 throw out of this method; the other Check methods behave the same.
	/// </summary>
	protected override bool CheckDescribeResponse ( string ans )
	{
		string statusCode = ResponseParser.ParseAnswerValue( ans , "RTSP/1.0" , new char[] { ' ' } , new char[] { ' ' } );
		if( statusCode == string.Empty || Convert.ToInt32( statusCode ) != 200 )
		{
			return false;
		}
		return true;
	}

	#region Выполнить SETUP RTSP команду для аудиопотока
	/// <summary>
	/// The audio SETUP is built from StreamURL and the audio track id and, unlike the later
	/// requests, carries no Session header.
	/// </summary>
	protected override string BuildSetupRequest ()
	{
		string setupAudio = string.Format( "SETUP {0}/{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nBlocksize: 65535\r\nTransport: RTP/AVP/TCP;unicast\r\n" + ( String.IsNullOrEmpty( Login ) && String.IsNullOrEmpty( Password ) ? "" : "Authorization: Basic {4}\r\n" ) + "\r\n" , RtspRequest.StreamURL , RtspRequest.urlAudioTrackID , rtspRequestSetupMovie++ , QueryStringBuilder.UserAgent , Base64Encoder.Encode( String.Format( "{0}:{1}" , Login , Password ) ) );
		return Base64Encoder.Encode( setupAudio );
	}
	#endregion
	protected override bool CheckSetupResponse ( string ans )
	{
		string statusCode = ResponseParser.ParseAnswerValue( ans , "RTSP/1.0" , new char[] { ' ' } , new char[] { ' ' } );
		if( statusCode == string.Empty || Convert.ToInt32( statusCode ) != 200 )
		{
			return false;
		}
		return true;
	}

	#region Выполнить SETUP RTSP команду для видеопотока
	/// <summary>
	/// Drops any query string before appending the video track id, so "/live?ch=1" with track
	/// "trackID=1" yields "/live/trackID=1" after the IP address. The Session header carries the id
	/// kept from an earlier reply.
	/// </summary>
	protected override string BuildSessionSetupRequest ()
	{
		int separator = VideoSource.IndexOf( "?" );
		string videoSource = string.Empty;
		if( separator == -1 )
		{
			videoSource = VideoSource;
		}
		else
		{
			videoSource = VideoSource.Substring( 0 , separator );
		}
		
		string setupVideo = string.Format( "SETUP rtsp://{0}{1}/{2} RTSP/1.0\r\nCSeq: {3}\r\nUser-Agent: {4}\r\nBlocksize: 65535\r\nTransport: RTP/AVP/TCP;unicast\r\nSession: {5}\r\n" + ( String.IsNullOrEmpty( Login ) && String.IsNullOrEmpty( Password ) ? "" : "Authorization: Basic {6}\r\n" ) + "\r\n" , IPAddress , videoSource , RtspRequest.urlVideoTrackID , rtspRequestSetupMovie++ , QueryStringBuilder.UserAgent , RtspRequest.rtspSessionId , Base64Encoder.Encode( String.Format( "{0}:{1}" , Login , Password ) ) );
		return Base64Encoder.Encode( setupVideo );
	}
	#endregion
	protected override bool CheckSessionSetupResponse ( string ans )
	{
		string statusCode = ResponseParser.ParseAnswerValue( ans , "RTSP/1.0" , new char[] { ' ' } , new char[] { ' ' } );
		if( statusCode == string.Empty || Convert.ToInt32( statusCode ) != 200 )
		{
			return false;
		}
		return true;
	}

	#region Выполнить PLAY RTSP команду
	/// <summary>
	/// PLAY uses the full VideoSource, query string included.
	/// </summary>
	protected override string BuildPlayRequest ()
	{
		string PLAY = string.Format( "PLAY rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nSession: {4}\r\n" + ( String.IsNullOrEmpty( Login ) && String.IsNullOrEmpty( Password ) ? "" : "Authorization: Basic {5}\r\n" ) + "\r\n" , IPAddress , VideoSource , rtspRequestSetupMovie++ , QueryStringBuilder.UserAgent , RtspRequest.rtspSessionId , Base64Encoder.Encode( String.Format( "{0}:{1}" , Login , Password ) ) );
		return Base64Encoder.Encode( PLAY );
	}
	#endregion
	protected override bool CheckPlayResponse ( string ans )
	{
		string statusCode = ResponseParser.ParseAnswerValue( ans , "RTSP/1.0" , new char[] { ' ' } , new char[] { ' ' } );
		if( statusCode == string.Empty || Convert.ToInt32( statusCode ) != 200 )
		{
			return false;
		}
		return true;
	}

	#region Выполнить TEARDOWN RTSP команду
	/// <summary>
	/// Unlike the other builders, always adds the Authorization header, even when Login and
	/// Password are empty.
	/// </summary>
	protected override string BuildTeardownRequest ()
	{
		string PLAY = string.Format( "TEARDOWN rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nSession: {4}\r\nAuthorization: Basic {5}\r\n\r\n" , IPAddress , VideoSource , rtspRequestSetupMovie++ , QueryStringBuilder.UserAgent , RtspRequest.rtspSessionId , Base64Encoder.Encode( String.Format( "{0}:{1}" , Login , Password ) ) );
		return Base64Encoder.Encode( PLAY );
	}
	#endregion
	protected override bool CheckTeardownResponse ( string ans )
	{
		string statusCode = ResponseParser.ParseAnswerValue( ans , "RTSP/1.0" , new char[] { ' ' } , new char[] { ' ' } );
		if( statusCode == string.Empty || Convert.ToInt32( statusCode ) != 200 )
		{
			return false;
		}
		return true;
	}
}
