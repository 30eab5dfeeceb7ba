/*
 * Turns camera motion alarms into arrays of rectangles given as fractions of the frame, plus an
 * end signal when detection stops. MotionDetector decodes a binary alarm packet with one flag byte
 * per zone. It maps those flags to zones built from a 12-by-8 cell mask, which it fetches over
 * HTTP and refreshes every 60 seconds. TcpMotionSubStream configures the camera over HTTP, takes
 * zone corners from its settings and from alarm messages, and then reads text alarms over TCP.
 * Both classes keep an Active flag so that the end callback fires once after detections stop, and
 * Connect must run before ReadDetections because it creates the collections and the socket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using Basic;
using Basic.Device.CameraService;
using Basic.Utils.Network;
using MideDor.DevCon.Ganz.Basic;
using MideDor.DevCon.Ganz.Basic.Parser;

/// <summary>
/// One zone expressed as fractions of the frame, computed from a mask of GridColumns by GridRows
/// cells.
/// </summary>
public class GridZone
{
    public readonly double CellX;
    public readonly double CellY;
    public readonly double CellWidth;
    public readonly double CellHeight;

    public static double OriginX = 0;
    public static double OriginY = 0;
    /// <summary>
    /// Masks are read row by row with this many cells per row, so this value sets both the indexing
    /// in ParseSetting and the divisor in NormalizeX.
    /// </summary>
    public static double GridColumns = 12;
    public static double GridRows = 8;
    public GridZone(double cellX, double cellY, double cellWidth, double cellHeight)
    {
        CellX = cellX;
        CellY = cellY;
        CellWidth = cellWidth;
        CellHeight = cellHeight;
    }
}

public class MotionDetector
{
    /// <summary>
    /// Maps the zone number from the camera settings to its rectangle. It is locked because
    /// GetSettings may rebuild it on a thread-pool thread while Parse reads it.
    /// </summary>
    readonly private Dictionary<int, GridZone> Localisation;
    private NetworkCredential _netCredentionals;
    private string _fe_Address;
    private bool Active = false;
    private Action<Rect[]> _dSendDetectionRect;
    private Action _dSendDetectionEnd;
    /// <summary>
    /// 0 means settings have not been loaded yet. After the first load it holds
    /// Environment.TickCount as the start of the refresh interval.
    /// </summary>
    private int? forTimer = 0;

    /// <summary>
    /// Converts a cell column boundary to a fraction of the width; for example, 3 becomes 0.25.
    /// </summary>
    private double NormalizeX(double x)
    {
        return x / GridZone.GridColumns;
    }
    private double NormalizeY(double x)
    {
        return x / GridZone.GridRows;
    }

    public MotionDetector(Action<Rect[]> dSendDetectionRect, Action dSendDetectionEnd, NetworkCredential netCredential, string fe_Address)
    {
        Localisation = new Dictionary<int, GridZone>();
        _dSendDetectionRect = dSendDetectionRect;
        _dSendDetectionEnd = dSendDetectionEnd;
        _netCredentionals = netCredential;
        _fe_Address = fe_Address;
        Active = false;
        forTimer = 0;
    }

    /// <summary>
    /// The unused parameter lets this method serve as the callback for
    /// ThreadPool.QueueUserWorkItem.
    /// </summary>
    private void GetSettings(object obj)
    {
        try
        {
            Dictionary<string, string> settings = CameraHttpClient.getFromCGIResponse_Simple(_netCredentionals, String.Format("http://{0}{1}", _fe_Address, $"/cgi-bin/action.fcgi?gnz_api=get_setup.event.motion"));
            lock (Localisation)
            {
                // Clearing happens inside the lock. If parsing then throws, the zones added before
                // the failure stay in the dictionary.
                Localisation.Clear();
                // The area count is taken as (entries − 3) / 2; for example, 11 entries give areas
                // area0 to area3. A missing areaN key aborts the rebuild through the catch below.
                for (int i = (settings.Count - 3) / 2, i0 = 0; i0<i; i0++)
                {
                    if (settings.ContainsKey("area" + i0.ToString()))
                    {
                        ParseSetting(settings["area" + i0.ToString()], i0);
                    }
                    else throw new Exception("Количество настроек у детектора нестандартное");
                }
            }
        }
        catch (Exception e)
        {
            Logger.Error( e, "/cgi-bin/action.fcgi?gnz_api=get_setup.event.motion");
        }
    }

    /// <summary>
    /// Builds a zone's bounding box from a mask of '0' and '1' characters read row by row, 12 per
    /// row. A string shorter than 96 characters throws IndexOutOfRangeException.
    /// </summary>
    private void ParseSetting(string Setting, int index)
    {
        double x1 = -1;
        double y1 = -1;
        double x2 = -1;
        double y2 = -1;

        // The horizontal extent comes from the first row that has any '1': x1 is its first marked
        // column and x2 is one past its last. For example, row 1 marked in columns 3 to 5 gives
        // x1=3 and x2=6.
        for (double y = 0; y < GridZone.GridColumns * GridZone.GridRows; y += GridZone.GridColumns)
        {
            for (double x = 0; x < GridZone.GridColumns; x++)
            {
                int ind = (int)(x + y);
                if (Setting[ind] == '1')
                {
                    if (x1 < 0)
                        x1 = x;
                    x2 = x + 1;
                }
            }
            // Stopping after the first marked row means columns marked only in lower rows do not
            // widen the box.
            if (x1 >= 0 || x2 >= 0)
                break;
        }

        // The vertical extent comes from the first column that has any '1', walked in steps of 12,
        // and (y − x)/12 recovers the row. Continuing the example, column 3 marked in rows 1 and 2
        // gives y1=1 and y2=3.
        for (double x = 0; x < GridZone.GridColumns; x++)
        {
            for (double y = x; y < GridZone.GridColumns * (GridZone.GridRows); y+= GridZone.GridColumns)
            {
                int id = (int)y;
                if (Setting[id] == '1')
                {
                    if (y1 < 0)
                        y1 = (y - x) / GridZone.GridColumns;
                    y2 = (y - x) / GridZone.GridColumns + 1;
                }
            }
            if (y1 >= 0 || y2 >= 0)
                break;
        }

        lock (Localisation)
        {
            // The example gives CellX 0.25, CellY 0.125, width 0.25 and height 0.25. A mask with
            // no '1' leaves every bound at −1, which yields a zero-size zone at −1/12, −1/8.
            Localisation.Add(index, new GridZone(NormalizeX(x1), NormalizeY(y1), NormalizeX(x2) - NormalizeX(x1), NormalizeY(y2) - NormalizeY(y1)));
        }
    }

    /// <summary>
    /// Each call decodes one alarm packet. It then reports the active zones or, on the first empty
    /// packet after activity, reports the end.
    /// </summary>
    public void Parse(byte[] bytes)
    {
        if(forTimer == 0)
        {
            // The first packet loads settings synchronously so that zones exist before it is
            // decoded.
            GetSettings(null);
            forTimer = Environment.TickCount;
        }

        if (TimeoutChecker.IsElapsed(ref forTimer, 60000, false))
        {
            // Later refreshes run on the thread pool so that packet handling does not wait for the
            // HTTP request.
            ThreadPool.QueueUserWorkItem(GetSettings);
        }

        List<Rect> zonesRects = new List<Rect>();

        // Byte 11 holds the zone count N, and from byte 12 on there is one flag per zone in
        // descending zone order. For example, with N=3, byte 12 is zone 2, byte 13 is zone 1 and
        // byte 14 is zone 0. A packet shorter than 12+N bytes throws.
        for (int j = bytes[11] - 1, iByte = 12; j >= 0; j--, iByte++)
        {
            if (bytes[iByte] != 0)
            {
                lock (Localisation)
                {
                    // Flags for zones missing from the settings are ignored, so a packet with
                    // flags set can still produce no rectangles.
                    if (Localisation.ContainsKey(j))
                    {
                        zonesRects.Add(new Rect(Localisation[j].CellX, Localisation[j].CellY, Localisation[j].CellWidth, Localisation[j].CellHeight));
                    }

                }
            }
        }
        // Active makes the end callback fire once per run of detections rather than on every empty
        // packet.
        if (zonesRects.Count > 0)
        {
            Active = true;
            var res = new Rect[zonesRects.Count];
            zonesRects.CopyTo(res);
            _dSendDetectionRect(res);
        }
        else if (Active)
        {
            Active = false;
            _dSendDetectionEnd();
        }
    }
}

/// <summary>
/// A rectangle in fractions of the camera's 0 to 9999 coordinate range. Callers here pass x1, x2,
/// y1, y2 in that order, so Left holds x1, Top holds x2, Right holds y1 and Bottom holds y2, with
/// Width = x2 − x1 and Height = y2 − y1.
/// </summary>
public class NormalizedZone
{
    public readonly double Left;
    public readonly double Top;
    public readonly double Right;
    public readonly double Bottom;
    public readonly double Width;
    public readonly double Height;

    public static double OriginX = 0;
    public static double OriginY = 0;
    public static double RangeX = 9999;
    public static double RangeY = 9999;
    public NormalizedZone(double left, double top, double right, double bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
        Width = top - left;
        Height = bottom - right;
    }
}

public class TcpMotionSubStream : RealTimeSubStream
{
    private TcpClient client;
    /// <summary>
    /// Keyed by the zone index as decimal text, matching the keys built from zonebit bits.
    /// </summary>
    private Dictionary<string, NormalizedZone> Localisation;
    private List<string> buffer_keys;
    private bool Active = false;

    public double NormalizeX(double x)
    {
        return x / NormalizedZone.RangeX;
    }
    public double NormalizeY(double x)
    {
        return x / NormalizedZone.RangeY;
    }

    public TcpMotionSubStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) { }

    /// <summary>
    /// The order of steps matters here. Configuration requests use the HTTP port parsed from the
    /// address (80 by default). ConnectToFrameProvider then replaces cameraHttpPort with the TCP
    /// notification listen port, which the socket connects to.
    /// </summary>
    protected override bool Connect()
    {
        cameraHost = NetworkAddressHelper.GetIPAddress(conParams.Address, AddressPart.Host, conParams.Address);
        cameraHttpPort = int.Parse(NetworkAddressHelper.GetIPAddress(conParams.Address, AddressPart.Port, "80"));
        // Fresh collections for each connection, so the Add calls in ExecuteDetectionSettings do
        // not meet keys from an earlier connection.
        Localisation = new Dictionary<string, NormalizedZone>();
        buffer_keys = new List<string>();
        Active = false;
        if (string.IsNullOrEmpty(ConnectToFrameProvider())) return false;
        SubId = Guid.NewGuid();
        FrameCount = 0L;
        client = SocketFactory.TcpClientInitialization(conParams.IsNarrow, conParams.IsIpv6Enabled);
        client.Connect(cameraHost, cameraHttpPort);
        return true;
    }

    protected override void Disconnect()
    {
        if (client != null)
        {
            client.Close();
            client = null;
        }
    }

    /// <summary>
    /// Each iteration handles one ASCII alarm message cut from the stream by the byte pattern,
    /// which serves as both the start and the end marker. The loop ends only by an exception.
    /// </summary>
    protected override void ReadDetections()
    {
        var CommandEndPattern = new byte[] { 68, 79, 79, 70, 84, 69, 78 };

        Stream = client.GetStream();
        var parser = new IncomingParser(Stream, CommandEndPattern, CommandEndPattern, IncomingBorder.NoBorders);

        while (true)
        {
            var bytes = parser.Parse();
            if (bytes == null || bytes.Length == 0)
            {
                // An empty parse result ends the loop through this exception.
                throw new SubStreamException("Ganz_ZN_NH_DetectionSubStream. Парсер возвратил пустой массив.");
            }

            var Alarm = Encoding.ASCII.GetString(bytes);

            if (Alarm.Contains("zonebit"))
            {
                // The low 8 bits of zonebit flag zones 0 to 7; for example, zonebit=5 sets bits 0
                // and 2 and gives keys "0" and "2". Higher bits are ignored.
                var num = int.Parse(HeaderValueReader.DelimetrStringTake(Alarm, "zonebit", new[] {'='}, new[] {'&'}));
                for (int i = 0; i < 8; i++)
                {
                    var test = (byte)(1 & (num >> i));
                    if (test == 1)
                    {
                        buffer_keys.Add(i.ToString());
                    }
                }
            }
            else if (Alarm.Contains("zoneidx") && Alarm.Contains("pos"))
            {
                var key = HeaderValueReader.DelimetrStringTake(Alarm, "zoneidx", new[] { '=' }, new[] { '&' });
                // The pos value is read up to '.' and split on ','. Items 0 and 2 are "x:y"
                // corners, so "100:200,…,5000:6000" gives x1=100, y1=200, x2=5000 and y2=6000,
                // each divided by 9999. Fewer than three items throws and ends the loop.
                var pos = HeaderValueReader.DelimetrStringTake(Alarm, "pos", new[] { '=' }, new[] { '.' });
                var temp = pos.Split(',');
                var x1 = double.Parse(temp[0].Substring(0, temp[0].IndexOf(":")));
                var y1 = double.Parse(temp[0].Substring(temp[0].IndexOf(":") + 1, temp[0].Length - temp[0].IndexOf(":") - 1));
                var x2 = double.Parse(temp[2].Substring(0, temp[2].IndexOf(":")));
                var y2 = double.Parse(temp[2].Substring(temp[2].IndexOf(":") + 1, temp[2].Length - temp[2].IndexOf(":") - 1));

                // A new zone is added and a known zone is replaced, so positions reported at
                // runtime override those loaded from the settings.
                if (Localisation.ContainsKey(key))
                    Localisation[key] = new NormalizedZone(NormalizeX(x1), NormalizeX(x2), NormalizeY(y1), NormalizeY(y2));
                else Localisation.Add(key, new NormalizedZone(NormalizeX(x1), NormalizeX(x2), NormalizeY(y1), NormalizeY(y2)));
            }
            // A message without zonebit, including a pos update, leaves buffer_keys empty and so
            // ends an active run. Keys with no known zone are skipped, which can send an empty
            // array.
            if (buffer_keys.Count > 0)
            {
                Active = true;
                List<Rect> temp = new List<Rect>();
                for (int i = 0; i < buffer_keys.Count; i++)
                {
                    if (Localisation.ContainsKey(buffer_keys[i]))
                        temp.Add(new Rect(Localisation[buffer_keys[i]].Left, Localisation[buffer_keys[i]].Right, Localisation[buffer_keys[i]].Width, Localisation[buffer_keys[i]].Height));
                }

                var res = new Rect[temp.Count];
                temp.CopyTo(res);
                dSendDetectionRect(res);
            }
            else if (Active)
            {
                Active = false;
                dSendDetectionEnd();
            }

            // Clearing here makes each message stand alone, so zone activity does not carry over
            // to the next message.
            buffer_keys.Clear();
        }
    }

    /// <summary>
    /// Returns "OK" after storing the listen port in cameraHttpPort. It returns null when
    /// configuration fails or the port is not an integer, which makes Connect return false.
    /// </summary>
    protected override string ConnectToFrameProvider()
    {
        try
        {
            var portNumber = GetPortNumber();
            if (string.IsNullOrEmpty(portNumber)) return null;
            cameraHttpPort = int.Parse(portNumber);
            return "OK";
        }
        catch (Exception e)
        {
            Logger.Error(e, "");
            return null;
        }
    }

    protected override string GetStatus()
    {
        return null;
    }

    /// <summary>
    /// For each zone whose enable value is "yes", adds its corners parsed from position in the same
    /// way as pos alarms. A missing key stops the loop through the catch, and zones already added
    /// are kept.
    /// </summary>
    private void ExecuteDetectionSettings(Dictionary<string, string> CommandResult)
    {
        try
        {
            var num = int.Parse(CommandResult["MD.Ch0.nbrofzone"]);
            for (int i = 0; i < num; i++)
            {
                if (CommandResult["MD.Ch0.Z" + i.ToString() + ".enable"] == "yes")
                {
                    var temp = CommandResult["MD.Ch0.Z" + i.ToString() + ".position"].Split(',');
                    var x1 = double.Parse(temp[0].Substring(0, temp[0].IndexOf(":")));
                    var y1 = double.Parse(temp[0].Substring(temp[0].IndexOf(":") + 1, temp[0].Length - temp[0].IndexOf(":") - 1));
                    var x2 = double.Parse(temp[2].Substring(0, temp[2].IndexOf(":")));
                    var y2 = double.Parse(temp[2].Substring(temp[2].IndexOf(":") + 1, temp[2].Length - temp[2].IndexOf(":") - 1));

                    Localisation.Add(i.ToString(), new NormalizedZone(NormalizeX(x1), NormalizeX(x2), NormalizeY(y1), NormalizeY(y2)));
                }
            }
            // When no zone is enabled, a single full-frame zone "0" is added, spanning 0 to 1 on
            // both axes.
            if (Localisation.Count == 0)
                Localisation.Add("0", new NormalizedZone(NormalizeX(NormalizedZone.OriginX), NormalizeX(NormalizedZone.RangeX), NormalizeY(NormalizedZone.OriginY), NormalizeY(NormalizedZone.RangeY)));
        }
        catch (Exception e)
        {
            Logger.Error( e, "Во время определения настроек детектируемых зон возникла ошибка");
        }
    }

    /// <summary>
    /// Switches on TCP event notification and motion detection if needed, loads the zone settings,
    /// then returns the listen port as text. Any failure gives an empty string.
    /// </summary>
    private string GetPortNumber()
    {
        try
        {
            var CommandReturn = CameraHttpClient.Get_DoGet_Response_Simple(_netCredentionals, String.Format("http://{0}:{1}{2}", cameraHost, cameraHttpPort, "/nvc-cgi/admin/param.fcgi?action=list&group=Event.Notify.tcp.enable"));
            // Any "no" in the response is taken to mean notifications are disabled, and they are
            // then enabled.
            if (CommandReturn.Contains("no"))
            {
                CameraHttpClient.Get_DoGet_Response_Simple(_netCredentionals, String.Format("http://{0}:{1}{2}", cameraHost, cameraHttpPort, "/nvc-cgi/admin/param.fcgi?action=update&group=Event.Notify.tcp&enable=yes"));
            }

            var dictionarySetting =
                CameraHttpClient.getFromCGIResponse_Simple(_netCredentionals, String.Format("http://{0}:{1}{2}", cameraHost, cameraHttpPort, $"/nvc-cgi/admin/param.fcgi?action=list&group=MD"));

            // Both keys must be present; otherwise the exception below becomes an empty result and
            // Connect fails.
            if (dictionarySetting.ContainsKey("MD.enable") && dictionarySetting.ContainsKey("MD.Ch0.nbrofzone"))
            {
                if (dictionarySetting["MD.enable"] == "no")
                {
                    CameraHttpClient.Get_DoGet_Response_Simple(_netCredentionals, String.Format("http://{0}:{1}{2}", cameraHost, cameraHttpPort, "/nvc-cgi/admin/param.fcgi?action=update&group=MD&enable=yes"));
                }
            }
            else
            {
                throw new Exception("Не удалось проверить настройки детектора движения.");
            }

            ExecuteDetectionSettings(dictionarySetting);

            CommandReturn = CameraHttpClient.Get_DoGet_Response_Simple(_netCredentionals, String.Format("http://{0}:{1}{2}", cameraHost, cameraHttpPort, "/nvc-cgi/admin/param.fcgi?action=list&group=Event.Notify.tcp.listenport"));

            // Takes the text after the first '='; for example, "listenport=8000" gives "8000". The
            // int.Parse in the caller accepts surrounding whitespace.
            return CommandReturn.Substring(CommandReturn.IndexOf("=") + 1, CommandReturn.Length - CommandReturn.IndexOf("=") - 1);
        }
        catch (Exception e)
        {
            Logger.Error( e, "Во время считывания настроек детектора возникла ошибка");
            return string.Empty;
        }
    }
}
