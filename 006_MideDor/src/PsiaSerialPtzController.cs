/*
 * Sends pan, tilt, zoom, focus and preset commands to a pan-tilt unit behind a camera's serial
 * port. Each command is a hex string wrapped by WrapCommand in a PSIA SerialCommand XML body and
 * sent with HTTP PUT to commandUrl. Reinitialization reads a port id from the camera's PTZ channel
 * list and builds commandUrl from it, so the URL is known before any command goes out. Continuous
 * moves pick one of the fixed direction-and-speed strings, presets and MoveTo build their command
 * text from hex-formatted numbers, and zoom and focus each send one fixed string. Host,
 * Credentials, PresetNames, Capabilities and Logger are used here but not declared here.
 */
using System;
using System.Drawing;
using System.Text;
using System.Xml;

//подключение ptz-контроллера к камере через RS485 преобразователь, требуется задать ссылку на порт подключения контроллера/интерпретатора
public class PsiaSerialPtzController : PtzControllerBase
{
    private const string DefaultPortId = "1";
    protected const string XmlContentType = "application/xml; charset=\"UTF-8\"";
    /// <summary>
    /// Port id found by GetSerialPortId. It only shapes commandUrl, because WrapCommand leaves the
    /// serialPortId element of the body empty.
    /// </summary>
    private string serialPortId;
    /// <summary>
    /// Set in Reinitialization. Every PutText call in this class sends to this URL, so it must be
    /// built before any command method runs.
    /// </summary>
    protected string commandUrl;
    
    // команды
    private readonly string StopCommand = "FA01200000001B"; //Stop
    /// <summary>
    /// BuildMoveCommand picks from these direction strings in four sets. The trailing comments name
    /// each movement, and the strings are sent unchanged inside WrapCommand.
    /// </summary>
    private readonly string UpCommand = "FA012000080023"; //Up
    private readonly string DownCommand = "FA022000080024"; //Down
    private readonly string LeftCommand = "FA032000080025"; //Left
    private readonly string RightCommand = "FA042000080026"; //Right
    private readonly string UpLeftCommand = "FA052000080027"; //Up-Left
    private readonly string DownLeftCommand = "FA062000080028"; //Down-Left
    private readonly string UpRightCommand = "FA072000080029"; //Up-Right
    private readonly string DownRightCommand = "FA082000080030"; //Down-Right
    private readonly string UpMinimumCommand = "FA01200014002F"; //Up-minimun
    private readonly string DownMinimumCommand = "FA022000140030"; //Down-minimun
    private readonly string LeftMinimumCommand = "FA032000140031"; //Left-minimun
    private readonly string RightMinimumCommand = "FA042000140032"; //Right-minimun
    private readonly string UpLeftMinimumCommand = "FA052000140033"; //Up-Left-minimun
    private readonly string DownLeftMinimumCommand = "FA062000140034"; //Down-Left-minimun
    private readonly string UpRightMinimumCommand = "FA072000140035"; //Up-Right-minimun
    private readonly string DownRightMinimumCommand = "FA082000140036"; //Down-Right-minimun
    private readonly string UpLowCommand = "FA0120001F003A"; //Up-Low
    private readonly string DownLowCommand = "FA0220001F003B"; //Down-low
    private readonly string LeftLowCommand = "FA0320001F003C"; //Left-low
    private readonly string RightLowCommand = "FA0420001F003D"; //Right-low
    private readonly string UpLeftLowCommand = "FA0520001F003E"; //Up-Left-low
    private readonly string DownLeftLowCommand = "FA0620001F003F"; //Down-Left-low
    private readonly string UpRightLowCommand = "FA0720001F0040"; //Up-Right-low
    private readonly string DownRightLowCommand = "FA0820001F0041"; //Down-Right-low
    private readonly string UpStandardCommand = "FA0120003F005A"; //Up-Standard
    private readonly string DownStandardCommand = "FA0220003F005B"; //Down-Standard
    private readonly string LeftStandardCommand = "FA0320003F005C"; //Left-Standard
    private readonly string RightStandardCommand = "FA0420003F005D"; //Right-Standard
    private readonly string UpLeftStandardCommand = "FA0520003F005E"; //Up-Left-Standard
    private readonly string DownLeftStandardCommand = "FA0620003F005F"; //Down-Left-Standard
    private readonly string UpRightStandardCommand = "FA0720003F0060"; //Up-Right-Standard
    private readonly string DownRightStandardCommand = "FA0820003F0061"; //Down-Right-Standard
    /// <summary>
    /// FocusNearContinuous sends SpeedUpCommand and FocusFarContinuous sends SpeedDownCommand.
    /// </summary>
    private readonly string SpeedUpCommand = "FA0B2000A00045"; //Speed++
    private readonly string SpeedDownCommand = "FA0C2000A00046"; //Speed--
    private readonly string ZoomTeleCommand = "FA0D2000A00047"; //ZOOMTELE
    private readonly string ZoomWideCommand = "FA0E2000A00048"; //ZOOMWIDE

