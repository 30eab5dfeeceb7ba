/*
 * Receives JPEG pictures from a camera over UDP and hands each one to an ArchiveFrameDecoder,
 * whose output goes to _DualProcessor_OnSomeRawFrame. playCamera must run first: it picks two
 * random ports and sends an HTTP play request to /udpvideo.cgi naming them. The receive loop then
 * binds to one port, sends a search datagram to the camera's other port and reads packets until
 * cancelled. A packet is kept only if a JPEG start marker sits at offset 12, an end marker lies in
 * a narrow trailer window, and two trailer fields match. StopStream sends the matching stop
 * request, and the static SetCameraSettings pushes resolution, frame rate and quality through
 * params.cgi.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Basic.Utils.Network;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using MideDor.DevCon.IRZ.Video;

public class UdpJpegStream : FrameProviderBase2
{
    private ArchiveFrameDecoder _decoder;
    /// <summary>
    /// Settings object passed to every Decode call. It is a ChunkForwarder instance held through
    /// its EncoderSettings type.
    /// </summary>
    private readonly EncoderSettings _encoderSettings = new ChunkForwarder();
    /// <summary>
    /// Both ports stay -1 until playCamera picks them. portaudio is the local UDP port bound by the
    /// receive loop and sent as cport. portvid is the camera port sent as sport and targeted by the
    /// search datagram.
    /// </summary>
    private int portaudio = -1;
    private int portvid = -1;

    /// <summary>
    /// Constructor.
    /// </summary>
    public UdpJpegStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    // Data receiving cycle.
    protected override void statServeingFramesUntilCancellationAsync(CancellationToken cancelToken)
    {
        UdpClient receiver;

        string myhost = IPAddress.Any.ToString();
        // Binds on all local interfaces at portaudio, the port the play request named as cport.
        IPEndPoint local = new IPEndPoint(IPAddress.Parse(myhost), portaudio);
        receiver = new UdpClient(local);
        try
        {
            // The base is 15000 ms, tripled to 45000 when NeedsLongTimeout is true. The socket
            // timeouts are ten times that, so 150000 or 450000 ms.
            int timeout = 15000;
            if (NeedsLongTimeout())
            {
                timeout = timeout * 3;
            }

            receiver.Client.ReceiveTimeout = timeout * 10;
            receiver.Client.SendTimeout = timeout * 10;
            receiver.Client.ReceiveBufferSize = 10 * 1024 * 1024;

            byte[] frameBorder = { 0x48, 0x52, 0x4B, 0x6F, 0x6E, 0x74, 0x75, 0x72 };

            byte[] bytes7 = { 0xff, 0xd9 };

            // video
            byte[] DATA_VIDEO_SEARCH = {
                0x55, 0x44, 0x50, 0x56, 0x49, 0x44, 0x45, 0x4F, 0x50, 0x4C, 0x41, 0x59, 0xD1, 0x6B, 0xB9, 0x97, 0x00, 0x00
            };

            // sending data
            UdpSender.Send(receiver, DATA_VIDEO_SEARCH, DATA_VIDEO_SEARCH.Length, deviceHost, portvid);
            // The search datagram is sent three times in a row to deviceHost:portvid through the
            // bound socket, so its source port is portaudio.
            UdpSender.Send(receiver, DATA_VIDEO_SEARCH, DATA_VIDEO_SEARCH.Length, deviceHost, portvid);
            UdpSender.Send(receiver, DATA_VIDEO_SEARCH, DATA_VIDEO_SEARCH.Length, deviceHost, portvid);

            // A new decoder is built for each session, and each decoded frame is raised to
            // _DualProcessor_OnSomeRawFrame.
            _decoder = new ArchiveFrameDecoder(MemoryManager);
            _decoder.FrameDecoded += new Action<RawVideoFrame>(_DualProcessor_OnSomeRawFrame);

            JpegFrameReader vid = new JpegFrameReader(receiver, frameBorder, frameBorder, IncomingBorder.First);

            while (!cancelToken.IsCancellationRequested)
            {
                byte[] data = vid.UDPVideoRequest();
                if (data == null)
                {
                    // A null packet ends the session with SubStreamException, while short or
                    // malformed packets are only skipped.
                    throw new Basic.Device.CameraService.SubStreamException("Parser returned an empty array.");
                }
                int len = data.Length;
                // The trailer search reads back to data[len - 21], so anything shorter is skipped
                // before indexing.
                if (len < 21)
                {
                    continue;
                }
                // The JPEG data must begin with the FF D8 start-of-image marker at offset 12.
                // Bytes 8–11 of the header before it are checked later.
                if (data[12] == 0xff && data[13] == 0xd8) // jpg
                {
                    int start = 12;
                    int size = 0;
                    int end = 0;

                    // The FF D9 end marker is looked for with its 0xFF at len-18, len-19, len-20
                    // or len-21, nearest the end first, and end is that 0xFF index. A packet with
                    // no match there is dropped.
                    if (data[len - 17] == 0xd9 && data[len - 18] == 0xff)
                    {
                        end = len - 18;
                    }
                    else if (data[len - 18] == 0xd9 && data[len - 19] == 0xff)
                    {
                        end = len - 19;
                    }
                    else if (data[len - 19] == 0xd9 && data[len - 20] == 0xff)
                    {
                        end = len - 20;
                    }
                    else if (data[len - 20] == 0xd9 && data[len - 21] == 0xff)
                    {
                        end = len - 21;
                    }
                    else
                    {
                        continue;
                    }

                    // size runs from the start marker through both end-marker bytes. For example,
                    // len = 1000 with the 0xFF at 982 gives end = 982 and size = 982 + 2 - 12 =
                    // 972, covering bytes 12–983.
                    size = end + bytes7.Length - start;
                    // The last four bytes, read big-endian, must equal that size.
                    if (size > 0 && size == ((data[len - 4] << 24) | (data[len - 3] << 16) | (data[len - 2] << 8) | data[len - 1]))
                    {
                        // Header bytes 8–11 must equal trailer bytes len-8 to len-5, both read
                        // big-endian. On any mismatch the packet is silently dropped.
                        if (((data[8] << 24) | (data[9] << 16) | (data[10] << 8) | data[11]) == ((data[len - 8] << 24) | (data[len - 7] << 16) | (data[len - 6] << 8) | data[len - 5]))
                        {
                            byte[] arrayw = new byte[size];
                            System.Buffer.BlockCopy(data, start, arrayw, 0, size);
                            ProcessJpeg(arrayw);
                        }
                    }
                }
            }
        }
        finally
        {
            // The socket is also closed when the loop exits through an exception.
            receiver.Close();
        }
        return;
    }

    private void ProcessJpeg(byte[] jpeg)
    {
        // Empty input is ignored. Otherwise the whole JPEG goes to the decoder together with
        // _encoderSettings.
        if (jpeg == null || jpeg.Length == 0)
        {
            return;
        }
        _decoder.Decode(jpeg, true, _encoderSettings);
    }

    protected override bool playCamera(CancellationToken cancelToken)
    {
        // Host and port come from conParams.Address, with port 80 when none is given. Both are
        // kept for StopStream.
        deviceHost = NetworkAddressHelper.FilterIpOrDnsAddress(conParams.Address, AddressPart.Host, conParams.Address);
        controlPort = Int32.Parse(NetworkAddressHelper.FilterIpOrDnsAddress(conParams.Address, AddressPart.Port, "80"));

        // rnd is one static instance shared by all streams, and Random is not safe for concurrent
        // use, hence the lock. The upper bound of Next is exclusive, so portaudio falls in
        // 20000–49999 and portvid in 20000–59999.
        lock (rnd)
        {
            portaudio = rnd.Next(20000, 50000);
            portvid = rnd.Next(20000, 60000);
        }

        // sport carries portvid and cport carries portaudio. ch=1 selects the primary stream and
        // ch=2 any other, matching MainChannelQuery and SubChannelQuery.
        requestPath = "/udpvideo.cgi?sport=" + portvid.ToString() + "&cport=" + portaudio.ToString() + "&cmd=" + "play" + "&" + (subParams.StreamType == StreamTypes.Primary ? "ch=1" : "ch=2");
        requestUrl = String.Format("http://{0}:{1}{2}", deviceHost, controlPort, requestPath);

        HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(requestUrl);
        httpRequest.Method = "GET";
        httpRequest.UserAgent = QueryStringBuilder.UserAgent;
        if (QueryStringBuilder.UseDefinedProxy())
        {
            httpRequest.Proxy = null;
        }

        // A Basic authorization header is added when either credential is non-empty.
        if (!String.IsNullOrEmpty(CameraCredentials.UserName) || !String.IsNullOrEmpty(CameraCredentials.Password))
        {
            string authInfo = BasicAuthEncoder.Encode(CameraCredentials.UserName, CameraCredentials.Password);
            httpRequest.Headers.Add(HttpRequestHeader.Authorization, String.Format("Basic {0}", authInfo));
        }

        Logger.LogInfo("Installing the HTTP connection with the host." +
            "Get-query: " + requestUrl);
        // GetResponse throws on an error status, which aborts startup. On success the response is
        // closed unread and true is returned.
        HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
        httpResponse.Close();
        return true;
    }

    protected override void StopStream()
    {
        // Skipped when playCamera never chose ports. Otherwise the play request is repeated with
        // cmd=stop and the same ports and channel.
        if (portvid != -1)
        {
            requestPath = "/udpvideo.cgi?sport=" + portvid.ToString() + "&cport=" + portaudio.ToString() + "&cmd=" + "stop" + "&" + (subParams.StreamType == StreamTypes.Primary ? "ch=1" : "ch=2");
            requestUrl = String.Format("http://{0}:{1}{2}", deviceHost, controlPort, requestPath);

            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(requestUrl);
            httpRequest.Method = "GET";
            httpRequest.UserAgent = QueryStringBuilder.UserAgent;
            if (QueryStringBuilder.UseDefinedProxy())
            {
                httpRequest.Proxy = null;
            }

            if (!String.IsNullOrEmpty(CameraCredentials.UserName) || !String.IsNullOrEmpty(CameraCredentials.Password))
            {
                string authInfo = BasicAuthEncoder.Encode(CameraCredentials.UserName, CameraCredentials.Password);
                httpRequest.Headers.Add(HttpRequestHeader.Authorization, String.Format("Basic {0}", authInfo));
            }

            Logger.LogInfo("Installing the HTTP connection with the host." +
                "Get-query: " + requestUrl);
            HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
            httpResponse.Close();
        }
    }


    protected override string MainChannelQuery()
    {
        return "ch=1";
    }

    protected override string SubChannelQuery()
    {
        return "ch=2";
    }

    /// <summary>
    /// Set camera settings.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        // Each enabled setting is a separate params.cgi GET built on conParams.Address as given,
        // sent with conParams.Login and Password, and logged with its reply. A setting that the
        // camera keeps control of is skipped.
        NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);

        string deviceIp = NetworkAddressHelper.FilterIpOrDnsAddress(conParams.Address, AddressPart.Host, conParams.Address);
        int port = Int32.Parse(NetworkAddressHelper.FilterIpOrDnsAddress(conParams.Address, AddressPart.Port, "80"));

        String httpResponse = null;
        String commandSource = null;

        String isp;
        // isp is the channel suffix appended to the resolution and quality parameter names.
        if (subParams.StreamType == StreamTypes.Primary)
        {
            isp = "1";
        }
        else
        {
            isp = "2";
        }

        if (!subParams.IsUsingCamResolutionSetting)
        {
            // change resolution of the video
            int x = ResolutionFormatter.Format(subParams.VideoResolution).IndexOf("x");
            // The width is the text between index 3 and the first 'x' of the formatted resolution,
            // so the format must carry three characters before the width digits.
            int width = Int32.Parse((ResolutionFormatter.Format(subParams.VideoResolution)).Substring(3, x - 3));
            int resolution = 0;
            // The width selects a resolution code by upper bound, and the first match wins. For
            // example, 700 falls in 641–740 and gives 7, while 1920 gives 3. Widths above 2592
            // match no branch and keep the initial 0.
            if (width <= 320)
            {
                resolution = 9; // 320x240
            }
            else if (width > 320 && width <= 640)
            {
                resolution = 8; // 640x480
            }
            else if (width > 640 && width <= 740)
            {
                resolution = 7; // 720x576
            }
            else if (width > 740 && width <= 800)
            {
                resolution = 6; // 800x600
            }
            else if (width > 800 && width <= 1024)
            {
                resolution = 5; // 1024x768
            }
            else if (width > 1024 && width <= 1280)
            {
                resolution = 4; // 1280x720  1280x960  1280x1024
            }
            else if (width > 1280 && width <= 1920)
            {
                resolution = 3; // 1920x1080 1600x1200
            }
            else if (width > 1920 && width <= 1600)
            {
                resolution = 2; // 2592*1520   2048*1536  1600x1200
            }
            else if (width > 1600 && width <= 2048)
            {
                resolution = 1; // 2592*1520   2048*1536
            }
            else if (width > 2048 && width <= 2592)
            {
                resolution = 0; // 2592*1520   2048*1536
            }
            commandSource = string.Format("http://{0}/params.cgi?resolution{1}={2}", conParams.Address, isp, resolution);
            httpResponse = CameraHttpClient3.SendRequest(credentials, commandSource);
            Logger.LogInfo("Change permission." + Environment.NewLine +
                "Request: " + commandSource + Environment.NewLine + "Answer: " + Environment.NewLine + httpResponse);
        }

        if (!subParams.IsUsingCamFrameRateSetting)
        {
            // change FPS of the video
            commandSource = string.Format("http://{0}/params.cgi?fps={1}", conParams.Address, subParams.LiveFrameRate);
            // The FPS request carries no channel suffix, unlike the resolution and quality
            // requests.
            httpResponse = CameraHttpClient3.SendRequest(credentials, commandSource);
            Logger.LogInfo("Shift FPS." + Environment.NewLine +
                "Request: " + commandSource + Environment.NewLine + "Answer: " + Environment.NewLine + httpResponse);
        }

        if (!subParams.IsUsingCamCompressionSetting)
        {
            // change compression level of the video 
            int compression = ((90 - 7 * subParams.CompressionLevel) / 10) * 10;

            // The quality is 90 - 7 × CompressionLevel, truncated to a multiple of ten by integer
            // division. Level 5 gives 55, which becomes 50; level 0 gives 90.
            commandSource = string.Format("http://{0}/params.cgi?quality{1}={2}", conParams.Address, isp, compression);
            httpResponse = CameraHttpClient3.SendRequest(credentials, commandSource);
            Logger.LogInfo("Change compression." + Environment.NewLine +
                "Request: " + commandSource + Environment.NewLine + "Answer: " + Environment.NewLine + httpResponse);
        }
    }


    /// <summary>
    /// Seeded from Environment.TickCount and shared by all instances, under the lock in playCamera.
    /// </summary>
    private static readonly Random rnd = new Random(Environment.TickCount);
}
