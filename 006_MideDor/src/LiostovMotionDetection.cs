/*
 * Turns the camera's motion events into normalized rectangles for the rest of the application. On
 * open it fetches the enabled motion areas, installs a full-frame area on the camera when none is
 * enabled, and opens an event stream. Each incoming frame carries five per-area flags, which are
 * mapped to area IDs and then to rectangles, or reported as no activity. While playback runs, a
 * worker thread refetches the areas every minute. The zone list is locked because that worker
 * rebuilds it while frames are being read, and closing stops the stream and cancels the worker.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Holds the axis-aligned box of one motion area in normalized coordinates, where 0 and 1 are the
/// ends of the camera's 0 to 0xffff range. Width and Height are computed once from the bounds.
/// </summary>
public class DetectionZone2
{
    public readonly int Id;
    public readonly double Left;
    public readonly double Right;
    public readonly double Top;
    public readonly double Bottom;
    public readonly double Width;
    public readonly double Height;
    public DetectionZone2(int _ID, double _left, double _right, double _top, double _bottom)
    {
        Left = _left;
        Right = _right;
        Top = _top;
        Bottom = _bottom;
        Width = _right - _left;
        Height = _bottom - _top;
        Id = _ID;
    }
    /// <summary>
    /// These are seeds for the bounding-box search in ConvertStringToMotionZone: minimums start at
    /// 65535 and maximums at 0, so the first vertex replaces both. They are static and writable, so
    /// any assignment changes every later zone conversion.
    /// </summary>
    public static double MaxXLimit = 0;
    public static double MaxYLimit = 0;
    public static double MinYLimit = ushort.MaxValue;
    public static double MinXLimit = ushort.MaxValue;
}
public class MotionZoneProvider : CameraStreamBase
{
    MotionDetectionStream evSocket;
    private volatile bool bStop;
    ThreadHelper updateSendNoActivity;
    List<DetectionZone2> motionZones;
    private int timeOutMs;
 
    public MotionZoneProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // This timeout is passed to the event stream when it is created in OpenStream.
        timeOutMs = 15000;
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        motionZones = new List<DetectionZone2>();
        this.ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        this.Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        this.auxiliaryText = "/config/notify_stream.cgi";
        this.ContentBase = string.Format("http://{0}:{1}{2}", ipAddress, Port, auxiliaryText);
        // Zones are loaded before the event stream opens, so the first frames can already be
        // matched to areas.
        GetZonesIDs();
        bStop = false;
        // The stream uses the host and port resolved above; the last argument becomes the stream's
        // client type.
        evSocket = new MotionDetectionStream(this.credentials, this.ipAddress, this.Port, base.UseUdpNotify(), timeOutMs, MideDor.DevCon.EverFocus.Models.EvFocusEan.Video.EanStreamType.MotionDetection, 0x8A);
        return evSocket.Open();
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        // The receiver reads until the stream ends or the token is cancelled, so the zone refresh
        // starts before it.
        updateSendNoActivity = ThreadHelper.Start(new WorkerCallback(OnSendNoActivity));
        evSocket.StartReceiving(null, null, this.OnFrame, token);
    }

    protected override void ClearSources()
    {
        bStop = true;
        // The socket is set to null after closing, so a repeated call skips it.
        if (evSocket != null)
        {
            evSocket.Close();
            evSocket = null;
        }
        if (updateSendNoActivity != null)
            updateSendNoActivity.Cancel();
    }


    /// <summary>
    /// Called for each event frame. Flagged area IDs are looked up in the current zone list, and
    /// IDs with no matching zone are dropped. As a result, MotionDetected can receive an empty
    /// array when the camera flags an area not held here. A frame with no flag set reports
    /// NoActivity instead.
    /// </summary>
    private void OnFrame(Basic.Data.ByteDataChunk chunk)
    {
        var motionZonesIDs = CheckMotionZone(chunk);
        System.Windows.Rect[] rects = new System.Windows.Rect[] { };
        List<System.Windows.Rect> rectList = new List<System.Windows.Rect>();
        if (motionZonesIDs.Count > 0)
        {
            // The lock is needed because UpdateZones clears and refills this same list on the
            // worker thread.
            lock (motionZones)
            {
                foreach (var item in motionZonesIDs)
                {
                    var zone = this.motionZones.Find((it) => it.Id == item);
                    if (zone != null)
                        rectList.Add(new System.Windows.Rect(zone.Left, zone.Top, zone.Width, zone.Height));
                }
            }
            rects = rectList.ToArray();
            this.MotionDetected(rects);
            rectList.Clear();
            rects = null;
        }
        else
        {
            this.NoActivity();
        }
    }

    /// <summary>
    /// Reads five 32-bit values starting 8 bytes into the chunk and returns the 1-based index of
    /// each non-zero one; a non-zero value at bytes 12 to 15, for example, yields ID 2. The chunk
    /// needs at least 28 bytes from BeginOffset, or BlockCopy throws. Only a comparison with zero
    /// is made, so byte order does not matter.
    /// </summary>
    private List<int> CheckMotionZone(Basic.Data.ByteDataChunk chunk)
    {
        var data = new byte[4];
        int offset = 8;
        var count = 5;
        var res = new List<int>();
        for (int i = 0; i < count; i++)
        {
            Buffer.BlockCopy(chunk.Buffer, chunk.BeginOffset + offset + (data.Length * i), data, 0, data.Length);
            if (BitConverter.ToInt32(data, 0) != 0)
            {
                res.Add(i + 1);
            }
        }
        return res;
    }

    /// <summary>
    /// Refreshes the zones once a minute until the worker's token is cancelled. Any exception that
    /// escapes is logged and ends the loop.
    /// </summary>
    private void OnSendNoActivity(WorkerContext args)
    {
        try
        {
            CancellationToken token = args.CancellationToken;
            while (!token.IsCancellationRequested)
            {
                this.UpdateZones();
                ThreadHelper.SleepSafely(60000);
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex, "Error while sending keepalive");
        }
    }

    /// <summary>
    /// Rebuilds the list from each MOTIONAREA whose ENABLE text is exactly TRUE and which has a
    /// POLYGON/APEX vertex list. The area's first child text is taken as its name.
    /// </summary>
    private void UpdateZones()
    {
        try
        {
            string url = string.Format("http://{0}:{1}{2}", ipAddress, Port, "/cgi-bin/cgiStream?video=2&xml=<CMD>00060202</CMD>");
            var result = HttpDeviceHelper.GetTextWithOptions(credentials, url);
            var xDoc = new System.Xml.XmlDocument();
            xDoc.LoadXml(result);
            System.Xml.XmlNamespaceManager namespaceManager = new System.Xml.XmlNamespaceManager(xDoc.NameTable);

            var nodes = xDoc.GetElementsByTagName("MOTIONAREA");
            System.Xml.XmlNode enableNode, polygonNode;
            string mdIndNumber = string.Empty;
            // The request and the XML parsing both run before the lock, so if either fails, the
            // previous zones stay in place.
            lock (motionZones)
            {
                this.motionZones.Clear();
                foreach (System.Xml.XmlNode node in nodes)
                {
                    mdIndNumber = node.FirstChild.InnerText;
                    enableNode = node.SelectSingleNode("./ENABLE", namespaceManager);
                    polygonNode = node.SelectSingleNode("./POLYGON/APEX", namespaceManager);
                    if (polygonNode != null && enableNode != null && enableNode.InnerText == "TRUE")
                    {
                        DetectionZone2 zone = ConvertStringToMotionZone(mdIndNumber, polygonNode.InnerText);
                        if (zone != null)
                            motionZones.Add(zone);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex, "Ошибка при обновлении зон детекции");
        }
    }

    /// <summary>
    /// Builds a zone from an area name and a vertex list. The ID is the first single digit in the
    /// name, so MD1 gives 1 and MD12 also gives 1. A name with no digit makes int.Parse throw, and
    /// the method then returns null. Each vertex is a hex pair such as 0x00,0xffff.
    /// </summary>
    private DetectionZone2 ConvertStringToMotionZone(string numberIndex, string area)
    {
        try
        {
            var rx = new System.Text.RegularExpressions.Regex(@"\d", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            int id = int.Parse(rx.Match(numberIndex).ToString());

            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"0x(\w){2,4},0x(\w){2,4}", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var result = regex.Matches(area);
            double xMin = DetectionZone2.MinXLimit;
            double yMin = DetectionZone2.MinYLimit;
            double xMax = DetectionZone2.MaxXLimit;
            double yMax = DetectionZone2.MaxYLimit;

            foreach (System.Text.RegularExpressions.Match item in result)
            {
                try
                {
                    var coord = item.Value.Split(',');
                    if (coord.Length < 2)
                        continue;
                    // Stripping the 0x prefix leaves bare hex digits that NumberStyles.HexNumber
                    // accepts.
                    coord[0] = coord[0].Remove(0, 2);
                    coord[1] = coord[1].Remove(0, 2);

                    int x = int.Parse(coord[0], System.Globalization.NumberStyles.HexNumber);
                    int y = int.Parse(coord[1], System.Globalization.NumberStyles.HexNumber);

                    // The zone is the bounding box of all vertices. For example, the default
                    // square 0x00,0x00:0x00,0xffff:0xffff,0xffff:0xffff,0x00 gives x and y from 0
                    // to 65535.
                    if (x < xMin)
                        xMin = x;
                    if (x > xMax)
                        xMax = x;
                    if (y < yMin)
                        yMin = y;
                    if (y > yMax)
                        yMax = y;
                }
                catch (Exception ex)
                {
                    // A vertex that fails to parse is logged and skipped, and the remaining
                    // vertices still form the box.
                    ErrorLogger.LogError(ex, "Исключение при обработке вершин зоны детекции");
                }
            }

            // Min and max pass through Normalize, so the default square becomes Left 0, Right 1,
            // Top 0, Bottom 1.
            return new DetectionZone2(id, Normalize(xMin), Normalize(xMax), Normalize(yMin), Normalize(yMax));
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex, "Исключение при создании зоны детекции");
            return null;
        }
    }

    /// <summary>
    /// Loads the zones and, when the camera reports no enabled area, creates a default one.
    /// </summary>
    private void GetZonesIDs()
    {
        UpdateZones();
        if (motionZones.Count == 0)
        {
            AddZoneDefault();
        }
    }

    /// <summary>
    /// Defines area MD1 on the camera covering the whole frame, then adds the matching zone
    /// locally. The camera's reply is not examined, so the local zone is added whenever the request
    /// itself does not throw.
    /// </summary>
    private void AddZoneDefault()
    {
        try
        {
            string url = string.Format("http://{0}:{1}{2}", ipAddress, Port, "/cgi-bin/cgiStream?video=2&xml=<CMD>00060201<CHANNEL>1<MOTIONAREA>MD1<ENABLE>TRUE</ENABLE><NAME>MD1</NAME><SENSITIVITY>5</SENSITIVITY><POLYGON>1<APEX>0x00,0x00:0x00,0xffff:0xffff,0xffff:0xffff,0x00</APEX></POLYGON> </MOTIONAREA></CHANNEL></CMD>");
            var result = HttpDeviceHelper.GetTextWithOptions(credentials, url);
            var zone = ConvertStringToMotionZone("1", "0x00,0x00:0x00,0xffff:0xffff,0xffff:0xffff,0x00");
            if (zone != null)
                motionZones.Add(zone);
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex, "Ошибка при установке зоны по умолчанию");
        }
    }

    /// <summary>
    /// Maps a raw coordinate in 0 to 65535 onto 0 to 1; for example, 0x8000 = 32768 gives about
    /// 0.5.
    /// </summary>
    public double Normalize(double coordinat)
    {
        return (coordinat / 65535d);
    }

    protected override string GetStreamPath()
    {
        return null;
    }

    protected override string GetStreamQuery()
    {
        return null;
    }
}