    /// <summary>
    /// Passes null for the last three base arguments and marks zoom, manual focus, MoveTo,
    /// continuous focus and continuous zoom as supported before setting a move speed of 20 through
    /// the base class.
    /// </summary>
    public PsiaSerialPtzController(string address, string login, string password, Guid cameraId) : base(address, login, password, cameraId, null, null, null)
    {
        Capabilities.ZoomSupports = Capabilities.ManualFocusSupports = Capabilities.MoveToSupports = true;
        Capabilities.ContiniousFocusSupports = true;
        Capabilities.ContiniousZoomSupports = true;

        SetMoveSpeed(20);
    }

    public override void Reinitialization()
    {
        // The id must be resolved before the URL is built, because it becomes a path segment of
        // that URL.
        serialPortId = GetSerialPortId();
        commandUrl = string.Format("http://{0}{1}", Host, string.Format("/PSIA/System/Serial/ports/{0}/command", serialPortId));
    }

    private string GetSerialPortId()
    {
        // Fallback id. It is returned when the request or the parsing fails, or when no id element
        // is found.
        var s = "1";
        try
        {
            // The PTZ channel list is read, and the first id element in it is taken as the serial
            // port id.
            string getRequest = string.Format("http://{0}{1}", Host, "/PSIA/PTZ/channels");
            string response = HttpDeviceHelper.GetTextWithOptions(Credentials,
                                                              getRequest,
                                                              true, true, null, "\r\n", false, 15000);
            var xmlDoc = new XmlDocument();
            // Malformed XML throws here and is caught below, which leaves the fallback id in
            // place.
            xmlDoc.LoadXml(response);
            if (xmlDoc.DocumentElement != null)
            {
                var nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                // The response's root namespace is bound to the prefix "psia" so that the XPath
                // below can match elements in that default namespace.
                nsmgr.AddNamespace("psia", xmlDoc.DocumentElement.NamespaceURI);
                // SelectSingleNode returns the first match in document order, so this yields the
                // first id element anywhere in the response.
                XmlNode idNode = xmlDoc.DocumentElement.SelectSingleNode("//psia:id[1]", nsmgr);
                if (idNode != null)
                    s = idNode.InnerText;
            }
        }
        catch (Exception exception)
        {
            // Any failure is logged and swallowed, so Reinitialization still builds a URL from the
            // fallback id.
            Logger.LogError2(exception, "09FB8361-AE53-4E1D-A822-2E46855855C4");
        }
        return s;
    }
    /// <summary>
    /// Returns the PresetNames already held, so GetPresetsNames asks the device for nothing and
    /// returns the current list.
    /// </summary>
    private string[] LoadPresets()
    {
        return PresetNames;
    }
    public override string[] GetPresetsNames()
    {
        PresetNames = LoadPresets();
        return PresetNames;
    }

