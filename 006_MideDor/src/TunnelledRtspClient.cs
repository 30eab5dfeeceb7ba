/*
 * Opens an RTSP-over-HTTP tunnel to a camera, then builds and checks the RTSP commands that run
 * through it. EstablishTunnel creates two TCP clients from SocketFactory and sends a GET on one
 * and a POST on the other, both carrying the same x-sessioncookie. If the GET gets a 401, it picks
 * Basic or Digest and resends once. SendCommand sends Init1 data over the GET client and every
 * other command type over the POST client, while ReadResponse always reads from the GET client.
 * Each Build*Request method formats one RTSP command, takes one CSeq value, adds an Authorization
 * header chosen by _AuthenticationType, and returns the text Base64-encoded. The Check*Response
 * methods accept only status 200; CheckDescribeResponse also records the scheme from a 401 so
 * later builders can use it.
 */
using System;
using System.Net.Sockets;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;

/// <summary>
/// Абстрактный класс для реализации чтения данных по протоколу RTSP, туннелированному через HTTP, от видеокамеры.
/// </summary>
public abstract class TunnelledRtspClient : RtspClientBase
{
	#region Защищенные Переменные

	/// <summary>
	/// Сетевое соединение для посылки и приёма данных от видеокамеры (GET-запрос).
	/// </summary>
	protected TcpClient GetConnection;
    
    /// <summary>
	/// Сетевое соединение для посылки данных видеокамере (POST-запрос).
	/// </summary>
	protected TcpClient PostConnection;
    
	/// <summary>
	/// Версия протокола HTTP.
	/// </summary>
	protected string ProtocolVersion="HTTP/1.";
	#endregion

	/// <summary>
	/// Конструктор.
	/// </summary>
	/// <param name="streamName">Имя потока.</param>
	/// <param name="password">Пароль.</param>
	/// <param name="streamType">Тип потока.</param>
	/// <param name="portNum">Номер порта используемого для посылки запросов и приём ответов к камере (http).</param>
	/// <param name="login">Имя пользователя.</param>
	/// <param name="timeOut">Таймаут чтения данных.</param>
	/// <param name="IsSPField">Объединять ли нечётные и чётные кадры?</param>
	/// <param name="IsParity_TB">Сначала идут чётные кадры?</param>
	public TunnelledRtspClient( string streamName, 
		string password, NetworkStreamType streamType, 
		string login, int portNum, string timeOut, bool IsSPField, bool IsParity_TB ) :
		base( streamName,password,streamType,login,portNum,timeOut,IsSPField,IsParity_TB )
	{
	}

	/// <summary>
	/// Закрыть сеанс и cетевые соединения для посылки запросов и приёма ответов к камере
	/// (как на GET-запрос, так и на POST-запрос).
	/// </summary>
	public override bool CloseConnections( )
	{
		// The base close runs first and its result seeds Result. Each socket block below can only
		// turn it to false, so true means the base cleanup and both socket closes all succeeded.
		bool Result=base.CloseConnections( );

		// Each client has its own try block, so a failure while closing the GET client still lets
		// the POST client be closed.
		try
		{
			if( GetConnection!=null )
			{
				// Timeouts are in milliseconds and 0 means wait without limit, so 1 is the
				// shortest finite timeout a TcpClient accepts.
				GetConnection.SendTimeout=1;
				GetConnection.ReceiveTimeout=1;
				GetConnection.Close( );
				// Clearing the field makes a repeated CloseConnections call skip this block. It
				// also makes SendCommand and ReadResponse return false or null instead of using a
				// closed client.
				GetConnection=null;
			}
		}
		catch( Exception exp )
		{
			// Close errors are logged and reported through Result, not thrown to the caller.
			Logger.CatchError( exp ,"" );
			Result=false;
		}

		try
		{
			if( PostConnection!=null )
			{
				PostConnection.SendTimeout=1;
				PostConnection.ReceiveTimeout=1;
				PostConnection.Close( );
				// Cleared for the same reason as GetConnection, so SendCommand returns false for
				// the POST side from now on.
				PostConnection=null;
			}
		}
		catch( Exception exp )
		{
			Logger.CatchError( exp ,"" );
			Result=false;
		}

		return Result;
	}

