/*
 * Turns the camera's TCP event notifications into motion and no-motion callbacks that carry
 * normalized zone rectangles. OpenStream first talks HTTP on the address port: it switches on TCP
 * notification and motion detection if they are off, loads the enabled zones and reads the
 * notification listen port. That port then replaces port before the TCP connection is made.
 * PlaybackLoop splits the socket stream into blocks, updates the zone table from zone-position
 * blocks and turns zone-bit blocks into a list of triggered zone keys. The steps share zones,
 * detZonesArr and isEvent, and OpenStream must run before PlaybackLoop because it creates them and
 * the socket.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;

using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using Basic.Utils.Network;
using MideDor.DevCon.Melradex.Basic.Parser;

#endregion

public class MotionDetectionStream2 : HttpStreamFrameProvider
{
    /// <summary>
    /// Socket to the camera's event listen port; created in OpenStream, read by PlaybackLoop,
    /// closed and nulled in ClearSources.
    /// </summary>
    private TcpClient _tcp;

    public MotionDetectionStream2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Zone rectangles keyed by zone index as text ("0", "1", ...), filled from the MD settings at
    /// open and replaced by zoneidx blocks during playback.
    /// </summary>
    private Dictionary<string, MotionZone2> zones;

    /// <summary>
    /// Keys of zones whose bit is set in the current block; emptied at the end of every loop pass.
    /// </summary>
    private List<string> detZonesArr;
    /// <summary>
    /// Stays true while a motion report is outstanding, so OnNoMotionDetected fires once per motion
    /// episode rather than on every quiet block.
    /// </summary>
    private bool isEvent = false;

    /// <summary>
    /// Maps a camera coordinate in 0..MaxX onto 0..1; with MaxX 9999, 4999.5 becomes 0.5.
    /// </summary>
    public double NormalizeX(double x)
    {
        return x / MotionZone2.MaxX;
    }

    public double NormalizeY(double y)
    {
        return (y) / MotionZone2.MaxY;
    }

    protected override bool OpenStream(CancellationToken ct)
    {
        // port starts as the HTTP port (default 80); ReadEventSettings needs it, and
        // InitializeEventPort then overwrites it with the event listen port.
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // New collections on every open, so keys left from an earlier session cannot make
        // zones.Add in GetSenseArea throw.
        zones = new Dictionary<string, MotionZone2>();
        detZonesArr = new List<string>();

        isEvent = false;

        // The open fails when the settings could not be read or no listen port came back; those
        // errors are logged, not thrown.
        if (string.IsNullOrEmpty((InitializeEventPort())))
            return false;

        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;

        _tcp = SocketFactory.CreateClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        // Connects to the event listen port stored by InitializeEventPort, not the HTTP port.
        _tcp.Connect(host, port);

        return true;
    }

    protected override void ClearSources()
    {
        // The stream is closed before the client and both are nulled, so a second call does
        // nothing.
        if (ResponseStream != null)
        {
            ResponseStream.Close();
            ResponseStream = null;
        }

        if (_tcp != null)
        {
            _tcp.Close();
            _tcp = null;
        }
    }

    protected override void PlaybackLoop(CancellationToken ct)
    {
        // The same seven ASCII bytes serve as both start and end marker for DelimitedBlockStream.
        byte[] delimeter = { Convert.ToByte('D'), Convert.ToByte('O'), Convert.ToByte('O'), Convert.ToByte('F'), Convert.ToByte('T'), Convert.ToByte('E'), Convert.ToByte('N') };

        ResponseStream = _tcp.GetStream();
        var parser = new DelimitedBlockStream(ResponseStream, delimeter, delimeter, IncomingBorder.NoBorders);

        while (!ct.IsCancellationRequested)
        {
            byte[] eventByteBuffer = parser.ReadFrame();

            // A missing or empty block ends playback with an exception instead of looping on.
            if (eventByteBuffer == null || eventByteBuffer.Length == 0)
                throw new SubStreamException("Ganz_ZN_NH_DetectionSubStream. Парсер возвратил пустой массив.");

            string eventStr = Encoding.ASCII.GetString(eventByteBuffer);
            if (eventStr.Contains("zonebit"))
            {
                // Only the low eight bits are examined, and each set bit i adds key i: zonebit=5
                // marks zones "0" and "2".
                int zoneStatusNumber = Int32.Parse(StringHelper.GetFieldValue(eventStr, "zonebit", new char[] { '=' }, new char[] { '&' }));

                for (int i = 0; i < 8; i++)
                {
                    byte zoneStatus = (byte)((1 & (zoneStatusNumber >> i)));

                    if (zoneStatus == 1)
                        detZonesArr.Add(i.ToString());
                }
            }
            else if (eventStr.Contains("zoneidx") && eventStr.Contains("pos"))
            {
                string zoneNumber = StringHelper.GetFieldValue(eventStr, "zoneidx", new char[] { '=' }, new char[] { '&' });

                string pos = StringHelper.GetFieldValue(eventStr, "pos", new char[] { '=' }, new char[] { '.' });

                // The position is a comma-separated list of x:y pairs; elements 0 and 2 are read
                // as opposite corners, so fewer than three elements throw.
                var arPos = pos.Split(',');

                // The numbers before the colons form the X range and those after form the Y range:
                // "1000:2000,…,3000:4000" gives Left≈0.1, Right≈0.3, Top≈0.2, Bottom≈0.4.
                double left = Double.Parse(arPos[0].Substring(0, arPos[0].IndexOf(":")));
                double right = Double.Parse(arPos[0].Substring(arPos[0].IndexOf(":") + 1, arPos[0].Length - arPos[0].IndexOf(":") - 1));
                double bottom = Double.Parse(arPos[2].Substring(0, arPos[2].IndexOf(":")));
                double top = Double.Parse(arPos[2].Substring(arPos[2].IndexOf(":") + 1, arPos[2].Length - arPos[2].IndexOf(":") - 1));

                if (zones.ContainsKey(zoneNumber))
                {
                    zones[zoneNumber] = new MotionZone2(NormalizeX(left), NormalizeX(bottom), NormalizeY(right), NormalizeY(top));
                }
                else
                {
                    zones.Add(zoneNumber, new MotionZone2(NormalizeX(left), NormalizeX(bottom), NormalizeY(right), NormalizeY(top)));
                }
            }

            // Only a zonebit block with at least one set bit gets here; any other block,
            // zone-position blocks included, takes the else branch and ends an open motion event.
            if (detZonesArr.Count > 0)
            {
                isEvent = true;
                var alarmZones = new List<Rect>();
                for (int i = 0; i < detZonesArr.Count; i++)
                {
                    // Triggered indexes with no known zone are skipped, so OnMotionDetected can
                    // fire with an empty array.
                    if (zones.ContainsKey(detZonesArr[i]))
                    {
                        // Rect needs non-negative Width and Height, that is Right ≥ Left and
                        // Bottom ≥ Top, or its constructor throws.
                        alarmZones.Add(new Rect(zones[detZonesArr[i]].Left,
                                                zones[detZonesArr[i]].Top,
                                                zones[detZonesArr[i]].Width,
                                                zones[detZonesArr[i]].Height));
                    }
                }

                Rect[] arArea = new Rect[alarmZones.Count];
                alarmZones.CopyTo(arArea);

                OnMotionDetected(arArea);
            }
            else
            {
                if (isEvent)
                {
                    isEvent = false;
                    OnNoMotionDetected();
                }
            }

            detZonesArr.Clear();
        }
    }

    /// <summary>
    /// On success returns "OK" and stores the listen port in port; an empty port or any exception,
    /// which is logged, yields null.
    /// </summary>
    protected string InitializeEventPort()
    {
        try
        {
            string port = ReadEventSettings();

            if (string.IsNullOrEmpty(port))
                return null;

            this.port = Int32.Parse(port);

            return "OK";
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            return null;
        }
    }

    protected string GetStreamUri()
    {
        return null;
    }

    /// <summary>
    /// Reads MD.Ch0.nbrofzone and adds the rectangle of each zone whose enable is "yes" under its
    /// index, parsing positions as PlaybackLoop does. A missing key or bad number stops the scan
    /// and keeps the zones added so far. It also skips the full-frame fallback, and the error is
    /// only logged.
    /// </summary>
    private void GetSenseArea(Dictionary<string, string> dict)
    {
        try
        {
            int zonesCount = Int32.Parse(dict["MD.Ch0.nbrofzone"]);

            for (int i = 0; i < zonesCount; i++)
            {
                if (dict["MD.Ch0.Z" + i + ".enable"] == "yes")
                {
                    string pos = dict["MD.Ch0.Z" + i + ".position"];
                    var arPos = pos.Split(',');

                    double left = Double.Parse(arPos[0].Substring(0, arPos[0].IndexOf(":")));
                    double right = Double.Parse(arPos[0].Substring(arPos[0].IndexOf(":") + 1, arPos[0].Length - arPos[0].IndexOf(":") - 1));
                    double bottom = Double.Parse(arPos[2].Substring(0, arPos[2].IndexOf(":")));
                    double top = Double.Parse(arPos[2].Substring(arPos[2].IndexOf(":") + 1, arPos[2].Length - arPos[2].IndexOf(":") - 1));

                    zones.Add(i.ToString(), new MotionZone2(NormalizeX(left), NormalizeX(bottom), NormalizeY(right), NormalizeY(top)));
                }
            }

            // With no enabled zone, one full-frame zone is added under key "0" from the normalized
            // range limits.
            if (zones.Count == 0)
            {
                zones.Add("0", new MotionZone2(NormalizeX(MotionZone2.MinX), NormalizeX(MotionZone2.MaxX),
                     NormalizeY(MotionZone2.MinY), NormalizeY(MotionZone2.MaxY)));
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Во время определения настроек детектируемых зон возникла ошибка");
        }
    }

    private string ReadEventSettings()
    {
        try
        {
            string res = CameraHttpClient3.SendRequest(Credentials2, string.Format("http://{0}:{1}{2}", host, port, "/nvc-cgi/admin/param.fcgi?action=list&group=Event.Notify.tcp.enable"));

            // Any occurrence of "no" in the listing triggers the update that sets Event.Notify.tcp
            // enable=yes.
            if (res.Contains("no"))
            {
                CameraHttpClient3.SendRequest(Credentials2, string.Format("http://{0}:{1}{2}", host, port, "/nvc-cgi/admin/param.fcgi?action=update&group=Event.Notify.tcp&enable=yes"));
            }


            Dictionary<string, string> det = CameraHttpClient3.GetKeyValues(Credentials2, string.Format("http://{0}:{1}{2}", host, port, "/nvc-cgi/admin/param.fcgi?action=list&group=MD"));

            // Both keys must be present or the method fails; MD.enable is switched on only when it
            // reads exactly "no".
            if (det.ContainsKey("MD.enable") && det.ContainsKey("MD.Ch0.nbrofzone"))
            {
                if (det["MD.enable"] == "no")
                {
                    CameraHttpClient3.SendRequest(Credentials2, string.Format("http://{0}:{1}{2}", host, port, "/nvc-cgi/admin/param.fcgi?action=update&group=MD&enable=yes"));
                }
            }
            else
            {
                throw new Exception("Не удалось проверить настройки детектора движения.");
            }

            GetSenseArea(det);

            string resPort = CameraHttpClient3.SendRequest(Credentials2, string.Format("http://{0}:{1}{2}", host, port, "/nvc-cgi/admin/param.fcgi?action=list&group=Event.Notify.tcp.listenport"));

            // Returns the text after the first '=': "…listenport=5000" gives "5000", and with no
            // '=' the whole response comes back.
            return resPort.Substring(resPort.IndexOf("=") + 1, resPort.Length - resPort.IndexOf("=") - 1);
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Во время считывания настроек детектора возникла ошибка");
            // Any failure in the sequence, including the exception thrown above, yields
            // String.Empty, which InitializeEventPort treats as failure.
            return String.Empty;
        }
    }
}
