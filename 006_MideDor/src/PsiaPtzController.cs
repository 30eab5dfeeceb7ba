/*
 * Controls a camera's pan, tilt, zoom, focus and presets by posting hex serial command strings,
 * each wrapped in a PSIA SerialCommand XML envelope, to the device's serial-port command URL.
 * Initialize has to run before any command: it reads the first channel id from /PSIA/PTZ/channels,
 * falling back to "1", and builds CommandUrl, which every sending method posts to. Continuous
 * pan/tilt chooses one of four fixed speed groups by magnitude and one of eight directions by
 * sign. The single-axis speed overrides only send stop commands. MoveTo turns a point on the image
 * into a quadrant command carrying hex offsets from the center.
 */
using System;
using System.Text;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Extensions;
using System.Web;
using System.Net.Sockets;
using System.Xml;
using System.Drawing;

/// <summary>
/// PSIA device with PTZ control through serial port commands
/// </summary>
public class PsiaPtzController : PtzControllerBase
{        
    private const string DefaultControlChannelNumber = "1";
    /// <summary>
    /// Sent as the content type with every command post in this class.
    /// </summary>
    protected const string XmlContentType = "application/xml; charset=\"UTF-8\"";        
    private string controlChannelNumber;
    /// <summary>
    /// Built by Initialize from the host and the channel number. Every command method posts to it,
    /// so it stays null until Initialize has run.
    /// </summary>
    protected string CommandUrl;

    //Preset End (15)
    private readonly string _presetEnd15 = "FA01200000001B";


    //Minimum speed
    private readonly string _tiltUpMinimum = "FA012000080023";
    /// <summary>
    /// Each speed group lists the same eight directions in the same order: tilt up, tilt down, pan
    /// left, pan right, left-up, left-down, right-up, right-down. ThreePTZToString_PanTile picks a
    /// group by speed and an entry by the signs of pan and tilt. This Minimun group covers
    /// magnitudes 1 to 24.
    /// </summary>
    private readonly string _tiltDownMinimum = "FA022000080024";
    private readonly string _panLeftMinimum = "FA032000080025";
    private readonly string _panRightMinimum = "FA042000080026";
    private readonly string _leftUpMinimum = "FA052000080027";
    private readonly string _leftDownMinimum = "FA062000080028";
    private readonly string _rightUpMinimum = "FA072000080029";
    private readonly string _rightDownMinimum = "FA08200008002A";


    //Low speed
    private readonly string _tiltUpLow = "FA01200014002F";
    /// <summary>
    /// Low group, chosen for magnitudes 25 to 49.
    /// </summary>
    private readonly string _tiltDownLow = "FA022000140030";
    private readonly string _panLeftLow = "FA032000140031";
    private readonly string _panRightLow = "FA042000140032";
    private readonly string _leftUpLow = "FA052000140033";
    private readonly string _leftDownLow = "FA062000140034";
    private readonly string _rightUpLow = "FA072000140035";
    private readonly string _rightDownLow = "FA082000140036";


    //Standard speed
    private readonly string _tiltUpStandard = "FA0120001F003A";
    /// <summary>
    /// Standard group: magnitudes 50 to 74, and also the tier kept when a nonzero pan exceeds 100.
    /// </summary>
    private readonly string _tiltDownStandard = "FA0220001F003B";
    private readonly string _panLeftStandard = "FA0320001F003C";
    private readonly string _panRightStandard = "FA0420001F003D";
    private readonly string _leftUpStandard = "FA0520001F003E";
    private readonly string _leftDownStandard = "FA0620001F003F";
    private readonly string _rightUpStandard = "FA0720001F0040";
    private readonly string _rightDownStandard = "FA0820001F0041";


    //High speed
    private readonly string _tiltUpHigh = "FA0120003F005A";
    /// <summary>
    /// High group: pan 75 to 100, or tilt 75 and above.
    /// </summary>
    private readonly string _tiltDownHigh = "FA0220003F005B";
    private readonly string _panLeftHigh = "FA0320003F005C";
    private readonly string _panRightHigh = "FA0420003F005D";
    private readonly string _leftUpHigh = "FA0520003F005E";
    private readonly string _leftDownHigh = "FA0620003F005F";
    private readonly string _rightUpHigh = "FA0720003F0060";
    private readonly string _rightDownHigh = "FA0820003F0061";


    //Stop Pan (69)
    private readonly string _stopPan69 = "FA0B2000A00045";


