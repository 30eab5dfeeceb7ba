using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Text;
using MideDor.DevCon.Trendnet.Basic.RTP.Core;

/// <summary>
/// Base class for RTSP connections based on TCP/IP protocol
/// </summary>
public abstract class TcpRtspClient3 : RtspSessionBase
{
    /// <summary>
    /// TCP/IP connection
    /// </summary>
    protected TcpClient 
		Connection;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="logFileName">Log file name</param>
	/// <param name="addr">IP-address of video camera</param>
	/// <param name="rtspStreamType">RTSP stream type (audio and/or video)</param>
	/// <param name="domainName">Domain name</param>
	/// <param name="port">Port number</param>
	/// <param name="path">Path to stream</param>
	/// <param name="hasAccount">Is there an user account</param>
	/// <param name="isLogEnabled">Is log enabled</param>
	public 
		TcpRtspClient3
		(
		string 
			logFileName
		, string 
			addr
		, RtspStreamType 
			rtspStreamType
		, string 
			domainName
		, int 
			port
		, string 
			path
		, bool
			hasAccount
		, bool
			isLogEnabled
		) 
		: 
			base
			( logFileName
			, addr
			, rtspStreamType
			, domainName
			, port
			, path
			, hasAccount
			, isLogEnabled
			)
	{
	}

    
    /// <summary>
    /// Close the RTSP connection.
    /// </summary>
    /// <returns>true - if RTSP connection closed normally; otherwise - false</returns>
    public override bool 
		Disconnect() 
	{
        // The base cleanup runs first, so its result is kept even if closing the socket below
        // fails. A close failure still returns false whatever the base reported.
        bool 
			result = base.Disconnect();

        try
        {
            if (Connection != null)
            {
                // One-millisecond timeouts keep Close from waiting on pending sends or receives
                // when the camera has stopped answering.
                Connection.SendTimeout = 1;
                Connection.ReceiveTimeout = 1;
                Connection.Close();
                // With the field nulled, SendRequest returns false and ReceiveResponse returns
                // null instead of touching a closed client.
                Connection = null;
            }
        }
        catch (Exception 
			ex) 
		{
            Logger.LogError2(ex, "");
            return false;
        }
        return 
			result;
    }
    /// <summary>
    /// Opens RTSP session with the video camera.
    /// </summary>
    /// <returns>true - if we successfully opened RTSP session; otherwise - false</returns>
    protected override bool 
		IsTransportReady()
	{  
        try
        {
            // Any earlier client is closed before a new one is made, so repeated calls never hold
            // two sockets.
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }
            
			Connection = 
				SocketFactory.CreateClient
				(
				UseTcpTransport
				, KeepAlive
				);
            Connection.Connect
				(
				Host
				, Port
				);

			StreamConfigValue.Encoding =
				string.Format
					(
					"rtsp://{0}:{1}{2}"
					, Host
					, Port
					, UserName
					);
            return true;
        }
        catch (Exception 
			ex) 
		{
            // On failure the half-open client is released, so the next attempt starts with no
            // connection.
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }

