/*
 * Watches a camera's object-detection data stream and turns the windows it reports as active into
 * start and stop detection events carrying normalized rectangles. Before streaming,
 * EnsureDetectionSettings reads the camera's configured detection windows over HTTP into
 * _userArea. If there are none, it posts a whole-frame configuration and installs a default zone
 * under key "1". ReceiveLoop then matches each chunk's active window numbers against _userArea
 * and, about once a minute, queues a re-read of the windows on the thread pool. _userArea is
 * shared between the loop and that re-read, so both lock it.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Extensions.Reflection;
using Basic.Log;
using Basic.Log.Calendar;
using Basic.Utils.Network;
using MideDor.DevCon.Sony.Detection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

public class ObjectDetectionProvider : SonyCameraClient
{
    /// <summary>
    /// Maps a window number, as text, to its normalized area; it is written from the thread pool
    /// and read in the receive loop, and every access in this class except the Count checks in
    /// EnsureDetectionSettings takes its lock.
    /// </summary>
    private Dictionary<string, DetectionArea> _userArea; 
    /// <summary>
    /// Window numbers found active in the current chunk; filled and cleared within a single loop
    /// pass.
    /// </summary>
    private List<string> _detWin;
    private bool _hasUserDetectionArea = false;
    /// <summary>
    /// Remembers whether the last chunk had activity, so OnDetectionStop fires once per transition
    /// and not on every idle chunk.
    /// </summary>
    private bool _hasDetection = false;

    /// <summary>
    /// Maps a 1-based pixel column onto 0..1: column 1 gives 0 and column 640 gives (640-1)/639 =
    /// 1.
    /// </summary>
    public static double NormalizeX(string p)
    {
        double d = double.Parse(p);

        return (d - 1) / 639.0d;
    }

    /// <summary>
    /// Same mapping for rows: row 1 gives 0 and row 480 gives 1.
    /// </summary>
    public static double NormalizeY(string p)
    {
        double d = double.Parse(p);

        return (d - 1) / 479.0d;
    }
    
    public ObjectDetectionProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // Falls back to port 80 when the address has no port part.
        port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        Path2 = "/command/mddata.cgi";
        ContentBase = $"http://{host}:{port}{Path2}";

        _userArea = new Dictionary<string, DetectionArea>();
        _detWin = new List<string>();
        _hasUserDetectionArea = false;
        _hasDetection = false;
    }

    protected override bool CheckReady(CancellationToken ct)
    {
        // An empty result means the configuration request failed, so the base readiness check is
        // skipped and the provider reports not ready.
        if (string.IsNullOrEmpty(EnsureDetectionSettings()))
        {
            return false;
        }

        return base.CheckReady(ct);
    }

    protected override void ResetState()
    {
        // Cleared under the same lock the background re-read uses, so a clear cannot interleave
        // with its rebuild.
        lock (_userArea)
        {
            _userArea.Clear();
        }

        _detWin.Clear();
        base.ResetState();
    }

    protected override void ReceiveLoop(CancellationToken ct)
    {
        int? prev = 0;
        // The chunk source is resolved once per loop run and keyed by StreamSource.
        ChunkReader3 data = ServiceLocator.Resolve<ChunkReader3>(StreamSource);

        while (!ct.IsCancellationRequested)
        {
            var x = data.ReadChunk(ct);

            // Splitting on both '\r' and '=' yields alternating name and value tokens, which the
            // loop below reads in pairs; an odd trailing token is ignored.
            var _arr = Encoding.ASCII.GetString(x.Buffer, x.BeginOffset, x.Length).Split('\r', '=');

            for (int i = 0; i < _arr.Length - 1; i += 2)
            {
                // Only the first digit run of each token counts: a name "W2" with value "5" adds
                // key "2", because 5 > 0. A value token with no digits makes int.Parse throw.
                var rxMatch = Regex.Match(_arr[i], @"\d+");
                var rxMatch2 = Regex.Match(_arr[i + 1], @"\d+");

                if (int.Parse(rxMatch2.Value) > 0)
                {
                    _detWin.Add(rxMatch.Value);
                }
            }

            if (_detWin.Count > 0)
            {
                _hasDetection = true;
                var area = new List<Rect>();
                // Active windows that have no entry in _userArea produce no rectangle, so
                // OnDetectionStart may receive an empty array.
                for (int i = 0; i < _detWin.Count; i++)
                {
                    lock (_userArea)
                    {
                        if (_userArea.ContainsKey(_detWin[i]))
                        {
                            // DetectionArea stores right and bottom edges, but Rect takes a width
                            // and height, so the derived Width and Height are passed.
                            area.Add(new Rect(_userArea[_detWin[i]].Left,
                                              _userArea[_detWin[i]].Top,
                                              _userArea[_detWin[i]].Width,
                                              _userArea[_detWin[i]].Height));
                        }
                   }
                }
                var sz = new Rect[area.Count];
                area.CopyTo(sz);
                // Fires on every chunk that has activity, not only on the first one.
                OnDetectionStart(sz);
            }
            else
            {
                if (_hasDetection)
                {
                    _hasDetection = false;
                    OnDetectionStop();
                }
            }

            _detWin.Clear();

            // Passing this as the state marks the call as the periodic re-read, which lets
            // UserGetDetArea restore the default zone.
            if (IntervalTimer.HasTimedOut(ref prev, 60000, false))
            {
                // create thread for getting user detection area
                ThreadPool.QueueUserWorkItem(UserGetDetArea, this);
            }
        }
    }

    protected override TransportPattern CreateParser()
    {
        // Splits the multipart stream at a CRLF CRLF header terminator, with "--" as the border
        // marker.
        return new MultipartBorderParser(BorderScenario,
                                                new byte[] { 13, 10, 13, 10 },
                                                new byte[] { Convert.ToByte('-'), Convert.ToByte('-') },
                                                Basic.Parsing.TransportLevel.Pattern.IncomingBorder.None);
    }

    protected override string EnsureDetectionSettings()
    {
        string resultString = string.Empty;
        
        // Runs synchronously with a null state, so an empty camera list here never installs the
        // default zone inside UserGetDetArea.
        UserGetDetArea(null);


        if (_userArea.Count == 0)
        {
            /* there is no user area, so we are 
               going to set only one detection area over all frame with required object size.
            */
            _hasUserDetectionArea = false;
            // When the configuration post fails, resultString is empty but the default zone is
            // still added.
            resultString = CommandConfig();
            AddDefaultArea();
        }
        else
        {
            _hasUserDetectionArea = true;
            resultString = "OK";
        }

        return resultString;
    }

    protected override string GetProbeRequest()
    {
        // Null means this provider sends no probe request.
        return null;
    }

    private void AddDefaultArea()
    {
        // The default pixel bounds pass through ToString and back through double.Parse to reuse
        // the normalizers, which gives the full 0..1 square.
        _userArea.Add("1", new DetectionArea(DetectionAreaType.Det, NormalizeX(DetectionArea.DefaultLeft.ToString()),
                                                                    NormalizeX(DetectionArea.DefaultRight.ToString()),
                                                                    NormalizeY(DetectionArea.DefaultTop.ToString()),
                                                                    NormalizeY(DetectionArea.DefaultBottom.ToString())));
    }

    /// <param name="state">Non-null for the periodic re-read from the receive loop.</param>
    private void UserGetDetArea(object state)
    {
        try
        {
            // Only the first string of the inquiry response is parsed.
            var s1 = CameraHttpClient3.GetStrings(Credentials2,
                                        $"http://{host}:{port}{"/command/inquiry.cgi?inq=objectdetection"}");

            string[] _arr = s1[0].Split(new[] {'&'});
            if (_arr.Length == 0)
            {
                throw new System.ApplicationException($"Количество настроек у детектора равно нулю");
            }
            // The dictionary is cleared and rebuilt under one lock, so the receive loop sees
            // either the old set of windows or the new one, never a partial one.
            lock (_userArea)
            {
                _userArea.Clear();
                // Each enabled window entry is read together with the two entries after it, a mode
                // entry and then an area entry, so the last two entries are never read as window
                // entries.
                for (int i = 0; i < _arr.Length - 2; i++)
                {
                    // Entries containing "Pre" are skipped, so predefined window entries are never
                    // loaded as user windows.
                    if (!_arr[i].Contains("Pre") && _arr[i].Contains("Win") && _arr[i].Contains("=on"))
                    {
                        string d1 = _arr[i].Substring(0, _arr[i].IndexOf("Win"));
                        // Takes exactly one character after "Win" as the key, so "...Win3=on"
                        // gives key "3", matching the digits ReceiveLoop extracts for single-digit
                        // windows.
                        string d2 = _arr[i].Substring((d1.Length + "Win".Length), 1);
                        if (_arr[i + 1].Contains("det"))
                        {
                            string[] _area = _arr[i + 2]
                                            .Substring(_arr[i + 2].IndexOf("=") + 1)
                                            .Split(new char[] {','});
                            // Reads the first four values as left, top, right and bottom. The area
                            // is kept only when left < right and top < bottom; otherwise the
                            // method throws, and the catch below leaves the map partly built.
                            if (Int32.Parse(_area[0]) < Int32.Parse(_area[2]) &&
                                Int32.Parse(_area[1]) < Int32.Parse(_area[3]))
                            {
                                // A repeated key makes Add throw, which ends the rebuild in the
                                // catch.
                                _userArea.Add(d2, new DetectionArea(DetectionAreaType.Det,
                                                                    NormalizeX(_area[0]),
                                                                    NormalizeX(_area[2]),
                                                                    NormalizeY(_area[1]),
                                                                    NormalizeY(_area[3])));
                            }
                            else
                            {
                                throw new Exception("Поддерживаются только прямоугольные области детектирования");
                            }
                        }
                    }
                }
                // On the periodic re-read, no user windows means the default whole-frame zone stays.
                if (state != null && !_hasUserDetectionArea && _userArea.Count == 0)
                {
                    AddDefaultArea();
                }
            }
        }
        catch (Exception e)
        {
            // Errors are only logged; the provider never sees a failure here, and the map keeps
            // whatever was added before the throw.
            Logger.LogError2(e, 
                                  $"http://{host}:{port}{"/command/inquiry.cgi?inq=objectdetection"}");
        }
    }

    private string CommandConfig()
    {
        try
        {
            // Builds a form body that enables only the first predefined window, switches off
            // windows 2 to 4, and marks every numbered filter definition as deleted.
            string body_dd = "ODPreDefMode=mod";
            body_dd += $"&ODPreDefWin{"01"}=on";
            body_dd += $"&ODPreDefWin{"01"}Mode=det";
            body_dd += $"&ODPreDefWin{"01"}Area=4,0,0,1280,0,1280,720,0,720";
            body_dd += $"&ODPreDefWin{"02"}=off";
            body_dd += $"&ODPreDefWin{"03"}=off";
            body_dd += $"&ODPreDefWin{"04"}=off";
            body_dd += $"&ODPreDefThresholdR=30";
            body_dd += $"&ODPreDefThresholdG=30";
            body_dd += $"&ODPreDefThresholdB=30";
            body_dd += $"&ODPreDefMinObjectSize=60,45";
            body_dd += $"&ODPreDefMaxObjectSize=1280,720";
            body_dd += $"&ODPreDefCandidateFrame=4";
            body_dd += $"&ODPreDefShadowCut=on";
            body_dd += $"&PositionMode=current";
            // Runs i from 1 to 9, so nine definitions of each kind are sent, numbered 01 to 09.
            for (int i = 1; i < 10; i++)
            {
                body_dd += $"&VmfPassingDef{i:D2}Name=VmfPassingDef{i:D2}";
                body_dd += $"&VmfPassingDef{i:D2}Status=deleted";
                body_dd += $"&VmfLoiteringDef{i:D2}Name=VmfLoiteringDef{i:D2}";
                body_dd += $"&VmfLoiteringDef{i:D2}Status=deleted";
                body_dd += $"&VmfEnteringDef{i:D2}Name=VmfEnteringDef{i:D2}";
                body_dd += $"&VmfEnteringDef{i:D2}Status=deleted";
                body_dd += $"&VmfExitingDef{i:D2}Name=VmfExitingDef{i:D2}";
                body_dd += $"&VmfExitingDef{i:D2}Status=deleted";
                body_dd += $"&VmfCountingDef{i:D2}Name=VmfCountingDef{i:D2}";
                body_dd += $"&VmfCountingDef{i:D2}Status=deleted";
            }
            // Runs for combos 1 to 3, and only combo 2 is set to notifiable.
            for (int i = 1; i < 4; i++)
            {
                body_dd += $"&Combo000{i}Status={(i == 2 ? "notifiable" : "disable")}";
                body_dd += $"&Combo000{i}SubFilters=,,";
                body_dd += $"&Combo000{i}UseSubFilter=off,off,off";
                body_dd += $"&Combo000{i}Duration=10,10";
                body_dd += $"&Combo000{i}Logic=and";
            }

            var reqHeader =
                $"POST {"/command/objectdetection.cgi"} HTTP/1.1\r\n" +
                $"Connection: Close\r\n" +
                $"Cache-Control: no-cache\r\n" +
                $"Host: {host}\r\n" +
                $"Content-Length: {body_dd.Length}\r\n" +
                $"Authorization: Basic {BasicAuthEncoder.EncodeBasic(Credentials2.UserName, Credentials2.Password)}\r\n" +
                $"\r\n";

            var s1 = Encoding.ASCII.GetBytes(reqHeader);
            var s2 = Encoding.ASCII.GetBytes(body_dd);
  
            // Sends a raw HTTP request over a socket and never reads the response, so "OK" means
            // only that the bytes were written.
            using (var _client = SocketFactory.CreateClient(conParams.IsNarrow, conParams.IsIpv6Enabled))
            {
                _client.Connect(host, port);
                var _stream = _client.GetStream();
                _stream.Write(s1, 0, s1.Length);
                _stream.Write(s2, 0, s2.Length);
                _stream.Close();

                return "OK";
            }
        }
        catch (Exception e)
        {
            // Any connect or write failure is logged and turned into an empty string, which
            // CheckReady treats as not ready.
            Logger.LogError2(e, "");
            return string.Empty;
        }
    }
    
}

/// <summary>
/// Holds one detection rectangle in normalized coordinates, with Width and Height fixed from the
/// edges at construction.
/// </summary>
public class DetectionArea
{
    public readonly DetectionAreaType AreaType;
    public readonly double Left;
    public readonly double Right;
    public readonly double Top;
    public readonly double Bottom;
    public readonly double Width;
    public readonly double Height;

    /// <summary>
    /// The argument order is left, right, top, bottom, not x, y, width, height.
    /// </summary>
    public DetectionArea(DetectionAreaType detType, double x, double x2, double y, double y2)
    {
        AreaType = detType;
        Left = x;
        Right = x2;
        Top = y;
        Bottom = y2;
        Width = x2 - x;
        Height = y2 - y;
    }

    /// <summary>
    /// Default bounds are 1-based pixel coordinates of a 640x480 frame, matching the divisors in
    /// NormalizeX and NormalizeY.
    /// </summary>
    public static double DefaultLeft = 1.0;
    public static double DefaultRight = 640.0;
    public static double DefaultTop = 1.0;
    public static double DefaultBottom = 480.0;
}