    //Stop Zoom (70)
    private readonly string _stopZoom70 = "FA0C2000A00046";


    //Stop Tilt (71)
    private readonly string _stopTilt71 = "FA0D2000A00047";


    //Stop Focus (72)
    private readonly string _stopFocus72 = "FA0E2000A00048";

    /// <summary>
    /// Only serial number, credentials and device id are forwarded; the three remaining base
    /// arguments are null.
    /// </summary>
    public PsiaPtzController(
        string SerialNumber,
        string UserName,
        string Password,
        Guid DeviceId)
        : base(
            SerialNumber,
            UserName,
            Password,
            DeviceId,
        null,
        null,
        null
        )
    {
        //Переопределяем данные о поддержке функций PTZ, так как они не считываются с сервера камеры
        PtzCapabilities.ZoomSupports
            = PtzCapabilities.ManualFocusSupports
            = PtzCapabilities.MoveToSupports
            = true;
        PtzCapabilities.ContiniousFocusSupports = true;
        PtzCapabilities.ContiniousZoomSupports = true;

        this.SetContiniousPanTileSpeed(20);
    }

    public override void Initialize()
    {
        controlChannelNumber = GetControlChannelNumber();

        CommandUrl = string.Format(
            @"http://{0}{1}",
            this.GetIpAddressWithPort(),
            string.Format(
                    @"/PSIA/System/Serial/ports/{0}/command",
                    this.controlChannelNumber)
                    );
    }



    /// <summary>
    /// Returns the text of the first id element in the PTZ channels reply. It returns "1" when the
    /// request or XML parse throws, the root is missing or no id is found. Exceptions go to
    /// Logger.Handle and are not rethrown here.
    /// </summary>
    private string GetControlChannelNumber()
    {
        string controlChannelNumber = "1";
        try
        {
            var ptzUrl = string.Format(
                "http://{0}{1}",
                this.GetIpAddressWithPort(),
                @"/PSIA/PTZ/channels"
                );

            var resp = HttpHelper4.HttpRequest(
                this.GetHttpAuthHeaders(),
                ptzUrl,
                true,
                true,
                null,
                "\r\n",
                false,
                15000
                );
            var doc = new XmlDocument();
            doc.LoadXml(resp);
            if (doc.DocumentElement != null)
            {
                var ns = new XmlNamespaceManager(doc.NameTable);
                // The prefix is bound to whatever namespace the root element declares, so the
                // XPath query follows the device's own namespace URI.
                ns.AddNamespace("psia", doc.DocumentElement.NamespaceURI);
                // This expression can match several id elements; SelectSingleNode takes the first
                // in document order.
                var channelIdNode = doc.DocumentElement.SelectSingleNode("//psia:id[1]", ns);
                if (channelIdNode != null)
                {
                    controlChannelNumber = channelIdNode.InnerText;
                }
            }

        }
        catch (Exception ex)
        {
            Logger.Handle(ex, "09FB8361-AE53-4E1D-A822-2E46855855C4");
        }
        return controlChannelNumber;
    }
    private string[] _GetPresetsNames()
    {
        return this.presetsNames;
    }

    /// <summary>
    /// Reads the presetsNames field and stores it back unchanged, so the result is whatever that
    /// field already holds.
    /// </summary>
    public override string[] GetPresetsNames()
    {
        presetsNames = _GetPresetsNames();

        return presetsNames;
    }

    public override void SetPresetPosition(int position)
    {
        // position is zero-based and the device key is position + 1 in uppercase hex. The two
        // branches pad it to two digits: position 3 gives key "4" and payload FA762000040000,
        // position 15 gives key "10" and FA762000100000. The threshold 15 is where the key reaches
        // two hex digits.
        string presetKey = string.Format("{0:X}", position + 1);
        string message = "";
        if (position >= 15)
        {
            message = this.WrapCommandText(string.Format("FA762000{0}0000", presetKey));
        }
        if (position < 15)
        {
            message = this.WrapCommandText(string.Format("FA7620000{0}0000", presetKey));
        }
        HttpHelper4.HttpRequest(this.GetHttpAuthHeaders(), this.CommandUrl, message, XmlContentType, System.Text.Encoding.UTF8, false, true);
    }

