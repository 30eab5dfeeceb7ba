/*
 * Implements a text-based BVT/1.0 client over one TCP connection to the device's control port.
 * Connect opens the socket on the port stored under ControlPortKey and logs in. The user id parsed
 * from the login reply is kept and sent with the later OPENTALK and SETUPALARM requests, so
 * Connect must succeed before either of them. Each request reads a reply of a fixed byte length,
 * and ReadResponse sends a keep-alive after every read.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

internal class BvtProtocolClient
{
	private NetworkStream _netStr;
	private TcpClient _client;
	private string _userId;
	/// <summary>
	/// Used both as the key into the external port storage and, in the plugin's port descriptors,
	/// as the default port number.
	/// </summary>
	public const int ControlPortKey = 6000;
	private readonly ConnectionParameters _conParams;

	public BvtProtocolClient(ConnectionParameters conParams)
	{
		_conParams = conParams;
	}

	public bool Connect()
	{
		_client = SocketFactory.CreateClient(_conParams.IsNarrow, _conParams.IsIpv6Enabled);

		var port = _conParams.ExternalNetworkPortStorage[ControlPortKey].PortValue;

		_client.Connect(_conParams.Address, port);
		_netStr = _client.GetStream();

		if (!Authorize())
		{
			return false;
		}

		return true;
	}

	private bool Authorize()
	{
		var authPackage = string.Format(
			"LOGIN BVT/1.0\r\ncseq: 1\r\nusername: {0}\r\npassword: {1}\r\n\r\n",
			_conParams.Login, _conParams.Password);
		StreamHelper.WriteBytes(_netStr, Encoding.ASCII.GetBytes(authPackage));

		// The login reply is taken as exactly 51 bytes, and the userid field must appear within
		// them for login to succeed.
		const int size = 51;
		byte[] responseBuffer = new byte[size];

		StreamHelper.ReadFully(_netStr, responseBuffer, 0, size);

		try
		{
			_userId = ExtractUseridSubstring(responseBuffer);
		}
		catch (BvtAuthenticationException e)
		{
			LogFacade.LogManager.LogError(e.Message);
			return false;
		}

		return true;
	}

	private string ExtractUseridSubstring(byte[] buff)
	{
		var response = Encoding.ASCII.GetString(buff);

		// Matches text such as "userid: 42" regardless of case and captures 42; a reply without
		// the field throws, and Authorize turns that into a logged false.
		var userIdVal = Regex.Match(response, @"userid:\s*(?<userId>\w*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		if (userIdVal.Success)
		{
			return userIdVal.Groups["userId"].Value;
		}

		throw new BvtAuthenticationException("Ошибка авторизации");
	}

	/// <summary>
	/// StartTalking.
	/// </summary>
	public void OpenTalk()
	{
		var message = string.Format("OPENTALK BVT/1.0\r\nuserid: {0} cseq: 1\r\n\r\n", _userId);
		StreamHelper.WriteBytes(_netStr, Encoding.ASCII.GetBytes(message));

		const int responseSize = 540;
		byte[] responseBuffer = new byte[responseSize];

		StreamHelper.ReadFully(_netStr, responseBuffer, 0, responseSize);
	}

	public void SendSoundFrame(RawSoundFrame frame)
	{
		// Each frame goes out as the fixed 8-byte header followed by the frame's undecoded bytes,
		// and nothing else is added per frame.
		_netStr.Write(_responceBegin, 0, _responceBegin.Length);
		_netStr.Write(frame.UndecodedRefData.Buffer, frame.UndecodedRefData.Offset, frame.UndecodedRefData.Length);
	}

	public void SetupAlarm()
	{
		var message = string.Format("SETUPALARM BVT/1.0\r\nuserid: {0}\r\nlevel: 1\r\ncseq: 2\r\n\r\n", _userId);
		StreamHelper.WriteBytes(_netStr, Encoding.ASCII.GetBytes(message));

		const int responseSize = 17;
		byte[] responseBuffer = new byte[responseSize];

		StreamHelper.ReadFully(_netStr, responseBuffer, 0, responseSize);
	}

	private readonly byte[] _buffer = new byte[199];
	private readonly byte[] _responceBegin = {240, 222, 188, 250, 1, 0, 0, 4};
	public string ReadResponse()
	{
		try
		{
			// The first 16 bytes decide the case: a keep-alive reply is returned as it is, while
			// any other reply is read on to 199 bytes in total and the whole buffer is returned.
			StreamHelper.ReadFully(_netStr, _buffer, 0, 16);
			var isKeepAlive = "KEEP BVT/1.0\r\n";

			var response = Encoding.ASCII.GetString(_buffer, 0, 16);

			if (IntParser.StartsWith(response, isKeepAlive))
			{
				return response;
			}
			
			StreamHelper.ReadFully(_netStr, _buffer, 16, 183);
			response = Encoding.ASCII.GetString(_buffer);
			return response;
		}
		finally
		{
			// Runs even when a read throws, so every call ends by sending a keep-alive request.
			KeepAlive();
		}
	}

	private void KeepAlive()
	{
		var message = "KEEP BVT/1.0\r\ncseq: 0\r\n\r\n";
		StreamHelper.WriteBytes(_netStr, Encoding.ASCII.GetBytes(message));
	}

	public void Disconnect()
	{
		SocketCloser.ReleaseClient(_client);
	}
}

internal class BvtAuthenticationException : Exception
{
	public BvtAuthenticationException(string msg):base(msg)
	{ }
}
