/*
 * Polls the camera's /command/mddata.cgi stream and turns lines that report triggered detection
 * zones into motion events. OpenStream first loads the zone rectangles from the camera's object
 * detection settings, or posts a default setup and registers one zone for the whole frame.
 * PlaybackLoop parses each chunk into zone number and value pairs, looks up the zones that fired,
 * and raises OnMotionDetected with their rectangles. It raises OnNoMotionDetected once when a
 * triggered state ends. The zone dictionary is guarded by a lock because a periodic reload runs on
 * the thread pool while the loop reads it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Utils.Network;

/// <summary>
/// Получение от камеры данных о срабатывании зон детектирования.
/// </summary>
public class ObjectDetectionProvider : HttpStreamSourceBase
{
    /// <summary>
    /// Словарь зон детектирования.
    /// </summary>
    private Dictionary<string, DetectionArea> _DetectionRectangles;

    /// <summary>
    /// Список номеров сработавших зон детектирования.
    /// </summary>
    private List<string> _triggeredRegions;

    /// <summary>
    /// Найдены ли зоны детектирования с помощью метода CheckDetectorSupporting.
    /// </summary>
    private bool _isCheckedDetection;

    /// <summary>
    /// Были ли сработавшие зоны в предыдущем пакете.
    /// </summary>
    private bool _isTriggered;

    /// <summary>
    /// Получение относительной координаты X из данных абсолютной координаты зоны детектирования.
    /// </summary>
    public static double NormalizeX(string selectedValue)
    {
        // Maps an absolute X in the 1..640 grid to 0..1, for example "1" gives 0 and "640" gives
        // (640 - 1) / 639 = 1.
        var coor = double.Parse(selectedValue);
        return (coor - 1) / 639;
    }

    /// <summary>
    ///  Получение относительной координаты Y из данных абсолютной координаты зоны детектирования.
    /// </summary>
    public static double DefineRelativeCoorY(string selectedValue)
    {
        // Same mapping for Y over the 1..480 grid, so "480" gives 479 / 479 = 1 and "240" gives
        // about 0.497.
        var coor = double.Parse(selectedValue);
        return (coor - 1) / 479;
    }

    public ObjectDetectionProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        auxiliaryText = "/command/mddata.cgi";
        ContentBase = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);
        // Keys are the zone digits read from the camera, and values hold rectangles in 0..1
        // coordinates.
        _DetectionRectangles = new Dictionary<string, DetectionArea>();
        _triggeredRegions = new List<string>();
        _isCheckedDetection = false;
        _isTriggered = false;
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        // An empty result means the default detection setup could not be posted, and the stream is
        // then not opened.
        if (string.IsNullOrEmpty(ConfigureDetection()))
            return false;
        return base.OpenStream(token);
    }

    protected override void ClearSources()
    {
        // Cleared under the same lock that the reload and the lookups in PlaybackLoop use.
        lock (_DetectionRectangles)
        {
            _DetectionRectangles.Clear();
        }
        _triggeredRegions.Clear();
        base.ClearSources();
    }

    protected override void PlaybackLoop(System.Threading.CancellationToken token)
    {
        // State for TimeoutHelper.TryExpire, which decides when the next zone reload is due.
        int? endTime = 0;
        var readInquery = frameAssembler.CreateParser<PatternParser2>(frameSource);
        while (!token.IsCancellationRequested)
        {
            var responsePacket = readInquery.ReadChunk(token);
            // Splitting on both CR and '=' turns "Win1=1\r\nWin2=0" into ["Win1", "1", "\nWin2",
            // "0"], which is name, value, name, value.
            var lines = Encoding.ASCII.GetString(responsePacket.Buffer, responsePacket.BeginOffset, responsePacket.Length).Split(
            new[] { '\r', '=' });
            // Stepping by two pairs each name with its value; stopping at Length - 1 means a
            // trailing name without a value is ignored.
            for (int i = 0; i < lines.Length - 1; i += 2)
            {
                // The first run of digits in the name is the zone number, so "\nWin2" gives "2"
                // and the leading newline is ignored.
                var regionNumber = System.Text.RegularExpressions.Regex.Match(lines[i], @"\d+");
                var isTrigger = System.Text.RegularExpressions.Regex.Match(lines[i + 1], @"\d+");
                // Any value above zero counts as triggered; in the example above only zone "1" is
                // added.
                if (int.Parse(isTrigger.Value) > 0)
                    _triggeredRegions.Add(regionNumber.Value);
            }
            // This branch marks the triggered state, which the else branch later uses to raise
            // OnNoMotionDetected only once.
            if (_triggeredRegions.Count > 0)
            {
                _isTriggered = true;
                var rects = new List<System.Windows.Rect>();
                for (int i = 0; i < _triggeredRegions.Count; i++)
                {
                    lock (_DetectionRectangles)
                    {
                        // Zone numbers with no loaded rectangle are skipped, so OnMotionDetected
                        // can receive an empty array.
                        if (_DetectionRectangles.ContainsKey(_triggeredRegions[i]))
                            rects.Add(new System.Windows.Rect(_DetectionRectangles[_triggeredRegions[i]].Left,
               _DetectionRectangles[_triggeredRegions[i]].Top, _DetectionRectangles[_triggeredRegions[i]].Width, _DetectionRectangles[_triggeredRegions[i]].Height));
                    }
                }
                var resultRects = new System.Windows.Rect[rects.Count];
                rects.CopyTo(resultRects);
                // The rectangles are in 0..1 coordinates, for example (0, 0, 1, 1) for the default
                // full-frame zone.
                OnMotionDetected(resultRects);
            }
            else
            {
                // This fires only on the first packet without triggers after a triggered one;
                // later quiet packets raise nothing.
                if (_isTriggered)
                {
                    _isTriggered = false;
                    OnNoMotionDetected();
                }
            }
            // The list is reused for every packet, so it must be emptied before the next one is
            // parsed.
            _triggeredRegions.Clear();
            if (TimeoutHelper.TryExpire(ref endTime, 60000, false))
            {
                // The reload runs on the thread pool so the read loop does not wait for the HTTP
                // inquiry; the lock keeps the two apart.
                System.Threading.ThreadPool.QueueUserWorkItem((_) => CheckDetectorSupporting(_));
            }
        }
    }

    protected override ChunkParser CreateRtpParser()
    {
        // Chunks are cut between a CR LF CR LF sequence and a pair of hyphens, which gives the
        // name=value text that PlaybackLoop parses.
        return new BorderPatternMatcher(responseStream, new byte[] { 0x0D, 0x0A, 0x0D, 0x0A }, new byte[] { Convert.ToByte('-'), Convert.ToByte('-') }, IncomingBorder.NoBorders);
    }

    protected string ConfigureDetection()
    {
        string explanation = string.Empty;
        // This call is synchronous, so the zone count checked next reflects the camera's current
        // settings.
        CheckDetectorSupporting(null);
        if (_DetectionRectangles.Count != 0)
        {
            _isCheckedDetection = true;
        }
        else
        {
            _isCheckedDetection = false;
        }
        explanation = "OK";
        if (!_isCheckedDetection)
        {
            // When the camera reports no zones, a default configuration is posted, and its result
            // ("OK" or empty) is what ConfigureDetection returns.
            explanation = SetParametersDetect();
            // Registers zone "1" over the whole grid; normalising 1, 640, 1 and 480 gives Left 0,
            // Right 1, Top 0 and Bottom 1.
            _DetectionRectangles.Add("1", new DetectionArea(MideDor.DevCon.Sony.Detection.DetectionAreaType.Det, NormalizeX(DetectionArea.MinX.ToString()), NormalizeX(DetectionArea.MaxX.ToString()),
                DefineRelativeCoorY(DetectionArea.MinY.ToString()), DefineRelativeCoorY(DetectionArea.MaxY.ToString())));
        }
        return explanation;
    }

    protected string GetOptionalRequest()
    {
        return null;
    }

    private void CheckDetectorSupporting(object obj)
    {
        try
        {
            // Reads the camera's object detection settings; the first returned line holds all of
            // them as '&'-separated name=value pairs.
            var lines = HttpDeviceHelper.GetLines(credentials, string.Format("http://{0}:{1}{2}", ipAddress, port, "/command/inquiry.cgi?inq=objectdetection"));
            var everything = lines[0].Split(new[] { '&' });
            if (everything.Length == 0)
                throw new ApplicationException("Количество настроек у детектора равно нулю");
            lock (_DetectionRectangles)
            {
                _DetectionRectangles.Clear();
                // Stopping two entries before the end keeps the lookahead to i + 1 and i + 2
                // inside the array.
                for (int i = 0; i < everything.Length - 2; i++)
                {
                    // Only enabled window entries are used, and names containing "Pre" are
                    // excluded.
                    if (!everything[i].Contains("Pre") && everything[i].Contains("Win") && everything[i].Contains("=on"))
                    {
                        // For an entry such as "ODWin1=on", number is the prefix "OD" and digit is
                        // the single character "1" right after "Win", which becomes the dictionary
                        // key.
                        var number = everything[i].Substring(0, everything[i].IndexOf("Win"));
                        var digit = everything[i].Substring(number.Length + "Win".Length, 1);
                        // The window counts only if the next entry contains "det", and the entry
                        // after it must then hold its coordinates.
                        if (everything[i + 1].Contains("det"))
                        {
                            // The text after '=' is split into left, top, right and bottom, so
                            // "...=1,1,640,480" gives ["1", "1", "640", "480"].
                            var coordinates = everything[i + 2].Substring(everything[i + 2].IndexOf("=") + 1).Split(new[] { ',' });
                            // Left must be below right and top below bottom; otherwise the
                            // exception ends the scan, and zones added before it stay in the
                            // dictionary.
                            if (int.Parse(coordinates[0]) < int.Parse(coordinates[2]) && int.Parse(coordinates[1]) < int.Parse(coordinates[3]))
                            {
                                // A repeated digit makes Add throw, which also ends the scan
                                // through the catch below.
                                _DetectionRectangles.Add(digit, new DetectionArea(MideDor.DevCon.Sony.Detection.DetectionAreaType.Det, NormalizeX(coordinates[0]), NormalizeX(coordinates[2]),
                               DefineRelativeCoorY(coordinates[1]), DefineRelativeCoorY(coordinates[3])));
                            }
                            else
                                throw new Exception("Поддерживаются только прямоугольные области детектирования");
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Every failure here is only logged, so the caller finds out through the zone count,
            // which may be zero.
            Logger.LogError(ex, string.Format("http://{0}:{1}{2}", ipAddress, port, "/command/inquiry.cgi?inq=objectdetection"));
        }
    }

    /// <summary>
    /// Метод задания области детектирования.
    /// </summary>
    private string SetParametersDetect()
    {
        try
        {
            // Fixed form body that the camera's object detection settings are posted with.
            var postData = "ODPreDefMode=mod&ODPreDefWin01=on&ODPreDefWin01Mode=det&ODPreDefWin01Area=4,0,0,1280,0,1280,720,0,720&ODPreDefWin02=off&ODPreDefWin03=off&ODPreDefWin04=off&ODPreDefThresholdR=30&ODPreDefThresholdG=30&ODPreDefThresholdB=30&ODPreDefMinObjectSize=60,45&ODPreDefMaxObjectSize=1280,720&ODPreDefCandidateFrame=4&ODPreDefShadowCut=on&PositionMode=current&VmfPassingDef01Name=VmfPassingDef01&VmfPassingDef01Status=deleted&VmfLoiteringDef01Name=VmfLoiteringDef01&VmfLoiteringDef01Status=deleted&VmfEnteringDef01Name=VmfEnteringDef01&VmfEnteringDef01Status=deleted&VmfExitingDef01Name=VmfExitingDef01&VmfExitingDef01Status=deleted&VmfCountingDef01Name=VmfCountingDef01&VmfCountingDef01Status=deleted&VmfPassingDef02Name=VmfPassingDef02&VmfPassingDef02Status=deleted&VmfLoiteringDef02Name=VmfLoiteringDef02&VmfLoiteringDef02Status=deleted&VmfEnteringDef02Name=VmfEnteringDef02&VmfEnteringDef02Status=deleted&VmfExitingDef02Name=VmfExitingDef02&VmfExitingDef02Status=deleted&VmfCountingDef02Name=VmfCountingDef02&VmfCountingDef02Status=deleted&VmfPassingDef03Name=VmfPassingDef03&VmfPassingDef03Status=deleted&VmfLoiteringDef03Name=VmfLoiteringDef03&VmfLoiteringDef03Status=deleted&VmfEnteringDef03Name=VmfEnteringDef03&VmfEnteringDef03Status=deleted&VmfExitingDef03Name=VmfExitingDef03&VmfExitingDef03Status=deleted&VmfCountingDef03Name=VmfCountingDef03&VmfCountingDef03Status=deleted&VmfPassingDef04Name=VmfPassingDef04&VmfPassingDef04Status=deleted&VmfLoiteringDef04Name=VmfLoiteringDef04&VmfLoiteringDef04Status=deleted&VmfEnteringDef04Name=VmfEnteringDef04&VmfEnteringDef04Status=deleted&VmfExitingDef04Name=VmfExitingDef04&VmfExitingDef04Status=deleted&VmfCountingDef04Name=VmfCountingDef04&VmfCountingDef04Status=deleted&VmfPassingDef05Name=VmfPassingDef05&VmfPassingDef05Status=deleted&VmfLoiteringDef05Name=VmfLoiteringDef05&VmfLoiteringDef05Status=deleted&VmfEnteringDef05Name=VmfEnteringDef05&VmfEnteringDef05Status=deleted&VmfExitingDef05Name=VmfExitingDef05&VmfExitingDef05Status=deleted&VmfCountingDef05Name=VmfCountingDef05&VmfCountingDef05Status=deleted&VmfPassingDef06Name=VmfPassingDef06&VmfPassingDef06Status=deleted&VmfLoiteringDef06Name=VmfLoiteringDef06&VmfLoiteringDef06Status=deleted&VmfEnteringDef06Name=VmfEnteringDef06&VmfEnteringDef06Status=deleted&VmfExitingDef06Name=VmfExitingDef06&VmfExitingDef06Status=deleted&VmfCountingDef06Name=VmfCountingDef06&VmfCountingDef06Status=deleted&VmfPassingDef07Name=VmfPassingDef07&VmfPassingDef07Status=deleted&VmfLoiteringDef07Name=VmfLoiteringDef07&VmfLoiteringDef07Status=deleted&VmfEnteringDef07Name=VmfEnteringDef07&VmfEnteringDef07Status=deleted&VmfExitingDef07Name=VmfExitingDef07&VmfExitingDef07Status=deleted&VmfCountingDef07Name=VmfCountingDef07&VmfCountingDef07Status=deleted&VmfPassingDef08Name=VmfPassingDef08&VmfPassingDef08Status=deleted&VmfLoiteringDef08Name=VmfLoiteringDef08&VmfLoiteringDef08Status=deleted&VmfEnteringDef08Name=VmfEnteringDef08&VmfEnteringDef08Status=deleted&VmfExitingDef08Name=VmfExitingDef08&VmfExitingDef08Status=deleted&VmfCountingDef08Name=VmfCountingDef08&VmfCountingDef08Status=deleted&VmfPassingDef09Name=VmfPassingDef09&VmfPassingDef09Status=deleted&VmfLoiteringDef09Name=VmfLoiteringDef09&VmfLoiteringDef09Status=deleted&VmfEnteringDef09Name=VmfEnteringDef09&VmfEnteringDef09Status=deleted&VmfExitingDef09Name=VmfExitingDef09&VmfExitingDef09Status=deleted&VmfCountingDef09Name=VmfCountingDef09&VmfCountingDef09Status=deleted&Combo0001Status=disable&Combo0001SubFilters=,,&Combo0001UseSubFilter=off,off,off&Combo0001Duration=10,10&Combo0001Logic=and&Combo0002Status=notifiable&Combo0002SubFilters=,,&Combo0002UseSubFilter=off,off,off&Combo0002Duration=10,10&Combo0002Logic=and&Combo0003Status=disable&Combo0003SubFilters=,,&Combo0003UseSubFilter=off,off,off&Combo0003Duration=10,10&Combo0003Logic=and";

            // The request is built by hand with Basic authentication, and its Content-Length is
            // the body length, which equals its ASCII byte count.
            var inquiry = string.Format("POST {0} HTTP/1.1\r\nConnection: Close\r\nCache-Control: no-cache\r\nHost: {1}\r\nContent-Length: {2}\r\nAuthorization: Basic {3}\r\n\r\n",
                "/command/objectdetection.cgi", ipAddress, postData.Length, AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password));
            Byte[] inquiryBytes = Encoding.ASCII.GetBytes(inquiry);
            Byte[] PostdataBytes = Encoding.ASCII.GetBytes(postData);
            // The client is created from the connection's narrow and IPv6 flags, and it is
            // disposed when the block ends.
            using (var tcpClient = TcpClientFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled))
            {
                tcpClient.Connect(ipAddress, port);
                var stream = tcpClient.GetStream();
                stream.Write(inquiryBytes, 0, inquiryBytes.Length);
                stream.Write(PostdataBytes, 0, PostdataBytes.Length);
                // No response is read; "OK" only means that the header and body were written
                // without an exception.
                stream.Close();
                return "OK";
            }
        }
        catch (Exception ex)
        {
            // An empty return tells ConfigureDetection, and through it OpenStream, that the default
            // setup failed.
            Logger.LogError(ex, string.Empty);
            return string.Empty;
        }
    }
}
