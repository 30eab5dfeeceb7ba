/*
 * TcpMotionFrameProvider reports camera motion events received over the camera's TCP notification
 * channel as rectangles. OpenStream resolves host and port and calls ConfigureCamera.
 * ConfigureCamera uses ReadListenPort to switch on TCP notification and motion detection over
 * HTTP, load zone rectangles from the motion settings and replace the port with the listen port,
 * and only then does OpenStream connect the socket. PlaybackLoop splits the stream into frames,
 * decodes each as ASCII, and either records the active zones from a bitmask or updates one zone's
 * rectangle. After every frame it reports the active zones' rectangles, or signals the end of
 * motion once. OpenStream must run before PlaybackLoop, since it creates zones, activeZones and
 * tcpClient.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;

using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using Basic.Utils.Network;
using System.Windows;
using MideDor.DevCon.Ganz.Basic.Parser;

using IncomingBorder = MideDor.DevCon.Vivotek.Basic.Parser.IncomingBorder;
using FieldValueParser = ResponseParser;
using SettingsDictionary = System.Collections.Generic.Dictionary<string, string>;

public class TcpMotionFrameProvider : HttpGetFrameProvider
{
    /// <summary>
    /// Created in OpenStream; ClearSources closes it and sets it back to null.
    /// </summary>
    private TcpClient tcpClient;

    /// <summary>
    /// Keyed by zone id text: the loop index from the motion settings or the zoneidx value from
    /// events.
    /// </summary>
    private Dictionary<string, DetectionZone> zones;

    /// <summary>
    /// Filled from the zonebit field and cleared at the end of every frame, so activity never
    /// carries over to the next frame.
    /// </summary>
    private List<string> activeZones;
    /// <summary>
    /// Remembers whether the last report was motion, so OnNoMotionDetected fires only once per
    /// quiet spell.
    /// </summary>
    private Boolean motionActive;

    public TcpMotionFrameProvider( ConnectionParameters conParams, SubStreamParameters subParams ) : base( conParams, subParams ) {}

    /// <summary>
    /// Divides by DetectionZone.MaxX, so a coordinate equal to MaxX maps to 1.
    /// </summary>
    public double NormalizeX(double b)
    {
        return b / DetectionZone.MaxX;
    }

    public double NormalizeY(double b)
    {
        return b / DetectionZone.MaxY;
    }

    /// <summary>
    /// Takes the IP part of the address, falling back to the whole address, and the port part with
    /// "80" as default; Int32.Parse throws on a non-numeric port. Zone state is recreated on every
    /// open, so a reopen starts with no zones.
    /// </summary>
    protected override bool OpenStream(System.Threading.CancellationToken ct)
    {
        host = NetworkAddressHelper.GetAddressPart(
            conParams.Address,
            AddressPart.IP,
            conParams.Address
        );
        port = Int32.Parse(NetworkAddressHelper.GetAddressPart(
            conParams.Address,
            AddressPart.Port,
            "80"
        ));

        zones = new Dictionary<string, DetectionZone>();
        activeZones = new List<string>();
        motionActive = false;

        // Configuration runs before the connect because it replaces port with the camera's listen
        // port; its HTTP requests still use the port parsed above.
        if( string.IsNullOrEmpty( ConfigureCamera() ) )
            return false;

        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        tcpClient = SocketFactory.CreateClient( conParams.IsNarrow, conParams.IsIpv6Enabled );
        // TcpClient.Connect blocks until connected and throws on failure.
        tcpClient.Connect( host, port );

        return true;
    }

    /// <summary>
    /// The null check lets this run when no stream was opened or it was already cleared.
    /// </summary>
    protected override void ClearSources()
    {
        if( tcpClient != null )
        {
            tcpClient.Close();
            tcpClient = null;
        }
    }

    protected override void PlaybackLoop( CancellationToken cancel )
    {
        // The same fixed marker serves as both start and end border of a frame.
        byte[] startSequence = new byte[] { 68, 79, 79, 70, 84, 69, 78 };

        ResponseStream = tcpClient.GetStream();
        var parser = new BorderedStreamReader( ResponseStream, startSequence, startSequence, IncomingBorder.NoBorders );
        while( !cancel.IsCancellationRequested )
        {
            var frame = parser.ReadNextFrame();
            // An empty read ends the loop with an exception; cancellation is only checked between
            // frames.
            if( frame == null || frame.Length == 0 )
                throw new SubStreamException( "Ganz_ZN_NH_DetectionSubStream. Парсер возвратил пустой массив." );

            string data = System.Text.Encoding.ASCII.GetString( frame );

            if (data.Contains("zonebit"))
            {
                // Bits 0 to 7 map to zone ids "0" to "7", e.g. val = 5 marks zones "0" and "2",
                // and higher bits are ignored. A value that does not parse throws out of the loop.
                int val = Int32.Parse(FieldValueParser.GetFieldValue(data, "zonebit", new[] { '=' }, new[] { '&' }));

                for (int i = 0; i < 8; i++)
                {
                    // Shift binds tighter than &, so this is (val >> i) & 1.
                    byte x = (byte)((1 & val >> i));
                    if (x == 1)
                    {
                        //zone id
                        activeZones.Add(i.ToString());
                    }
                }
            }
            else if (data.Contains("zoneidx") && data.Contains("pos"))
            {
                string zoneidx = FieldValueParser.GetFieldValue(data, "zoneidx", new[] { '=' }, new[] { '&' });
                // The pos value is read up to the next '.' and split on commas; parts 0 and 2 each
                // hold a pair "a:b", and part 1 is not used.
                string oldVal = FieldValueParser.GetFieldValue(data, "pos", new[] { '=' }, new[] { '.' });
                string[] data_ = oldVal.Split(',');
                double x1 = Double.Parse(data_[0].Substring(0, data_[0].IndexOf(":")));
                double x2 = Double.Parse(data_[0].Substring(data_[0].IndexOf(":") + 1, data_[0].Length - data_[0].IndexOf(":") - 1));
                double y1 = Double.Parse(data_[2].Substring(0, data_[2].IndexOf(":")));
                double y2 = Double.Parse(data_[2].Substring(data_[2].IndexOf(":") + 1, data_[2].Length - data_[2].IndexOf(":") - 1));

                // The constructor takes left, right, top, bottom, so the first number of each pair
                // is horizontal and the second vertical: "10:20,…,110:220" gives left 10, top 20,
                // right 110 and bottom 220 before scaling.
                if( zones.ContainsKey(zoneidx) )
                    zones[zoneidx] = new DetectionZone(NormalizeX(x1), NormalizeX(y1), NormalizeY(x2), NormalizeY(y2));
                else
                    zones.Add(zoneidx, new DetectionZone(NormalizeX(x1), NormalizeX(y1), NormalizeY(x2), NormalizeY(y2)));
            }

            // Motion is reported whenever any zone is active, even if none of them has a
            // rectangle, in which case OnMotionDetected gets an empty array.
            if (activeZones.Count > 0)
            {
                List<Rect> rects = new List<Rect>();
                motionActive = true;
                for( int i = 0; i < activeZones.Count; i++ )
                {
                    if( zones.ContainsKey( activeZones[ i ] ) )
                    {
                        rects.Add( new Rect( zones[ activeZones[ i ] ].Left, zones[ activeZones[ i ] ].Top, zones[ activeZones[ i ] ].Width, zones[ activeZones[ i ] ].Height ) );
                    }
                }

                Rect[] copy = new Rect[ rects.Count ];
                rects.CopyTo( copy );

                OnMotionDetected( copy );
            }
            else if( motionActive )
            {
                motionActive = false;
                OnNoMotionDetected();
            }

            activeZones.Clear();
        }
    }

    /// <summary>
    /// Returns "OK" on success and null on failure, which makes OpenStream return false. A listen
    /// port that does not parse is caught and logged here.
    /// </summary>
    protected string ConfigureCamera()
    {
        try
        {
            string listeningPort = ReadListenPort();
            if( string.IsNullOrEmpty( listeningPort ) )
                return null;

            port = Int32.Parse( listeningPort );
            return "OK";
        }
        catch( Exception X )
        {
            Logger.LogError2( X, "" );
            return null;
        }
    }

    protected string GetStreamAddress()
    {
        return null;
    }

    /// <summary>
    /// Reads "MD.Ch0.nbrofzone" zones and parses each enabled zone's position in the same pair
    /// layout as the pos event field. A missing key throws, is logged, and leaves the zones added
    /// so far in place.
    /// </summary>
    private void LoadZones(SettingsDictionary resp)
    {
        try
        {
            int sum = Int32.Parse(resp["MD.Ch0.nbrofzone"]);
            for (int i = 0; i < sum; i++)
            {
                // Disabled zones get no entry, so their events map to no rectangle in
                // PlaybackLoop.
                if (resp["MD.Ch0.Z" + i + ".enable"] == "yes")
                {
                    string[] data_ = resp["MD.Ch0.Z" + i + ".position"].Split(',');
                    double x1 = Double.Parse(data_[0].Substring(0, data_[0].IndexOf(":")));
                    double x2 = Double.Parse(data_[0].Substring(data_[0].IndexOf(":") + 1, data_[0].Length - data_[0].IndexOf(":") - 1));
                    double y1 = Double.Parse(data_[2].Substring(0, data_[2].IndexOf(":")));
                    double y2 = Double.Parse(data_[2].Substring(data_[2].IndexOf(":") + 1, data_[2].Length - data_[2].IndexOf(":") - 1));
                    zones.Add(i.ToString(), new DetectionZone(NormalizeX(x1), NormalizeX(y1), NormalizeY(x2), NormalizeY(y2)));
                }
            }

            // With no enabled zone, one zone "0" is added from the normalized range limits so
            // events for zone 0 still map to a rectangle.
            if ( zones.Count == 0)
            {
                zones.Add("0", new DetectionZone(NormalizeX(DetectionZone.MinX), NormalizeX(DetectionZone.MaxX), NormalizeY(DetectionZone.MinY), NormalizeY(DetectionZone.MaxY)));
            }
        }
        catch( Exception X)
        {
            Logger.LogError2(X, "Во время определения настроек детектируемых зон возникла ошибка");
        }
    }

    /// <summary>
    /// Requests run in this order: TCP notification is enabled if its reply text contains "no"
    /// anywhere, the MD group is read, motion detection is enabled if "MD.enable" is "no", zones
    /// are loaded, and finally the listen port is read. Any error is logged and gives an empty
    /// string.
    /// </summary>
    private string ReadListenPort()
    {
        try
        {
            var it = CameraHttpClient3.SendRequest(Credentials2, string.Format("http://{0}:{1}{2}", host, port, "/nvc-cgi/admin/param.fcgi?action=list&group=Event.Notify.tcp.enable"));
            if (it.Contains("no"))
            {
                CameraHttpClient3.SendRequest(Credentials2, string.Format("http://{0}:{1}{2}", host, port, "/nvc-cgi/admin/param.fcgi?action=update&group=Event.Notify.tcp&enable=yes"));
            }

            var cf = CameraHttpClient3.GetKeyValues(Credentials2, string.Format("http://{0}:{1}{2}", host, port, "/nvc-cgi/admin/param.fcgi?action=list&group=MD"));
            // Both keys must be present, otherwise the thrown exception ends configuration here.
            if( cf.ContainsKey( "MD.enable" ) && cf.ContainsKey( "MD.Ch0.nbrofzone" ) )
            {
                if (cf["MD.enable"] == "no")
                {
                    CameraHttpClient3.SendRequest(Credentials2, string.Format("http://{0}:{1}{2}", host, port, "/nvc-cgi/admin/param.fcgi?action=update&group=MD&enable=yes"));
                }
            }
            else throw new Exception( "Не удалось проверить настройки детектора движения." );
            //установка зоны детектирования объекта
            LoadZones(cf);

            var it1 = CameraHttpClient3.SendRequest(Credentials2, string.Format("http://{0}:{1}{2}", host, port, "/nvc-cgi/admin/param.fcgi?action=list&group=Event.Notify.tcp.listenport"));
            // Returns the text after the first '=', e.g. "…listenport=8090" gives "8090"; with no
            // '=', IndexOf gives -1, so the start is 0, the length is the full length and the
            // whole reply comes back.
            return it1.Substring(it1.IndexOf("=") + 1, it1.Length - it1.IndexOf("=") - 1);
        }
        catch( Exception X )
        {
            Logger.LogError2(X, "Во время считывания настроек детектора возникла ошибка");
            return string.Empty;
        }
    }
}
