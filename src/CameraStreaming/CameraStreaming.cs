/*
 * Implements a camera driver's pieces. Two alarm sub-streams are provided: one reads motion and
 * input events from a long-lived HTTP notify response, and the other polls a status CGI. An H.264
 * raw-stream frame provider, a PTZ controller and a relay output controller follow, both
 * controllers working through HTTP GET requests. A stream class finds its data port on a settings
 * page, and a driver class registers the model, its stream factory and two channels with the host.
 * Each alarm class supplies RecieveData to fetch one unit of data and GetAlarmDataType to classify
 * it, and at construction it passes the base-class callbacks for input states and detection masks
 * to helper objects.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
namespace CameraStreaming
{
    /// <summary>
    /// Keeps one TCP connection open to notify_stream.cgi and treats each chunk of the response
    /// text as alarm data.
    /// </summary>
    public class NotifyStreamAlarm : Basic.Device.Alarm.AlarmSubStreamBase<string, IAlarmArea>
    {
        public NotifyStreamAlarm(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
        {
            // The 128-byte buffer is passed by ref to ReadChunk, so the reader can hand back a
            // different array; only the first count bytes are decoded.
            _buffer = new byte[128];
            MdHelper = new MotionDetectionHelper(conParams, new Action<System.Windows.Rect[]>(SetDetectionMask), new Action(ClearDetectionMask));
            IOHelper = new NotifyStreamInputsHelper(new Action<int, int>(SetDigitalInputState));
        }
        protected override bool OpenStream(CancellationToken token)
        {
            SetDefaultPort(80);
            // The socket kind follows the device's narrow and IPv6 settings.
            _tcpClient = StreamHelpers.SocketFactory.CreateTcpClient(DeviceSettings.IsNarrow, DeviceSettings.IsIpv6Enabled);
            _tcpClient.Connect(Host, Port);
            _networkStream = _tcpClient.GetStream();
            // The request is written once, right after connecting, and the response that follows
            // is what RecieveData reads; base.OpenStream runs only if connecting and writing did
            // not throw.
            SendNotifyRequest();
            return base.OpenStream(token);
        }
        protected override void ClearSources()
        {
            // The null check lets ClearSources run more than once, or before OpenStream ever ran.
            if (_tcpClient != null)
            {
                _tcpClient.Close();
                _tcpClient = null;
            }
            base.ClearSources();
        }
        /// <summary>
        /// The flags add up, so one chunk can report both kinds: "md1=on\r\ninput2=off" gives
        /// Motion | Sensor, while null or empty text gives the enum's default value.
        /// </summary>
        protected override Basic.Device.Alarm.AlarmType GetAlarmDataType(string data)
        {
            var type = default(Basic.Device.Alarm.AlarmType);
            if (string.IsNullOrEmpty(data))
            {
                return type;
            }
            if (MotionRegex.IsMatch(data))
            {
                type |= Basic.Device.Alarm.AlarmType.Motion;
            }
            if (InputRegex.IsMatch(data))
            {
                type |= Basic.Device.Alarm.AlarmType.Sensor;
            }
            return type;
        }
        protected override string RecieveData(CancellationToken token)
        {
            // A read of zero bytes becomes null rather than an empty string.
            int count = StreamHelpers.HttpResponseReader.ReadChunk(_networkStream, ref _buffer);
            if (count != 0)
            {
                return Encoding.UTF8.GetString(_buffer, 0, count);
            }
            return null;
        }
        private void SendNotifyRequest()
        {
            // Login and password are joined as "login:password" and Base64-encoded for the HTTP
            // Basic Authorization header.
            string base64String = StreamHelpers.Base64Helper.Encode(string.Format("{0}:{1}", DeviceSettings.Login, DeviceSettings.Password));
            // The blank line at the end (CRLF CRLF) ends the header block; without it the server
            // would wait for more headers.
            string s = string.Format("GET /config/notify_stream.cgi HTTP/1.1\r\nAccept: */*\r\nAuthorization: Basic {0}\r\nUser-Agent: Macroscop\r\nHost: {1}\r\nConnection: Close\r\n\r\n", base64String, Host);
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            _networkStream.Write(bytes, 0, bytes.Length);
        }
        private NetworkStream _networkStream;
        private TcpClient _tcpClient;
        private byte[] _buffer;
        /// <summary>
        /// Multiline makes $ match at every line end and \r? accepts CRLF endings, so any line of
        /// the form "md&lt;n&gt; = value" matches; IgnoreCase also accepts "MD1". Both regexes are
        /// static and shared by all instances.
        /// </summary>
        private static readonly Regex MotionRegex = new Regex("md\\d+\\s*=\\s*.*\\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        private static readonly Regex InputRegex = new Regex("input\\d+\\s*=\\s*.*\\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
    }
    /// <summary>
    /// Reads /dgh264.raw, splits it on NAL unit starts, assembles H.264 frames and passes each
    /// finished frame to OnFrameReceived.
    /// </summary>
    public class Dgh264FrameProvider : StreamHelpers.RawStreamFrameProviderBase
    {
        public Dgh264FrameProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
        {
            // Validation is off unless the "usenalunitvalidation" parameter is set.
            bool shouldValiduiNalunit = GetBoolParameter("usenalunitvalidation", false);
            _nalUnitValidator = new StreamHelpers.NalUnitValidator(shouldValiduiNalunit);
        }
        protected override string GetStreamPath()
        {
            return "/dgh264.raw";
        }
        protected override void PlaybackLoop(CancellationToken token)
        {
            // Each PlaybackLoop call makes a new assembler, and FrameReady is subscribed before
            // the first segment is read, so no frame from the new session is missed.
            _frameChannel = new H264FrameAssembler(BufferConverter);
            _frameChannel.FrameReady += new Action<Gardalor.Frames.Video.RawVideoFrame>(base.OnFrameReceived);
            StreamHelpers.FrameSource2 ys = StreamConnection.GetSource<StreamHelpers.FrameSource2>(StreamSettings);
            // The loop ends only on cancellation; ReadSegment also receives the token, and every
            // segment goes to the assembler with the same true flag.
            while (!token.IsCancellationRequested)
            {
                Basic.Data.ByteDataChunk ym = ys.ReadSegment(token);
                _frameChannel.ProcessSegment(ym, true, _nalUnitValidator);
            }
        }
        protected override StreamHelpers.IFrameSource CreateStreamSettings()
        {
            // The source adds no packet borders at either end and splits the data at NAL start
            // indexes with an ID header.
            return new StreamHelpers.StreamPacketSource(Connection.CreateStream(), StreamHelpers.PacketBorders.None, StreamHelpers.PacketBorders.None, Basic.Parsing.TransportLevel.Pattern.IncomingBorder.NaluStartIndexWithIdHeader);
        }
        private readonly StreamHelpers.AlarmTriggerSink _nalUnitValidator;
        private StreamHelpers.FrameChannel _frameChannel;
    }
    /// <summary>
    /// Each PTZ command is an HTTP GET to vb.htm that carries a fixed hex command string in the
    /// ipncptz parameter, or in rs485output for Stop.
    /// </summary>
    internal class DigiviPtzController : StreamHelpers.PtzControllerBase
    {
        public DigiviPtzController(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams)
        {
        }
        public override void InitializeCapabilities()
        {
            Capabilities.HomePositionSupports = true;
            Capabilities.ContiniousZoomSupports = true;
            Capabilities.ZoomSupports = true;
            // The cast of 255 sets every flag in the low eight bits of the direction value.
            Capabilities.SupportedContiniousMoveDirections = (Gardalor.IpDevices.PTZ.PanTiltDirection)255;
        }
        public override string[] GetPresetNames()
        {
            string path = "/setup_preset_position.htm";
            // Singleline lets . cross line breaks, so the index list can appear anywhere after the
            // name list; both are semicolon-separated strings inside GV("...").
            Match match = Regex.Match(HttpRequestExecutor.ExecuteGetRequest(HttpHelper, Credentials, path), "presetnameStr\\s=\\sGV\\(\"(?<presetNames>[^\"]+).*presetindexStr\\s=\\sGV\\(\"(?<presetIndexes>[^\"]+)\"", RegexOptions.Singleline);
            if (!match.Success)
            {
                // Returns null when the page lacks either list.
                return null;
            }
            // Each device index becomes zero-based: "1;2;5" fills slots 0 to 2 with 0, 1 and 4.
            // The returned names keep the same order, so name i pairs with _presetIndexes[i].
            // int.Parse throws on an entry that is not a number.
            string[] array = match.Groups["presetIndexes"].Value.Split(';');
            for (int i = 0; i < array.Length; i++)
            {
                _presetIndexes[i] = int.Parse(array[i]) - 1;
            }
            return match.Groups["presetNames"].Value.Split(';');
        }
        public override void GoToPreset(int presetIndex)
        {
            // The stored zero-based index, times 257, is added to this constant, and the sum is
            // written as lowercase hex without leading zeros. A stored index of 0 sends the
            // constant itself, and 1 sends the constant plus 257.
            ulong num = 71777218690285833L;
            int num2 = 257;
            string text = Convert.ToString((long)(num + (ulong)(_presetIndexes[presetIndex] * num2)), 16);
            // The literal "%1" suffix is appended here just as in the other ipncptz commands.
            string path = string.Format("/vb.htm?language=ie&ipncptz={0}%1", text);
            HttpRequestExecutor.ExecuteGetRequest(HttpHelper, Credentials, path);
        }
        public override void StopZoom()
        {
            string path = "/vb.htm?language=ie&ipncptz=ff01000700222a%1";
            HttpRequestExecutor.ExecuteGetRequest(HttpHelper, Credentials, path);
        }
        protected override void MoveContinuous(int HSpeed, int VSpeed)
        {
            // Only the signs of the speeds count, and they pick one of eight fixed commands. When
            // both speeds are zero, text stays null, and string.Format turns it into an empty
            // value, giving "ipncptz=%1".
            string text = null;
            if (HSpeed > 0 && VSpeed == 0)
            {
                text = "ff0100021a001d";
            }
            else if (HSpeed < 0 && VSpeed == 0)
            {
                text = "ff0100041a001f";
            }
            else if (HSpeed == 0 && VSpeed > 0)
            {
                text = "ff010008001a23";
            }
            else if (HSpeed == 0 && VSpeed < 0)
            {
                text = "ff010010001a2b";
            }
            else if (HSpeed > 0 && VSpeed > 0)
            {
                text = "ff01000a1a1a3f";
            }
            else if (HSpeed > 0 && VSpeed < 0)
            {
                text = "ff0100121a1a47";
            }
            else if (HSpeed < 0 && VSpeed < 0)
            {
                text = "ff0100141a1a49";
            }
            else if (HSpeed < 0 && VSpeed > 0)
            {
                text = "ff01000c1a1a41";
            }
            string path = string.Format("/vb.htm?language=ie&ipncptz={0}%1", text);
            HttpRequestExecutor.ExecuteGetRequest(HttpHelper, Credentials, path);
        }
        public override void Stop()
        {
            // Unlike the other commands, this one uses the rs485output parameter and has no "%1"
            // suffix.
            string path = "/vb.htm?language=ie&rs485output=ff010000000001";
            HttpRequestExecutor.ExecuteGetRequest(HttpHelper, Credentials, path);
        }
        protected override void ZoomIn(int Speed)
        {
            // Speed is ignored, and the same command is sent every time.
            string path = "/vb.htm?language=ie&ipncptz=ff010020000021%1";
            HttpRequestExecutor.ExecuteGetRequest(HttpHelper, Credentials, path);
        }
        protected override void ZoomOut(int Speed)
        {
            string path = "/vb.htm?language=ie&ipncptz=ff010040000041%1";
            HttpRequestExecutor.ExecuteGetRequest(HttpHelper, Credentials, path);
        }
        /// <summary>
        /// Twenty slots are filled by GetPresetNames; GoToPreset reads the slot at the caller's
        /// index, so a slot GetPresetNames never filled holds 0.
        /// </summary>
        private int[] _presetIndexes = new int[20];
    }
    /// <summary>
    /// Polls getdlinkalarmstatus on every RecieveData call and reduces the reply to a single digit.
    /// </summary>
    internal class DLinkAlarmSubStream : Basic.Device.Alarm.AlarmSubStreamBase<int, IAlarmArea>
    {
        public DLinkAlarmSubStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
        {
            IOHelper = new DLinkInputsHelper(new Action<int, int>(SetDigitalInputState));
            MdHelper = new DLinkMotionHelper(conParams, new Action<System.Windows.Rect[]>(SetDetectionMask), new Action(ClearDetectionMask));
        }
        protected override Basic.Device.Alarm.AlarmType GetAlarmDataType(int data)
        {
            // Any nonzero status reports motion and sensor together, because the single digit
            // doesn't tell them apart here.
            if (data != 0)
            {
                return Basic.Device.Alarm.AlarmType.Motion | Basic.Device.Alarm.AlarmType.Sensor;
            }
            return Basic.Device.Alarm.AlarmType.NoAlarm;
        }
        protected override int RecieveData(CancellationToken token)
        {
            string url = "/vb.htm?getdlinkalarmstatus";
            // CgiCommandExecutor is cast to CgiWebClient, and the cast throws InvalidCastException
            // if the executor is of another type.
            return ParseAlarmStatus(HttpRequestExecutor.ExecuteGetRequest((CgiWebClient)CgiCommandExecutor, GetCredentials(), url));
        }
        /// <summary>
        /// Three digits are skipped and the fourth is taken: "getdlinkalarmstatus=0011" gives 1.
        /// With no match the result is 0, which GetAlarmDataType maps to NoAlarm, so the result is
        /// always between 0 and 9.
        /// </summary>
        internal static int ParseAlarmStatus(string body)
        {
            Match match = AlarmStatusRegex.Match(body);
            if (!match.Success)
            {
                return 0;
            }
            return int.Parse(match.Groups["alarmStatus"].Value);
        }
        private static readonly Regex AlarmStatusRegex = new Regex("getdlinkalarmstatus=\\d{3}(?<alarmStatus>\\d)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
    }
    /// <summary>
    /// Reads the video port from the camera's adv_lan.asp page over HTTP and opens the stream on
    /// that port.
    /// </summary>
    public class DataPortStream : DigiviStreamBase
    {
        public DataPortStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
        {
            // The full address is passed as the fallback value when no host part can be taken from
            // it.
            Host = StreamHelpers.NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        }
        protected override bool OpenStream(CancellationToken token)
        {
            // Port is first set to the HTTP port, "80" by default, because GetDataPort builds its
            // URL from Host and Port; after that it is replaced by the data port. Stream types
            // other than Primary and Secondary leave portString null, so OpenStream returns false.
            Port = int.Parse(StreamHelpers.NetworkAddressHelper.GetAddressPart(DeviceSettings.Address, Basic.Utils.Network.AddressPart.Port, "80"));
            string portString = null;
            if (SubParameters.StreamType == Gardalor.StreamTypes.Primary)
            {
                portString = GetMainStreamPath();
            }
            else if (SubParameters.StreamType == Gardalor.StreamTypes.Secondary)
            {
                portString = GetSubStreamPath();
            }
            if (string.IsNullOrEmpty(portString))
            {
                return false;
            }
            Port = int.Parse(portString);
            return base.OpenStream(token);
        }
        protected override string GetMainStreamPath()
        {
            return GetDataPort();
        }
        protected override string GetSubStreamPath()
        {
            return GetDataPort();
        }
        private string GetDataPort()
        {
            // The port value sits on the line after the one naming video_port; ExtractBetweenChars
            // takes the text after value= between single or double quotes, so value="8000" gives
            // "8000". The method returns null when no line matches.
            string[] array = StreamHelpers.HttpHelper2.GetLines(NetworkCredentials, string.Format("http://{0}:{1}{2}", Host, Port, "/html/adv_lan.asp"));
            StreamHelpers.Logger.Debug("Defining the data port." + Environment.NewLine + "Request: " + string.Format("{0}:{1}{2}", Host, Port, "/html/adv_lan.asp") + Environment.NewLine + "Answer Length: " + array.Length);
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].Contains("name=\"video_port\""))
                {
                    return TextParser.ExtractBetweenChars(array[i + 1], "value=", new char[]
                    {
                        '\'',
                        '"'
                    }, new char[]
                    {
                        '\'',
                        '"'
                    });
                }
            }
            return null;
        }
        /// <summary>
        /// Builds each value only so that bad input throws; the results are discarded. int.Parse
        /// throws FormatException when the port part is not numeric.
        /// </summary>
        public static void ValidateParameters(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        {
            new System.Net.NetworkCredential(conParams.Login, conParams.Password);
            StreamHelpers.NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
            int.Parse(StreamHelpers.NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        }
    }
    public class RelayOutputController : StreamHelpers.OutputControllerBase
    {
        public RelayOutputController(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams)
        {
        }
        public override void InitializeCapabilities()
        {
            // Each call first sends do1=L, driving output 1 low, and only then reports that
            // impulse mode is not supported.
            StreamHelpers.HttpHelper2.SendRequest(NetworkCredential, string.Format("http://{0}{1}", HostAddress, "/cgi-bin/setdo.cgi?do1=L"));
            OutputCapabilities.ImpulseModeSupports = false;
        }
        public override void SetOutputState(int outNumber, int status)
        {
            // The output number goes into the parameter name, so outNumber 2 with status 1 sends
            // "do2=H".
            StreamHelpers.HttpHelper2.SendRequest(NetworkCredential, string.Format("http://{0}{1}", HostAddress, string.Format("/cgi-bin/setdo.cgi?do{0}={1}", outNumber, ToLevel(status))));
        }
        private string ToLevel(int status)
        {
            // Only status 1 maps to "H"; any other value, such as 0, 2 or -1, maps to "L".
            if (status == 1)
            {
                return "H";
            }
            return "L";
        }
    }
    /// <summary>
    /// An immutable set of frame header fields; readonly fields can be assigned only in the
    /// constructor.
    /// </summary>
    public class FrameHeaderInfo
    {
        public readonly byte Version;
        public readonly byte Type;
        public readonly byte Channel;
        public readonly int Width;
        public readonly int Height;
        public readonly int FrameSize;
        public readonly int Timestamp;
        public FrameHeaderInfo(byte version, byte type, byte channel, int width, int height, int frameSize, int timestamp)
        {
            Version = version;
            Type = type;
            Channel = channel;
            Width = width;
            Height = height;
            FrameSize = frameSize;
            Timestamp = timestamp;
        }
    }
    public class DigiviDeviceDriver : DeviceEvents.DeviceDriverBase
    {
        /// <summary>
        /// The language runs this once per AppDomain, before ModelNames or any other static or
        /// instance member is first used. It fills the map and registers each model GUID with its
        /// name.
        /// </summary>
        static DigiviDeviceDriver()
        {
            ModelNames = new Dictionary<Guid, string>();
            ModelNames.Add(new Guid("5919C131-7955-4E2D-9CEA-AAF77600F86C"), "CND-M1-(VFA10, DNR)");
            foreach (System.Guid guid in ModelNames.Keys)
            {
                StreamHelpers.DeviceRegistry2.RegisterModel(guid, ModelNames[guid]);
            }
        }
        public System.Guid Id
        {
            get
            {
                return new Guid("3C039D65-B921-44DE-8104-8C40A7930E34");
            }
        }
        public string Name
        {
            get
            {
                return "DiGivi";
            }
        }
        public string Manufacturer
        {
            get
            {
                return "Macroscop";
            }
        }
        public void Initialize(DeviceEvents.DeviceHost typesProvider)
        {
            StreamHelpers.Logger.Instance = typesProvider.GetLogger();
            RegisterDevice(typesProvider);
        }
        private void RegisterDevice(DeviceEvents.DeviceHost typesProvider)
        {
            var deviceType = new DeviceEvents.DeviceDescriptor();
            deviceType.ModelId = new Guid("5919C131-7955-4E2D-9CEA-AAF77600F86C");
            // This lookup needs the same GUID string as the static constructor; a different key
            // would throw KeyNotFoundException.
            deviceType.ModelName = ModelNames[deviceType.ModelId];
            deviceType.VendorName = Name;
            // The capability flags are OR-ed, so the model declares MPEG-4, H.264 and YUV420
            // together.
            deviceType.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities.Mpeg4 | Gardalor.IpDevices.Registration.DevType_Capabilities.H264 | Gardalor.IpDevices.Registration.DevType_Capabilities.Yuv420);
            deviceType.DeviceCapabilities = new List<DeviceEvents.DeviceCapability>
            {
                StreamHelpers.CapabilityPresets.Default
            };
            // The factory runs for each connection. Primary and Iframe always map to
            // DigiviMediaStream, while Secondary and ThreeGp are added only when exactly two
            // sub-stream parameter sets are passed.
            deviceType.StreamFactory = new DeviceEvents.StreamFactory(delegate (Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
            {
                var cgiRequest = new StreamHelpers.ConfiguredStream(conParam, subParams);
                cgiRequest.StreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(DigiviMediaStream);
                cgiRequest.StreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Iframe] = typeof(DigiviMediaStream);
                if (subParams.Length == 2)
                {
                    cgiRequest.StreamTypes[Gardalor.IpDevices.ChannelStreamTypes.Secondary] = typeof(DigiviMediaStream);
                    cgiRequest.StreamTypes[Gardalor.IpDevices.ChannelStreamTypes.ThreeGp] = typeof(DigiviMediaStream);
                }
                return cgiRequest;
            });
            typesProvider.RegisterDeviceType(deviceType);
            // The two channel registrations for this model differ only in VideoFormat, Primary
            // here and Secondary below.
            var capabilities = new DeviceEvents.ChannelRegistration();
            capabilities.ModelId = new Guid("5919C131-7955-4E2D-9CEA-AAF77600F86C");
            capabilities.VideoFormat = Gardalor.Config.VideoStreamFormats.Primary;
            capabilities.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Run;
            capabilities.Streams.SupportedTypes = (Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.Secondary | Gardalor.IpDevices.ChannelStreamTypes.ThreeGp | Gardalor.IpDevices.ChannelStreamTypes.Iframe);
            typesProvider.RegisterChannel(capabilities);
            var capabilities2 = new DeviceEvents.ChannelRegistration();
            capabilities2.ModelId = new Guid("5919C131-7955-4E2D-9CEA-AAF77600F86C");
            capabilities2.VideoFormat = Gardalor.Config.VideoStreamFormats.Secondary;
            capabilities2.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Run;
            capabilities2.Streams.SupportedTypes = (Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.Secondary | Gardalor.IpDevices.ChannelStreamTypes.ThreeGp | Gardalor.IpDevices.ChannelStreamTypes.Iframe);
            typesProvider.RegisterChannel(capabilities2);
        }
        public static Dictionary<Guid, string> ModelNames;
    }
    /// <summary>
    /// Turns an integer bitmask into one DigitalPort per input, from index 0 to count − 1.
    /// </summary>
    internal class DigitalInputsProcessor : Basic.Device.Alarm.DigitalInputs.DigitalInputsHelperBase<int>
    {
        public DigitalInputsProcessor(Action<int, int> insAction, int count) : base(insAction)
        {
            _inputCount = count;
        }
        protected override void _ProcessDigitalInputsData(int data)
        {
            // Only the first _inputCount bits are read: with a count of 4, bits 0 to 3 become
            // ports 0 to 3 and higher bits are ignored.
            for (int i = 0; i < _inputCount; i++)
            {
                int portStatus = StreamHelpers.ByteSearch.GetBit(data, i);
                Gardalor.IpDevices.IO.DigitalPort digitalInput = new Gardalor.IpDevices.IO.DigitalPort(i, portStatus);
                base.AddCurrentDigitalInput(digitalInput);
            }
        }
        private readonly int _inputCount;
    }
    internal static class BroadcastResponseParser
    {
        public static DeviceEvents.DeviceInfo Parse(System.Net.IPEndPoint endPoint, byte[] data)
        {
            // The first 120 bytes are skipped as a fixed header, and replies of 120 bytes or fewer
            // give null. A 150-byte reply has its last 30 bytes decoded as UTF-8.
            if (data.Length <= 120)
            {
                return null;
            }
            string result = Encoding.UTF8.GetString(data, 120, data.Length - 120);
            if (string.IsNullOrEmpty(result))
            {
                return null;
            }
            var response = new DeviceEvents.DeviceInfo();
            response.SetAddress(endPoint.Address.ToString());
            response.SetResolved(true);
            // The whole decoded tail is stored unparsed under one property key, with the sender's
            // address set and the record marked resolved.
            response.GetProperties().Add("MelnonexBroadcastResponseKey", result);
            return response;
        }
    }
}
