/*
 * Connects to a camera over HTTP on port 80 and reads its mixed audio and video stream. OpenStream
 * posts a login form with a generated cookie and the encoded credentials, starts viewing with that
 * cookie, turns audio on if needed, then opens a raw TCP connection and writes a video POST by
 * hand. PlaybackLoop reads HTTP chunks, and DispatchChunk routes them by content type. Video goes
 * through PayloadAssembler, which uses CellPacketHeader to cut out frames for VideoStreamDecoder;
 * audio has its fixed header skipped before AudioFrameDispatcher. Failed login, start and audio
 * requests are only logged, and only the TCP steps can make opening fail.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

public class MacroscopStreamClient : CameraStreamBase
{
    private const string UserAgent = "Macroscop";
    
    private Stream stream;
    private TcpClient tcpClient;
    private VideoStreamDecoder videoSource;
    private AudioFrameDispatcher soundSource;
    private PayloadAssembler payloadAssembler;

    private readonly VideoCodec2 cameraSettings = new RawVideoCodec();
    private readonly CodecBase audioCodec = new GenericAudioFormat();

    // класс отделяет байты-видеокадра от заголовка данных переданных камерой
    private readonly CellPacketHeader packetHeader = new CellPacketHeader();

    public MacroscopStreamClient(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Выполняем действия по запуску потока.
    /// </summary>
    /// <returns></returns>
    protected override bool OpenStream(CancellationToken b)
    {
        SetServerAndPort(80);

        // Вход в камеру
        string login = String.Format("http://{0}:{1}{2}", ipAddress, port, "/goform/formLogin");
        // This one cookie has to go with the login and becomes startData, which the start, audio
        // and video requests all reuse.
        string cookie = AuthHelper.GenerateCookieValue();
        string crypted = AuthHelper.EncodeCredentials(credentials.UserName, credentials.Password);
        string postData = String.Format("f_CookieValue={0}&f_LOGIN={1}", cookie, crypted);
        string s = HttpDeviceHelper.PostFormText(credentials, login, postData, System.Text.Encoding.UTF8, false);
        // A null reply is only logged, and opening goes on to the next request.
        if (s == null)
        {
            ErrorLogger.LogError("{EE883FDC-25E4-4F4B-A376-964F2F1C79EA}");
        }

        string startUrl = String.Format("http://{0}:{1}{2}", ipAddress, port, "/goform/wv_start");
        string startData = String.Format("cookie={0}", cookie);
        s = HttpDeviceHelper.PostFormText(credentials, startUrl, startData, System.Text.Encoding.UTF8, false);
        if (s == null)
        {
            ErrorLogger.LogError("{CD0824EC-24E8-41B1-BD81-370F22F3FF68}");
        }

        // Выполним необходимые действия, если требуется звук
        if (conParams.IsSoundOn)
        {
            string sndUrl = String.Format("http://{0}:{1}{2}", ipAddress, port,
                                    "/goform/wv_set_audio");
            // The audio body is the start body with a flag added, for example
            // cookie=123&audio_on_off=1.
            string sndData = String.Format("{0}&audio_on_off=1", startData);
            s = HttpDeviceHelper.PostFormText(credentials, sndUrl, sndData, System.Text.Encoding.UTF8, false);
            if (s == null)
            {
                ErrorLogger.LogError("{BBBCB9C6-9BFD-4F42-BA23-3D3F9230E3B0}");
            }
        }

        // Создадим сессию для видеопотока
        if (!OpenVideoSession())
        {
            return false;
        }

        // Запросим видеопоток
        if (!RequestVideoStream(startData))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Открывает TCP сессию для получения видеопотока
    /// </summary>
    /// <returns></returns>
    private bool OpenVideoSession()
    {
        try
        {
            // Any exception while creating the client, connecting or getting the stream is logged
            // and turned into false, so OpenStream returns false and does not throw.
            tcpClient = SocketFactory.CreateClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
            tcpClient.Connect(ipAddress, port);
            stream = tcpClient.GetStream();
            return true;
        }
        catch (Exception e)
        {
            ErrorLogger.LogError(e, "{7FB0E391-F768-41AE-AE6F-5BA8BB7CFBE7}");
            return false;
        }
    }

    /// <summary>
    /// Используем TCP сессию. Запрашиваем видеопоток.
    /// </summary>
    /// <param name="startPostData"></param>
    /// <returns></returns>
    private bool RequestVideoStream(string startPostData)
    {
        try
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(startPostData);
            // The request is written by hand so that it goes over the TCP connection that
            // OpenVideoSession opened. Content-Length is the UTF-8 byte count of the body:
            // "cookie=" plus the 15-digit cookie gives 22.
            string postHeader = String.Format("POST /goform/wv_get_video HTTP/1.1\r\n"
                            + "Accept: */*\r\n"
                            + "User-Agent: {0}\r\n"
                            + "Content-Type: application/x-www-form-urlencoded\r\n"
                            + "Content-Length: {1}\r\n"
                            + "Connection: Keep-Alive\r\n\r\n",
                            UserAgent,
                            bytes.Length);
            byte[] headerBuf = System.Text.Encoding.UTF8.GetBytes(postHeader);
            // The header goes first and the body after it, and no response is read here.
            stream.Write(headerBuf, 0, headerBuf.Length);
            stream.Write(bytes, 0, bytes.Length);
            return true;
        }
        catch (Exception e)
        {
            ErrorLogger.LogError(e, "{10A525EB-254E-41ED-AA1D-333B787E6A2B}");
            return false;
        }
    }

    /// <summary>
    /// Освобождение TCP соединения
    /// </summary>
    protected override void ClearSources()
    {
        // Setting the client to null after closing it lets ClearSources run more than once without
        // error.
        if (tcpClient != null)
        {
            tcpClient.Close();
            tcpClient = null;
        }
    }
    
    /// <summary>
    /// Подготавливаем буферы и подключаем читаемые из потока данные к обработчикам кадров
    /// </summary>
    /// <param name="b"></param>
    protected override void PlaybackLoop(CancellationToken b)
    {
        // These two fixed MPEG-4 start-code sequences go to the decoder before any camera data.
        // The decoder is created and subscribed first, so the frames they produce reach PushFrame.
        var mpeg4ConfigHeader = new byte[] { 0x00, 0x00, 0x01, 0xB0, 0x01 };
        var mpeg4StartHeader = new byte[] { 0x00, 0x00, 0x01, 0xB5, 0x09 };

        videoSource = new VideoStreamDecoder(memoryManager);
        videoSource.FrameReceived += PushFrame;
        videoSource.Submit(mpeg4ConfigHeader, true, cameraSettings);
        videoSource.Submit(mpeg4StartHeader, true, cameraSettings);

        soundSource = new AudioFrameDispatcher(memoryManager);
        soundSource.FrameReceived += PushSecondaryFrame;

        // The assembler splits video chunks into frames and calls HandlePayloadChunk once for each
        // complete frame.
        payloadAssembler = new PayloadAssembler(packetHeader, HandlePayloadChunk);

        var r = new LegacyHttpParser(frameSource.InputStream);
        // Each pass reads one chunk and dispatches it with the parser's current content type. The
        // loop stops on cancellation or once isRunning is true.
        while (!b.IsCancellationRequested && !isRunning)
        {
            ByteDataChunk dc = r.ReadChunk(b);
            DispatchChunk(dc, r.ContentType);
        }
    }

    protected override ParserParameters CreateRtpParser()
    {
        return new ParserConfigurationStore(stream, null, null);
    }

    protected void DispatchChunk(ByteDataChunk b, string c)
    {
        // The content type is matched by substring and octet-stream is tested first, so chunks of
        // any other type are dropped silently.
        if (c.Contains("octet-stream"))
        {
            // видео покет
            payloadAssembler.Push(b);
            return;
        }

        if (c.Contains("audio"))
        {
            // аудио пакет
            HandleAudioChunk(b);
            return;
        }
    }

    private void HandleAudioChunk(ByteDataChunk b)
    {
        // Audio chunks begin with a fixed 0x20-byte header. For example, a 100-byte chunk gives 68
        // bytes of audio starting at BeginOffset + 32, and a chunk of 32 bytes or fewer is logged
        // and dropped.
        int dataLength = b.Length - CellPacketHeader.AudioHeaderLength;
        if (dataLength <= 0)
        {
            ErrorLogger.LogError("{96729194-DAE3-41D7-BA83-C300AECDFE8C}");
            return;
        }
        soundSource.PushPayload(b.Buffer, b.BeginOffset + CellPacketHeader.AudioHeaderLength, dataLength, audioCodec);
    }

    /// <summary>
    /// Передаёт выделенный видеокадр источнику кадров.
    /// </summary>
    protected virtual void HandlePayloadChunk(ByteDataChunk b)
    {
        // Gets frames that PayloadAssembler has already stripped of their Cell header and submits
        // them with the same codec settings as the start codes.
        videoSource.Submit(b, true, cameraSettings);
    }
}
