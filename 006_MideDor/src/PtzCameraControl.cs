/*
 * Drives a camera's pan, tilt and zoom through CGI XML requests, built on Psia3DPtzControl.
 * Absolute positions travel as a PTZInfo document. GetAbsolutePosition fetches and parses it into
 * degrees and a zoom factor, and SetAbsolutePosition bounds and scales the values before sending
 * it back. ContinuousMove is a read followed by a write. MoveTo sends a Position3D request for a
 * screen point and then blocks, and PtzPositionInfo supplies the XML shape used in both
 * directions.
 */
using System;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Basic;
using Basic.Utils.Core;
using Basic.Utils.Cgi;
using Gardalor.IpDevices.PTZ;
using System.Drawing;

internal class PtzCameraControl : Psia3DPtzControl
{
    public const int MoveDelayMs = 1000;
    public const int ZoomMaxAbsPos = 19000;
    public const int PanMaxHundredths = 36000;
    public const int MaxPositionYValue = 10000;

    private const int MaxPan = 360;
    private const int PanAccuracy = 100;
    private const int MinTilt = -90;
    private const int MaxTilt = 90;
    private const int TiltAccuracy = 100;

    #region CGI Paths
    private const string AbsolutePostionUrlTemplate = "/CGI/PTZCtrl/channels/1/PTZInfo";
    #endregion

