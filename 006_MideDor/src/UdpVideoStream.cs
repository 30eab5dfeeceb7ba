/*
 * Receives a camera's JPEG frames over UDP after starting the stream with an HTTP GET. OpenStream
 * picks a random client and server port pair and asks the camera to play. PlaybackLoop binds the
 * client port, sends a start datagram, splits the incoming data on a fixed marker and checks each
 * packet before its JPEG goes to a VideoStreamDecoder that forwards frames to PushFrame.
 * ClearSources sends the matching stop request with the same ports. SetCameraSettings is a
 * separate static helper that pushes resolution, frame rate and quality through params.cgi
 * requests.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class UdpVideoStream : CameraStreamBase
{
    private VideoStreamDecoder _frameSource;
    private readonly VideoCodec2 _frameBuffer = new PlainVideoCodec();
    /// <summary>
    /// Both ports are -1 until OpenStream picks them. ClearSources uses -1 to tell that no play
    /// request was sent.
    /// </summary>
    private int _clientPort = -1;
    private int _serverPort = -1;

    public UdpVideoStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) { }

    /// <summary>
    /// Relies on OpenStream having set _clientPort, ipAddress and _serverPort first. With the
    /// initial -1, the IPEndPoint constructor throws.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        UdpClient client;
        String localAddress = IPAddress.Any.ToString();
        IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(localAddress), _clientPort);
        client = new UdpClient(localEndPoint);
        try
        {
            // The base timeout is 15000 ms, tripled to 45000 ms when IsNarrow is set. Both socket
            // timeouts are then multiplied by ten, giving 150000 or 450000 ms.
            int timeout = 15000;
            if (IsNarrow)
            {
                timeout *= 3;
            }
            client.Client.ReceiveTimeout = (timeout * 10);
            client.Client.SendTimeout = (timeout * 10);
            // A 10 MiB receive buffer lets datagrams queue while a frame is being processed.
            client.Client.ReceiveBufferSize = 10485760;
            // The same 8-byte marker is passed as both the start and the end border of each
            // packet.
            Byte[] border = new Byte[8]
            {
                72,
                82,
                75,
                111,
                110,
                116,
                117,
                114
            };
            Byte[] jpegEnd = new Byte[2]
            {
                255,
                217
            };
            Byte[] packet, jpeg;
            Int32 packetLength, jpegStart, jpegEndIndex, jpegLength, declaredLength, headerSequence, trailerSequence;
            Byte[] playCommand = new Byte[18]
            {
                85,
                68,
                80,
                86,
                73,
                68,
                69,
                79,
                80,
                76,
                65,
                89,
                209,
                107,
                185,
                151,
                0,
                0
            };
            // The datagram goes out three times, so losing one or two copies, which UDP allows,
            // still lets the camera start sending.
            client.Send(playCommand, playCommand.Length, ipAddress, _serverPort);
            client.Send(playCommand, playCommand.Length, ipAddress, _serverPort);
            client.Send(playCommand, playCommand.Length, ipAddress, _serverPort);
            _frameSource = new VideoStreamDecoder(memoryManager);
            _frameSource.FrameReceived += PushFrame;
            // The decoder is created and subscribed before the first read, so the first valid JPEG
            // already reaches PushFrame.
            BorderedFrameParser parser = new BorderedFrameParser(client, border, border, Basic.Parsing.TransportLevel.Pattern.IncomingBorder.First);
            while (!cancellationToken.IsCancellationRequested)
            {
                // A null packet is treated as a broken stream and ends the loop with
                // SubStreamException.
                packet = parser.ReadFrame();
                if (packet == null)
                {
                    throw new Basic.Device.CameraService.SubStreamException("Парсер возвратил пустой массив.");
                }

                packetLength = packet.Length;
                // A packet has a 12-byte header, and the JPEG must begin at index 12 with the FF
                // D8 start-of-image marker. Twenty-one bytes is the shortest packet for which
                // every trailer index below stays in range.
                if (packetLength < 21 || packet[12] != 255 || packet[13] != 216)
                {
                    continue;
                }

                jpegStart = 12;
                // The FF D9 end-of-image marker is searched at four positions, leaving 16 to 19
                // bytes after it. A packet with none of these is skipped.
                if (packet[packetLength - 17] == 217 && packet[packetLength - 18] == 255)
                {
                    jpegEndIndex = packetLength - 18;
                }
                else if (packet[packetLength - 18] == 217 && packet[packetLength - 19] == 255)
                {
                    jpegEndIndex = packetLength - 19;
                }
                else if (packet[packetLength - 19] == 217 && packet[packetLength - 20] == 255)
                {
                    jpegEndIndex = packetLength - 20;
                }
                else
                {
                    if (packet[packetLength - 20] != 217 || packet[packetLength - 21] != 255)
                    {
                        continue;
                    }
                    jpegEndIndex = packetLength - 21;
                }
                // For example, in a 1000-byte packet with the end marker at 982, jpegLength is 982
                // + 2 - 12 = 972. That value must equal the big-endian length in the last four
                // bytes.
                jpegLength = jpegEndIndex + jpegEnd.Length - jpegStart;
                declaredLength = ((packet[packetLength - 4] << 24) | (packet[packetLength - 3] << 16) | (packet[packetLength - 2] << 8) | packet[packetLength - 1]);
                if (jpegLength <= 0 || jpegLength != declaredLength)
                {
                    continue;
                }

                // The big-endian sequence number in header bytes 8 to 11 must repeat in the four
                // bytes before the length field. A mismatch means the header and trailer belong to
                // different packets.
                headerSequence = ((packet[8] << 24) | (packet[9] << 16) | (packet[10] << 8) | packet[11]);
                trailerSequence = ((packet[packetLength - 8] << 24) | (packet[packetLength - 7] << 16) | (packet[packetLength - 6] << 8) | packet[packetLength - 5]);
                if (headerSequence != trailerSequence)
                {
                    continue;
                }

                jpeg = new Byte[jpegLength];
                Buffer.BlockCopy(packet, jpegStart, jpeg, 0, jpegLength);
                ProcessJpeg(jpeg);
            }
        }
        finally
        {
            client.Close();
        }
    }

    /// <summary>
    /// Empty input is ignored. Otherwise the whole JPEG, with the flag set to true and the shared
    /// _frameBuffer, goes to the decoder.
    /// </summary>
    private void ProcessJpeg(byte[] jpeg)
    {
        if (jpeg == null || jpeg.Length == 0)
        {
            return;
        }
        _frameSource.Submit(jpeg, true, _frameBuffer);
    }

    /// <summary>
    /// The port falls back to 80 when the address has none. The play request names the server and
    /// client ports, plus ch=1 for the main stream and ch=2 otherwise. The response is only checked
    /// for success, so any error raised by GetResponse makes OpenStream fail.
    /// </summary>
    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        // PortRandom is static and shared by every instance, so access is locked. Next excludes
        // its upper bound, so the client port lies in 20000 to 49999 and the server port in 20000
        // to 59999.
        lock (PortRandom)
        {
            _clientPort = PortRandom.Next(20000, 50000);
            _serverPort = PortRandom.Next(20000, 60000);
        }
        auxiliaryText = (("/udpvideo.cgi?sport=" + _serverPort + "&cport=" + _clientPort) + "&cmd=play&" + ((subParams.StreamType == Gardalor.StreamTypes.Main) ? "ch=1" : "ch=2"));
        auxiliaryLabel = String.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);

        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(auxiliaryLabel);
        request.Method = "GET";
        request.UserAgent = ClientInfo.UserAgent;
        if (ClientInfo.IsSupported)
        {
            request.Proxy = null;
        }
        // Basic authorization is added when either the user name or the password is non-empty.
        if (!String.IsNullOrEmpty(credentials.UserName) || !String.IsNullOrEmpty(credentials.Password))
        {
            String authorization = BasicAuthEncoder.EncodeBasic(credentials.UserName, credentials.Password);
            request.Headers.Add(HttpRequestHeader.Authorization, String.Format("Basic {0}", authorization));
        }
        Logger.Log(("Установка HTTP-соединения с хостом. GET-запрос: " + auxiliaryLabel));

        HttpWebResponse response = (HttpWebResponse)request.GetResponse();
        response.Close();
        return true;
    }

    /// <summary>
    /// Sends the stop command only when OpenStream has chosen ports. It reuses the same port pair
    /// and channel, so the camera can match the stop to the play request.
    /// </summary>
    protected override void ClearSources()
    {
        if (_serverPort != -1)
        {
            auxiliaryText = (("/udpvideo.cgi?sport=" + _serverPort + "&cport=" + _clientPort) + "&cmd=stop&" + ((subParams.StreamType == Gardalor.StreamTypes.Main) ? "ch=1" : "ch=2"));
            auxiliaryLabel = String.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(auxiliaryLabel);
            request.Method = "GET";
            request.UserAgent = ClientInfo.UserAgent;
            if (ClientInfo.IsSupported)
            {
                request.Proxy = null;
            }
            if (!String.IsNullOrEmpty(credentials.UserName) || !String.IsNullOrEmpty(credentials.Password))
            {
                String authorization = BasicAuthEncoder.EncodeBasic(credentials.UserName, credentials.Password);
                request.Headers.Add(HttpRequestHeader.Authorization, String.Format("Basic {0}", authorization));
            }
            Logger.Log(("Установка HTTP-соединения с хостом. GET-запрос: " + auxiliaryLabel));

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            response.Close();
        }
    }

    protected String GetChannel1Parameters()
    {
        return "ch=1";
    }

    protected String GetChannel2Parameters()
    {
        return "ch=2";
    }

    /// <example>
    /// http://IP-адрес:Порт/params.cgi?resolution1=X (Основной поток)
    /// http://IP-адрес:Порт/params.cgi?resolution2=X (Вторичный поток)
    ///
    /// Значения параметра resolution1 и resolution2
    /// 0 – 2592x1920
    /// 1 – 2048x1536
    /// 2 – 1600x1200
    /// 3 – 1920x1080
    /// 4 – 1280x1024
    /// 5 – 1024x768
    /// 6 – 800x600
    /// 7 – 740x560
    /// 8 – 640x480
    /// 9 – 320x240
    /// </example>
    /// <example>
    /// http://IP-адрес:Порт/params.cgi?fps=Х (Основной поток)
    ///
    /// дробное число, которое может принимать значение 24.0 – 30.0 для PAL и 20.0 – 25.0 для NTSC.
    /// Формат записи числA: для десяти и выше [дд.д](например: 24.0) и для значений меньше 10 [д.д](например: 6.0).
    /// </example>
    /// <example>
    /// http://IP-адрес:Порт/params.cgi?quality1=Х (Основной поток)
    /// http://IP-адрес:Порт/params.cgi?quality2=Х (Вторичный поток)
    ///
    /// целое число 10 – 90, где 10 – минимальное качество, 90 – максимальное качество
    /// </example>
    public static void SetCameraSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
    {
        NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);
        String host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        Int32 port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        String response = null, request = null, channel = null;
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            channel = "1";
        }
        else
        {
            channel = "2";
        }
        if (!subParams.IsUsingCamResolutionSetting)
        {
            // The resolution code string carries a three-character prefix before the width, which
            // runs up to the first "x". That width is parsed from it.
            Int32 separatorIndex = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).IndexOf("x");
            Int32 width = Int32.Parse(ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3, separatorIndex - 3));

            Int32 resolutionCode = 0;
            // Codes follow the camera's table rather than width order. For example, width 1600
            // gives 2 and 1920 gives 3. A width above 2592 keeps the initial 0.
            if (width <= 320)
            {
                resolutionCode = 9;
            }
            else if (width > 320 && width <= 640)
            {
                resolutionCode = 8;
            }
            else if (width > 640 && width <= 740)
            {
                resolutionCode = 7;
            }
            else if (width > 740 && width <= 800)
            {
                resolutionCode = 6;
            }
            else if (width > 800 && width <= 1024)
            {
                resolutionCode = 5;
            }
            else if (width > 1024 && width <= 1280)
            {
                resolutionCode = 4;
            }
            else if (width > 1280 && width <= 1600)
            {
                resolutionCode = 2;
            }
            else if (width > 1600 && width <= 1920)
            {
                resolutionCode = 3;
            }
            else if (width > 1920 && width <= 2048)
            {
                resolutionCode = 1;
            }
            else if (width > 2048 && width <= 2592)
            {
                resolutionCode = 0;
            }
            request = String.Format("http://{0}/params.cgi?resolution{1}={2}", conParams.Address, channel, resolutionCode);
            response = HttpDeviceHelper.GetTextWithOptions(credentials, request);
            Logger.Log(("Смена разрешения." + Environment.NewLine + "Запрос: " + request + Environment.NewLine + "Ответ: " + Environment.NewLine + response));
        }

        if (!subParams.IsUsingCamFrameRateSetting)
        {
            // The frame rate is sent as LiveFrameRate formats it, with no channel number.
            request = String.Format("http://{0}/params.cgi?fps={1}", conParams.Address, subParams.LiveFrameRate);
            response = HttpDeviceHelper.GetTextWithOptions(credentials, request);
            Logger.Log(("Смена фпс." + Environment.NewLine + "Запрос: " + request + Environment.NewLine + "Ответ: " + Environment.NewLine + response));
        }

        if (!subParams.IsUsingCamCompressionSetting)
        {
            // Integer division rounds the quality down to a multiple of ten. For example,
            // compression level 3 gives 90 - 21 = 69, then 6, then 60, and level 0 gives 90.
            Int32 quality = ((90 - (7 * subParams.CompressionLevel)) / 10) * 10;
            request = String.Format("http://{0}/params.cgi?quality{1}={2}", conParams.Address, channel, quality);
            response = HttpDeviceHelper.GetTextWithOptions(credentials, request);
            Logger.Log(("Смена компрессии." + Environment.NewLine + "Запрос: " + request + Environment.NewLine + "Ответ: " + Environment.NewLine + response));
        }
    }

    /// <summary>
    /// Seeded once from the tick count and shared by all instances, so streams opened at the same
    /// time still draw different ports.
    /// </summary>
    private static Random PortRandom = new Random(Environment.TickCount);
}
