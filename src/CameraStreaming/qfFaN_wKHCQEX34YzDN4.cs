/*
 * Connects one camera vendor's devices to the streaming host. A TCP alarm stream logs in with a
 * fixed 128-byte packet and then returns alarm packets from the socket. A detection helper reads
 * the motion areas and the resolution through CGI GET requests, and decides motion by parsing
 * level and threshold text. An audio stream sets its port and request path before the RTSP base
 * class opens it. The driver's static constructor fills the model-name table; Initialize then
 * registers four models, whose CreateStream delegates map each sub-stream's format to a handler
 * type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using StreamHelpers;
using DeviceEvents;
using Basic.Device.Alarm;
using Basic.Device.Alarm.Detection;

namespace CameraStreaming
{
    #region ActiveCamAlarmStream
    /// <summary>
    /// Alarm sub-stream over a raw TCP socket; the socket, the network stream and one reusable
    /// buffer are shared by OpenStream, RecieveData and ClearSources, so OpenStream has to run
    /// before the other two.
    /// </summary>
    class ActiveCamAlarmStream : AlarmSubStreamBase<byte[], IAlarmArea>
    {
        // настройки портов камеры
        private readonly ActiveCamPorts portSettings;

        // клиент TCP
        private System.Net.Sockets.TcpClient tcpClient;
        // поток открытого соединения
        private System.Net.Sockets.NetworkStream networkStream;
        // время начала процедуры ConnectRoutine
        private int? connectStartTime = null;

        // пакет авторизации
        private readonly byte[] packetBuffer = new byte[128];
        // режимы перехода к тревоге
        private readonly byte[] alarmModePacket = new byte[] { 65, 67, 84, 105, 48, 0, 0, 0, 0, 0, 0, 0 };



        /// <summary>
        /// The port settings are built once from the connection parameters and are consulted only
        /// in OpenStream, and only when the external port storage has no defined value for key
        /// 6001.
        /// </summary>
        public ActiveCamAlarmStream(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
        {
            portSettings = new ActiveCamPorts(connectionParameters);
        }

        /// <summary>
        /// Sets the timeout, connects to the port from external storage or else from portSettings,
        /// sends the login packet and waits for the full reply before the base class opens;
        /// exceptions from Connect, Write or Read are not caught here and reach the caller instead
        /// of becoming false.
        /// </summary>
        protected override bool OpenStream(CancellationToken token)
        {
            // устанавливаем таймаут операций
            Y5UlIf4uJcK(80);
            // The keep-alive clock read in RecieveData starts here, before the connection and the
            // login, so its interval also covers the time spent connecting and logging in.
            connectStartTime = Environment.TickCount;
            // выделяем память под подключение IPv4/IPv6
            tcpClient = SocketFactory.CreateTcpClient(DeviceSettings.IsNarrow, DeviceSettings.IsIpv6Enabled);
            // получаем порт
            int port = (G7RlIDkevo7().ExternalNetworkPortStorage.k2oJp5CJHqo(6001).IsExternallyDefined) ? G7RlIDkevo7().ExternalNetworkPortStorage.k2oJp5CJHqo(6001).PortValue : portSettings.GetAlarmPort();
            // устанавливаем соединение
            tcpClient.Connect(HotlSclHHs3, port);
            // получаем поток для чтения / записи
            networkStream = tcpClient.GetStream();
            // инициализируем помощник обработки данных
            MdHelper = new ActiMotionDetectionHelper(DeviceSettings, LWnlIhSvJ2E, gA1lI7NeW7O);

            // подготавливаем пакет входа в систему
            var userName = System.Text.Encoding.ASCII.GetBytes(V5glS1bbuGO.UserName);
            // Both credentials go through ASCII encoding, so characters outside that range are
            // replaced by substitute bytes instead of causing an error.
            var password = System.Text.Encoding.ASCII.GetBytes(V5glS1bbuGO.Password);
            // Login layout in the 128-byte buffer: the user name is copied from offset 0 and the
            // password from offset 64.
            System.Buffer.BlockCopy(userName, 0, packetBuffer, 0, userName.Length);
            System.Buffer.BlockCopy(password, 0, packetBuffer, 64, password.Length);
            // This byte is written after both copies, so it holds 1 in the packet that is sent.
            packetBuffer[32] = 1;
            // отправляем пакет входа в систему
            networkStream.Write(packetBuffer, 0, 128);
            // The camera's reply is read into the same buffer that held the login packet.
            // Connecting succeeds only once all 128 bytes have arrived, over as many reads as it
            // takes; a stream that ends sooner counts as a failed login, and the base routine is
            // then not called.
            int received = 0;
            int readCount;
            while (received < 128 && (readCount = networkStream.Read(packetBuffer, received, 128 - received)) > 0)
                received += readCount;
            // Only the number of reply bytes is checked; their content is not inspected, so any
            // 128 bytes count as a successful login.
            return (received == 128) && base.OpenStream(token);
        }

        protected override AlarmType GetAlarmDataType(byte[] data)
        {
            // Every packet is reported as a motion alarm, whatever its bytes contain.
            return AlarmType.MotionDetection;
        }

        /// <summary>
        /// On each call it first sends the mode packet if the interval since connectStartTime has
        /// elapsed; it then reads one packet only if the socket already has bytes waiting, and
        /// otherwise returns null at once.
        /// </summary>
        protected override byte[] RecieveData(CancellationToken token)
        {
            if (IntervalTimer.IsElapsed(ref connectStartTime, 14500d, false))
            {
                // через 14,5 секунд после авторизации для поддержания соединения
                // отправляем пакет с указанием использовать расширенные тревожные сообщения, включая тревогу при дедфриз и засветки
                networkStream.Write(alarmModePacket, 0, alarmModePacket.Length);
            }

            // если есть данные
            if (networkStream.DataAvailable)
            {
                // получаем данные, возвращаем их приемнику тревог
                NetworkStreamHelper.ReadPacket(networkStream, packetBuffer, 13);

                // The returned array is the packetBuffer field itself, so the next read or login
                // overwrites it; a consumer that keeps the data past the next call needs its own
                // copy.
                return packetBuffer;
            }
            // иначе данные не получены
            else return null;
        }

        /// <summary>
        /// The socket is closed before base cleanup runs; tcpClient and networkStream keep their
        /// references until the next OpenStream replaces them.
        /// </summary>
        protected override void ClearSources()
        {
            // закрываем соединение TCP-клиента
            HttpResponseReader.CloseClient(tcpClient);

            // высвобождаем ресурсы родительского класса
            base.ClearSources();
        }
    }
    #endregion




    #region ActiveCamMotionDetectionHelper
    /// <summary>
    /// Motion-detection helper. It reads the configured areas and the video resolution through CGI
    /// GET requests, and it decides for each area whether a text alarm message reports motion.
    /// </summary>
    class ActiveCamMotionDetectionHelper : DetectionBaseHelper<Basic.Data.ByteDataChunk, IAlarmArea>
    {
        // шаблон для разбора тревожного сообщения о движении
        private static readonly Regex MotionEventRegex = new Regex("(?<=" + "group=" + ")(?<Area>\\d+).+" + "(?<=" + "level=" + ")(?<Level>\\d+).+" + "(?<=" + "threshold=" + ")(?<Threshold>\\d+)");




        /// <summary>
        /// Keeps no state of its own; the callbacks and the fixed true flag go straight to the base
        /// class.
        /// </summary>
        public ActiveCamMotionDetectionHelper(ConnectionParameters connectionParameters, Action<Rect[]> onDetected, Action onCleared) : base(connectionParameters, onDetected, onCleared, true)
        {
        }


        protected override bool? _ProcessDetectionData(IAlarmArea area, Basic.Data.ByteDataChunk segment)
        {
            // Delegates to the static EvaluateDetectionData, which uses no instance state, so the
            // same parsing can be reached without a helper object.
            return EvaluateDetectionData(area, segment);
        }
        /// <summary>
        /// Returns true when the first message naming this area reports a level above its
        /// threshold, false when the level is at or below it, and null when no message names the
        /// area. Example: "group=2 level=60 threshold=40" gives true for area id 2, false with
        /// level=40 because equal is not above, and null for area id 3.
        /// </summary>
        internal static bool? EvaluateDetectionData(IAlarmArea area, Basic.Data.ByteDataChunk segment)
        {
            // Only the segment's own Length bytes, starting at BeginOffset, are copied out of its
            // buffer, so nothing around the segment is decoded.
            byte[] data = new byte[segment.Length];
            System.Buffer.BlockCopy(segment.Buffer, segment.BeginOffset, data, 0, segment.Length);

            string text = System.Text.Encoding.UTF8.GetString(data);
            // A match needs group, level and threshold in that order on one line, because '.' does
            // not cross a newline without Singleline; matches for other areas are skipped and the
            // first match for this area decides.
            foreach (Match match in MotionEventRegex.Matches(text))
            {
                // проверяем, что сообщение относится к данной зоне обнаружения
                if (int.Parse(match.Groups["Area"].Value) == area.GetAreaId())
                {
                    int Level = int.Parse(match.Groups["Level"].Value);
                    int Threshold = int.Parse(match.Groups["Threshold"].Value);

                    return (Level > Threshold);
                }
            }
            return null;
        }


        /// <inheritdoc />
        protected override void _UpdateAreaSettings()
        {
            // Reads the resolution first because each area built below is scaled against it, then
            // queries the motion configuration and adds one area for each enabled entry; with no
            // response, no area is added.
            var resolution = GetResolution();

            const string httpRequestTemplate = "/cgi-bin/encoder?USER={0}&PWD={1}&CHANNEL={2}&MOTION_CONFIG";
            var requestPath = string.Format(httpRequestTemplate, Uri.EscapeDataString(ConParams.Login ?? string.Empty), Uri.EscapeDataString(ConParams.Password ?? string.Empty), ConParams.ChannelNum);
            
            var response = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, ConParams, requestPath);
            if (response != null)
            {
                // Because the group repeats, one match keeps every number between the quotes as a
                // separate capture of myNumber, in order. Example:
                // MOTION_CONFIG='3,1,10,20,300,200' gives Captures[0] to [5] as 3, 1, 10, 20, 300,
                // 200.
                var matches = Regex.Matches(response, "MOTION_CONFIG='((?<myNumber>\\d+),?)+'");
                // Only entries whose second number is exactly the text "1" become areas; the
                // comparison is by string, so a value such as "01" is not accepted.
                foreach (Match match in matches)
                {
                    // номер группы, ---turn_on---, x1, y1, w, h
                    if (match.Groups["myNumber"].Captures[1].Value == "1")
                    {
                        // With the example above this yields an area for group 3 at x=10, y=20,
                        // 300 wide and 200 high; the resolution read earlier and the fixed 50 are
                        // passed along for every area.
                        var groupFlags = int.Parse(match.Groups["myNumber"].Captures[0].Value);
                        var x1 = int.Parse(match.Groups["myNumber"].Captures[2].Value);
                        var y1 = int.Parse(match.Groups["myNumber"].Captures[3].Value);
                        var w = int.Parse(match.Groups["myNumber"].Captures[4].Value);
                        var h = int.Parse(match.Groups["myNumber"].Captures[5].Value);

                        // добавляем зону обнаружния в список зон
                        AddArea(new IAlarmArea(groupFlags, x1, y1, w, h, resolution.Item1, resolution.Item2, 50));
                    }
                }
            }
        }

        /// <summary>
        ///     <para>Запрашивает у камеры разрешение видео</para>
        /// </summary>
        private Tuple<int, int> GetResolution()
        {
            // Both values start at 0 and stay 0 when the request gives no response or the text has
            // no match, so callers get (0, 0) instead of an error.
            int resX = 0, resY = 0;

            // запрашиваем разрешение
            const string httpRequestTemplate = "/cgi-bin/encoder?USER={0}&PWD={1}&CHANNEL={2}&VIDEO_RESOLUTION";
            var requestPath = string.Format(httpRequestTemplate, Uri.EscapeDataString(ConParams.Login ?? string.Empty), Uri.EscapeDataString(ConParams.Password ?? string.Empty), ConParams.ChannelNum);
            var response = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, ConParams, requestPath);

            if (response != null)
            {
                // Takes the first digits directly after a capital N, then an 'x', then the digits
                // after it. Example: text containing N1280x720 gives X=1280 and Y=720; a
                // lower-case n does not match.
                var match = Regex.Match(response, "(?<=" + "N" + ")(?<X>\\d+)" + "(" + "x" + ")" + "(?<Y>\\d+)");
                if (match.Success)
                {
                    resX = int.Parse(match.Groups["X"].Value);
                    resY = int.Parse(match.Groups["Y"].Value);
                }
            }

            return Tuple.Create(resX, resY);
        }


        /// <summary>
        /// Writes one full-frame area to the camera and, only when the request returns a response,
        /// also adds it locally as area 1 covering the whole resolution.
        /// </summary>
        protected override void _SetDefaultArea()
        {
            var resolution = GetResolution();

            // chn4_groups=1,1,0,0,1023,575,140,2,2;

            // устанавливаем область по умолчанию
            const string httpRequestTemplate = "/cgi-bin/encoder?USER={0}&PWD={1}&CHANNEL={4}&MOTION_CONFIG=1,1,0,0,{2},{3},80,2,6";
            // The placeholders do not follow argument order: {4} takes the channel, and {2} and
            // {3} take the last pixel column and row. Example: at 1920 by 1080 the request ends
            // with MOTION_CONFIG=1,1,0,0,1919,1079,80,2,6.
            var requestPath = string.Format(httpRequestTemplate, Uri.EscapeDataString(ConParams.Login ?? string.Empty), Uri.EscapeDataString(ConParams.Password ?? string.Empty), resolution.Item1 - 1, resolution.Item2 - 1, ConParams.ChannelNum);

            var response = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, ConParams, requestPath);
            if (response != null)
            {
                // The local area uses the full width and height, not the minus-one values sent to
                // the camera.
                AddArea(new IAlarmArea(1, 0, 0, resolution.Item1, resolution.Item2, resolution.Item1, resolution.Item2, 50));
            }
        }
    }
    #endregion




    #region G711AudioStream
    /// <summary>
    /// Audio stream that sets the HTTP port and the request path before handing the open over to
    /// the RTSP base class.
    /// </summary>
    public class G711AudioStream : RtspMotionStreamBase
    {
        public G711AudioStream(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters) { }



        /// <summary>
        /// The port is read from the portset CGI using the value oNMlSrSnejO holds on entry, and
        /// the result then replaces it. The path is set only for the Main and Sub stream types; any
        /// other type leaves aLTlSb6VVgv unchanged.
        /// </summary>
        protected override bool OpenStream(CancellationToken token)
        {
            // установка таймаута операций
            Y5UlIf4uJcK(80);
            // определение порта (по умолчанию 80) для отправки http-запроса
            oNMlSrSnejO = ActiveCamPortReader.ReadPort(string.Format("http://{0}:{1}{2}", HotlSclHHs3, oNMlSrSnejO, "/cgi-bin/portset.cgi"), V5glS1bbuGO);
            // запроса потока (Audio Over IP)
            if (DWnlS47bHO1.StreamType == StreamTypes.Main) aLTlSb6VVgv = "/g711";
            else if (DWnlS47bHO1.StreamType == StreamTypes.Sub) aLTlSb6VVgv = "/g711v2";

            // Called last, so the base class sees the port and the path chosen above.
            return base.OpenStream(token);
        }
    }
    #endregion




    #region ActiveCamDeviceDriver
    /// <summary>
    /// Registers four device models with the host; each registration takes its display name from
    /// ModelNamesById by id.
    /// </summary>
    public class ActiveCamDeviceDriver : DeviceDriverBase
    {
        // шаблон производителя для поиска устройства
        private static readonly Regex VendorRegex = new Regex("ActiveCam");
        // шаблон модели для поиска устройства
        private static readonly Regex ModelRegex = new Regex("AC-D6");

        /// <summary>
        /// Filled once by the static constructor; indexing an id that is not listed throws
        /// KeyNotFoundException inside the Register methods.
        /// </summary>
        public static Dictionary<Guid, string> ModelNamesById;

        /// <summary>
        /// Unlike the other models, no verificator or stream-handler map is written here; the
        /// registrar gets only the id, the name, the vendor string and an empty final argument.
        /// </summary>
        private void RegisterD2D3Series(DeviceHost host)
        {
            // AC-(D2031IR3|D3151IR1)
            var id = new Guid("F73A01AB-2C0E-48E6-B512-245F860729DB");
            SimpleDeviceRegistrar.Register(host, id, ModelNamesById[id], "ActiveCam", "");
        }

        /// <summary>
        /// Both video formats put ActiveCamRtspStream in every slot, so the format check only
        /// decides whether a pair of slots is filled; a format other than H264 or MJPEG leaves that
        /// pair unset.
        /// </summary>
        private void RegisterD4151IR1(DeviceHost host)
        {
            DeviceDescriptor descriptor = new DeviceDescriptor
            {
                Id = new Guid("DB822235-97FB-4A5E-96DB-608F696F10BD"),
                Name = ModelNamesById[new Guid("DB822235-97FB-4A5E-96DB-608F696F10BD")],
                Vendor = "ActiveCam",
                CreateVerificator = delegate
                {
                    // Both patterns ignore case, so any capitalisation of the vendor and model
                    // text is accepted.
                    return new CredentialVerificator(
                        new Regex("ACTIVECAM", RegexOptions.IgnoreCase),
                        new Regex("4151IR1", RegexOptions.IgnoreCase));
                },
                Capabilities =
                    (DevType_Capabilities) DeviceCapabilityFlags.Video |
                    (DevType_Capabilities) DeviceCapabilityFlags.Audio |
                    (DevType_Capabilities) DeviceCapabilityFlags.Motion,
                CreateStream = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
                {
                    // subParams[0] is read without a length check, so at least one sub-stream is
                    // expected; the second sub-stream is used only when exactly two are given.
                    var device = new ConfiguredStream(conParam, subParams);

                    // основной поток
                    if (subParams[0].StreamFormat == VideoStreamFormats.H264)
                    {
                        device.StreamHandlers[ChannelStreamTypes.Primary] =
                            typeof (ActiveCamRtspStream);
                        device.StreamHandlers[ChannelStreamTypes.SecondaryVideo] =
                            typeof (ActiveCamRtspStream);
                    }
                    else if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                    {
                        device.StreamHandlers[ChannelStreamTypes.Primary] =
                            typeof (ActiveCamRtspStream);
                        device.StreamHandlers[ChannelStreamTypes.SecondaryVideo] =
                            typeof (ActiveCamRtspStream);
                    }
                    // дополнительный поток
                    if (subParams.Length == 2)
                    {
                        if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                        {
                            device.StreamHandlers[ChannelStreamTypes.ThirdVideo] =
                                typeof (ActiveCamRtspStream);
                            device.StreamHandlers[ChannelStreamTypes.FourthVideo] =
                                typeof (ActiveCamRtspStream);
                        }
                        else if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                        {
                            device.StreamHandlers[ChannelStreamTypes.ThirdVideo] =
                                typeof (ActiveCamRtspStream);
                            device.StreamHandlers[ChannelStreamTypes.FourthVideo] =
                                typeof (ActiveCamRtspStream);
                        }
                    }
                    return device;
                }
            };
            
            host.RegisterDevice(descriptor);



            // Each channel registration repeats the descriptor's id, one per video format, and
            // each allows all four stream slots.
            host.RegisterChannel(new ChannelRegistration
            {
                DeviceId = new Guid("DB822235-97FB-4A5E-96DB-608F696F10BD"),
                StreamFormat = VideoStreamFormats.MJPEG,
                ConnectionType = NetworkConnectionTypes.MacroscopSA,
                Settings =
                {
                    SupportedStreams = ChannelStreamTypes.Primary | ChannelStreamTypes.SecondaryVideo |
                                       ChannelStreamTypes.ThirdVideo | ChannelStreamTypes.FourthVideo
                }
            });

            host.RegisterChannel(new ChannelRegistration
            {
                DeviceId = new Guid("DB822235-97FB-4A5E-96DB-608F696F10BD"),
                StreamFormat = VideoStreamFormats.H264,
                ConnectionType = NetworkConnectionTypes.MacroscopSA,
                Settings =
                {
                    SupportedStreams = ChannelStreamTypes.Primary | ChannelStreamTypes.SecondaryVideo |
                                       ChannelStreamTypes.ThirdVideo | ChannelStreamTypes.FourthVideo
                }
            });
        }

        /// <summary>
        /// Uses the same slot layout as RegisterD4151IR1, but with a handler type for each format,
        /// an audio-over-IP choice for the second sub-stream, and audio input and output
        /// capabilities.
        /// </summary>
        private void RegisterD4031(DeviceHost host)
        {
            DeviceDescriptor descriptor = new DeviceDescriptor
            {
                Id = new Guid("2A559D7D-948B-43A2-8A69-B3E093F45990"),
                Name = ModelNamesById[new Guid("2A559D7D-948B-43A2-8A69-B3E093F45990")],
                Vendor = "ActiveCam",
                CreateVerificator = delegate
                {
                    return new CredentialVerificator(
                        new Regex("ACTIVECAM", RegexOptions.IgnoreCase),
                        new Regex("4031", RegexOptions.IgnoreCase));
                },
                Capabilities =
                    (DevType_Capabilities) DeviceCapabilityFlags.Audio |
                    (DevType_Capabilities) DeviceCapabilityFlags.Video |
                    (DevType_Capabilities) DeviceCapabilityFlags.Motion |
                    (DevType_Capabilities) DeviceCapabilityFlags.AudioOutput |
                    (DevType_Capabilities) DeviceCapabilityFlags.AudioInput,
                ExtraCapabilities = new List<DeviceCapability> {CommonCapabilities.AudioOverIp},
                CreateStream = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
                {
                    var device = new ConfiguredStream(conParam, subParams);

                    // основной поток
                    if (subParams[0].StreamFormat == VideoStreamFormats.H264)
                    {
                        device.StreamHandlers[ChannelStreamTypes.Primary] =
                            typeof (ActiveCamH264Stream);
                        device.StreamHandlers[ChannelStreamTypes.SecondaryVideo] =
                            typeof (ActiveCamH264Stream);
                    }
                    else if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                    {
                        device.StreamHandlers[ChannelStreamTypes.Primary] =
                            typeof (ActiveCamMjpegStream);
                        device.StreamHandlers[ChannelStreamTypes.SecondaryVideo] =
                            typeof (ActiveCamMjpegStream);
                    }
                    // дополнительный поток
                    if (subParams.Length == 2)
                    {
                        if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                        {
                            device.StreamHandlers[ChannelStreamTypes.ThirdVideo] =
                                typeof (ActiveCamH264Stream);
                            device.StreamHandlers[ChannelStreamTypes.FourthVideo] =
                                typeof (ActiveCamH264Stream);
                        }
                        else if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                        {
                            device.StreamHandlers[ChannelStreamTypes.ThirdVideo] =
                                typeof (ActiveCamMjpegStream);
                            device.StreamHandlers[ChannelStreamTypes.FourthVideo] =
                                typeof (ActiveCamMjpegStream);
                        }
                        else if (subParams[1].StreamFormat == VideoStreamFormats.AudioOverIp)
                        {
                            // Audio over IP is accepted only as the second sub-stream and then
                            // fills the third and fourth slots, which are the only slots the
                            // AudioOverIp channel registration below offers.
                            device.StreamHandlers[ChannelStreamTypes.ThirdVideo] = typeof (G711AudioStream);
                            device.StreamHandlers[ChannelStreamTypes.FourthVideo] = typeof (G711AudioStream);
                        }
                    }
                    return device;
                }
            };
            host.RegisterDevice(descriptor);



            // Each channel here also supplies two-element parameter arrays for the primary and
            // secondary streams; the arrays are created with their elements at default values.
            host.RegisterChannel(new ChannelRegistration
            {
                DeviceId = new Guid("2A559D7D-948B-43A2-8A69-B3E093F45990"),
                StreamFormat = VideoStreamFormats.MJPEG,
                ConnectionType = NetworkConnectionTypes.MacroscopSA,
                Settings =
                {
                    SupportedStreams = ChannelStreamTypes.Primary | ChannelStreamTypes.SecondaryVideo |
                                       ChannelStreamTypes.ThirdVideo | ChannelStreamTypes.FourthVideo,
                    
                    PrimaryParameters = new DeviceParameters[2],
                    SecondaryParameters = new DeviceParameters[2]
                }
            });

            host.RegisterChannel(new ChannelRegistration
            {
                DeviceId = new Guid("2A559D7D-948B-43A2-8A69-B3E093F45990"),
                StreamFormat = VideoStreamFormats.H264,
                ConnectionType = NetworkConnectionTypes.MacroscopSA,
                Settings =
                {
                    SupportedStreams = ChannelStreamTypes.Primary | ChannelStreamTypes.SecondaryVideo |
                                       ChannelStreamTypes.ThirdVideo | ChannelStreamTypes.FourthVideo,

                    PrimaryParameters = new DeviceParameters[2],
                    SecondaryParameters = new DeviceParameters[2]
                }
            });

            host.RegisterChannel(new ChannelRegistration
            {
                DeviceId = new Guid("2A559D7D-948B-43A2-8A69-B3E093F45990"),
                StreamFormat = VideoStreamFormats.AudioOverIp,
                ConnectionType = NetworkConnectionTypes.MacroscopSA,
                Settings =
                {
                    SupportedStreams = ChannelStreamTypes.ThirdVideo | ChannelStreamTypes.FourthVideo,

                    PrimaryParameters = new DeviceParameters[2],
                    SecondaryParameters = new DeviceParameters[2]
                }
            });
        }

        /// <summary>
        /// Takes the descriptor returned by the RTSP registrar and replaces its verificator with
        /// one built from the class-level vendor and model patterns, which, unlike the others,
        /// match case-sensitively.
        /// </summary>
        private void RegisterD6Series(DeviceHost host)
        {
            var id = new Guid("17F2016C-39AD-4954-A552-99E8CC14A344");
            RtspDeviceRegistrar.Register(host, id, ModelNamesById[id], "ActiveCam", false, false).CreateVerificator = delegate
            {
                return new CredentialVerificator(VendorRegex, ModelRegex);
            };
        }

        /// <summary>
        /// Runs before any instance is created or any static member is used, so the table is full
        /// before Initialize calls the Register methods; adding the same id twice would throw an
        /// ArgumentException at Add.
        /// </summary>
        static ActiveCamDeviceDriver()
        {
            ModelNamesById = new Dictionary<Guid, string>();

            ModelNamesById.Add(new Guid("2A559D7D-948B-43A2-8A69-B3E093F45990"), "AC-D4031");
            ModelNamesById.Add(new Guid("DB822235-97FB-4A5E-96DB-608F696F10BD"), "AC-D4151IR1");
            ModelNamesById.Add(new Guid("F73A01AB-2C0E-48E6-B512-245F860729DB"), "AC-D(2,3)xxx");
            // Once all four entries are in, each id and name pair is also registered with
            // DeviceRegistry2.
            ModelNamesById.Add(new Guid("17F2016C-39AD-4954-A552-99E8CC14A344"), "AC-D6xxx");

            // регистрируем названия моделей
            foreach (var id in ModelNamesById.Keys) DeviceRegistry2.RegisterModel(id, ModelNamesById[id]);
        }


        /// <summary>
        /// Builds a new Guid from the same string on every read, so every read returns an equal
        /// value.
        /// </summary>
        public Guid Id => new Guid("080CEFBE-DD15-4B51-8B11-DFDDC9A1D90A");
        public string Name => "ActiveCam";
        public string Manufacturer => "Macroscop";
        
        
        public void Initialize(DeviceHost host)
        {
            // The shared logger is assigned before the four Register calls run, which then happen
            // in this fixed order.
            StreamHelpers.Logger.Current = host.GetLogger();

            RegisterD4031(host);
            RegisterD4151IR1(host);
            RegisterD2D3Series(host);
            RegisterD6Series(host);
        }
    }
    #endregion
}
