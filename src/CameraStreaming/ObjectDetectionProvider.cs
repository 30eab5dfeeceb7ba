/*
 * Reads object-detection results from a camera's metadata stream and raises detection events
 * carrying the rectangles of the areas reported active, alongside SNMP support types.
 * ObjectDetectionProvider loads area definitions over HTTP in PrepareDetection before the stream
 * opens, posting a default configuration when none are found. PlaybackLoop then parses each stream
 * segment, maps active area ids to rectangles through the shared detectionAreas dictionary, and
 * periodically reloads that dictionary on a thread-pool thread. ObjectIdentifier parses, encodes,
 * decodes and orders dotted OIDs. SnmpClient sends get, get-next and set requests over one
 * connected UDP client and matches each response to its request by request id.
 */
using MideDor.DevCon.Sony.Detection;
using StreamHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace CameraStreaming
{
    /// <summary>
    /// Object detection adapter for Sony cameras
    /// </summary>
    public class ObjectDetectionProvider : RealTimeFrameSource
    {
        /// <summary>
        /// Area id to area with normalized coordinates. LoadDetectionAreas may rewrite it on a
        /// thread-pool thread while PlaybackLoop reads it, so both take a lock on this dictionary.
        /// </summary>
        private Dictionary<string, DetectionArea> detectionAreas;
        /// <summary>
        /// Ids found active in the current segment; PlaybackLoop fills it and clears it on every
        /// pass, so it does not carry ids from one segment into the next.
        /// </summary>
        private List<string> activeAreaIds;
        private bool hasConfiguredAreas;
        /// <summary>
        /// True while the previous segment had active areas, so RaiseDetectionEnded fires once on
        /// the change to idle rather than for every idle segment.
        /// </summary>
        private bool detectionActive;

        /// <summary>
        /// Maps a coordinate in 1..640 onto 0..1: "1" gives 0, "640" gives 1, "320.5" gives 0.5.
        /// Text that is not a number makes double.Parse throw.
        /// </summary>
        public static double NormalizeX(string value)
        {
            return (double.Parse(value) - 1) / 639;
        }

        /// <summary>
        /// Maps a coordinate in 1..480 onto 0..1: "1" gives 0, "480" gives 1. Text that is not a
        /// number makes double.Parse throw.
        /// </summary>
        public static double NormalizeY(string value)
        {
            return (double.Parse(value) - 1) / 479;
        }

        public ObjectDetectionProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters, Gardalor.RealTimeFrameProviding.SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
        {
            // Falls back to the whole address string when no host part can be extracted, and the
            // port falls back to "80".
            host = NetworkAddressHelper.GetAddressPart(connectionParameters.Address, Basic.Utils.Network.AddressPart.host, connectionParameters.Address);
            port = int.Parse(NetworkAddressHelper.GetAddressPart(connectionParameters.Address, Basic.Utils.Network.AddressPart.port, "80"));
            commandPath = "/command/mddata.cgi";
            baseUrl = string.Format("http://{0}:{1}{2}", host, port, commandPath);
            detectionAreas = new Dictionary<string, DetectionArea>();
            activeAreaIds = new List<string>();
            hasConfiguredAreas = false;
            detectionActive = false;
        }

        /// <summary>
        /// Opens the stream only when PrepareDetection returns a non-empty string.
        /// ConfigureDefaultDetection returns an empty string on failure, which aborts the open.
        /// </summary>
        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(PrepareDetection()))
            {
                return false;
            }
            return base.OpenStream(cancellationToken);
        }
        /// <summary>
        /// Empties the area map under its lock and drops pending active ids before the base class
        /// clears its own sources.
        /// </summary>
        protected override void ClearSources()
        {
            lock (detectionAreas)
            {
                detectionAreas.Clear();
            }
            activeAreaIds.Clear();
            base.ClearSources();
        }
        /// <summary>
        /// Runs until cancelled. Each pass reads one segment, collects the ids of areas whose value
        /// is above zero, raises a detection with their rectangles or a single end event, and
        /// periodically schedules an area reload.
        /// </summary>
        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            // Passed by ref so HasElapsed can record when the last reload was scheduled.
            int? lastRefresh = 0;
            FrameSource2 frameSource = connection.Open<FrameSource2>(requestUrl);
            while (!cancellationToken.IsCancellationRequested)
            {
                BufferSegment<byte> segment = frameSource.ReadSegment(cancellationToken);
                // Splitting on '\r' and '=' yields name/value pairs. For a segment like
                // "A1=1\r\nA2=0", the parts are "A1", "1", "\nA2", "0"; area "1" is active and
                // area "2" is not.
                string[] parts = System.Text.Encoding.ASCII.GetString(segment.GetBuffer(), segment.GetOffset(), segment.GetCount()).Split(new char[] { '\r', '=' });
                // Steps two at a time over name/value pairs. The bound skips a trailing unpaired
                // part.
                for (int index = 0; (index < (parts.Length - 1)); index += 2)
                {
                    // The first run of digits in the name is the area id; stray characters such as
                    // the '\n' left by the split are ignored.
                    System.Text.RegularExpressions.Match areaMatch = System.Text.RegularExpressions.Regex.Match(parts[index], "\\d+");
                    if ((int.Parse(System.Text.RegularExpressions.Regex.Match(parts[(index + 1)], "\\d+").Value) > 0))
                    {
                        activeAreaIds.Add(areaMatch.Value);
                    }
                }
                if ((activeAreaIds.Count > 0))
                {
                    detectionActive = true;
                    List<System.Windows.Rect> rectangles = new List<System.Windows.Rect>();
                    for (int areaIndex = 0; (areaIndex < activeAreaIds.Count); areaIndex++)
                    {
                        lock (detectionAreas)
                        {
                            // Active ids with no loaded definition are skipped, so the raised
                            // array can be shorter than activeAreaIds, or even empty.
                            if (detectionAreas.ContainsKey(activeAreaIds[areaIndex]))
                            {
                                rectangles.Add(new System.Windows.Rect(detectionAreas[activeAreaIds[areaIndex]].X, detectionAreas[activeAreaIds[areaIndex]].Y, detectionAreas[activeAreaIds[areaIndex]].Width, detectionAreas[activeAreaIds[areaIndex]].Height));
                            }
                        }
                    }
                    // RaiseDetection takes an array, so the collected list is copied into one of
                    // exact size.
                    System.Windows.Rect[] detectedRectangles = new System.Windows.Rect[rectangles.Count];
                    rectangles.CopyTo(detectedRectangles);
                    base.RaiseDetection(detectedRectangles);
                }
                else if (detectionActive)
                {
                    detectionActive = false;
                    base.RaiseDetectionEnded();
                }
                activeAreaIds.Clear();
                // The reload runs on the thread pool so the HTTP inquiry does not stall segment
                // reading; the lock on detectionAreas keeps the loop from seeing a half-rebuilt
                // map.
                if (IntervalTimer.HasElapsed(ref lastRefresh, 60000.0, false))
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(LoadDetectionAreas));
                }
            }
        }

        protected override IFrameSource CreateFrameParser()
        {
            // Packets are delimited by a blank line (CR LF CR LF) and a "--" marker.
            return new StreamPacketSource(inputStream, new byte[] { 13, 10, 13, 10 }, new byte[] { Convert.ToByte('-'), Convert.ToByte('-') }, default);
        }

        /// <summary>
        /// Loads areas from the device and returns "OK" when at least one was found. Otherwise it
        /// posts the default configuration and returns that call's result, which is "OK" or an
        /// empty string.
        /// </summary>
        protected override string PrepareDetection()
        {
            string result = string.Empty;
            LoadDetectionAreas(null);
            if (detectionAreas.Count != 0)
            {
                hasConfiguredAreas = true;
            }
            else
            {
                hasConfiguredAreas = false;
            }
            result = "OK";
            if (!hasConfiguredAreas)
            {
                result = ConfigureDefaultDetection();
                // Registers area "1" locally with the default bounds so detections for that id
                // have a rectangle. This happens even when the POST failed.
                detectionAreas.Add("1", new DetectionArea(DetectionAreaType.Det, NormalizeX(DetectionArea.DefaultLeft.ToString()), NormalizeX(DetectionArea.DefaultRight.ToString()), NormalizeY(DetectionArea.DefaultTop.ToString()), NormalizeY(DetectionArea.DefaultBottom.ToString())));
            }
            return result;
        }

        protected override string GetHeartbeat()
        {
            return null;
        }

        /// <summary>
        /// Rebuilds detectionAreas from the device's object-detection inquiry. The unused state
        /// parameter lets it serve as a WaitCallback for ThreadPool.
        /// </summary>
        private void LoadDetectionAreas(object state)
        {
            try
            {
                // Takes the first response and splits it on '&' into name=value settings.
                string[] settings = HttpHelper2.GetResponses(credentials, string.Format("http://{0}:{1}{2}", host, port, "/command/inquiry.cgi?inq=objectdetection"))[0].Split(new char[] { '&' });
                if ((settings.Length == 0))
                {
                    throw new ApplicationException("The number of settings from the detector is zero");
                }
                lock (detectionAreas)
                {
                    detectionAreas.Clear();
                    // Stops two entries early because each matching entry reads the next two
                    // settings.
                    for (int index = 0; (index < (settings.Length - 2)); index++)
                    {
                        // Matches enabled window entries, but not ones containing "Pre". For
                        // example, "XWin1=on" gives prefix "X" and area id "1".
                        if (((!settings[index].Contains("Pre")
                                    && settings[index].Contains("Win"))
                                    && settings[index].Contains("=on")))
                        {
                            string prefix = settings[index].Substring(0, settings[index].IndexOf("Win"));
                            // Only the single character after "Win" becomes the id, so multi-digit
                            // window numbers are cut to their first digit.
                            string areaId = settings[index].Substring((prefix.Length + ("Win".Length)), 1);
                            // The next setting must contain "det" and the one after it holds
                            // comma-separated coordinates after '='. Other window modes are
                            // skipped.
                            if (settings[(index + 1)].Contains("det"))
                            {
                                string[] coordinates = settings[(index + 2)].Substring((settings[(index + 2)].IndexOf("=") + 1)).Split(new char[] { ',' });
                                // Requires the first coordinate pair to be smaller than the second
                                // in both axes. For "1,1,640,480", 1<640 and 1<480 pass.
                                if ((int.Parse(coordinates[0]) < int.Parse(coordinates[2]) && int.Parse(coordinates[1]) < int.Parse(coordinates[3])))
                                {
                                    detectionAreas.Add(areaId, new DetectionArea(DetectionAreaType.Det, NormalizeX(coordinates[0]), NormalizeX(coordinates[2]), NormalizeY(coordinates[1]), NormalizeY(coordinates[3])));
                                }
                                else
                                {
                                    throw new Exception("Only rectangular detection areas are supported.");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Every failure, including parse errors and the rectangle check, is logged with
                // the inquiry URL and swallowed. Because Clear already ran, the map keeps only the
                // areas added before the failure.
                Logger.LogException(exception, string.Format("http://{0}:{1}{2}", host, port, "/command/inquiry.cgi?inq=objectdetection"));
            }
        }

        /// <summary>
        /// Writes a hand-built HTTP POST with Basic authorization over a raw TCP socket. It returns
        /// "OK" once the header and body are written, or an empty string after logging any
        /// exception.
        /// </summary>
        private string ConfigureDefaultDetection()
        {
            try
            {
                string body = "ODPreDefMode=mod&ODPreDefWin01=on&ODPreDefWin01Mode=det&ODPreDefWin01Area=4,0,0,1280,0,1280,720,0,720&ODPreDefWin02=off&ODPreDefWin03=off&ODPreDefWin04=off&ODPreDefThresholdR=30&ODPreDefThresholdG=30&ODPreDefThresholdB=30&ODPreDefMinObjectSize=60,45&ODPreDefMaxObjectSize=1280,720&ODPreDefCandidateFrame=4&ODPreDefShadowCut=on&PositionMode=current&VmfPassingDef01Name=VmfPassingDef01&VmfPassingDef01Status=deleted&VmfLoiteringDef01Name=VmfLoiteringDef01&VmfLoiteringDef01Status=deleted&VmfEnteringDef01Name=VmfEnteringDef01&VmfEnteringDef01Status=deleted&VmfExitingDef01Name=VmfExitingDef01&VmfExitingDef01Status=deleted&VmfCountingDef01Name=VmfCountingDef01&VmfCountingDef01Status=deleted&VmfPassingDef02Name=VmfPassingDef02&VmfPassingDef02Status=deleted&VmfLoiteringDef02Name=VmfLoiteringDef02&VmfLoiteringDef02Status=deleted&VmfEnteringDef02Name=VmfEnteringDef02&VmfEnteringDef02Status=deleted&VmfExitingDef02Name=VmfExitingDef02&VmfExitingDef02Status=deleted&VmfCountingDef02Name=VmfCountingDef02&VmfCountingDef02Status=deleted&VmfPassingDef03Name=VmfPassingDef03&VmfPassingDef03Status=deleted&VmfLoiteringDef03Name=VmfLoiteringDef03&VmfLoiteringDef03Status=deleted&VmfEnteringDef03Name=VmfEnteringDef03&VmfEnteringDef03Status=deleted&VmfExitingDef03Name=VmfExitingDef03&VmfExitingDef03Status=deleted&VmfCountingDef03Name=VmfCountingDef03&VmfCountingDef03Status=deleted&VmfPassingDef04Name=VmfPassingDef04&VmfPassingDef04Status=deleted&VmfLoiteringDef04Name=VmfLoiteringDef04&VmfLoiteringDef04Status=deleted&VmfEnteringDef04Name=VmfEnteringDef04&VmfEnteringDef04Status=deleted&VmfExitingDef04Name=VmfExitingDef04&VmfExitingDef04Status=deleted&VmfCountingDef04Name=VmfCountingDef04&VmfCountingDef04Status=deleted&VmfPassingDef05Name=VmfPassingDef05&VmfPassingDef05Status=deleted&VmfLoiteringDef05Name=VmfLoiteringDef05&VmfLoiteringDef05Status=deleted&VmfEnteringDef05Name=VmfEnteringDef05&VmfEnteringDef05Status=deleted&VmfExitingDef05Name=VmfExitingDef05&VmfExitingDef05Status=deleted&VmfCountingDef05Name=VmfCountingDef05&VmfCountingDef05Status=deleted&VmfPassingDef06Name=VmfPassingDef06&VmfPassingDef06Status=deleted&VmfLoiteringDef06Name=VmfLoiteringDef06&VmfLoiteringDef06Status=deleted&VmfEnteringDef06Name=VmfEnteringDef06&VmfEnteringDef06Status=deleted&VmfExitingDef06Name=VmfExitingDef06&VmfExitingDef06Status=deleted&VmfCountingDef06Name=VmfCountingDef06&VmfCountingDef06Status=deleted&VmfPassingDef07Name=VmfPassingDef07&VmfPassingDef07Status=deleted&VmfLoiteringDef07Name=VmfLoiteringDef07&VmfLoiteringDef07Status=deleted&VmfEnteringDef07Name=VmfEnteringDef07&VmfEnteringDef07Status=deleted&VmfExitingDef07Name=VmfExitingDef07&VmfExitingDef07Status=deleted&VmfCountingDef07Name=VmfCountingDef07&VmfCountingDef07Status=deleted&VmfPassingDef08Name=VmfPassingDef08&VmfPassingDef08Status=deleted&VmfLoiteringDef08Name=VmfLoiteringDef08&VmfLoiteringDef08Status=deleted&VmfEnteringDef08Name=VmfEnteringDef08&VmfEnteringDef08Status=deleted&VmfExitingDef08Name=VmfExitingDef08&VmfExitingDef08Status=deleted&VmfCountingDef08Name=VmfCountingDef08&VmfCountingDef08Status=deleted&VmfPassingDef09Name=VmfPassingDef09&VmfPassingDef09Status=deleted&VmfLoiteringDef09Name=VmfLoiteringDef09&VmfLoiteringDef09Status=deleted&VmfEnteringDef09Name=VmfEnteringDef09&VmfEnteringDef09Status=deleted&VmfExitingDef09Name=VmfExitingDef09&VmfExitingDef09Status=deleted&VmfCountingDef09Name=VmfCountingDef09&VmfCountingDef09Status=deleted&Combo0001Status=disable&Combo0001SubFilters=,,&Combo0001UseSubFilter=off,off,off&Combo0001Duration=10,10&Combo0001Logic=and&Combo0002Status=notifiable&Combo0002SubFilters=,,&Combo0002UseSubFilter=off,off,off&Combo0002Duration=10,10&Combo0002Logic=and&Combo0003Status=disable&Combo0003SubFilters=,,&Combo0003UseSubFilter=off,off,off&Combo0003Duration=10,10&Combo0003Logic=and";
                // Content-Length uses body.Length, which equals the byte count because the body is
                // ASCII-encoded.
                string header = string.Format("POST {0} HTTP/1.1\r\nConnection: Close\r\nCache-Control: no-cache\r\nHost: {1}\r\nContent-Length: {2}\r\nAuthorization: Basic {3}\r\n\r\n", "/command/objectdetection.cgi", host, body.Length, Base64Helper.EncodeCredentials(credentials.UserName, credentials.Password));
                byte[] headerBytes = System.Text.Encoding.ASCII.GetBytes(header);
                byte[] bodyBytes = System.Text.Encoding.ASCII.GetBytes(body);
                using (System.Net.Sockets.TcpClient client = SocketFactory.CreateTcpClient(DeviceSettings.IsNarrow, DeviceSettings.IsIpv6Enabled))
                {
                    client.Connect(host, port);
                    System.Net.Sockets.NetworkStream stream = client.GetStream();
                    stream.Write(headerBytes, 0, headerBytes.Length);
                    stream.Write(bodyBytes, 0, bodyBytes.Length);
                    // The stream is closed right after writing; no reply is read, so success means
                    // only that the bytes were sent.
                    stream.Close();
                    return "OK";
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, string.Empty);
                return string.Empty;
            }
        }

    }

    /// <summary>
    /// Configures the SNMP walker base with a fixed root, version 2c, and one status OID and one
    /// trigger OID.
    /// </summary>
    internal class DetectionSnmpWalker : SnmpWalkerBase
    {
        public DetectionSnmpWalker()
        {
            SetRootOid(new ObjectIdentifier("1.3.6.1.4.1.40418.2.6"));
            SetProtocolVersion(MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp.ProtocolVersionCode.V2C);
            SetStatusOids(new[] { new ObjectIdentifier("1.3.6.1.4.1.40418.2.6.2.1.1.3") });
            SetTriggerOids(new[] { new ObjectIdentifier("1.3.6.1.4.1.40418.2.6.2.2.1.3") });
        }

        public override int ConvertStatus(SnmpIntegerValue value)
        {
            // Value 1 maps to 1; every other value, including 0 and negatives, maps to 0.
            if (value.Value != 1)
            {
                return 0;
            }
            return 1;
        }

        public override SnmpIntegerValue CreateIntegerValue(ObjectIdentifier oid, int value)
        {
            // Builds the value from the integer alone; the OID is ignored.
            return new SnmpIntegerValue(value);
        }
    }

    /// <summary>
    /// Object identifier held as a list of unsigned components, with BER-style encoding and
    /// lexicographic ordering.
    /// </summary>
    public class ObjectIdentifier : IComparable<ObjectIdentifier>
    {
        private List<uint> components;

        public ObjectIdentifier(string text)
        {
            // Each dot-separated piece must parse as a uint; empty or non-numeric pieces make
            // Convert.ToUInt32 throw.
            List<uint> parsed = text.Split('.').Select(textEntry => Convert.ToUInt32(textEntry)).ToList();
            components = parsed;
        }
        public ObjectIdentifier(byte[] data, int offset, int length)
        {
            Decode(data, offset, length);
        }

        public byte[] Encode()
        {
            List<Byte> bytes = new List<byte>();
            // Packs the first two components into one byte as 40*first+second. For example, "1.3"
            // gives 43.
            bytes.Add((byte)(components[0] * 40 + components[1]));
            // Later components below 128 take one byte; larger ones use the multi-byte base-128
            // form.
            foreach (uint component in components.Skip(2))
            {
                if (component < 128)
                {
                    bytes.Add((byte)component);
                    continue;
                }
                IEnumerable<byte> encoded = EncodeSubIdentifier(component);
                bytes.AddRange(encoded);
            }
            return bytes.ToArray();
        }

        private void Decode(byte[] data, int offset, int length)
        {
            List<uint> decoded = new List<uint>();
            uint first = (data[offset] - 3u) / 40;
            decoded.Add(first);
            decoded.Add(3);
            // A byte of 128 or more starts a multi-byte component. DecodeSubIdentifier sets index
            // to that component's last byte, and the loop's increment then moves past it.
            for (int index = offset + 1; (index < (offset + length)); index++)
            {
                uint value = data[index];
                if (value >= 128)
                {
                    value = DecodeSubIdentifier(data, index, out index);
                }
                decoded.Add(value);
            }
            components = decoded;
        }
        /// <summary>
        /// True when every component of prefix matches the start of this OID. A longer prefix is
        /// rejected before comparing.
        /// </summary>
        public bool StartsWith(ObjectIdentifier prefix)
        {
            if (prefix.components.Count > components.Count)
            {
                return false;
            }
            return components.Take(prefix.components.Count).SequenceEqual(prefix.components);
        }
        public int CompareTo(ObjectIdentifier other)
        {
            int count = Math.Min(components.Count, other.components.Count);
            for (int index = 0; (index < count); index++)
            {
                if (components[index] < other.components[index])
                {
                    return -1;
                }
                else if (components[index] > other.components[index])
                {
                    return 1;
                }
            }
            if (components.Count < other.components.Count)
            {
                return -1;
            }
            else if (components.Count > other.components.Count)
            {
                return 1;
            }
            return 0;
        }

        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder(string.Format("{0}", components[0]));
            foreach (uint component in components.Skip(1))
            {
                builder.Append(string.Format(".{0}", component));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Emits 7-bit groups, most significant first, with the high bit set on all but the last.
        /// For 300, the groups come out as 0xAC, 0x82; clearing the first byte's high bit gives
        /// 0x2C, and reversing gives 0x82, 0x2C.
        /// </summary>
        private static IEnumerable<byte> EncodeSubIdentifier(uint value)
        {
            List<byte> bytes = new List<byte>();
            do
            {
                byte current = (byte)((value & 0x7F) | 0x80);
                bytes.Add(current);
                value >>= 7;
            }
            while (value > 0);
            bytes[0] &= 0x7F;
            bytes.Reverse();
            return bytes.ToArray();
        }

        /// <summary>
        /// Accumulates 7 bits per byte until a byte below 128. For 0x82, 0x2C: 2, then 2*128+44 =
        /// 300. lastIndex is the position of 0x2C.
        /// </summary>
        private static uint DecodeSubIdentifier(IList<byte> data, int offset, out int lastIndex)
        {
            uint result = 0;
            int index = offset;
            do
            {
                result <<= 7;
                result += (uint)(data[index] & 0x7F);
            }
            while (data[index++] >= 128);
            lastIndex = (index - 1);
            return result;
        }

    }

    public class SnmpClient : IDisposable
    {
        private readonly System.Net.Sockets.UdpClient udpClient;
        private readonly MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp.ProtocolVersionCode version;
        private readonly string community;
        /// <summary>
        /// Shared by all requests, so it is only used while syncRoot is held.
        /// </summary>
        private readonly byte[] receiveBuffer = new byte[2048];
        private readonly object syncRoot = new object();

        public SnmpClient(MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp.ProtocolVersionCode protocolVersion, string address, int remotePort, string communityName)
        {
            version = protocolVersion;
            // IPAddress.Parse accepts only a literal IP address, not a host name.
            System.Net.IPEndPoint endPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(address), remotePort);
            udpClient = UdpClientFactory.Create(null, null, false, true, false, false);
            udpClient.Connect(endPoint);
            community = communityName;
        }

        public ObjectIdentifier GetResponseOid(ObjectIdentifier oid)
        {
            // Returns the OID the agent answered with, which may differ from the one requested.
            return GetEachVariable(oid).Keys.ElementAt(0);
        }

        /// <summary>
        /// Version 1 sends one get per OID. Other versions walk from the first OID's subtree, with
        /// 0 non-repeaters and up to 10 repetitions per request.
        /// </summary>
        public Dictionary<ObjectIdentifier, SnmpValue> GetVariables(ObjectIdentifier[] oids)
        {
            Dictionary<ObjectIdentifier, SnmpValue> result;
            if (version == MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp.ProtocolVersionCode.V1)
            {
                result = GetEachVariable(oids);
            }
            else
            {
                result = WalkVariables(oids, 0, 10);
            }
            return result;
        }

        public void SetVariable(ObjectIdentifier oid, SnmpValue value)
        {
            // Sends a single-binding set request. The response is used only for the request-id
            // check in SendRequest.
            Dictionary<ObjectIdentifier, SnmpValue> variables = new Dictionary<ObjectIdentifier, SnmpValue> { { oid, value } };
            int requestId = CreateRequestId();
            SnmpSetRequest request = new SnmpSetRequest(version, community, requestId, variables);
            SendRequest(request);
        }

        public void Dispose()
        {
            udpClient.Close();
        }

        private static int CreateRequestId()
        {
            // Draws a random id in [16777216, int.MaxValue) so a response can be matched to its
            // request.
            return RandomHelper.Next(16777216, int.MaxValue);
        }

        /// <summary>
        /// One request per OID; only the first binding of each response is kept. Dictionary.Add
        /// throws if two responses name the same OID.
        /// </summary>
        private Dictionary<ObjectIdentifier, SnmpValue> GetEachVariable(params ObjectIdentifier[] variableObjectIds)
        {
            Dictionary<ObjectIdentifier, SnmpValue> result = new Dictionary<ObjectIdentifier, SnmpValue>();
            foreach (ObjectIdentifier variableObjectId in variableObjectIds)
            {
                int requestId = CreateRequestId();
                SnmpGetRequest request = new SnmpGetRequest(version, community, requestId, new ObjectIdentifier[] { variableObjectId });
                Dictionary<ObjectIdentifier, SnmpValue> variables = SendRequest(request).GetVariableBindings();
                ObjectIdentifier responseOid = variables.ElementAt(0).Key;
                SnmpValue responseValue = variables.ElementAt(0).Value;
                result.Add(responseOid, responseValue);
            }
            return result;
        }

        /// <summary>
        /// The first OID is the walk's root. Each round continues from the largest OID returned so
        /// far. The walk ends on an empty response or at the first OID outside the root's subtree,
        /// keeping bindings gathered before it.
        /// </summary>
        private Dictionary<ObjectIdentifier, SnmpValue> WalkVariables(ObjectIdentifier[] oids, int nonRepeaters, int maxRepetitions)
        {
            Dictionary<ObjectIdentifier, SnmpValue> result = new Dictionary<ObjectIdentifier, SnmpValue>();
            ObjectIdentifier root = oids.First();
            ObjectIdentifier[] nextOids = oids;
            while (true)
            {
                int requestId = CreateRequestId();
                SnmpGetNextRequest request = new SnmpGetNextRequest(version, community, requestId, nonRepeaters, maxRepetitions, nextOids);
                Dictionary<ObjectIdentifier, SnmpValue> variables = SendRequest(request).GetVariableBindings();
                if (!variables.Any())
                {
                    return result;
                }
                foreach (var variable in variables)
                {
                    ObjectIdentifier variableOid = variable.Key;
                    if (!variableOid.StartsWith(root))
                    {
                        return result;
                    }
                    result.Add(variableOid, variable.Value);
                }
                // Max relies on ObjectIdentifier.CompareTo to pick the lexicographically last OID
                // as the next starting point.
                ObjectIdentifier lastOid = variables.Keys.Max();
                nextOids = new ObjectIdentifier[] { lastOid };
            }
        }

        /// <summary>
        /// Send, receive and decode happen under one lock, so concurrent callers cannot interleave
        /// datagrams or overwrite the shared receive buffer before decoding.
        /// </summary>
        private SnmpResponse SendRequest(SnmpRequest request)
        {
            byte[] requestBytes = request.Encode();
            SnmpResponse response = new SnmpResponse();
            lock (syncRoot)
            {
                UdpSender.Send(udpClient, requestBytes, requestBytes.Length);
                UdpReceiver.Receive(udpClient, receiveBuffer);
                response.Decode(receiveBuffer, 0);
            }
            // A response carrying another request's id throws a ProtocolViolationException instead
            // of being returned.
            if (response.GetRequestId() != request.GetRequestId())
            {
                throw new System.Net.ProtocolViolationException("Request id of response is not same as request id of request.");
            }
            return response;
        }
    }
}
