/*
 * An abstract RTSP client that runs the session handshake: open a connection, DESCRIBE, SETUP for
 * video and/or audio according to the stream type, then PLAY, with TEARDOWN on disconnect. Each
 * step builds a request with an abstract builder and sends it and reads the reply through
 * SendReceiveCommand. An abstract validator then judges the reply, and any false stops the
 * sequence. Subclasses supply the transport and message formats and may use the static
 * WriteCommand and ReadResponse helpers over a NetworkStream. State shared between steps, such as
 * stream type and content base, lives in Session.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using MideDor.DevCon.J2000.Basic.RTP.Core;
using RtspCommandType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;
using AuthenticationType = MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType;

public abstract class RtspClientBase4 
{
	#region fields

		protected string Host;
		protected int Port;
		protected string RequestPath;
		protected bool IsTcpTransport;
		protected bool IsInterleavedTransport;
		protected string UserName;
		protected string Password;
		protected AuthenticationType AuthenticationMode;

		/// <summary>
		/// Passed as the receive timeout for every command that goes through SendReceiveCommand.
		/// </summary>
		protected int ReadTimeout = 200;

		/// <summary>
		/// CR LF CR LF, the blank line that ends an RTSP header block; ReadResponse can take it as
		/// its marker.
		/// </summary>
		protected byte[] HeaderTerminator = new byte[] { 0x0d, 0x0a, 0x0d, 0x0a };

		protected RtspSessionState5 Session;
	#endregion

	#region ctor

	/// <summary>
	/// The uri argument is stored as Host and video as RequestPath, and sendoptions sets both the
	/// TCP and the interleaved flag. AuthenticationMode is not set here, so it keeps its default
	/// value.
	/// </summary>
	public RtspClientBase4(string login, string password, RtspStreamType streams, string uri, int port,
                            string video, bool sendoptions)
	{
		this.UserName = login;
		this.Password = password;
		this.Host = uri;
		this.Port = port;
		this.RequestPath = video;
		this.IsTcpTransport = sendoptions;
		this.IsInterleavedTransport = sendoptions;
	}
	#endregion
		
	#region public properties

		public RtspSessionState5 CurrentSession
		{
			get{ return Session;}
		}

		public RtspStreamType StreamType
		{
			get{ return Session.StreamType;}
			set{ Session.StreamType = value;}
		}

		public bool HasCredentials
		{
			// True when either the user name or the password is non-empty.
			get{return !string.IsNullOrEmpty(UserName) || !string.IsNullOrEmpty(Password);}
		}

		public abstract void StartReceiving(Action<byte[], bool> onVideoData, Action<byte[], bool> onAudioData,
			Action<byte[]> onData, CancellationToken cancellationToken);

		/// <summary>
		/// The order matters: StreamType is read only after DESCRIBE succeeds, and SETUP must
		/// precede PLAY. VideoAndAudio runs both setups, video first. OPTIONS is not sent here.
		/// </summary>
		public virtual bool Connect()
		{
			if (!OpenConnection())
				return false;

			if (!SendDescribe())
				return false;

			if (StreamType == RtspStreamType.None)
				return false;

			if (StreamType == RtspStreamType.VideoAndAudio ||
				 StreamType == RtspStreamType.VideoOnly)
			{
				if (!SendSetupVideo())
					return false;
			}

			if (StreamType == RtspStreamType.VideoAndAudio ||
				 StreamType == RtspStreamType.AudioOnly)
			{
				if (!SendSetupAudio())
					return false;
			}

			if (!SendPlay())
				return false;

			return true;
		}

		/// <summary>
		/// Exceptions from TEARDOWN are logged and reported as false rather than thrown.
		/// </summary>
		public virtual bool Disconnect()
		{
			try
			{
				return SendTeardown();
			}
			catch (Exception ex)
			{
				Logger.LogError2(ex,"");
			}

			return false;
		}
	#endregion

	#region methods

	protected bool SendOptions()
	{
		string strMessage = BuildOptionsRequest();
		string responce = string.Empty;
		if (!SendReceiveCommand(strMessage, out responce, ReadTimeout, RtspCommandType.Options))
			return false;
		return ValidateOptionsResponse(responce);
	}

	/// <summary>
	/// If the first reply fails validation and AuthenticationMode is not None, DESCRIBE is sent
	/// once more. The request is rebuilt rather than reused, so state changed by the first
	/// validation can shape the second one.
	/// </summary>
	protected bool SendDescribe()
	{
		bool result = false;

		string strCommandMessage = string.Empty;
		string strResponse = string.Empty;

		strCommandMessage = BuildDescribeRequest();
		Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + 
			"Запрос: " + strCommandMessage);
		if (!SendReceiveCommand(strCommandMessage, out strResponse, ReadTimeout, RtspCommandType.Describe))
			return false;
		Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + 
			"Ответ: " + strResponse);
		result = ValidateDescribeResponse(strResponse);

		if(!result)
		{
			if(AuthenticationMode != AuthenticationType.None)
			{
				strCommandMessage = BuildDescribeRequest();
				Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + 
					"Запрос: " + strCommandMessage);
				if (!SendReceiveCommand(strCommandMessage, out strResponse, ReadTimeout, RtspCommandType.Describe))
					return false;
				Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + 
					"Ответ: " + strResponse);
				result = ValidateDescribeResponse(strResponse);
			}
		}

		return result;
	}

	protected bool SendSetupVideo()
	{	
		if(!CurrentSession.HasContentBase)
			CurrentSession.ContentBase2 = string.Format("rtsp://{0}{1}", Host, RequestPath);

		string strCommandMessage = BuildSetupVideoRequest();
		Logger.Log("Начинается отправление SETUP VIDEO." + Environment.NewLine + 
			"Запрос: " + strCommandMessage);
		string responce = string.Empty;
		if (!SendReceiveCommand(strCommandMessage, out responce, ReadTimeout, RtspCommandType.SetupVideo))
			return false;
		Logger.Log("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + 
			"Ответ: " + responce);
		return ValidateSetupResponse(responce);
	}

	protected bool SendSetupAudio()
	{
		string strCommandMessage = BuildSetupAudioRequest();
		Logger.Log("Начинается отправление SETUP AUDIO." + Environment.NewLine + 
			"Запрос: " + strCommandMessage);
		string responce = string.Empty;
		if (!SendReceiveCommand(strCommandMessage, out responce, ReadTimeout, RtspCommandType.SetupAudio))
			return false;
		Logger.Log("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + 
			"Ответ: " + responce);
		// The audio reply is checked with ValidateInterleavedResponse, whereas the video reply
		// uses ValidateSetupResponse.
		return ValidateInterleavedResponse(responce);
	}

	protected bool SendPlay()
	{
		string strCommandMessage = BuildPlayRequest();
		Logger.Log("Начинается отправление PLAY." + Environment.NewLine +
			"Запрос: " + strCommandMessage);
		string responce = string.Empty;
		if (!SendReceiveCommand(strCommandMessage, out responce, ReadTimeout, RtspCommandType.Play))
			return false;
		Logger.Log("Принят ответ на запрос PLAY." + Environment.NewLine + 
			"Ответ: " + responce);
		return ValidatePlayResponse(responce);
	}

	protected bool SendTeardown()
	{
		string strCommandMessage = BuildTeardownRequest();
		Logger.Log("Начинается отправление TEARDOWN." + Environment.NewLine +
			"Запрос: " + strCommandMessage);
		string responce = string.Empty;
		if (!SendReceiveCommand(strCommandMessage, out responce, ReadTimeout, RtspCommandType.Teardown))
			return false;
		Logger.Log("Принят ответ на запрос TEARDOWN." + Environment.NewLine + 
			"Ответ: " + responce);
		return ValidateTeardownResponse(responce);
	}

	/// <summary>
	/// On success, responce holds the reply. If sending fails, responce stays empty, and if
	/// receiving returns null, responce is null. Both cases, and any exception, are logged and give
	/// false.
	/// </summary>
	protected bool SendReceiveCommand(string strCommandMessage, out string responce, int receiveTimeout, RtspCommandType rtspCommandType)
	{
        responce = string.Empty;

        try
		{
			if (!SendCommand(strCommandMessage, rtspCommandType))
            {
                Logger.Log("Неудача при посылке сообщения " + rtspCommandType.ToString() + " камере по протоколу RTSP.");
                return false;
            }

			if((responce = ReceiveResponse(receiveTimeout, rtspCommandType)) == null)
            {
                Logger.Log("Неудача при приеме сообщения " + rtspCommandType.ToString() + " с камеры по протоколу RTSP.");
                return false;
            }

        }
		catch (Exception ex)
		{
			Logger.LogError2(ex,"Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
			return false;
		}

		return true;
	}

	protected abstract bool SendCommand(string strMessage, RtspCommandType rtspCommandType);

	protected abstract string ReceiveResponse(int receiveTimeout, RtspCommandType rtspCommandType);

	protected abstract bool OpenConnection();

	protected abstract string BuildOptionsRequest();
	protected abstract bool ValidateOptionsResponse(string message);

	protected abstract string BuildDescribeRequest();
	protected abstract bool ValidateDescribeResponse(string message);

	protected abstract string BuildSetupVideoRequest();
	protected abstract bool ValidateSetupResponse(string message);

	protected abstract string BuildSetupAudioRequest();
	protected abstract bool ValidateInterleavedResponse(string message);

	protected abstract string BuildPlayRequest();
	protected abstract bool ValidatePlayResponse(string message);

	protected abstract string BuildTeardownRequest();
	protected abstract bool ValidateTeardownResponse(string message);



	/// <summary>
	/// A null stream or empty command returns false without writing. The command is sent as UTF-8
	/// bytes, and a write exception is logged and returns false.
	/// </summary>
	public static bool WriteCommand(NetworkStream streamToClient, string command, RtspCommandType rtspCommandType)
	{
		try
		{
            if (streamToClient == null || string.IsNullOrEmpty(command))
                return false;

			byte[] dataToSend = Encoding.UTF8.GetBytes(command);
			streamToClient.Write(dataToSend, 0, dataToSend.Length);
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + command);
			return false;
		}

		return true;
	}

	public static string ReadResponse(NetworkStream streamFromClient, byte[] markerBytes, int receiveTimeout, RtspCommandType rtspCommandType)
	{
		try
		{
			// Teardown returns null without reading, which SendReceiveCommand counts as a failed
			// receive.
			if (streamFromClient == null || rtspCommandType == RtspCommandType.Teardown)
				return null;

			const int bytesToCheck = 102400;
			byte[] readbuffer = new byte[bytesToCheck];
			// This is the size of each read: 1 byte for PLAY and 5120 otherwise. Reading PLAY byte
			// by byte lets the loop stop right after the header marker, leaving any following
			// media bytes unread in the stream.
			int delay = 1;

            if (rtspCommandType != RtspCommandType.Play)
				delay = 5120;

			int splitIndex = -1;
			int readDataLength = 0;
			int numReadBytes = 0;

			while((numReadBytes = streamFromClient.Read(readbuffer, readDataLength, delay)) > 0)
			{
				readDataLength += numReadBytes;

				// The buffer doubles until the next chunk fits. For example, with 97300 bytes read
				// and a 5120 chunk, 102420 exceeds 102400, so the buffer grows to 204800.
				while (readDataLength + delay > readbuffer.Length)
					Array.Resize(ref readbuffer, readbuffer.Length * 2);

                if (rtspCommandType == RtspCommandType.Play)
				{
					// Only PLAY searches the bytes read so far for the marker, and the loop ends
					// as soon as the marker is found past position 0.
					splitIndex = ByteSearch.IndexOf2(readbuffer, markerBytes, 0, readDataLength);
					if (splitIndex > 0)
						break;
				}

				// When nothing is waiting, the loop pauses once for receiveTimeout and stops if
				// still nothing has arrived. Non-PLAY replies therefore end on a quiet period
				// rather than on a marker.
				if (!streamFromClient.DataAvailable)
				{
					ThreadHelper.Wait(receiveTimeout);
					if (!streamFromClient.DataAvailable)
						break;
				}
			}

			// Only the bytes actually read are decoded. If the first Read returns 0, the result is
			// an empty string rather than null.
			return Encoding.UTF8.GetString(readbuffer, 0, readDataLength);
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex,"Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
		}

		return null;
	}

	#endregion
}
