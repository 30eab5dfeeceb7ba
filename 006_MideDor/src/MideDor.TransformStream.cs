/*
 * Streams outgoing sound to a device over a raw TCP socket as the body of one long HTTP POST.
 * InitConnection opens the socket, picks an AudioFrameQueue chunk size to match the output codec,
 * and writes the request headers. After that, SendSoundFrame pushes frames into the queue and
 * HandleStream drains the queue onto the socket. The client, stream and queue are shared fields
 * set only in InitConnection, so it has to run before the other two.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.IO;
using Gardalor.Frames.Sound;
using Gardalor.Extensions;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding.Session;
using System.Web;

internal class PsiaAudioTransmitter : FrameProviderBase9
{
    private Stream stream;
    private AudioFrameQueue sender;
    private TcpClient tcpClient;

    public PsiaAudioTransmitter(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override void SendSoundFrame(RawSoundFrame soundFrame)
    {
        this.sender.AddDataWithHeaders(soundFrame); 
    }

    protected override bool InitConnection()
    {
        this.SetAudioInFramesEstimeDelayMs(80);
        // Port is overwritten with 7878 before connecting, so any other configured port is not
        // used for this socket.
        Port = 7878;
        this.tcpClient = SocketFactory.GetNarrowOrDefaultTcpClient(this.conParams.IsNarrow, this.conParams.IsIpv6Enabled);
        tcpClient.Connect(Host, Port);
        this.stream = this.tcpClient.GetStream();

        OutputSoundCodec codec = OutputCodecFactory.GetOutputCodec(this.conParams);
        // The chunk size follows the codec: 512 for either G.711 variant, and for G.726 it equals
        // bitrate / 125, e.g. 16000 → 128, 24000 → 192, 32000 → 256, 40000 → 320. The second
        // argument is 1000 in every case.
        if (codec is G711AOutputSoundCodec || codec is G711UOutputSoundCodec)
        {
            sender = new AudioFrameQueue(512, 1000);
        }
        else
        {
            var g726codec = (codec as G726OutputSoundCodec);
            if (g726codec == null)
            {
                throw new Exception("Неизвестный кодек для передачи звука");
            }

            if (g726codec.Bitrate == 16000)
            {
                sender = new AudioFrameQueue(128, 1000);
            }
            else if (g726codec.Bitrate == 32000)
            {
                sender = new AudioFrameQueue(256, 1000);
            }
            else if (g726codec.Bitrate == 40000)
            {
                sender = new AudioFrameQueue(320, 1000);
            }
            else if (g726codec.Bitrate == 24000)
            {
                sender = new AudioFrameQueue(192, 1000);
            }
        }

        // Headers are written once, right after connecting and before HandleStream runs, so every
        // audio byte written afterwards is body of this single POST.
        var headers = GetHttpHeaders();
        byte[] bytes = Encoding.UTF8.GetBytes(headers);
        stream.Write(bytes, 0, bytes.Length);

        return true;
    }

    protected override void CloseConnection()
    {
        if (this.tcpClient != null)
        {
            this.tcpClient.Close();
            this.tcpClient = null;
        }
    }

    protected override void HandleStream()
    {
        // CallDelegateOnEveryFrame is invoked once for each chunk taken from the queue, before
        // that chunk is written.
        FramePacer fcounter = new FramePacer(65);

        // This loop has no exit condition of its own; it ends only when a call inside it throws.
        while (true)
        {
            var data = this.sender.GetData();
            if (data != null)
            {
                fcounter.CallDelegateOnEveryFrame();
                this.stream.Write(data, 0, data.Length);
            }
        }
    }

    private string GetHttpHeaders()
    {
        string authHeader = "Basic " + BasicAuthEncoder.ToBasicBase64UTF8(CameraCredentials.UserName, CameraCredentials.Password);
        string http = string.Format(
"POST /cgi-bin/audio/transmit.cgi HTTP/1.1\r\nUser-Agent: Audio client\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\nContent-Type: audio/basic\r\nContent-Length: 9999360\r\nAuthorization: {0}\r\n\r\n",
authHeader);
        return http;
    }
}