    public override void Stop()
    {
        // Sends the command held in _presetEnd15 rather than any of the four per-axis stop
        // commands.
        var stopCmd = WrapCommandText(_presetEnd15);
        HttpHelper4.HttpRequest(this.GetHttpAuthHeaders(), this.CommandUrl, stopCmd, XmlContentType, System.Text.Encoding.UTF8, true, true);
    }

    /// <param name="PanSpeed">Направление движения камеры по горизонтали. Слева направо: [-100; 100]</param>
    /// <param name="TiltSpeed">Направление движения камеры по вертикали. Снизу вверх [-100; 100]</param>
    protected override void SetContiniousPanTileSpeed(int PanSpeed, int TiltSpeed)
    {
        // When both speeds are 0, the builder returns an empty string, and that empty body is
        // still posted.
        var strCmd = ThreePTZToString_PanTile(PanSpeed, TiltSpeed);
        HttpHelper4.HttpRequest(this.GetHttpAuthHeaders(), this.CommandUrl, strCmd, XmlContentType, System.Text.Encoding.UTF8, true, true);
    }

    /// <summary>
    /// Преобразует направление (скорость) движения в понятную для камеры команду
    /// </summary>
    /// <param name="panSpeed">Направление (скорость) движения по горизонтали. Слева направо: [-100; 100]</param>
    /// <param name="tileSpeed">Направление (скорость) движения по вертикали. Снизу вверх [-100; 100]</param>
    private string ThreePTZToString_PanTile(int panSpeed, int tileSpeed)
    {

        // Standard stays in effect without a band match only when a nonzero pan is above 100 in
        // magnitude. It also stays when both speeds are 0, and then no direction branch matches
        // and the result is empty.
        string mode = "Standard";
        string strCmd = "";

        #region Определяем mode
        // The tier comes from pan whenever pan is nonzero; tilt is consulted only when pan is 0.
        // The tests are separate ifs, so a boundary value takes the last band that matches: pan 25
        // first sets Minimun, then Low. Pan bands are 1–24 Minimun, 25–49 Low, 50–74 Standard and
        // 75–100 High.
        if (Math.Abs(panSpeed) != 0)
        {
            if (Math.Abs(panSpeed) <= 25)
            {
                mode = "Minimun";
            }
            if (Math.Abs(panSpeed) >= 25 && Math.Abs(panSpeed) < 50)
            {
                mode = "Low";
            }
            if (Math.Abs(panSpeed) >= 50 && Math.Abs(panSpeed) < 75)
            {
                mode = "Standard";
            }
            if (Math.Abs(panSpeed) >= 75 && Math.Abs(panSpeed) <= 100)
            {
                mode = "High";
            }
        }
        else if (Math.Abs(tileSpeed) != 0)
        {
            // Here panSpeed is 0, so every upper-bound test against it passes and only tilt's
            // lower bounds decide. Tilt 30 gives Low, 60 gives Standard, 80 gives High, and
            // anything above 100 also gives High.
            if (Math.Abs(tileSpeed) <= 25)
            {
                mode = "Minimun";
            }
            if (Math.Abs(tileSpeed) >= 25 && Math.Abs(panSpeed) < 50)
            {
                mode = "Low";
            }
            if (Math.Abs(tileSpeed) >= 50 && Math.Abs(panSpeed) < 75)
            {
                mode = "Standard";
            }
            if (Math.Abs(tileSpeed) >= 75 && Math.Abs(panSpeed) <= 100)
            {
                mode = "High";
            }
        }
        #endregion

        #region Mode = Minimun
        // Only the block whose name equals mode runs. Inside it, positive pan means right and
        // positive tilt means up. Both nonzero picks a diagonal; one of them zero picks a
        // single-axis move. Example: pan -60, tilt 30 sets Standard from pan, and the signs (-, +)
        // return the wrapped _leftUpStandard.
        if (mode == "Minimun")
        {
            if (panSpeed > 0 && tileSpeed > 0)
            {
                strCmd = WrapCommandText(_rightUpMinimum);
            }
            else if (panSpeed > 0 && tileSpeed < 0)
            {
                strCmd = WrapCommandText(_rightDownMinimum);
            }
            else if (panSpeed < 0 && tileSpeed > 0)
            {
                strCmd = WrapCommandText(_leftUpMinimum);
            }
            else if (panSpeed < 0 && tileSpeed < 0)
            {
                strCmd = WrapCommandText(_leftDownMinimum);
            }
            else if (panSpeed > 0 && tileSpeed == 0)
            {
                strCmd = WrapCommandText(_panRightMinimum);
            }
            else if (panSpeed < 0 && tileSpeed == 0)
            {
                strCmd = WrapCommandText(_panLeftMinimum);
            }
            else if (panSpeed == 0 && tileSpeed > 0)
            {
                strCmd = WrapCommandText(_tiltUpMinimum);
            }
            else if (panSpeed == 0 && tileSpeed < 0)
            {
                strCmd = WrapCommandText(_tiltDownMinimum);
            }
        }
        #endregion

        #region Mode = Low
        // Same sign rules as the Minimun block, drawing on the Low group.
        if (mode == "Low")
        {
            if (panSpeed > 0 && tileSpeed > 0)
            {
                strCmd = WrapCommandText(_rightUpLow);
            }
            else if (panSpeed > 0 && tileSpeed < 0)
            {
                strCmd = WrapCommandText(_rightDownLow);
            }
            else if (panSpeed < 0 && tileSpeed > 0)
            {
                strCmd = WrapCommandText(_leftUpLow);
            }
            else if (panSpeed < 0 && tileSpeed < 0)
            {
                strCmd = WrapCommandText(_leftDownLow);
            }
            else if (panSpeed > 0 && tileSpeed == 0)
            {
                strCmd = WrapCommandText(_panRightLow);
            }
            else if (panSpeed < 0 && tileSpeed == 0)
            {
                strCmd = WrapCommandText(_panLeftLow);
            }
            else if (panSpeed == 0 && tileSpeed > 0)
            {
                strCmd = WrapCommandText(_tiltUpLow);
            }
            else if (panSpeed == 0 && tileSpeed < 0)
            {
                strCmd = WrapCommandText(_tiltDownLow);
            }
        }
        #endregion

        #region Mode = Standard
        // Same sign rules, drawing on the Standard group.
        if (mode == "Standard")
        {
            if (panSpeed > 0 && tileSpeed > 0)
            {
                strCmd = WrapCommandText(_rightUpStandard);
            }
            else if (panSpeed > 0 && tileSpeed < 0)
            {
                strCmd = WrapCommandText(_rightDownStandard);
            }
            else if (panSpeed < 0 && tileSpeed > 0)
            {
                strCmd = WrapCommandText(_leftUpStandard);
            }
            else if (panSpeed < 0 && tileSpeed < 0)
            {
                strCmd = WrapCommandText(_leftDownStandard);
            }
            else if (panSpeed > 0 && tileSpeed == 0)
            {
                strCmd = WrapCommandText(_panRightStandard);
            }
            else if (panSpeed < 0 && tileSpeed == 0)
            {
                strCmd = WrapCommandText(_panLeftStandard);
            }
            else if (panSpeed == 0 && tileSpeed > 0)
            {
                strCmd = WrapCommandText(_tiltUpStandard);
            }
            else if (panSpeed == 0 && tileSpeed < 0)
            {
                strCmd = WrapCommandText(_tiltDownStandard);
            }
        }
        #endregion

        #region Mode = High
        // Same sign rules, drawing on the High group.
        if (mode == "High")
        {
            if (panSpeed > 0 && tileSpeed > 0)
            {
                strCmd = WrapCommandText(_rightUpHigh);
            }
            else if (panSpeed > 0 && tileSpeed < 0)
            {
                strCmd = WrapCommandText(_rightDownHigh);
            }
            else if (panSpeed < 0 && tileSpeed > 0)
            {
                strCmd = WrapCommandText(_leftUpHigh);
            }
            else if (panSpeed < 0 && tileSpeed < 0)
            {
                strCmd = WrapCommandText(_leftDownHigh);
            }
            else if (panSpeed > 0 && tileSpeed == 0)
            {
                strCmd = WrapCommandText(_panRightHigh);
            }
            else if (panSpeed < 0 && tileSpeed == 0)
            {
                strCmd = WrapCommandText(_panLeftHigh);
            }
            else if (panSpeed == 0 && tileSpeed > 0)
            {
                strCmd = WrapCommandText(_tiltUpHigh);
            }
            else if (panSpeed == 0 && tileSpeed < 0)
            {
                strCmd = WrapCommandText(_tiltDownHigh);
            }
        }
        #endregion

        // Returns a full XML envelope, or an empty string when no direction branch matched.
        return strCmd;
    }

