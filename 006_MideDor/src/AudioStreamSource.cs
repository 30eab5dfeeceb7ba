/*
 * Sends audio to a camera over one HTTP POST connection that stays open. PushSoundFrame only
 * stores incoming frames in a buffer. OpenStream connects over TCP, sends the POST /transmit.cgi
 * request headers with Basic authorization, and keeps the network stream. PlaybackLoop then
 * repeatedly takes the next buffered chunk, puts a fixed header in front of it and writes it to
 * that same stream. OpenStream must run before PlaybackLoop, because the loop writes to the stream
 * that OpenStream sets, and ClearSources closes the TCP client.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.Frames.Sound;

/// <summary>
/// Класс отправки аудио данных на камеру
/// </summary>
internal class AudioStreamSource : CameraStreamBase {
    /// <summary>
    /// Поток данных для отправки на камеру
    /// </summary>
    private Stream transmitStream;

    /// <summary>
    /// Аудио потоки низкого качества для отправки данных на камеру
    /// </summary>
    private readonly AudioBuffer soundBuffer;

    /// <summary>
    /// Holds the connection that transmitStream comes from; ClearSources closes it and sets it to
    /// null, so each OpenStream creates a new client.
    /// </summary>
    private TcpClient tcpClient;


    /// <summary>
    /// A fixed 16-byte header placed in front of every audio chunk that PlaybackLoop writes.
    /// </summary>
    private readonly byte[] audioPacketHeader = new byte[] {
		0x24, 0x00, 0x00, 0xAC, 0x80, 0x80, 0x00, 0x02,
		0x00, 0x00, 0x3F, 0xC0, 0x00, 0x00, 0x00, 0x00
	};


    public AudioStreamSource(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams) {
        // Выделение ячеек для аудиопотоков низкого качества
        soundBuffer = new AudioBuffer(160, 1000);
    }

    /// <summary>
    /// Frames are only buffered here; they are sent later from PlaybackLoop, which reads the same
    /// buffer.
    /// </summary>
    protected override void PushSoundFrame(RawSoundFrame b) {
        soundBuffer.AddSoundFrame(b);
    }

    protected override bool OpenStream(CancellationToken b) {
        base.SetServerAndPort(80);

        tcpClient = SocketFactory.CreateClient(conParams.IsNarrow, conParams.IsIpv6Enabled);

        tcpClient.Connect(ipAddress, port);

        // Both the request headers and every later audio packet are written to this stream.
        transmitStream = tcpClient.GetStream();

        // Отправка запроса на передачу аудио на камеру
        string request = BuildTransmitRequest();
        byte[] data = Encoding.UTF8.GetBytes(request);
        // The headers are sent only once, and after this the connection carries only audio packets
        // as the body of this POST.
        transmitStream.Write(data, 0, data.Length);

        return true;
    }

    protected override void ClearSources() {
        if(tcpClient != null) {
            tcpClient.Close();
            tcpClient = null;
        }
    }

    protected override void PlaybackLoop(CancellationToken b) {
        while(isRunning == false && b.IsCancellationRequested == false) {
            byte[] bytes = ByteArrayJoiner.Concat2(audioPacketHeader,
                                                   soundBuffer.NextChunk());

            if(bytes != null) {
                transmitStream.Write(bytes, 0, bytes.Length);
                // Waiting 200 ms after each written packet sets the pace at which chunks leave the
                // buffer.
                ThreadHelper.SleepSafely(200);
            }
        }
    }


    private string BuildTransmitRequest() {
        // Заполняем авторизацию

        string auth = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName,
                                                              credentials.Password);

        var request =
            "POST /transmit.cgi HTTP/1.1\r\n" +
            "User-Agent: {0}\r\n" +
            "Host: {1}\r\n" +
            "Authorization: {2}\r\n" +
            "Connection: Keep-Alive\r\n" +
            "Pragma: no-cache\r\n" +
            "Content-Type: application/x-audio-tunneled\r\n" +
            "Content-Length: 32767\r\n" +
            "x-Codec: G711U\r\n" +
            "\r\n";

        // The placeholders are filled in order: {0} is the client user agent, {1} is the camera's
        // IP address used as Host, and {2} is "Basic " followed by the token built from the
        // credentials.
        return string.Format(request, ClientInfo.UserAgent, ipAddress, auth);
    }
}