	/// <summary>
	/// Открытие сетевых соединений для посылки и приема данных от камеры (GET- и POST-запросов).
	/// </summary>
	protected override bool EstablishTunnel( )
	{
		// Any exception in the handshake is caught at the end of the method, logged and returned
		// as false. This covers connect failures, a non-numeric status in Convert.ToInt32 and a
		// non-numeric Nc in int.Parse. Clients already created stay in the fields for
		// CloseConnections to release.
		try
		{
			// The session cookie ties the GET and POST connections into one tunnel, so both
			// requests must carry this same value; a new Guid gives each tunnel its own.
			string strSessionCookie=Guid.NewGuid().ToString("N");
			string strRequest=string.Empty;
			string strResponse=string.Empty;
			// Holds the Authorization value for the POST request. It stays empty when no scheme
			// was chosen, and the header is then left out.
			string strResponseTemp="";
			string strResponseCode;
			
			// Both clients come from the same stream type and port number. Only the GET client is
			// connected now; the POST client is connected only after the GET exchange ends with
			// 200.
			GetConnection=SocketFactory.GetClient( _networkStreamType ,_portNum );
			PostConnection=SocketFactory.GetClient( _networkStreamType ,_portNum );
			// 1. GET-запрос.
			// Подготовить данные запроса.
			GetConnection.Connect( cameraHost,cameraHttpPort );
            
			// ProtocolVersion holds "HTTP/1." and the format appends "1", so the request line
			// reads like "GET /stream HTTP/1.1". queryString is the request path.
			strRequest=string.Format( "GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}\r\nConnection: Keep-Alive\r\nAccept: application/x-rtsp-tunnelled\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n\r\n",
				queryString,ProtocolVersion , strSessionCookie,ClientInfo.Product,cameraHost );
			// Послать запрос видеокамере.
			if( SendCommand( strRequest,RtspCommandType.Init1 )==false )
			{
				// A failed send is logged and ends the handshake. The POST client has been created
				// but not yet connected at this point.
				Logger.WriteErrorToLog("Неудача при посылке GET-запроса камере.");
				return false;
			}
			// Прочитать ответ видеокамеры.
			strResponse=ReadResponse( cBufferSize,RtspCommandType.Init1 );
			// ReadResponse returns null when the GET client or its stream is missing, or when
			// reading throws.
			if( strResponse==null )
			{
				Logger.WriteErrorToLog("Ошибка при чтении ответа на GET-запрос.");
				return false;
			}

			// The text that follows the "HTTP/1." prefix between spaces is taken as the status
			// code. An empty result means no status was found.
			strResponseCode=HeaderValueReader.Parse( strResponse,ProtocolVersion,new char[] {' '}, new char[] {' '} );
			// A 401 leads to exactly one retry with credentials. Any other status must be 200,
			// which the else branch below checks.
			if( strResponseCode!=string.Empty && Convert.ToInt32( strResponseCode )==401 )
			{
				// Необходима авторизация.
				if( strResponse.Contains( "Basic" ) )
				{
					// Установить схему авторизации (Basic).
					_AuthenticationType=AuthenticationType.Basic;
				}
				else if( strResponse.Contains( "Digest" ) )
				{
					// Установить схему авторизации (Digest).
					_AuthenticationType=AuthenticationType.DigestNoneQop;
					RtspSessionInfo.AuthHeader=new DigestChallenge( strResponse,
						"rtsp://"+cameraHost+":"+cameraHttpPort+queryString,
						"rtsp://"+cameraHost+":"+cameraHttpPort+queryString );
				}

				// Отправить запрос видеокамере.
				string strAuth=string.Empty;

				// The header value follows the scheme chosen above. The DigestAuthQop branch takes
				// Nc, Cnonce and Qop from the stored challenge, and int.Parse throws on a
				// non-numeric Nc.
				if( _AuthenticationType==AuthenticationType.Basic )
				{
					// The Basic value comes from AuthHeaderBuilder, with no request method
					// involved.
					strAuth="Basic "+AuthHeaderBuilder.BuildBasic( _username,_password );
				}
				else if( _AuthenticationType==AuthenticationType.DigestNoneQop )
				{
					// The digest is computed for method "GET" with the realm, nonce, URI and
					// opaque value stored from the challenge.
					strAuth="Digest "+AuthHeaderBuilder.BuildDigest( 
						_username,_password,RtspSessionInfo.AuthHeader.Realm, RtspSessionInfo.AuthHeader.Nonce,
						"GET" ,RtspSessionInfo.AuthHeader.Uri,RtspSessionInfo.AuthHeader.Opaque );
				}
				else if( _AuthenticationType==AuthenticationType.DigestAuthQop )
				{
					// The qop digest also uses the nonce count, client nonce and qop from
					// RtspSessionInfo.AuthHeader, again for method "GET".
					strAuth="Digest "+ AuthHeaderBuilder.BuildDigestQop( _username,_password,
						RtspSessionInfo.AuthHeader.Realm,RtspSessionInfo.AuthHeader.Nonce,int.Parse( RtspSessionInfo.AuthHeader.Nc ),RtspSessionInfo.AuthHeader.Cnonce,
						RtspSessionInfo.AuthHeader.Qop,"GET",RtspSessionInfo.AuthHeader.Uri,RtspSessionInfo.AuthHeader.Opaque );
				}

				// This is the same GET as the first one with an Authorization header added. It
				// reuses strSessionCookie, so the tunnel keeps the same identity.
				strRequest=string.Format( "GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}\r\nConnection: Keep-Alive\r\nAccept: application/x-rtsp-tunnelled\r\nPragma: no-cache\r\nCache-Control: no-cache\r\nAuthorization: {5}\r\n\r\n",
					queryString,ProtocolVersion,strSessionCookie,ClientInfo.Product,cameraHost ,strAuth );

				// SendCommand and ReadResponse both use the GetConnection field. Replacing it here
				// sends the retry, and reads its reply, over a freshly connected client; the old
				// one is closed first.
				GetConnection.Close( );
				GetConnection=SocketFactory.GetClient( _networkStreamType, _portNum );
				GetConnection.Connect( cameraHost,cameraHttpPort );
				// Посылать запрос видеокамере.
				if( SendCommand( strRequest,RtspCommandType.Init1 )==false )
				{
					Logger.WriteErrorToLog("Неудача при посылке GET-запроса камере.");
					return false;
				}
				// Прочитать ответ видеокамеры.
				strResponse=ReadResponse( cBufferSize,RtspCommandType.Init1 );
				if( strResponse==null )
				{
					Logger.WriteErrorToLog("Ошибка при чтении ответа на GET-запрос.");
					return false;
				}

				strResponseCode=HeaderValueReader.Parse( strResponse,ProtocolVersion,
					new char[] {' '}, new char[] {' '} );
				// After the authorized retry, any status other than 200 ends the handshake without
				// another retry and without a log entry.
				if( strResponseCode==string.Empty ||
					Convert.ToInt32( strResponseCode )!=200 )
				{
					return false;
				}
			}
			else if( strResponseCode==string.Empty ||
				Convert.ToInt32( strResponseCode )!=200 )
			{
				// Without a 401, any status other than 200 also returns false without logging.
				return false;
			}
			// 2. POST-запрос.
            // Подготовить данные запроса.
            if (_AuthenticationType == AuthenticationType.Basic)
            {
                // The POST Authorization is built with the same scheme as the GET. In the Digest
                // branches "POST" is the method that goes into the digest.
                strResponseTemp = "Basic " + AuthHeaderBuilder.BuildBasic(_username, _password);
            }
            else if (_AuthenticationType == AuthenticationType.DigestNoneQop)
            {
                strResponseTemp = "Digest " + AuthHeaderBuilder.BuildDigest(
                    _username, _password, RtspSessionInfo.AuthHeader.Realm, RtspSessionInfo.AuthHeader.Nonce,
                    "POST", RtspSessionInfo.AuthHeader.Uri, RtspSessionInfo.AuthHeader.Opaque);
            }
            else if (_AuthenticationType == AuthenticationType.DigestAuthQop)
            {
                strResponseTemp = "Digest " + AuthHeaderBuilder.BuildDigestQop(
                    _username, _password, RtspSessionInfo.AuthHeader.Realm, RtspSessionInfo.AuthHeader.Nonce,
                    int.Parse(RtspSessionInfo.AuthHeader.Nc), RtspSessionInfo.AuthHeader.Cnonce,
                    RtspSessionInfo.AuthHeader.Qop, "POST", RtspSessionInfo.AuthHeader.Uri, RtspSessionInfo.AuthHeader.Opaque);
            }
            // With scheme Unknown, the POST carries no Authorization header at all, rather than an
            // empty one.
            if (_AuthenticationType == AuthenticationType.Unknown)
            {
                // Content-Length is the fixed text "32767", not a measured length. The POST body
                // is made of the commands sent later over PostConnection.
                strRequest = string.Format("POST {0} {1}1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: {2}\r\nContent-Length: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nConnection: Keep-Alive\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n\r\n",
                    queryString, ProtocolVersion, strSessionCookie, "32767", ClientInfo.Product, cameraHost);
            }
            else
            {
                strRequest = string.Format("POST {0} {1}1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: {2}\r\nContent-Length: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nConnection: Keep-Alive\r\nPragma: no-cache\r\nCache-Control: no-cache\r\nAuthorization: {6}\r\n\r\n",
                queryString, ProtocolVersion, strSessionCookie, "32767", ClientInfo.Product, cameraHost, strResponseTemp);
            }
		
			// Открыть сетевое соединение к камере.
			PostConnection.Connect( cameraHost,cameraHttpPort );
			// Посылать запрос видеокамере.
			if( SendCommand( strRequest,RtspCommandType.Init2 )==false )
			{
				// A failed POST send is logged, and the GET client stays connected in its field.
				Logger.WriteErrorToLog("Неудача при посылке POST-запроса камере.");
				return false;
			}

			// No reply is read for the POST. Success means the GET got 200 and the POST headers
			// were sent.
			return true;
		}
		catch( Exception exp )
		{
			// Logged with an empty message; the exception itself carries the detail.
			Logger.CatchError( exp ,"" );
			return false;
		}
	}