    #region Construction
    public PtzCameraControl(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public PtzCameraControl(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, CgiCommandExecutor cgiCommandExecutor)
        : base(conParams, cgiCommandExecutor)
    {
    }
    #endregion

    #region Interface Implementation
    public override void ConfigureCapabilities()
    {
        base.ConfigureCapabilities();

        PtzCapabilities2.GetAbsolutePositionSupports = PtzCapabilities2.SetAbsolutePositionSupports =
        PtzCapabilities2.SetRelativePositionSupports = true;

        PtzCapabilities2.MoveToSupports = true;
    }

    protected override int PositionScale
    {
        get { return MaxPositionYValue; }
    }

    public override AbsoluteCameraPosition GetAbsolutePosition()
    {
        string response = ExecuteGet(AbsolutePostionUrlTemplate);
        PtzPositionInfo position = PtzPositionInfo.FromXml(response);

        // A failed parse yields null, which is reported as position 0,0,0 instead of raising an
        // exception.
        if (position == null)
        {
            return new AbsoluteCameraPosition(0, 0, 0);
        }

        // Integer division truncates, so a raw pan of 4599 reads as 45 degrees.
        int pan = position.Pan / PanAccuracy;

        // ConvertBack uses the same -90..90 and 1000..19000 ranges that SetAbsolutePosition passes
        // to Convert, so reading and writing share one tilt mapping.
        int tilt = (int)RangeMapper.ConvertBack((double)position.Tilt,
                   MinTilt, MaxTilt, 1000, ZoomMaxAbsPos);

        int zoom = position.Zoom / TiltAccuracy;

        return new AbsoluteCameraPosition(pan, tilt, zoom);
    }

    public override void SetAbsolutePosition(int b, int c, int e)
    {
        // Wraps pan into 0..359 for inputs from -360 upward: -30 gives 330, and 370 gives 10.
        int normPan = (b + MaxPan) % MaxPan;

        // Limit.Between bounds tilt by -90..90 and zoom by 0..100 before scaling.
        int normTilt = Limit.Between(c, MinTilt, MaxTilt);
        int normZoom = Limit.Between(e, 0, 100);

        // For example, pan 45 and zoom 20 are sent as 4500 and 2000.
        PtzPositionInfo pos =
            new PtzPositionInfo
            {
                Pan = normPan * PanAccuracy,

                Tilt = (int)RangeMapper.Convert((double)normTilt,
                    MinTilt, MaxTilt, 1000, ZoomMaxAbsPos),
                Zoom = normZoom * TiltAccuracy
            };

        string schema = pos.ToXml();

        SendRequest(AbsolutePostionUrlTemplate, schema);
    }

    public override void ContinuousMove(int b, int c, double e)
    {
        // Each call reads the position first. Offsets are added to what was read, so a failed read
        // moves relative to 0,0,0, and the zoom offset is truncated to an int.
        AbsoluteCameraPosition pos = GetAbsolutePosition();

        int panPos = pos.PanAbsolutePositionInDegrees + b;
        int tiltPos = pos.TiltAbsolutePositionInDegrees + c;
        int zoomFactor = pos.ZoomAbsoluteFactor + (int)e;

        SetAbsolutePosition(panPos, tiltPos, zoomFactor);
    }

    public override void MoveTo(Point b, Size c)
    {
        Point realPosition = ConvertToPosition(b, c);
        string requestUrl = String.Format(Position3DUrl, ChannelPath);

        // Y is inverted against PositionScale (10000), so a converted Y of 2500 is sent as 7500.
        realPosition.Y = PositionScale - realPosition.Y;

        // Start and end points carry the same coordinate, inside a fixed 1280x720 resolution
        // block.
        string cgiParams = "<Position3D>" +
                           "<Resolution>" +
                           "<screenX>1280</screenX>" +
                           "<screenY>720</screenY>" +
                           "</Resolution>" +
                           String.Format("<StartPoint><positionX>{0}</positionX><positionY>{1}</positionY></StartPoint>", realPosition.X, realPosition.Y) +
                           String.Format("<EndPoint><positionX>{0}</positionX><positionY>{1}</positionY></EndPoint>", realPosition.X, realPosition.Y) +
                           "</Position3D>";

        SendRequest(requestUrl, cgiParams);
        // Blocks the calling thread for MoveDelayMs (1000 ms) after the request.
        System.Threading.Thread.Sleep(MoveDelayMs);
    }
    #endregion

    #region Helpers
    /// <summary>
    /// A zoom-only request (zoom nonzero, pan and tilt zero) fills PtzBodyFormat with empty pan and
    /// tilt. Every other case, including all zeros, fills DefaultPtzBodyFormat with all three
    /// normalized speeds.
    /// </summary>
    protected override string BuildMoveParameters(int b, int c, int e)
    {
        bool panTiltChanged = b != 0 || c != 0;

        int zoomValue = NormalizeSpeed(e, 0, 100, true);

        if (e != 0 && !panTiltChanged)
        {
            return String.Format(PtzBodyFormat, String.Empty, String.Empty, zoomValue);
        }

        int panValue = NormalizeSpeed(b, 0, 100, true);
        int tiltValue = NormalizeSpeed(c, 0, 100, true);

        string cgiParms = String.Format(
                            DefaultPtzBodyFormat,
                            panValue,
                            tiltValue,
                            zoomValue);

        return cgiParms;
    }
    #endregion
}

[XmlRoot("PTZInfo")]
public class PtzPositionInfo
{
    #region Properties
    [XmlElement("pan")]
    public int Pan { get; set; }
    [XmlElement("tilt")]
    public int Tilt { get; set; }
    [XmlElement("zoom")]
    public int Zoom { get; set; }
    #endregion

    #region Parsing
    /// <summary>
    /// DTDs are ignored and no XmlResolver is set. Any exception is logged with the raw response
    /// and returns null, which callers must handle.
    /// </summary>
    public static PtzPositionInfo FromXml(string data)
    {
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(PtzPositionInfo));

        using (StringReader reader = new StringReader(data))
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                {
                    PtzPositionInfo result = (PtzPositionInfo)xmlSerializer.Deserialize(xmlReader);
                    return result;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e.Message, String.Format("Can't parse position response from camera\nResponse: {0}", data));
                return null;
            }
        }
    }

    /// <summary>
    /// Writes the same PTZInfo root and lowercase pan, tilt and zoom elements that FromXml reads.
    /// </summary>
    public string ToXml()
    {
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(PtzPositionInfo));

        using (StringWriter writer = new StringWriter())
        {
            xmlSerializer.Serialize(writer, this);
            return writer.ToString();
        }
    }
    #endregion
}
