using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

using Basic.Utils.Cgi;
using Basic.Utils.Structure;

using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Источник данных для воспроизведения звуков через камеру.
/// Данные передаются через отдельный порт.
/// </summary>
internal class SpeakerStream : AudioStreamBase
{
	private Stream _stream;

	private TcpClient _cli;

	/// <summary>
	/// размер буфера для отправляемых структур
	/// </summary>
	private const int MessageBufferSize = 1024;
	private byte[] _sendBuffer;
	private PacketHeader10 _wStruct = new PacketHeader10(0);

	private readonly StructureSerializer<PacketHeader10> _serializator = new StructureSerializer<PacketHeader10>();

	public SpeakerStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	/// <summary>
	/// The order matters: the HEAD probe runs first, then the raw socket opens and sends the POST
	/// header, then the 4 bytes announced by "Content-length: 4" go out.
	/// </summary>
	protected override bool OpenStream(System.Threading.CancellationToken cancellationToken)
	{
		base.SetServerAndPort(80);
		SendAuthorizationProbe();
		InitializeSendingPort();
		InitializePrimitiveSound();
		// The buffer holds one serialized header plus up to 1024 bytes of sound; a longer frame
		// makes the BlockCopy in ProcessRawFrame throw.
		_sendBuffer = new byte[_serializator.UnmanagedSize + MessageBufferSize];
		_wStruct.Timestamp = 0;
		return true;
	}

	private void InitializeSendingPort()
	{
		_cli = SocketFactory.CreateClient(conParams.IsNarrow, false);
		_cli.Connect(ipAddress, port);
		_stream = _cli.GetStream();

		string requestString = GetSessionRequestString();
		var requestData = Encoding.UTF8.GetBytes(requestString);

		_stream.Write(requestData, 0, requestData.Length);
	}

	private void InitializePrimitiveSound()
	{
		var prdata = RandomSource.NextRandomBytes(4);

		_stream.Write(prdata, 0, prdata.Length);
	}

	protected override void ClearSources()
	{
		_cli.Close();
	}

	/// <summary>
	/// Используя basic авторизацию запрашивает 
	/// сессию возможную для отправки звуков
	/// </summary>
	private string GetSessionRequestString()
	{
		string authString = "Basic " + BasicAuthEncoder.EncodeBasic(credentials.UserName, credentials.Password);
		// The declared length of 4 covers only the initial bytes written by
		// InitializePrimitiveSound; the sound packets that follow go on the same kept-alive
		// connection.
		string requestString = 
			string.Format(
				"POST /dev/speaker.cgi HTTP/1.1\r\nAuthorization: {0}\r\nContent-Type: audio/ACAS\r\nContent-length: 4\r\nConnection: Keep-Alive\r\n\r\n",
				authString);
		return requestString;
	}

	public void SendAuthorizationProbe()
	{
		var req = new CgiRequest2(ConParams, "/dev/speaker.cgi");
		req.SetAuthenticationType(WebRequestAuthenticationType.Basic);

		var webRequest = WebRequestFactory.CreateWebRequest(req);
		webRequest.Method = "HEAD";
		webRequest.ContentType = "audio/ACAS";
		webRequest.ContentLength = 0;

		var rq = new CgiWebClient(false);
		rq.DownloadString(webRequest, null, null, null);
	}

	/// <summary>
	/// Вызывается когда приходит звуковая информация
	/// </summary>
	protected override void ProcessSoundFrame(RawSoundFrame rawFrame)
	{
		// The counter restarts at 0 in PrepareStream, so the first packet of each connection
		// carries 1.
		_wStruct.Timestamp++;
		_wStruct.Flags = UnixTimeConverter.ToUnixSecondsUInt32(DateTime.UtcNow);

		int headerSize = _serializator.Serialize(_sendBuffer, _wStruct);
		Buffer.BlockCopy(rawFrame.UndecodedRefData.Buffer, rawFrame.UndecodedRefData.Offset, _sendBuffer, headerSize, rawFrame.UndecodedRefData.Length);
		// The header announces a fixed 1024-byte buffer, so the whole buffer is written; the bytes
		// after the frame are cleared, not left from earlier frames.
		Array.Clear(_sendBuffer, headerSize + rawFrame.UndecodedRefData.Length, _sendBuffer.Length - headerSize - rawFrame.UndecodedRefData.Length);
		_stream.Write(_sendBuffer, 0, _sendBuffer.Length);
	}
}