    public override void SetPresetPosition(int preset)
    {
        // The device numbers presets from one, so preset 9 becomes 10, written as "A".
        string hexstring = (preset+1).ToString("X");
        string data="";
        // The number must take exactly two hex digits. Preset 20 becomes "15" with no padding,
        // which gives FA762000150000.
        if (preset >= 15)
        {
            data = WrapCommand(string.Format("FA762000{0}0000", hexstring));
        }
        // Presets below 15 yield a single hex digit, so a "0" is inserted before it. Preset 9
        // gives FA7620000A0000.
        if (preset < 15)
        {
            data = WrapCommand(string.Format("FA7620000{0}0000", hexstring));
        }

        HttpDeviceHelper.PutText(Credentials, commandUrl, data, XmlContentType, Encoding.UTF8, false, true);
    }

    public override void Stop()
    {
        // Stop and MoveContinuous pass true as the sixth PutText argument, while the preset,
        // focus, zoom and MoveTo sends pass false.
        string data = WrapCommand(StopCommand);
        HttpDeviceHelper.PutText(Credentials, commandUrl, data, XmlContentType, Encoding.UTF8, true, true);
    }
    
    protected override void MoveContinuous(int panSpeed, int tiltSpeed)
    {

        // When both speeds are zero, BuildMoveCommand returns an empty string, and that empty body
        // is still sent.
        string data = BuildMoveCommand(panSpeed, tiltSpeed);
        HttpDeviceHelper.PutText(Credentials, commandUrl, data, XmlContentType, Encoding.UTF8, true, true);
    }