	/// <summary>
	/// Посылка данных камере при установлении соединения.
	/// </summary>
	/// <param name="strData">Данные запроса.</param>
	/// <param name="commandType">Тип команды.</param>
	protected override bool SendCommand( string strData, RtspCommandType commandType )
	{
		try
		{
			// Init1 data goes over the GET client. Every other command type, Init2 included, goes
			// over the POST client.
			if( commandType==RtspCommandType.Init1 )
			{
				// GetStream throws when the client is not connected; that exception is caught
				// below and turned into false.
				if( GetConnection!=null && GetConnection.GetStream( )!=null )
					return RtspClientBase.SendToStream( GetConnection.GetStream( ),strData,commandType );
			}
			else
			{
				if( PostConnection!=null && PostConnection.GetStream( )!=null )
					return RtspClientBase.SendToStream( PostConnection.GetStream( ),strData,commandType );
			}
			// Reached when the chosen client is null. Returns false without logging.
			return false;
		}
		catch( Exception exp )
		{
			// Exceptions from SendToStream or GetStream end up here and are returned as false.
			Logger.CatchError( exp,"Ошибка при посылки данных камере при установлении соединения." );
			return false;
		}
	}
		
	/// <summary>
	/// Чтение данных с камеры по протоколу RTSP при установлении соединения.
	/// </summary>
	/// <param name="receiveSize">Размер буфера для приема данных.</param>
	/// <param name="commandType">Тип команды.</param>
	protected override string ReadResponse( int receiveSize, RtspCommandType commandType  )
	{
		try
		{
			// Always reads from the GET client, whatever commandType is; commandType is only
			// passed on. The shared _bufferResponse is reused for every read, and receiveSize is
			// handed to ReadFromStream with it.
			if( GetConnection!=null && GetConnection.GetStream( )!=null )
				return RtspClientBase.ReadFromStream( GetConnection.GetStream( ),_bufferResponse,receiveSize,commandType );
			// Returns null with no GET client, the same value as a failed read, so callers cannot
			// tell these cases apart.
			return null;
		}
		catch( Exception exp )
		{
			Logger.CatchError( exp,"Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения." );
			return null;
		}
	}
	
