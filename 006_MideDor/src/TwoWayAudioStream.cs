/*
 * Sends outgoing audio to the camera over a raw TCP connection. OpenConnection enables
 * transmission, writes a hand-built HTTP PUT header for the channel's audioData path and checks
 * the reply status. WriteAudioFrame then writes undecoded frame bytes on the same stream, so it
 * needs a successful OpenConnection first. CloseConnection disables transmission and disposes the
 * socket.
 */
using Gardalor.AudioTranslating.Monitoring;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Environment;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

internal class TwoWayAudioStream : TwoWayAudioStreamBase
{
	private readonly IsapiAudioChannelClient _audioChannelClient;
	private TcpClient _tcpClient;
	private Stream _stream;
	public TwoWayAudioStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		_audioChannelClient = new IsapiAudioChannelClient(conParams);
	}
	protected override bool OpenConnection()
	{
		// Passes 80 as the HTTP port for the TCP connection.
		InitializeHttpPort(80);
		_tcpClient = SocketFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
		_tcpClient.Connect(cameraHost, cameraHttpPort);
		_stream = _tcpClient.GetStream();
		// Transmission is switched on before the audio PUT header is sent.
		_audioChannelClient.SetAudioTransmissionEnabled(enabled: true);
		string text = BuildRequestHeader();
		byte[] bytes = Encoding.UTF8.GetBytes(text);
		byte[] array = new byte[100];
		_stream.Write(bytes, 0, bytes.Length);
		// Reads at most 100 bytes of the camera's reply and reports success only for a 2xx status
		// line.
		int read = _stream.Read(array, 0, 100);
		string[] statusLine = Encoding.ASCII.GetString(array, 0, read).Split(' ');
		return statusLine.Length > 1 && statusLine[1].StartsWith("2");
	}
	protected override void CloseConnection()
	{
		_audioChannelClient.SetAudioTransmissionEnabled(enabled: false);
		SocketDisposer.DisposeClient(_tcpClient);
		_tcpClient = null;
	}
	private string BuildRequestHeader()
	{
		string text = "Basic " + AuthHeaderBuilder.EncodeBasicCredentials(credentials.UserName, credentials.Password);
		// Reading ChannelId here may trigger its one-time HTTP lookup. The header ends with a
		// blank line, and the audio bytes that follow come from WriteAudioFrame.
		return $"PUT {_audioChannelClient.AudioChannelsPath}/{_audioChannelClient.ChannelId}/audioData HTTP/1.1\r\nHOST: {cameraHost}\r\nUser-Agent: VELDEDOR-HTTP/1.0\r\nAccept: text/html,application/xhtml+xml,application/xml;q=0.9,*.*;q=0.8\r\nAccept-Language: ZH-cn;zh;q=0.5\r\nAccept-Charset: gb2312,utf8;q=0.7,*;q=0.7\r\nAuthorization: {text}\r\nConnection: keep-alive\r\nContent-Length: 0\r\nContent-Type: application/octet-stream\r\n\r\n";
	}
	protected override void WriteAudioFrame(RawSoundFrame frame)
	{
		// Frame bytes go out unframed, exactly as the frame's buffer slice holds them.
		_stream.Write(frame.UndecodedRefData.Buffer, frame.UndecodedRefData.Offset, frame.UndecodedRefData.Length);
	}
}
