/*
 * Streams outgoing sound to a device. OpenStream connects a TCP socket to port 7878, picks a chunk
 * size from the configured output codec and writes a hand-built HTTP POST header. After that,
 * PushSoundFrame feeds frames into the buffer while PlaybackLoop pulls chunks and writes them to
 * the same socket as the request body until cancelled. OpenStream must run first, because it
 * creates the buffer and stream the other methods use, and ClearSources closes the socket.
 */
using Gardalor.Frames.Sound;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal class AudioTransmitStream : CameraStreamBase
{
    private Stream _networkStream;

    private AudioBuffer _audioBuffer;

    private TcpClient _tcpClient;

    public AudioTransmitStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override void PushSoundFrame(RawSoundFrame frame)
    {
        _audioBuffer.AddSoundFrame(frame);
    }

    protected override bool OpenStream(CancellationToken token)
    {
        // Whatever port this sets is replaced straight away by the fixed port 7878 used for audio
        // upload.
        base.SetServerAndPort(80);
        port = 7878;
        _tcpClient = SocketFactory.CreateClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        _tcpClient.Connect(ipAddress, port);
        _networkStream = _tcpClient.GetStream();
        OutputSoundCodec codec = OutputCodecProvider.GetOutputCodec(conParams);
        // G.711 uses 512-byte chunks. For G.726 the chunk size is 8 bytes per 1000 bit/s, so 16000
        // gives 128, 24000 gives 192, 32000 gives 256 and 40000 gives 320.
        if (codec is G711AOutputSoundCodec || codec is G711UOutputSoundCodec)
        {
            _audioBuffer = new AudioBuffer(512, 1000);
        }
        else
        {
            G726OutputSoundCodec g726Codec = codec as G726OutputSoundCodec;
            if (g726Codec == null)
            {
                // Codecs other than G.711 A-law, G.711 µ-law and G.726 abort opening the stream.
                throw new Exception("Неизвестный кодек для передачи звука");
            }
            if (g726Codec.Bitrate == 16000)
            {
                _audioBuffer = new AudioBuffer(128, 1000);
            }
            else if (g726Codec.Bitrate == 32000)
            {
                _audioBuffer = new AudioBuffer(256, 1000);
            }
            else if (g726Codec.Bitrate == 40000)
            {
                _audioBuffer = new AudioBuffer(320, 1000);
            }
            else if (g726Codec.Bitrate == 24000)
            {
                _audioBuffer = new AudioBuffer(192, 1000);
            }
        }
        // The header goes out before any sound, so every later write becomes part of the POST
        // body.
        string header = BuildRequestHeader();
        byte[] headerBytes = Encoding.UTF8.GetBytes(header);
        _networkStream.Write(headerBytes, 0, headerBytes.Length);
        return true;
    }

    protected override void ClearSources()
    {
        if (_tcpClient != null)
        {
            _tcpClient.Close();
            _tcpClient = null;
        }
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        // Pacing is applied only when a chunk is available. A null chunk means nothing is buffered
        // yet, and the loop checks again.
        Throttle pacer = new Throttle(65);
        while (!token.IsCancellationRequested)
        {
            byte[] chunk = _audioBuffer.NextChunk();
            if (chunk != null)
            {
                pacer.WaitIfNeeded();
                _networkStream.Write(chunk, 0, chunk.Length);
            }
        }
    }

    private string BuildRequestHeader()
    {
        string authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);
        // Content-Length is a fixed large number, so the device keeps reading the body for as long
        // as chunks are written after the blank line that ends the header.
        string request = string.Format("POST /cgi-bin/audio/transmit.cgi HTTP/1.1\r\nUser-Agent: Audio client\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\nContent-Type: audio/basic\r\nContent-Length: 9999360\r\nAuthorization: {0}\r\n\r\n", authorization);
        return request;
    }
}