    /// <summary>
    /// Остановка панорамирования
    /// </summary>
    protected override void SetContiniousPanSpeed(int Speed)
    {
        // Speed is ignored: any call, whatever the value, posts the pan stop command.
        var strCmd = WrapCommandText(_stopPan69);
        HttpHelper4.HttpRequest(this.GetHttpAuthHeaders(), this.CommandUrl, strCmd, XmlContentType, System.Text.Encoding.UTF8, false, true);
    }

    /// <summary>
    /// Остановка наклона
    /// </summary>
    protected override void SetContiniousTiltSpeed(int Speed)
    {
        // Speed is not read; every call posts the tilt stop command.
        var strCmd = WrapCommandText(_stopTilt71);
        HttpHelper4.HttpRequest(this.GetHttpAuthHeaders(), this.CommandUrl, strCmd, XmlContentType, System.Text.Encoding.UTF8, false, true);
    }

    /// <summary>
    /// Остановка масштабирования
    /// </summary>
    protected override void SetContiniousZoomSpeed(int Speed)
    {
        // Speed is not read; every call posts the zoom stop command.
        var strCmd = WrapCommandText(_stopZoom70);
        HttpHelper4.HttpRequest(this.GetHttpAuthHeaders(), this.CommandUrl, strCmd, XmlContentType, System.Text.Encoding.UTF8, false, true);
    }

