/*
 * Sends sound to a camera over one raw TCP connection. OpenStream connects to the HTTP port and
 * asks CameraHelper which codec the camera expects. It then writes an HTTP POST header naming the
 * matching content type. After that, PlaybackLoop writes buffered chunks to the same stream as the
 * request body. PushSoundFrame fills audioBuffer from the caller's side, so frames queue between
 * the two, and OpenStream must run before PlaybackLoop because it assigns stream.
 */
using System;
using System.Threading;

using Basic;

using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;

internal class AudioUploadProvider2 : CameraStreamBase
{
	/// <summary>
	/// Network stream of tcpClient. OpenStream writes the header to it once and PlaybackLoop writes
	/// every chunk to it; ClearSources resets only tcpClient and leaves this field assigned.
	/// </summary>
	private System.IO.Stream stream;

	private readonly AudioBuffer audioBuffer;

	private System.Net.Sockets.TcpClient tcpClient;

	public AudioUploadProvider2(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		// The two numbers are passed to AudioBuffer unchanged and set how it holds sound frames
		// between PushSoundFrame and PlaybackLoop.
		audioBuffer = new AudioBuffer(400, 1000);
	}

	protected override void PushSoundFrame(RawSoundFrame b)
	{
		audioBuffer.AddSoundFrame(b);
	}

	protected override bool OpenStream(CancellationToken b)
	{
		base.SetServerAndPort(80);
		tcpClient = SocketFactory.CreateClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
		// The address and port come from SetServerAndPort(80) just above, so the upload goes to
		// the camera's HTTP port.
		tcpClient.Connect(ipAddress, port);
		stream = tcpClient.GetStream();
		OutputSoundCodec outputCodec = CameraHelper.GetOutputCodec(conParams);
		// Any codec other than G711U, including the G726 codec picked for a "g721" setting, gets
		// the 32KADPCM header.
		string header = ((outputCodec is G711UOutputSoundCodec) ? BuildG711Header() : BuildG726Header());
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(header);
		stream.Write(bytes, 0, bytes.Length);
		return true;
	}

	protected override void ClearSources()
	{
		if (tcpClient != null)
		{
			tcpClient.Close();
			tcpClient = null;
		}
	}

	protected override void PlaybackLoop(CancellationToken b)
	{
		while(!b.IsCancellationRequested)
		{
			// When NextChunk returns null the write is skipped and the loop polls again at once,
			// until cancellation.
			byte[] chunk = audioBuffer.NextChunk();
			if (chunk != null)
			{
				stream.Write(chunk, 0, chunk.Length);
			}
		}
	}

	private string BuildG726Header()
	{
		string authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);
		return string.Format("POST /audio/toserver.cgi HTTP/1.1\r\nCache-Control: no-cache\r\nContent-Type: audio/32KADPCM\r\nAuthorization: {0}\r\n\r\n", authorization);
	}

	private string BuildG711Header()
	{
		string authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);
		return string.Format("POST /audio/toserver.cgi HTTP/1.1\r\nCache-Control: no-cache\r\nContent-Type: audio/basic\r\nAuthorization: {0}\r\n\r\n", authorization);
	}
}