	/// <summary>
	/// Получить OPTIONS-команду.
	/// </summary>
	protected override string BuildOptionsRequest( )
	{
		// OPTIONS		
		string strAuth=string.Empty;
		// For Basic, the value is Base64Encoder applied to login and password joined by a colon.
		// Each value of strAuth ends in its own "\r\n", so it forms a complete header line.
		if( _AuthenticationType==AuthenticationType.Basic )
		{
			strAuth="Authorization: Basic "+Base64Encoder.Encode(string.Format("{0}:{1}",_username,_password))+"\r\n";
		}
		else if( _AuthenticationType==AuthenticationType.DigestNoneQop )
		{
			// The digest is computed for method "OPTIONS". Any scheme other than these two,
			// DigestAuthQop included, leaves strAuth empty, and the request goes without
			// Authorization.
			strAuth="Authorization: Digest "+AuthHeaderBuilder.BuildDigest( 
				_username,_password,RtspSessionInfo.AuthHeader.Realm, RtspSessionInfo.AuthHeader.Nonce,
				"OPTIONS" ,RtspSessionInfo.AuthHeader.Uri,RtspSessionInfo.AuthHeader.Opaque )+"\r\n";
		}
		// CSeq++ uses the current value and then raises it, so a CSeq of 3 is sent here and the
		// next builder sends 4. The format's final "\r\n" follows strAuth and supplies the blank
		// line that ends the headers.
		string Result=string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\n" +
			"{3}\r\n",
			RtspSessionInfo.CSeq++,
			ClientInfo.Product,
			RtspSessionInfo.SessionId,
			strAuth);
		// The whole request text, not just a part of it, is Base64-encoded before it is returned.
		return Base64Encoder.Encode( Result );
	}
	
	/// <summary>
	/// Проверить ответ видеокамеры на OPTIONS-команду.
	/// </summary>
	/// <param name="sequence">Ответ видеокамеры.</param>
	protected override bool CheckOptionsResponse( string sequence )
	{
		// The status is taken after "RTSP/1.0". There is no try here, so a non-numeric status
		// makes Convert.ToInt32 throw out to the caller.
		string strResponseCode=HeaderValueReader.Parse( sequence,"RTSP/1.0",new char[] {' '}, new char[] {' '} );
		if( strResponseCode==string.Empty || Convert.ToInt32( strResponseCode )!=200 )
			return false;
		return true;
	}
	
	/// <summary>
	/// Получить DESCRIBE-команду.
	/// </summary>
	protected override string BuildDescribeRequest( )
	{
		string strRequest="";
		// With no scheme known yet, DESCRIBE goes without Authorization. A 401 reply then sets the
		// scheme through CheckDescribeResponse.
		if( _AuthenticationType==AuthenticationType.Unknown )
		{
			strRequest=string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n",
				cameraHost,
				queryString,
				RtspSessionInfo.CSeq++,
				ClientInfo.Product);
		}
		else
		{
			string AuthTemp="";
			// Basic uses AuthHeaderBuilder here, unlike BuildOptionsRequest, which encodes the
			// credentials itself.
			if( _AuthenticationType==AuthenticationType.Basic )
			{
				AuthTemp="Basic "+AuthHeaderBuilder.BuildBasic(_username,_password);
			}
			else if( _AuthenticationType==AuthenticationType.DigestNoneQop )
			{
                // The digest is computed for method "DESCRIBE" with the stored realm, nonce, URI
                // and opaque value.
                AuthTemp = "Digest " + AuthHeaderBuilder.BuildDigest(_username, _password,
                        RtspSessionInfo.AuthHeader.Realm, RtspSessionInfo.AuthHeader.Nonce,
                        "DESCRIBE", RtspSessionInfo.AuthHeader.Uri, RtspSessionInfo.AuthHeader.Opaque);
			}
			else if( _AuthenticationType==AuthenticationType.DigestAuthQop )
			{
                // The qop variant parses Nc as an int, so a non-numeric value throws out of this
                // method.
                AuthTemp = "Digest " + AuthHeaderBuilder.BuildDigestQop(_username, _password,
                        RtspSessionInfo.AuthHeader.Realm, RtspSessionInfo.AuthHeader.Nonce,
                        int.Parse(RtspSessionInfo.AuthHeader.Nc), RtspSessionInfo.AuthHeader.Cnonce,
                        RtspSessionInfo.AuthHeader.Qop, "DESCRIBE", RtspSessionInfo.AuthHeader.Uri, RtspSessionInfo.AuthHeader.Opaque);
			}
			
			strRequest=string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n",
				cameraHost,
				queryString,
				RtspSessionInfo.CSeq++,
				ClientInfo.Product,
				AuthTemp
			);
		}
		// Base64-encoded like every other builder result.
		return Base64Encoder.Encode( strRequest );
	}
	
	/// <summary>
	/// Проверить ответ видеокамеры на DESCRIBE-команду.
	/// </summary>
	/// <param name="sequence">Ответ видеокамеры.</param>
	protected override bool CheckDescribeResponse( string sequence)
	{
		string strResponseCode=HeaderValueReader.Parse( sequence,"RTSP/1.0",new char[] {' '}, new char[] {' '} );
		// A 401 records the scheme for the next BuildDescribeRequest but still returns false. The
		// caller has to build and send DESCRIBE again to get 200.
		if( strResponseCode!=string.Empty && 
		    Convert.ToInt32( strResponseCode )==401)
		{
			// Необходима авторизация.
			if( sequence.Contains("Basic") )
			{
				_AuthenticationType=AuthenticationType.Basic;
			}
			else if( sequence.Contains("Digest") )
			{
				_AuthenticationType=AuthenticationType.DigestNoneQop;
				RtspSessionInfo.AuthHeader=new DigestChallenge( sequence,
				                                         "rtsp://"+cameraHost+queryString,
				                                         "rtsp://"+cameraHost+queryString );
			}
			
			// Returns false after a 401 even when a scheme was found.
			return false;
		}
		else if( strResponseCode==string.Empty || 
		    Convert.ToInt32( strResponseCode )!=200)
		{
			return false;
		}
		// Only status 200 reaches this line.
		return true;
	}

	/// <summary>
	/// Получить SETUP-команду.
	/// </summary>
	protected override string BuildSetupRequest()
	{
		// ControlUrl is the base for the track URL whenever VideoControlUrl is empty.
		string prefix=RtspSessionInfo.ControlUrl;
		string strRequest="";
		// With no scheme, SETUP has no Authorization header. It also has no Session header,
		// because no session exists yet at this step.
		if( _AuthenticationType==AuthenticationType.Unknown )
		{
			strRequest=
				string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
			              RtspSessionInfo.VideoControlUrl=="" ?
				              prefix+((prefix.Substring(prefix.Length-1)=="/") ?
				              RtspSessionInfo.VideoTrackId: "/"+RtspSessionInfo.VideoTrackId) :
				              RtspSessionInfo.VideoControlUrl,
				RtspSessionInfo.CSeq++,
				ClientInfo.Product
				);
		}
		else
		{
			string strAuth="";
			// Same scheme selection as the other builders, with "SETUP" as the digest method.
			if( _AuthenticationType==AuthenticationType.Basic )
			{
				strAuth="Basic "+AuthHeaderBuilder.BuildBasic(_username,_password);
			}
			else if( _AuthenticationType==AuthenticationType.DigestNoneQop )
			{
                strAuth = "Digest " + AuthHeaderBuilder.BuildDigest(_username, _password,
                    RtspSessionInfo.AuthHeader.Realm, RtspSessionInfo.AuthHeader.Nonce,
                    "SETUP", RtspSessionInfo.AuthHeader.Uri, RtspSessionInfo.AuthHeader.Opaque);
			}
			else if( _AuthenticationType==AuthenticationType.DigestAuthQop )
			{
                strAuth = "Digest " + AuthHeaderBuilder.BuildDigestQop(_username, _password,
                    RtspSessionInfo.AuthHeader.Realm, RtspSessionInfo.AuthHeader.Nonce,
                    int.Parse(RtspSessionInfo.AuthHeader.Nc), RtspSessionInfo.AuthHeader.Cnonce,
                    RtspSessionInfo.AuthHeader.Qop, "SETUP", RtspSessionInfo.AuthHeader.Uri, RtspSessionInfo.AuthHeader.Opaque);
			}
			
			// Same URL rule as above, with Authorization placed before Transport, which asks for
			// unicast RTP over TCP.
			strRequest=
				string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
			              	RtspSessionInfo.VideoControlUrl==""?
				           		prefix+((prefix.Substring(prefix.Length-1)=="/") ?
				           		RtspSessionInfo.VideoTrackId : "/"+RtspSessionInfo.VideoTrackId) :
				           		RtspSessionInfo.VideoControlUrl,
				           	RtspSessionInfo.CSeq++,
				           	ClientInfo.Product, strAuth );
		}
		// Base64-encoded before it is returned.
		return Base64Encoder.Encode( strRequest );
	}
	
	/// <summary>
	/// Проверить ответ видеокамеры на SETUP-команду.
	/// </summary>
	/// <param name="sequence">Ответ видеокамеры.</param>
	protected override bool CheckSetupResponse( string sequence)
	{
		// A non-numeric status throws from Convert.ToInt32, since this method has no try block.
		string strResponseCode=HeaderValueReader.Parse( sequence,"RTSP/1.0",new char[] {' '}, new char[] {' '} );
		if( strResponseCode==string.Empty || 
		    Convert.ToInt32( strResponseCode )!=200)
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Получить сеансовую SETUP-команду.
	/// </summary>
	protected override string BuildSessionSetupRequest( )
	{
		// Uses the same URL rule as BuildSetupRequest, but with SessionControlUrl and
		// SessionTrackId, and it adds the SessionId header.
		string prefix=RtspSessionInfo.ControlUrl;
		string strRequest="";
		if( _AuthenticationType==AuthenticationType.Unknown )
		{
			strRequest=string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\n" +
				"Transport: RTP/AVP/TCP;unicast\r\n\r\n",
			              RtspSessionInfo.SessionControlUrl=="" ?
				          	prefix+((prefix.Substring(prefix.Length-1)=="/") ?
				           	RtspSessionInfo.SessionTrackId: "/"+RtspSessionInfo.SessionTrackId) :
				           	RtspSessionInfo.SessionControlUrl,
				RtspSessionInfo.CSeq++,
				RtspSessionInfo.SessionId,
				ClientInfo.Product
				);
		}
		else
		{
			string strAuth="";
			if( _AuthenticationType==AuthenticationType.Basic )
			{
				// Basic gives the same value as in every other builder.
				strAuth="Basic "+AuthHeaderBuilder.BuildBasic(_username,_password);
			}
			else if( _AuthenticationType==AuthenticationType.DigestNoneQop )
			{
                // The digest method is "SETUP", as in BuildSetupRequest.
                strAuth = "Digest " + AuthHeaderBuilder.BuildDigest(_username, _password,
                    RtspSessionInfo.AuthHeader.Realm, RtspSessionInfo.AuthHeader.Nonce,
                    "SETUP", RtspSessionInfo.AuthHeader.Uri, RtspSessionInfo.AuthHeader.Opaque);
			}
			else if( _AuthenticationType==AuthenticationType.DigestAuthQop )
			{
                // The qop variant takes Nc, Cnonce and Qop from the stored challenge.
                strAuth = "Digest " + AuthHeaderBuilder.BuildDigestQop(_username, _password,
                    RtspSessionInfo.AuthHeader.Realm, RtspSessionInfo.AuthHeader.Nonce,
                    int.Parse(RtspSessionInfo.AuthHeader.Nc), RtspSessionInfo.AuthHeader.Cnonce,
                    RtspSessionInfo.AuthHeader.Qop, "SETUP", RtspSessionInfo.AuthHeader.Uri, RtspSessionInfo.AuthHeader.Opaque);
			}
			
			// Authorization comes after Session and User-Agent here; for RTSP the header order
			// carries no meaning.
			strRequest=
				string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
			              RtspSessionInfo.SessionControlUrl==""?
				           		prefix+((prefix.Substring(prefix.Length-1)=="/") ?
				           		RtspSessionInfo.SessionTrackId : "/"+RtspSessionInfo.SessionTrackId) :
				           		RtspSessionInfo.SessionControlUrl,
				           	RtspSessionInfo.CSeq++,
				           	RtspSessionInfo.SessionId,
				           	ClientInfo.Product,
				           	strAuth );
		}
		// Base64-encoded before it is returned.
		return Base64Encoder.Encode( strRequest );
	}
	
	/// <summary>
	/// Проверить ответ видеокамеры на сеансовую SETUP-команду.
	/// </summary>
	/// <param name="sequence">Ответ видеокамеры.</param>
	protected override bool CheckSessionSetupResponse( string sequence)
	{
		// Same 200-only rule as the other checks.
		string strResponseCode=HeaderValueReader.Parse( sequence,"RTSP/1.0",new char[] {' '}, new char[] {' '} );
		if( strResponseCode==string.Empty || 
		    Convert.ToInt32( strResponseCode )!=200)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Получить сеансовую SETUP-команду для дополнительной дорожки.
	/// </summary>
	protected override string BuildTrackSessionSetupRequest()
	{
		// Third SETUP variant: TrackControlUrl when it is set, otherwise ControlUrl joined with
		// TrackId by the same one-slash rule, and with the Session header.
		string prefix=RtspSessionInfo.ControlUrl;
		string strRequest="";

		// With scheme Unknown, no Authorization header is sent.
		if( _AuthenticationType==AuthenticationType.Unknown )
		{
			strRequest=string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
			              RtspSessionInfo.TrackControlUrl=="" ?
				          prefix+((prefix.Substring(prefix.Length-1)=="/") ?
				          RtspSessionInfo.TrackId: "/"+RtspSessionInfo.TrackId) : RtspSessionInfo.TrackControlUrl,
				RtspSessionInfo.CSeq++,
				RtspSessionInfo.SessionId,
				ClientInfo.Product
				);
		}
		else
		{
			// The scheme is chosen as in the other SETUP builders.
			string strAuth="";
			if( _AuthenticationType==AuthenticationType.Basic )
			{
				strAuth="Basic "+AuthHeaderBuilder.BuildBasic(_username,_password);
			}
			else if( _AuthenticationType==AuthenticationType.DigestNoneQop )
			{
                // The digest is computed for method "SETUP".
                strAuth = "Digest " + AuthHeaderBuilder.BuildDigest(_username, _password,
                    RtspSessionInfo.AuthHeader.Realm, RtspSessionInfo.AuthHeader.Nonce,
                    "SETUP", RtspSessionInfo.AuthHeader.Uri, RtspSessionInfo.AuthHeader.Opaque);
			}
			else if( _AuthenticationType==AuthenticationType.DigestAuthQop )
			{
                // The qop variant parses Nc as an int.
                strAuth = "Digest " + AuthHeaderBuilder.BuildDigestQop(_username, _password,
                    RtspSessionInfo.AuthHeader.Realm, RtspSessionInfo.AuthHeader.Nonce,
                    int.Parse(RtspSessionInfo.AuthHeader.Nc), RtspSessionInfo.AuthHeader.Cnonce,
                    RtspSessionInfo.AuthHeader.Qop, "SETUP", RtspSessionInfo.AuthHeader.Uri, RtspSessionInfo.AuthHeader.Opaque);
			}
			
			// An empty ControlUrl with an empty TrackControlUrl makes Substring throw here as
			// well.
			strRequest=
				string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
			              RtspSessionInfo.TrackControlUrl==""?
				          prefix+((prefix.Substring(prefix.Length-1)=="/") ?
				          RtspSessionInfo.TrackId : "/"+RtspSessionInfo.TrackId) : RtspSessionInfo.TrackControlUrl,
				RtspSessionInfo.CSeq++,
				RtspSessionInfo.SessionId,
				ClientInfo.Product,
				strAuth
				);
		}
		
		// Base64-encoded before it is returned.
		return Base64Encoder.Encode( strRequest );
	}
	
	/// <summary>
	/// Проверить ответ видеокамеры на сеансовую SETUP-команду для дополнительной дорожки.
	/// </summary>
	/// <param name="sequence">Ответ видеокамеры.</param>
	protected override bool CheckTrackSessionSetupResponse( string sequence)
	{
		// Returns false for an empty or non-200 status.
		string strResponseCode=HeaderValueReader.Parse( sequence,"RTSP/1.0",new char[] {' '}, new char[] {' '} );
		if( strResponseCode==string.Empty || 
		    Convert.ToInt32( strResponseCode )!=200)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Получить PLAY-команду.
	/// </summary>
	protected override string BuildPlayRequest( )
	{			
		string strRequest="";
		if( _AuthenticationType==AuthenticationType.Unknown )
		{
			// PLAY targets ControlUrl itself, not a track URL. "Range: npt=0.000-" asks for
			// playback from time zero with no end.
			strRequest=string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nRange: npt=0.000-\r\nSession: {3}\r\n\r\n",
				RtspSessionInfo.ControlUrl,
				RtspSessionInfo.CSeq++,
				ClientInfo.Product,
				RtspSessionInfo.SessionId
			);
		}
		else
		{
			string strAuth="";
			if( _AuthenticationType==AuthenticationType.Basic )
			{
				// Basic gives the same value as in every other builder.
				strAuth="Basic "+AuthHeaderBuilder.BuildBasic(_username,_password);
			}
			else if( _AuthenticationType==AuthenticationType.DigestNoneQop )
			{
                // The digest is computed for method "PLAY".
                strAuth = "Digest " + AuthHeaderBuilder.BuildDigest(_username, _password,
                    RtspSessionInfo.AuthHeader.Realm, RtspSessionInfo.AuthHeader.Nonce,
                    "PLAY", RtspSessionInfo.AuthHeader.Uri, RtspSessionInfo.AuthHeader.Opaque);
			}
			else if( _AuthenticationType==AuthenticationType.DigestAuthQop )
			{
                // The qop variant uses the stored nonce count and client nonce.
                strAuth = "Digest " + AuthHeaderBuilder.BuildDigestQop(_username, _password,
                    RtspSessionInfo.AuthHeader.Realm, RtspSessionInfo.AuthHeader.Nonce,
                    int.Parse(RtspSessionInfo.AuthHeader.Nc), RtspSessionInfo.AuthHeader.Cnonce,
                    RtspSessionInfo.AuthHeader.Qop, "PLAY", RtspSessionInfo.AuthHeader.Uri, RtspSessionInfo.AuthHeader.Opaque);
			}
			
			// Session comes after Authorization. SessionId must already hold the value that SETUP
			// produced.
			strRequest=string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nRange: npt=0.000-\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
				              RtspSessionInfo.ControlUrl,
				              RtspSessionInfo.CSeq++,
				              ClientInfo.Product,
				              strAuth,RtspSessionInfo.SessionId
				             );
		}
		// Base64-encoded before it is returned.
		return Base64Encoder.Encode( strRequest );
	}
	
	/// <summary>
	/// Проверить ответ видеокамеры на PLAY-команду.
	/// </summary>
	/// <param name="sequence">Ответ видеокамеры.</param>
	protected override bool CheckPlayResponse( string sequence)
	{
		// Only status 200 counts as a successful PLAY.
		string strResponseCode=HeaderValueReader.Parse( sequence,"RTSP/1.0",new char[] {' '}, new char[] {' '} );
		if( strResponseCode==string.Empty || 
		    Convert.ToInt32( strResponseCode )!=200)
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Получить TEARDOWN-команду.
	/// </summary>
	protected override string BuildTeardownRequest( )
	{
		// TEARDOWN command
		string strRequest="";
		if( _AuthenticationType==AuthenticationType.Unknown )
		{
			// TEARDOWN uses ControlUrl and SessionId, and takes a CSeq like every other command.
			strRequest=string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n",
				RtspSessionInfo.ControlUrl,
				RtspSessionInfo.CSeq++,
				ClientInfo.Product,
				RtspSessionInfo.SessionId
			);
		}
		else
		{
			string strAuth="";
			if( _AuthenticationType==AuthenticationType.Basic )
			{
				// Basic gives the same value as in every other builder.
				strAuth="Basic "+AuthHeaderBuilder.BuildBasic(_username,_password);
			}
			else if( _AuthenticationType==AuthenticationType.DigestNoneQop )
			{
                // The digest is computed for method "TEARDOWN".
                strAuth = "Digest " + AuthHeaderBuilder.BuildDigest(_username, _password,
                    RtspSessionInfo.AuthHeader.Realm, RtspSessionInfo.AuthHeader.Nonce,
                    "TEARDOWN", RtspSessionInfo.AuthHeader.Uri, RtspSessionInfo.AuthHeader.Opaque);
			}
			else if( _AuthenticationType==AuthenticationType.DigestAuthQop )
			{
                // The qop variant parses Nc as an int, which throws on non-numeric text.
                strAuth = "Digest " + AuthHeaderBuilder.BuildDigestQop(_username, _password,
                    RtspSessionInfo.AuthHeader.Realm, RtspSessionInfo.AuthHeader.Nonce,
                    int.Parse(RtspSessionInfo.AuthHeader.Nc), RtspSessionInfo.AuthHeader.Cnonce,
                    RtspSessionInfo.AuthHeader.Qop, "TEARDOWN", RtspSessionInfo.AuthHeader.Uri, RtspSessionInfo.AuthHeader.Opaque);
			}
			
			// With a known scheme, the Authorization line comes before Session.
			strRequest=string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
				              RtspSessionInfo.ControlUrl,
				              RtspSessionInfo.CSeq++,
				              ClientInfo.Product,
				              strAuth,
				              RtspSessionInfo.SessionId
				             );
		}
		// Base64-encoded before it is returned.
		return Base64Encoder.Encode( strRequest );
	}
	
	/// <summary>
	/// Проверить ответ видеокамеры на TEARDOWN-команду.
	/// </summary>
	/// <param name="sequence">Ответ видеокамеры.</param>
	protected override bool CheckTeardownResponse( string sequence)
	{			
		// Returns false for an empty or non-200 status; non-numeric text throws from
		// Convert.ToInt32.
		string strResponseCode=HeaderValueReader.Parse( sequence,"RTSP/1.0",new char[] {' '}, new char[] {' '} );
		if( strResponseCode==string.Empty || 
		    Convert.ToInt32( strResponseCode )!=200)
		{
			return false;
		}
		return true;
	}
}
