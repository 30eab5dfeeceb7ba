/*
 * Streams JPEG/MJPEG video from a camera over an HTTP GET on a raw TCP socket, with the frame rate
 * carried in the query. OpenStream tries the numbered request from GetRequestMessage2, and on a
 * reply without "200 OK" closes the client and tries the unnumbered one. The stored network stream
 * feeds a PatternParser3 that splits data on JPEG start and end markers. PlaybackLoop hands each
 * chunk to a VideoStreamDecoder that raises FrameReceived into PushFrame. StopByteDetector is a
 * border reader that ends the current image on a unit beginning with 'f'.
 */
using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Text;

using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

using Basic.Parsing.TransportLevel.Pattern;
using ByteBufferReaderBaseSecondary = H264FrameBuilder;

internal class JpegStream : CameraStreamBase
{
    private VideoStreamDecoder parser;
    protected TcpClient TcpClient;
    protected System.IO.Stream networkStream;
    /// <summary>
    /// One PlainVideoCodec instance is shared by every Submit call in PlaybackLoop.
    /// </summary>
    private readonly VideoCodec2 jpegParser = new PlainVideoCodec();

    public JpegStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    private string GetRequestMessage()
    {
        // When the camera's own frame rate is used, the query fixes framerate=30; otherwise
        // LiveFrameRate is spliced in, so a value of 15 gives "encode=jpeg&framerate=15".
        if (subParams.IsUsingCamFrameRateSetting)
        {
            return string.Format("GET /api/video?encode=jpeg&framerate=30 HTTP/1.1\r\nHost: {0}\r\n\r\n", ipAddress);
        }
        return string.Format("GET /api/video?encode=jpeg&framerate=" + subParams.LiveFrameRate +
            " HTTP/1.1\r\nHost: {0}\r\n\r\n", ipAddress);
    }

    private string GetRequestMessage2()
    {
        // MainStream asks for "jpeg(1)" and every other stream type asks for "jpeg(2)", each with
        // the same frame rate rule as GetRequestMessage.
        if (subParams.StreamType == Gardalor.StreamTypes.MainStream)
        {
            if (subParams.IsUsingCamFrameRateSetting)
            {
                return string.Format("GET /api/video?encode=jpeg(1)&framerate=30 HTTP/1.1\r\nHost: {0}\r\n\r\n", ipAddress);
            }
            else
            {
                return string.Format("GET /api/video?encode=jpeg(1)&framerate=" + subParams.LiveFrameRate +
                    " HTTP/1.1\r\nHost: {0}\r\n\r\n", ipAddress);
            }
        }
        else
        {
            if (subParams.IsUsingCamFrameRateSetting)
            {
                return string.Format("GET /api/video?encode=jpeg(2)&framerate=30 HTTP/1.1\r\nHost: {0}\r\n\r\n", ipAddress);
            }
            else
            {
                return string.Format("GET /api/video?encode=jpeg(2)&framerate=" + subParams.LiveFrameRate +
                    " HTTP/1.1\r\nHost: {0}\r\n\r\n", ipAddress);
            }
        }
    }

    protected override bool OpenStream(CancellationToken ct)
    {
        SetServerAndPort(80);

        if (Request(GetRequestMessage2()))
        {
            return true;
        }

        ClearSources();

        return Request(GetRequestMessage());
    }

    private bool Request(string req)
    {
        this.TcpClient = SocketFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        this.TcpClient.Connect(ipAddress, port);

        this.networkStream = this.TcpClient.GetStream();

        var data = Encoding.UTF8.GetBytes(req);

        networkStream.Write(data, 0, data.Length);

        // The reply is read with TcpExtensions.ReadLine and checked against "200\s*OK"; an empty
        // reply fails the match and is logged with the fixed message instead of the reply.
        var response = TcpExtensions.ReadLine(this.networkStream);

        if (!Regex.IsMatch(response, "200\\s*OK"))
        {
            Logger.Warning("Запрос: " + req);

            if (string.IsNullOrEmpty(response))
            {
                Logger.Warning("Неверный запрос для получения видеопотока");
            }
            else
            {
                Logger.Warning("Ответ на запрос: " + response);
            }

            return false;
        }

        return true;
    }

    protected override void ClearSources()
    {
        if (this.TcpClient != null)
        {
            this.TcpClient.Close();
            this.TcpClient = null;
        }
    }

    protected override void PlaybackLoop(CancellationToken ct)
    {
        this.parser = new VideoStreamDecoder(memoryManager);
        this.parser.FrameReceived += PushFrame;
        var reader = frameAssembler.CreateParser<PatternParser2>(frameSource);
        while (!ct.IsCancellationRequested)
        {
            var dataChunk = reader.ReadChunk(ct);
            // Each chunk is submitted with true and the shared codec until the token is cancelled.
            this.parser.Submit(dataChunk, true, jpegParser);
        }
    }

    protected override ParserParameters CreateRtpParser()
    {
        // The JPEG start and end markers bound each frame, and IncomingBorder.Both is passed for
        // them.
        return new PatternParser3(networkStream, FrameKinds.JpegStartMarker,
            FrameKinds.EndMarker, IncomingBorder.Both);
    }
}

/// <summary>
/// Derives from H264FrameBuilder through the using alias above and adds one check per unit.
/// </summary>
internal class StopByteDetector : ByteBufferReaderBaseSecondary
{
    private readonly Action _imageFinishedDelegate;

    public StopByteDetector(IBytesMemoryManager memoryManager, Action imageFinishedDelegate)
        : base(memoryManager)
    {
        _imageFinishedDelegate = imageFinishedDelegate;
    }

    /// <summary>
    /// Looks only at the byte at startIdx: 'f' invokes the finish delegate and returns false so the
    /// unit is not processed, and any other byte returns true.
    /// </summary>
    protected override bool ShouldProcessNal(byte[] data, int startIdx, int endIdxExcl)
    {
        if (data[startIdx] == 'f')
        {
            _imageFinishedDelegate();
            return false;
        }
        
        return true;
    }
}