     /// <summary>
     /// A speed band is chosen from |panSpeed|, or from |tiltSpeed| when pan is zero. The signs of
     /// the two speeds then pick one of eight directions. Positive pan means right and positive
     /// tilt means up.
     /// </summary>
     private string BuildMoveCommand(int panSpeed, int tiltSpeed)
     {
         // Default band. It is kept when both speeds are zero, and also when |panSpeed| is above
         // 100, because no pan check matches then.
         var speed = "Standard";
         var cmmnd = "";
         if (Math.Abs(panSpeed) != 0)
         {
             // The checks run in sequence and later ones overwrite earlier ones. A boundary value
             // therefore lands in the higher band: 25 is Low, 50 is Standard and 75 is High.
             if (Math.Abs(panSpeed) <= 25)
                 speed = "Minimun";
             if (Math.Abs(panSpeed) >= 25 && Math.Abs(panSpeed) < 50)
                 speed = "Low";
             if (Math.Abs(panSpeed) >= 50 && Math.Abs(panSpeed) < 75)
                 speed = "Standard";
             if (Math.Abs(panSpeed) >= 75 && Math.Abs(panSpeed) <= 100)
                 speed = "High";
         }
         else if (Math.Abs(tiltSpeed) != 0)
         {
             // In this branch panSpeed is zero, so the panSpeed parts of the conditions below
             // always hold and only the tilt thresholds decide. Any |tiltSpeed| of 75 or more,
             // including values above 100, gives High.
             if (Math.Abs(tiltSpeed) <= 25)
                 speed = "Minimun";
             if (Math.Abs(tiltSpeed) >= 25 && Math.Abs(panSpeed) < 50)
                 speed = "Low";
             if (Math.Abs(tiltSpeed) >= 50 && Math.Abs(panSpeed) < 75)
                 speed = "Standard";
             if (Math.Abs(tiltSpeed) >= 75 && Math.Abs(panSpeed) <= 100)
                 speed = "High";
         }

         // Each band sends the set one step below its own name. Minimun sends the plain direction
         // strings, Low sends the Minimum set, Standard sends the Low set and High sends the
         // Standard set. For example, pan 30 and tilt -10 gives Low, which sends
         // DownRightMinimumCommand.
         if (speed == "Minimun")
         {
             if (panSpeed > 0 && tiltSpeed > 0)
             {
                 cmmnd = WrapCommand(UpRightCommand);
             }
             else if (panSpeed > 0 && tiltSpeed < 0)
             {
                 cmmnd = WrapCommand(DownRightCommand);
             }
             else if (panSpeed < 0 && tiltSpeed > 0)
             {
                 cmmnd = WrapCommand(UpLeftCommand);
             }
             else if (panSpeed < 0 && tiltSpeed < 0)
             {
                 cmmnd = WrapCommand(DownLeftCommand);
             }
             else if (panSpeed > 0 && tiltSpeed == 0)
             {
                 cmmnd = WrapCommand(RightCommand);
             }
             else if (panSpeed < 0 && tiltSpeed == 0)
             {
                 cmmnd = WrapCommand(LeftCommand);
             }
             else if (panSpeed == 0 && tiltSpeed > 0)
             {
                 cmmnd = WrapCommand(UpCommand);
             }
             else if (panSpeed == 0 && tiltSpeed < 0)
             {
                 cmmnd = WrapCommand(DownCommand);
             }
         }
         if (speed == "Low")
         {
             if (panSpeed > 0 && tiltSpeed > 0)
             {
                 cmmnd = WrapCommand(UpRightMinimumCommand);
             }
             else if (panSpeed > 0 && tiltSpeed < 0)
             {
                 cmmnd = WrapCommand(DownRightMinimumCommand);
             }
             else if (panSpeed < 0 && tiltSpeed > 0)
             {
                 cmmnd = WrapCommand(UpLeftMinimumCommand);
             }
             else if (panSpeed < 0 && tiltSpeed < 0)
             {
                 cmmnd = WrapCommand(DownLeftMinimumCommand);
             }
             else if (panSpeed > 0 && tiltSpeed == 0)
             {
                 cmmnd = WrapCommand(RightMinimumCommand);
             }
             else if (panSpeed < 0 && tiltSpeed == 0)
             {
                 cmmnd = WrapCommand(LeftMinimumCommand);
             }
             else if (panSpeed == 0 && tiltSpeed > 0)
             {
                 cmmnd = WrapCommand(UpMinimumCommand);
             }
             else if (panSpeed == 0 && tiltSpeed < 0)
             {
                 cmmnd = WrapCommand(DownMinimumCommand);
             }
         }
         if (speed == "Standard")
         {
             if (panSpeed > 0 && tiltSpeed > 0)
             {
                 cmmnd = WrapCommand(UpRightLowCommand);
             }
             else if (panSpeed > 0 && tiltSpeed < 0)
             {
                 cmmnd = WrapCommand(DownRightLowCommand);
             }
             else if (panSpeed < 0 && tiltSpeed > 0)
             {
                 cmmnd = WrapCommand(UpLeftLowCommand);
             }
             else if (panSpeed < 0 && tiltSpeed < 0)
             {
                 cmmnd = WrapCommand(DownLeftLowCommand);
             }
             else if (panSpeed > 0 && tiltSpeed == 0)
             {
                 cmmnd = WrapCommand(RightLowCommand);
             }
             else if (panSpeed < 0 && tiltSpeed == 0)
             {
                 cmmnd = WrapCommand(LeftLowCommand);
             }
             else if (panSpeed == 0 && tiltSpeed > 0)
             {
                 cmmnd = WrapCommand(UpLowCommand);
             }
             else if (panSpeed == 0 && tiltSpeed < 0)
             {
                 cmmnd = WrapCommand(DownLowCommand);
             }
         }
         if (speed == "High")
         {
             if (panSpeed > 0 && tiltSpeed > 0)
             {
                 cmmnd = WrapCommand(UpRightStandardCommand);
             }
             else if (panSpeed > 0 && tiltSpeed < 0)
             {
                 cmmnd = WrapCommand(DownRightStandardCommand);
             }
             else if (panSpeed < 0 && tiltSpeed > 0)
             {
                 cmmnd = WrapCommand(UpLeftStandardCommand);
             }
             else if (panSpeed < 0 && tiltSpeed < 0)
             {
                 cmmnd = WrapCommand(DownLeftStandardCommand);
             }
             else if (panSpeed > 0 && tiltSpeed == 0)
             {
                 cmmnd = WrapCommand(RightStandardCommand);
             }
             else if (panSpeed < 0 && tiltSpeed == 0)
             {
                 cmmnd = WrapCommand(LeftStandardCommand);
             }
             else if (panSpeed == 0 && tiltSpeed > 0)
             {
                 cmmnd = WrapCommand(UpStandardCommand);
             }
             else if (panSpeed == 0 && tiltSpeed < 0)
             {
                 cmmnd = WrapCommand(DownStandardCommand);
             }
         }

         // The result is empty when both speeds are zero, because no direction branch matches
         // then.
         return cmmnd;
     }
    /// <summary>
    /// param is not used. Each call sends the same single command.
    /// </summary>
    protected override void FocusNearContinuous(int param)
    {
        var data = WrapCommand(SpeedUpCommand);
        HttpDeviceHelper.PutText(Credentials, commandUrl, data, XmlContentType, Encoding.UTF8,false,true);
    }
    protected override void FocusFarContinuous(int param)
    {
        var data = WrapCommand(SpeedDownCommand);
        HttpDeviceHelper.PutText(Credentials, commandUrl, data, XmlContentType, Encoding.UTF8, false, true);
    }

