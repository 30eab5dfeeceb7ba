/*
 * MJPEG source over a raw TCP connection. OpenStream connects to host and port and sends one
 * request. PlaybackLoop then reads frames from the same Stream until cancelled, and ProcessFrame
 * wraps and pushes them. Subclasses set host and port before calling OpenStream, and ClearSources
 * closes the client.
 */
using Gardalor.Frames.Video;
using Basic.Device.CameraService;
using Basic.Frames;
using Basic.Utils.Network;
using MideDor.DevCon.Aviosys.Basic.Parser;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
#pragma warning disable CS0108 // Member hides inherited member; missing new keyword

public abstract class HttpCameraStreamBase2 : FrameProviderBase3
{
    protected System.Net.Sockets.TcpClient Client;
    protected System.IO.Stream Stream;
    protected int Reserved;

    public HttpCameraStreamBase2(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0L;

        // Closes any client left from an earlier open before a new one replaces it.
        if (Client != null)
        {
            Client.Close();
            Client = null;
        }

        Client = SocketFactory.CreateClient(conParams.IsNarrow, conParams.IsIpv6Enabled);

        Client.Connect(host, port);
        Stream = Client.GetStream();

        // отправляем команду
        string request = $"GET /cgi-bin/Stream?" +
            $"Video Authorization: Basic {AuthenticationHelper.ComputeBasicAuthToken(Credentials2.UserName, Credentials2.Password)}" +
            "?webcamPWD=UserCookie00000" +
            "\r\n\r\n";
        // The request is written once as ASCII and nothing is read back here, so whatever the
        // server sends first is left for the reader in PlaybackLoop.
        byte[] bytes = Encoding.ASCII.GetBytes(request);
        Stream.Write(bytes, 0, bytes.Length);
        return true;
    }

    protected override void ClearSources()
    {
        if (Client != null)
        {
            Client.Close();
            Client = null;
        }
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        byte[] beginStream = new byte[] { 0xFF, 0xD8 };

        // The same two-byte array is passed as both borders of the reader.
        BorderFrameReader4 parser = new BorderFrameReader4(Stream, beginStream, beginStream, IncomingBorder.First);

        while (!token.IsCancellationRequested)
        {
            byte[] data = parser.ReadFrame();

            // A null or empty read throws, which ends the loop and the stream.
            if (data == null || data.Length == 0)
            {
                throw new SubStreamException("Aviosys9060_Mjpeg_SubStream. Парсер возвратил пустой массив.");
            }

            ProcessFrame(data);
        }
    }

    private void ProcessFrame(byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        // Only data starting with 0xFF 0xD8 becomes a frame, and anything else is dropped. The
        // frame is published before its bytes are attached and is then pushed.
        if (data[0] == 0xFF && data[1] == 0xD8)
        {
            RawMJPEGFrame frame = new RawMJPEGFrame();
            PublishRawFrame(frame);

            frame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(data);

            PushFrame(frame);
        }
    }
}