            // Every exception is logged and turned into false, so no exception leaves this method.
            Logger.Log
				(
				string.Format
					(
					"Неудачное установление соединения с камерой.\n{0}"
					, ex.ToString()
					)
				);
            return false;
        }
    }
    /// <summary>
    /// Gets response after the command
    /// </summary>
    /// <param name="data">Command including headers</param>
    /// <param name="rtspCommandType">RTSP-command type</param>
    /// <returns>true - if we successfully get response from video camera, no errors or timeout; otherwise - false</returns>
    protected override bool 
		SendRequest
		(
		string 
			data
		, RtspCommandType 
			rtspCommandType
		) 
	{
        try
        {
        	// TcpClient.GetStream throws when the client is not connected. The catch below turns
        	// that into false.
        	if (Connection != null && Connection.GetStream() != null)
			{
            	return 
					RtspSessionBase.SendCommand
						(
						Connection.GetStream()
						, data
						, rtspCommandType
						);
			}
        	else
        	{
        	    return false;
        	}
        }
        catch (Exception 
			ex) 
		{
            Logger.LogError2
									(
									ex
									, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения."
									);
        	return false;
        }
    }
    /// <summary>
    /// Gets response from the video camera
    /// </summary>
    /// <param name="bytesToRead">Is it necessary to read more bytes than can contain in response buffer</param>
    /// <param name="rtspCommandType">RTSP-command type</param>
    /// <returns>Response received from video camera</returns>
    protected override string 
		ReceiveResponse
		(
		int 
			bytesToRead
		, RtspCommandType 
			rtspCommandType
		)
	{
		try
		{
            // A null result means no response: either there is no connection or the read failed.
            if (Connection != null && Connection.GetStream() != null)
			{
				return 
					RtspSessionBase.ReadResponse
						(
						Connection.GetStream()
						, HeaderTerminator
						, bytesToRead
						, rtspCommandType
						);
			}
			else
			{
                return null;
			}					
		}
		catch (Exception 
			ex) 
		{
            Logger.LogError2
									(
									ex
									, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения."
									);
            return null;
		}
    }
    /// <summary>
    /// Generate request string for DESCRIBE command of RTSP
    /// </summary>
    /// <returns>Generated string for DESCRIBE command</returns>
    protected override string 
		BuildDescribeRequest()
	{
        // CSeq is MaxRetries read before it is incremented, so every request built uses up one
        // number, even if it is never sent. The Authorization value is Base64 of
        // "VideoControlUrl:AudioControlUrl"; for example, "a:b" encodes to "YTpi".
        return
            string.Format
				(

"DESCRIBE {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: " +
"Basic {3}\r\nAccept: application/sdp\r\n\r\n"

				, StreamConfigValue.Encoding
				, MaxRetries++
                , ClientInfo.UserAgent
				, Base64Converter.Encode
					(
					string.Format
						(
						"{0}:{1}"
						, VideoControlUrl
						, AudioControlUrl
						)
					)
				);
    }
    /// <summary>
    /// Checks the response after DESCRIBE command
    /// </summary>
    /// <param name="response">Response received after DESCRIBE command</param>
    /// <returns>true - if command executed without errors; otherwise - false</returns>
    protected override bool 
		ParseDescribeResponse(string 
			response)
	{
		// The status is the token between the spaces after "RTSP/1.0". For example, "RTSP/1.0 200
		// OK" gives "200".
		string 
			status = ResponseParser.GetFieldValue
			(
			response
			, "RTSP/1.0"
			, new char[] { ' ' }
			, new char[] { ' ' }
			);
        // Only 200 counts as success. A non-numeric status makes Convert.ToInt32 throw, and
        // nothing here catches it.
        if (status == string.Empty || Convert.ToInt32(status) != 200)
        {
            return false;
        }
        return true;
	}
    /// <summary>
    /// Generate request string for SETUP command of RTSP (for video stream)
    /// </summary>
    /// <returns>Generated request for SETUP command</returns>
    protected override string 
		BuildSetupVideoRequest()
	{
        string 
			request = string.Format
            (
"SETUP {0}/{4} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: " +
"Basic {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n"

			, StreamConfigValue.Encoding
            , MaxRetries++
            , ClientInfo.UserAgent
            , 
				Base64Converter.Encode
					(
					string.Format
						(
						"{0}:{1}"
						, VideoControlUrl
						, AudioControlUrl
						)
					)
            , StreamConfigValue.Path
            );              
        return 
			request;
    }
    /// <summary>
    /// Checks the response after SETUP command (for video stream)
    /// </summary>
    /// <param name="response">Response received after SETUP command</param>
    /// <returns>true - if command executed without errors; otherwise - false</returns>
    protected override bool 
		ParseSetupVideoResponse(string 
			response)
	{
		string 
			status = ResponseParser.GetFieldValue
			(
			response
			, "RTSP/1.0"
			, new char[] { ' ' }
			, new char[] { ' ' }
			);
		if (status == string.Empty || Convert.ToInt32(status) != 200)
        {
            return false;
        }
        return true;
	}
    /// <summary>
    /// Generate request string for SETUP command of RTSP (for audio stream)
    /// </summary>
    /// <returns>Generated request for SETUP command</returns>
    protected override string 
		BuildSetupAudioRequest()
	{
		// Any query part is cut off before the audio track is appended. For example, "/live?ch=1"
		// becomes "/live".
		int 
			queryIndex = UserName.IndexOf("?");
        string 
			path = string.Empty;

        if (queryIndex == -1)
        {
            path = UserName;
        }
        else
        {
            path = UserName.Substring
                (
                0
                , queryIndex
                );
        }

        // This URL is built from Host with no port, unlike the video SETUP. The Session header
        // uses Boundary, so the video SETUP response has to be parsed before this request is
        // built.
        string 
			request = string.Format
            (
"SETUP rtsp://{0}{1}/{2} RTSP/1.0\r\nCSeq: {3}\r\nSession: {4}\r\nUser-Agent: {5}\r\n" +
"Authorization: Basic {6}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n"

            , Host
            , path
            , StreamConfigValue.Query
            , MaxRetries++
            , StreamConfigValue.Boundary
            , ClientInfo.UserAgent
            , 
				Base64Converter.Encode
					(
					string.Format
						(
						"{0}:{1}"
						, VideoControlUrl
						, AudioControlUrl
						)
					)
            );
        return 
			request;
    }
    /// <summary>
    /// Checks the response after SETUP command (for audio stream)
    /// </summary>
    /// <param name="response">Response received after SETUP command</param>
    /// <returns>true - if command executed without errors; otherwise - false</returns>
    protected override bool 
		ParseSetupAudioResponse(string 
			response)
	{
		string 
			status = ResponseParser.GetFieldValue
			(
			response
			, "RTSP/1.0"
			, new char[] { ' ' }
			, new char[] { ' ' }
			);
		if (status == string.Empty || Convert.ToInt32(status) != 200)
        {
            return false;
        }
        return true;
	}
    /// <summary>
    /// Generate request string for PLAY command of RTSP
    /// </summary>
    /// <returns>Generated string for PLAY command</returns>
    protected override string 
		BuildPlayRequest()
	{
        // PLAY needs Boundary set, which happens when the video SETUP response is parsed.
        return
            string.Format
				(
"PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: " +
"Basic " +
"{3}\r\nSession: " +
"{4}\r\n\r\n"
				, StreamConfigValue.Encoding
				, MaxRetries++
                , ClientInfo.UserAgent
				, 
					Base64Converter.Encode
						(
						string.Format
							(
							"{0}:{1}"
							, VideoControlUrl
							, AudioControlUrl
							)
						)
				, StreamConfigValue.Boundary
				);
    }
    /// <summary>
    /// Checks the response after PLAY command
    /// </summary>
    /// <param name="response">Response received after PLAY command</param>
    /// <returns>true - if command executed without errors; otherwise - false</returns>
    protected override bool 
		ParsePlayResponse(string 
			response)
	{
		string 
			status = ResponseParser.GetFieldValue
			(
			response
			, "RTSP/1.0"
			, new char[] { ' ' }
			, new char[] { ' ' }
			);
		if (status == string.Empty || Convert.ToInt32(status) != 200)
        {
            return false;
        }
        return true;
	}
    /// <summary>
    /// Generate request string for TEARDOWN command of RTSP
    /// </summary>
    /// <returns>Generated string for TEARDOWN command</returns>
    protected override string 
		BuildTeardownRequest()
	{         
        // TEARDOWN sends the same Session value as PLAY. If no SETUP succeeded, that value is
        // whatever Boundary holds.
        return
            string.Format
				(
"TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: " +
"Basic " +
"{3}\r\nSession: " +
"{4}\r\n\r\n"
				, StreamConfigValue.Encoding
				, MaxRetries++
                , ClientInfo.UserAgent
				, 
					Base64Converter.Encode
						(
						string.Format
							(
							"{0}:{1}"
							, VideoControlUrl
							, AudioControlUrl
							)
						)
				, StreamConfigValue.Boundary
				);
    }
    /// <summary>
    /// Checks the response after TEARDOWN command
    /// </summary>
    /// <param name="response">Response received after TEARDOWN command</param>
    /// <returns>true - if command executed without errors; otherwise - false</returns>
    protected override bool 
		ParseTeardownResponse(string 
			response)
	{
		string 
			status = ResponseParser.GetFieldValue
			(
			response
			, "RTSP/1.0"
			, new char[] { ' ' }
			, new char[] { ' ' }
			);
		if (status == string.Empty || Convert.ToInt32(status) != 200)
        {
            return false;
        }
        return true;
	}
}