    /// <summary>
    /// Steers toward a point clicked in a frame of the given size. The quadrant of the point
    /// relative to the frame centre picks the command prefix (FC16, FC17, FC14 or FC15). The
    /// distance from the centre, as a percent of the frame, fills two hex fields. Width and height
    /// must be non-zero, or the division throws.
    /// </summary>
    public override void MoveTo(Point center, Size size)
    {
        // Integer halves of the frame size. In a 640x480 frame they are 320 and 240.
        var centerx = size.Width / 2;
        var centery = size.Height / 2;

        int hexstringX;
        int hexstringY;
        // Default body. It is sent when the point lies exactly on a centre line but not in the
        // lower-right case, for example when X equals centerx and Y is below centery, because none
        // of the quadrant checks match.
        var data=WrapCommand("FC16200000000000");
        if (center.X < centerx && center.Y < centery)
        {
            // Offset measured from the centre in percent, in the range 0 to 50 for points inside
            // the frame. At (160,120) in 640x480 it gives 50-25=25 for both axes, written as "19".
            hexstringX = 50 - ((center.X*100)/size.Width);
            hexstringY = 50 - ((center.Y*100)/size.Height);
            var X = hexstringX.ToString("X");
            var Y = hexstringY.ToString("X");

            // Each field is padded to two hex digits: a value below 16 gets a leading "0". So
            // (160,120) gives FC16200019001900, and offsets of 5 and 20 give FC1620000500 1400
            // without the space.
            if (hexstringX < 16 && hexstringY < 16)
            {
               data = WrapCommand(string.Format("FC1620000{0}000{1}00", X, Y));
            }
            if (hexstringX < 16 && hexstringY >=16)
            {
                data = WrapCommand(string.Format("FC1620000{0}00{1}00", X, Y));
            }
            if (hexstringX >= 16 && hexstringY < 16)
            {
                data = WrapCommand(string.Format("FC162000{0}000{1}00", X, Y));
            }
            if (hexstringX >= 16 && hexstringY >= 16)
            {
                data = WrapCommand(string.Format("FC162000{0}00{1}00", X, Y));
            }
        }
        //1
        if (center.X > centerx && center.Y < centery)
        {
            // Right half: percent of the width right of the centre. X=480 in a 640-wide frame
            // gives 160*100/640=25.
            hexstringX = ((center.X - centerx) * 100) / size.Width;
            hexstringY = 50 - ((center.Y * 100) / size.Height);
            var X = hexstringX.ToString("X");
            var Y = hexstringY.ToString("X");

            if (hexstringX < 16 && hexstringY < 16)
            {
                data = WrapCommand(string.Format("FC1720000{0}000{1}00", X, Y));
            }
            if (hexstringX < 16 && hexstringY>= 16)
            {
                data = WrapCommand(string.Format("FC1720000{0}00{1}00", X, Y));
            }
            if (hexstringX >= 16 && hexstringY < 16)
            {
                data = WrapCommand(string.Format("FC172000{0}000{1}00", X, Y));
            }
            if (hexstringX >= 16 && hexstringY >= 16)
            {
                data = WrapCommand(string.Format("FC172000{0}00{1}00", X, Y));
            }
        }
        //2
        if (center.X < centerx && center.Y > centery)
        {
            hexstringX = 50 - ((center.X * 100) / size.Width);
            hexstringY = ((center.Y - centery) * 100) / size.Height;
            var X = hexstringX.ToString("X");
            var Y = hexstringY.ToString("X");

            if (hexstringX < 16 && hexstringY < 16)
            {
                data = WrapCommand(string.Format("FC1420000{0}000{1}00", X, Y));
            }
            if (hexstringX < 16 && hexstringY >= 16)
            {
                data = WrapCommand(string.Format("FC1420000{0}00{1}00", X, Y));
            }
            if (hexstringX >= 16 && hexstringY < 16)
            {
                data = WrapCommand(string.Format("FC142000{0}000{1}00", X, Y));
            }
            if (hexstringX >= 16 && hexstringY >= 16)
            {
                data = WrapCommand(string.Format("FC142000{0}00{1}00", X, Y));
            }
        }
        //3
        if (center.X >= centerx && center.Y >= centery)
        { 
            // The >= comparisons send the exact centre here. Both offsets are then 0, and the body
            // is FC15200000000000.
            hexstringX = ((center.X - centerx) * 100) / size.Width;
            hexstringY = ((center.Y - centery) * 100) / size.Height;
            var X = hexstringX.ToString("X");
            var Y = hexstringY.ToString("X");

            if (hexstringX < 16 && hexstringY < 16)
            {
                data = WrapCommand(string.Format("FC1520000{0}000{1}00", X, Y));
            }
            if (hexstringX < 16 && hexstringY >= 16)
            {
                data = WrapCommand(string.Format("FC1520000{0}00{1}00", X, Y));
            }
            if (hexstringX >= 16 && hexstringY < 16)
            {
                data = WrapCommand(string.Format("FC152000{0}000{1}00", X, Y));
            }
            if (hexstringX >= 16 && hexstringY >= 16)
            {
                data = WrapCommand(string.Format("FC152000{0}00{1}00", X, Y));
            }
        }
        // Only the body from the last matching branch is sent, since the quadrant checks do not
        // overlap apart from the centre-line cases that match none.
        HttpDeviceHelper.PutText(Credentials, commandUrl, data, XmlContentType, Encoding.UTF8, false,true);
    }
    /// <summary>
    /// The zoom speed param is ignored. ZoomIn always sends the tele string and ZoomOut always
    /// sends the wide string.
    /// </summary>
    protected override void ZoomInContinuous(int param)
    {
        
        var data = WrapCommand(ZoomTeleCommand);
        HttpDeviceHelper.PutText(Credentials, commandUrl, data, XmlContentType, Encoding.UTF8,false,true);
    }
    protected override void ZoomOutContinuous(int param)
    {
        
        var data = WrapCommand(ZoomWideCommand);
        HttpDeviceHelper.PutText(Credentials, commandUrl, data, XmlContentType, Encoding.UTF8, false, true);
    }

    /// <summary>
    /// Virtual, so a subclass can change the XML envelope while keeping the same command strings.
    /// </summary>
    protected virtual string WrapCommand(string cmd)
    {
        // serialPortId is sent empty and chainNo is fixed at 0. The target port comes from
        // commandUrl.
        return string.Format("<SerialCommand version=\"1.0\" xmlns=\"urn:psialliance-org\"><serialPortId></serialPortId><chainNo>0</chainNo><command>{0}</command></SerialCommand>", cmd);
    }
}
