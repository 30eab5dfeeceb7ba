/*
 * Receives a camera's JPEG video over UDP after asking for it over HTTP. StartStream picks random
 * UDP ports, stores them in _r2 (local, sent as cport) and _s1 (camera, sent as sport), and sends
 * a play GET. RunStreamLoop must run after that, because it binds to _r2 and sends start packets
 * to _s1 on the camera host. Each packet from the parser is kept only if it passes several checks:
 * JPEG start and end markers, a declared length and a repeated command word. The JPEG inside goes
 * to a FrameDispatcher2, whose FrameReady event feeds the base ProcessFrame. StopStream sends the
 * matching stop request, and the static SetCameraSettings pushes resolution, frame rate and
 * quality through params.cgi.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using Basic.Utils.Network;
using MideDor.DevCon.IRZ.Video;

public class UdpVideoProvider : BaseStreamProvider
{
    /// <summary>
    /// Created in RunStreamLoop before the first packet is parsed, and OnReceiveAndDecodeFrame
    /// relies on that.
    /// </summary>
    private FrameDispatcher2 _rotationProcessor;
    private readonly CameraConfig _cameraConfig = new DefaultCameraConfig();
    /// <summary>
    /// Both ports stay -1 until StartStream sets them, and StopStream uses -1 to skip the stop
    /// request.
    /// </summary>
    private int _r2 = -1;
    private int _s1 = -1;

    public UdpVideoProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override void RunStreamLoop()
    {
        System.Net.Sockets.UdpClient udpclient;
        var ipAddr = IPAddress.Any.ToString();
        // Listens on all local interfaces at _r2, the cport value announced in the play request.
        var ipep = new IPEndPoint(IPAddress.Parse(ipAddr), _r2);
        udpclient = new UdpClient(ipep);
        try
        {
            // The timeout is 15000, or 45000 when IsUseUtpServer is true. The socket timeouts are
            // ten times that, so 150000 or 450000 ms.
            int timeOut = 15000;
            if (IsUseUtpServer())
                timeOut *= 3;

            udpclient.Client.ReceiveTimeout = timeOut * 10;
            udpclient.Client.SendTimeout = timeOut * 10;
            // 10 MB receive buffer.
            udpclient.Client.ReceiveBufferSize = 1024 * 1024 * 10;

            var hRKontur = new byte[] { 72, 82, 75, 111, 110, 116, 117, 114 };
            var hKonturFR = new byte[] { 75, 111, 110, 116, 117, 114, 70, 82 };
            var hStartJpeg = new byte[] { 0xFF, 0xd8 };
            var hEndJpeg = new byte[] { 0xFF, 0xD9 };

            var udpData = new byte[] { 0x55, 0x44, 0x50, 0x56, 0x49, 0x44, 0x45, 0x4F, 0x50, 0x4C, 0x41, 0x59, 0xD1, 0x6B, 0xB9, 0x97, 0, 0 };
            // The same start packet goes out three times over UDP, which does not confirm
            // delivery.
            UdpSender.Send(udpclient, udpData, udpData.Length, cameraHost, _s1);
            UdpSender.Send(udpclient, udpData, udpData.Length, cameraHost, _s1);
            UdpSender.Send(udpclient, udpData, udpData.Length, cameraHost, _s1);

            // A new dispatcher is built on each run of the loop and wired to the base
            // ProcessFrame, so frames decoded from the JPEG reach the base class.
            _rotationProcessor = new FrameDispatcher2(MemoryManager);
            _rotationProcessor.FrameReady += base.ProcessFrame;

            // The same marker array is given as both delimiters, and the parser reads straight
            // from udpclient.
            var parser = new MjpegStreamParser(udpclient, hRKontur, hRKontur, IncomingBorder.First);

            while (true)
            {
                var headResult = parser.Parse();
                // A null result ends the loop with SubStreamException, and the finally block still
                // closes the socket.
                if (headResult == null)
                    throw new SubStreamException("Парсер возвратил пустой массив.");

                // As the checks read it, each packet has these parts: a command word at bytes 8 to
                // 11, the JPEG starting at index 12, a copy of the command word at length-8 to
                // length-5, and the frame length in the last four bytes.
                var trueLength = headResult.Length;
                // At least 21 bytes are needed so that index trueLength - 21, the farthest probe
                // of the end-marker search, stays in range.
                if (trueLength < 21) //пакет слишком короткий - skip
                    continue;
                if (headResult[12] != 0xFF) //не начало кадра - skip
                    continue;
                if (headResult[13] != 0xd8) //не начало кадра - skip
                    continue;

                // Offset of the JPEG start marker, which is also where the copied frame begins.
                int shift = 12;
                int endPoint;
                // The FF D9 end marker is looked for at four places, with its D9 byte 17 to 20
                // bytes before the packet end. endPoint is the index of FF. Example: for a length
                // of 1000 with FF at 982 and D9 at 983, the first test matches and endPoint is
                // 982.
                if (headResult[trueLength - 17] == 0xD9 && headResult[trueLength - 18] == 0xFF)
                    endPoint = trueLength - 18;
                else if (headResult[trueLength - 18] == 0xD9 && headResult[trueLength - 19] == 0xFF)
                    endPoint = trueLength - 19;
                else if (headResult[trueLength - 19] == 0xD9 && headResult[trueLength - 20] == 0xFF)
                    endPoint = trueLength - 20;
                else if (headResult[trueLength - 20] == 0xD9 && headResult[trueLength - 21] == 0xFF)
                    endPoint = trueLength - 21;
                else // конец кадра не найден - skip
                    continue;

                // Counts from FF D8 through D9, both included. Example: endPoint 982 gives 982 + 2
                // - 12 = 970 bytes.
                var lastFrameLength = endPoint + hEndJpeg.Length - shift;
                // Big-endian 32-bit length taken from the last four bytes. The packet is dropped
                // unless this equals lastFrameLength.
                var packageLengthFromHeader = headResult[trueLength - 4] << 24 | headResult[trueLength - 3] << 16 | headResult[trueLength - 2] << 8 | headResult[trueLength - 1];

                if (lastFrameLength <= 0 || lastFrameLength != packageLengthFromHeader) //длина кадра, не совпала с заявленной в хедере
                    continue;

                // The big-endian word at bytes 8 to 11 must equal the one at trueLength - 8 to
                // trueLength - 5, or the packet is skipped.
                var postHeaderCmd1 = headResult[8] << 24 | headResult[9] << 16 | headResult[10] << 8 | headResult[11];
                var postHeaderCmd2 = headResult[trueLength - 8] << 24 | headResult[trueLength - 7] << 16 | headResult[trueLength - 6] << 8 | headResult[trueLength - 5];
                if (postHeaderCmd1 != postHeaderCmd2) //команды в шапке, не совпали
                    continue;

                // Only the JPEG bytes are copied out, so headResult itself is not handed on.
                var bData = new byte[lastFrameLength];
                Buffer.BlockCopy(headResult, shift, bData, 0, lastFrameLength);

                OnReceiveAndDecodeFrame(bData);
            }
        }
        finally
        {
            udpclient.Close();
        }
    }

    /// <summary>
    /// Null or empty data is ignored. Otherwise the JPEG goes to the dispatcher with the default
    /// camera config.
    /// </summary>
    private void OnReceiveAndDecodeFrame(byte[] frameUndecodedData)
    {
        if (frameUndecodedData == null || frameUndecodedData.Length == 0)
            return;

        _rotationProcessor.ProcessJpeg(frameUndecodedData, true, _cameraConfig);
    }

    /// <summary>
    /// Reads the host and HTTP port (default 80) from conParams.Address, picks both UDP ports and
    /// sends the play request. The response is only closed and never read, but GetResponse throws a
    /// WebException on an error status, so this returns true only when the request succeeded.
    /// </summary>
    protected override bool StartStream()
    {
        cameraHost = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);

        cameraHttpPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // Rand is static and shared by every instance, and System.Random is not thread-safe, hence
        // the lock.
        lock (Rand)
        {
            // Upper bounds are exclusive: _r2 is in 20000 to 49999 and _s1 in 20000 to 59999.
            _r2 = Rand.Next(20000, 50000);
            _s1 = Rand.Next(20000, 60000);
        }

        // ch=1 selects the main stream and ch=2 any other stream type.
        queryString = "/udpvideo.cgi?sport=" + _s1 + "&cport=" + _r2 + "&cmd=play&" +
                      (subParams.StreamType == StreamTypes.Main ? "ch=1" : "ch=2");

        requestUrl = String.Format("http://{0}:{1}{2}", cameraHost, cameraHttpPort, queryString);

        var schema = (HttpWebRequest)WebRequest.Create(requestUrl);
        schema.Method = "GET";
        schema.UserAgent = ClientInfo.UserAgent;
        // When ClientInfo.GetProxy() returns true, the request goes out with no proxy.
        if (ClientInfo.GetProxy())
            schema.Proxy = null;

        // A Basic authorization header is added if either the user name or the password is
        // non-empty.
        if (!String.IsNullOrEmpty(Credentials.UserName) || !String.IsNullOrEmpty(Credentials.Password))
        {
            string base64 = AuthHeaderBuilder.ConvertStringToBase64(Credentials.UserName, Credentials.Password);
            schema.Headers.Add(HttpRequestHeader.Authorization, String.Format("Basic {0}", base64));
        }
        Logger.LogStringMsg("Установка HTTP-соединения с хостом. GET-запрос: " + requestUrl);
        var cameraAuthorization = (HttpWebResponse)schema.GetResponse();
        cameraAuthorization.Close();

        return true;
    }

    /// <summary>
    /// Runs only after StartStream has set the ports, and repeats the play query with cmd=stop so
    /// the camera gets the same sport and cport.
    /// </summary>
    protected override void StopStream()
    {
        if (_s1 != -1)
        {
            queryString = "/udpvideo.cgi?sport=" + _s1 + "&cport=" + _r2 + "&cmd=stop&" +
                          (subParams.StreamType == StreamTypes.Main ? "ch=1" : "ch=2");
            requestUrl = String.Format("http://{0}:{1}{2}", cameraHost, cameraHttpPort, queryString);

            var schema = (HttpWebRequest)WebRequest.Create(requestUrl);
            schema.Method = "GET";
            schema.UserAgent = ClientInfo.UserAgent;
            if (ClientInfo.GetProxy())
                schema.Proxy = null;

            if (!String.IsNullOrEmpty(Credentials.UserName) || !String.IsNullOrEmpty(Credentials.Password))
            {
                string base64 = AuthHeaderBuilder.ConvertStringToBase64(Credentials.UserName, Credentials.Password);
                schema.Headers.Add(HttpRequestHeader.Authorization, String.Format("Basic {0}", base64));
            }
            Logger.LogStringMsg("Установка HTTP-соединения с хостом. GET-запрос: " + requestUrl);
            var cameraAuthorization = (HttpWebResponse)schema.GetResponse();
            cameraAuthorization.Close();
        }
    }

    #region Speccific methods

    protected override string GetChannel1Query()
    {
        return "ch=1";
    }
    protected override string GetChannel2Query()
    {
        return "ch=2";
    }

    /// <summary>
    /// Static, and uses conParams.Login and Password rather than the instance's Credentials. Each
    /// of the three settings is sent only when the sub-stream is not set to use the camera's own
    /// value. streamConfName is 1 for the main stream and 2 otherwise.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var cred = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
        string udpIp = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        string sResult = null;
        string requestUrl = null;
        string streamConfName = null;

        if (subParams.StreamType == StreamTypes.Main)
        {
            streamConfName = "1";
        }
        else
        {
            streamConfName = "2";
        }

        //Resolution
        if (!subParams.IsUsingCamResolutionSetting)
        {
            // Expects the formatted text to hold the width from index 3 up to the first "x".
            string stringResolution = ResolutionFormatter.Format(subParams.VideoResolution);
            int posStart = stringResolution.IndexOf("x");
            int curentResolation = int.Parse(ResolutionFormatter.Format(subParams.VideoResolution).Substring(3, posStart - 3));

            // Wider resolutions get lower indices, for example 1280 maps to 4 and 1920 to 3. A
            // width above 2592 keeps index 0.
            int resIndex = 0;
            if (curentResolation <= 320)
            {
                resIndex = 9;
            }
            else if (curentResolation > 320 && curentResolation <= 640)
            {
                resIndex = 8;
            }
            else if (curentResolation > 640 && curentResolation <= 740)
            {
                resIndex = 7;
            }
            else if (curentResolation > 740 && curentResolation <= 800)
            {
                resIndex = 6;
            }
            else if (curentResolation > 800 && curentResolation <= 1024)
            {
                resIndex = 5;
            }
            else if (curentResolation > 1024 && curentResolation <= 1280)
            {
                resIndex = 4;
            }
            else if (curentResolation > 1280 && curentResolation <= 1920)
            {
                resIndex = 3;
            }
            else if (curentResolation > 1920 && curentResolation <= 1600)
            {
                resIndex = 2;
            }
            else if (curentResolation > 1600 && curentResolation <= 2048)
            {
                resIndex = 1;
            }
            else if (curentResolation > 2048 && curentResolation <= 2592)
            {
                resIndex = 0;
            }

            // Uses the full conParams.Address, port included, unlike the host-only value used for
            // streaming.
            requestUrl = $"http://{conParams.Address}/params.cgi?resolution{streamConfName}={resIndex}";
            sResult = CameraHttpClient.SendCameraSettingsMod(cred, requestUrl);

            Logger.LogStringMsg("Смена разрешения." + Environment.NewLine +
                                "Запрос: " + requestUrl + Environment.NewLine +
                                "Ответ: " + Environment.NewLine + sResult);
        }


        //FrameRate
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            // The frame rate carries no stream number and so applies to the camera as a whole.
            requestUrl = $"http://{conParams.Address}/params.cgi?fps={subParams.LiveFrameRate}";
            sResult = CameraHttpClient.SendCameraSettingsMod(cred, requestUrl);
            Logger.LogStringMsg("Смена фпс." + Environment.NewLine +
                                "Запрос: " + requestUrl + Environment.NewLine +
                                "Ответ: " + Environment.NewLine + sResult);
        }

        //Compression
        if (!subParams.IsUsingCamCompressionSetting)
        {
            // Quality falls by 7 per compression level from 90, and integer division rounds it
            // down to a multiple of 10. Example: level 3 gives 69, which becomes 60, and level 0
            // gives 90.
            int quality = 90 - 7 * subParams.CompressionLevel;
            int qualityScaller = ((quality / 10) * 10);

            requestUrl = $"http://{conParams.Address}/params.cgi?quality{streamConfName}={qualityScaller}";
            sResult = CameraHttpClient.SendCameraSettingsMod(cred, requestUrl);
            Logger.LogStringMsg("Смена компрессии." + Environment.NewLine +
                                "Запрос: " + requestUrl + Environment.NewLine +
                                "Ответ: " + Environment.NewLine + sResult);
        }
    }
    #endregion

    /// <summary>
    /// Seeded from the tick count, and shared by all instances under the lock in StartStream.
    /// </summary>
    private static Random Rand = new Random(Environment.TickCount);
}