    /// <summary>
    /// Остановка фокусировки
    /// </summary>
    protected override void SetContiniousFocusSpeed(int Speed)
    {
        // Speed is not read; every call posts the focus stop command.
        var strCmd = WrapCommandText(_stopFocus72);
        HttpHelper4.HttpRequest(this.GetHttpAuthHeaders(), this.CommandUrl, strCmd, XmlContentType, System.Text.Encoding.UTF8, false, true);
    }

    /// <summary>
    /// Наведение камеры на указанную точку изображения
    /// </summary>
    /// <param name="point">Точка на изображении</param>
    /// <param name="size">Размер изображения</param>
    public override void MoveTo(Point point, Size size)
    {
        // Offsets are percentages of the image size measured from the center, so on each axis they
        // run from 0 up to controlMax.
        var controlMax = 50;        //диапазон контроля

        // Fallback command, posted when the point meets none of the four quadrant tests. For
        // example, X exactly at Width/2 with Y in the upper half matches none of them.
        string strCmd = WrapCommandText("FC16200000000000");
        int xFromCenter, yFromCenter;

        // Upper-left quadrant: each offset is controlMax minus the point's percentage position.
        // With width 640 and X 100, 100*100/640 = 15 by integer division, so xFromCenter = 35,
        // which is hex 23.
        if (point.X < size.Width / 2 && point.Y < (size.Height / 2))
        {
            xFromCenter = controlMax - (point.X * 100 / size.Width);  //полный диапазон разделили на 100%
            yFromCenter = controlMax - (point.Y * 100 / size.Height);

            var s1Hex = string.Format("{0:X}", xFromCenter);
            var t1Hex = string.Format("{0:X}", yFromCenter);

            // These four ifs pad each hex value to two digits: a value below 16 has one digit and
            // gets an extra 0. With x 35 (23) and y 40 (28), the payload is FC16200023002800, the
            // same length as the fallback.
            if (xFromCenter < 16 && yFromCenter < 16)
            {
                strCmd = WrapCommandText(string.Format("FC1620000{0}000{1}00", s1Hex, t1Hex));
            }
            if (xFromCenter < 16 && yFromCenter >= 16)
            {
                strCmd = WrapCommandText(string.Format("FC1620000{0}00{1}00", s1Hex, t1Hex));
            }
            if (xFromCenter >= 16 && yFromCenter < 16)
            {
                strCmd = WrapCommandText(string.Format("FC162000{0}000{1}00", s1Hex, t1Hex));
            }
            if (xFromCenter >= 16 && yFromCenter >= 16)
            {
                strCmd = WrapCommandText(string.Format("FC162000{0}00{1}00", s1Hex, t1Hex));
            }
        }

        // Upper-right quadrant: the x offset is the distance past the center as a percentage. X
        // 480 on width 640 gives 160*100/640 = 25, hex 19; y uses the upper-left formula.
        if (point.X > size.Width / 2 && point.Y < (size.Height / 2))
        {
            xFromCenter = (point.X - size.Width / 2) * 100 / size.Width;
            yFromCenter = controlMax - (point.Y * 100 / size.Height);

            var s1Hex = string.Format("{0:X}", xFromCenter);
            var t1Hex = string.Format("{0:X}", yFromCenter);

            if (xFromCenter < 16 && yFromCenter < 16)
            {
                strCmd = WrapCommandText(string.Format("FC1720000{0}000{1}00", s1Hex, t1Hex));
            }
            if (xFromCenter < 16 && yFromCenter >= 16)
            {
                strCmd = WrapCommandText(string.Format("FC1720000{0}00{1}00", s1Hex, t1Hex));
            }
            if (xFromCenter >= 16 && yFromCenter < 16)
            {
                strCmd = WrapCommandText(string.Format("FC172000{0}000{1}00", s1Hex, t1Hex));
            }
            if (xFromCenter >= 16 && yFromCenter >= 16)
            {
                strCmd = WrapCommandText(string.Format("FC172000{0}00{1}00", s1Hex, t1Hex));
            }
        }

        // Lower-left quadrant: y is measured below the center, while x uses the upper-left
        // formula.
        if (point.X < size.Width / 2 && point.Y > (size.Height / 2))
        {
            yFromCenter = (point.Y - size.Height / 2) * 100 / size.Height;
            xFromCenter = controlMax - (point.X * 100 / size.Width);

            var s1Hex = string.Format("{0:X}", xFromCenter);
            var t1Hex = string.Format("{0:X}", yFromCenter);

            if (xFromCenter < 16 && yFromCenter < 16)
            {
                strCmd = WrapCommandText(string.Format("FC1420000{0}000{1}00", s1Hex, t1Hex));
            }
            if (xFromCenter < 16 && yFromCenter >= 16)
            {
                strCmd = WrapCommandText(string.Format("FC1420000{0}00{1}00", s1Hex, t1Hex));
            }
            if (xFromCenter >= 16 && yFromCenter < 16)
            {
                strCmd = WrapCommandText(string.Format("FC142000{0}000{1}00", s1Hex, t1Hex));
            }
            if (xFromCenter >= 16 && yFromCenter >= 16)
            {
                strCmd = WrapCommandText(string.Format("FC142000{0}00{1}00", s1Hex, t1Hex));
            }
        }

        // This quadrant uses >= on both axes, so the exact center lands here with both offsets 0,
        // giving FC15200000000000.
        if (point.X >= size.Width / 2 && point.Y >= (size.Height / 2))
        {
            xFromCenter = (point.X - size.Width / 2) * 100 / size.Width;
            yFromCenter = (point.Y - size.Height / 2) * 100 / size.Height;

            var s1Hex = string.Format("{0:X}", xFromCenter);
            var t1Hex = string.Format("{0:X}", yFromCenter);

            if (xFromCenter < 16 && yFromCenter < 16)
            {
                strCmd = WrapCommandText(string.Format("FC1520000{0}000{1}00", s1Hex, t1Hex));
            }
            if (xFromCenter < 16 && yFromCenter >= 16)
            {
                strCmd = WrapCommandText(string.Format("FC1520000{0}00{1}00", s1Hex, t1Hex));
            }
            if (xFromCenter >= 16 && yFromCenter < 16)
            {
                strCmd = WrapCommandText(string.Format("FC152000{0}000{1}00", s1Hex, t1Hex));
            }
            if (xFromCenter >= 16 && yFromCenter >= 16)
            {
                strCmd = WrapCommandText(string.Format("FC152000{0}00{1}00", s1Hex, t1Hex));
            }
        }

        // The quadrant tests don't overlap, so at most one of them replaced the fallback before
        // this post.
        HttpHelper4.HttpRequest(this.GetHttpAuthHeaders(), this.CommandUrl, strCmd, XmlContentType, System.Text.Encoding.UTF8, false, true);
    }

    /// <summary>
    /// Обертывает в стандартную XML обёртку PSIA строку запроса
    /// </summary>
    protected virtual string WrapCommandText(string command)
    {
        // The command string is placed verbatim between the command tags, with serialPortId empty
        // and chainNo 0. The port number is carried only in CommandUrl. Because this method is
        // virtual, a subclass can supply a different envelope, and every command in this class
        // will use it.
        return string.Format("<SerialCommand version=\"1.0\" xmlns=\"urn:psialliance-org\"><serialPortId></serialPortId><chainNo>0</chainNo><command>{0}</command></SerialCommand>",
            command);
    }
}
