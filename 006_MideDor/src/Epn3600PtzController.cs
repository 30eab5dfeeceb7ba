/*
 * Controls pan, tilt, zoom, focus and presets of a camera by posting fixed-layout byte commands
 * over HTTP. Each action fills a few positions of one of five reusable command arrays: the action
 * code, speed or position bytes, and a trailing checksum. SendCommand then renders the array as
 * colon-separated hex text inside an XML form field and posts it to cgiStream. The arrays are
 * instance fields changed in place, so calls that share an array must not overlap.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using Gardalor.IpDevices.PTZ;
using Basic.Device.Ptz.Enums;
using Basic.Deprecated;

public class Epn3600PtzController : PtzControllerBase
{
    /// <summary>
    /// All eight bits are set, so every PanTiltDirection flag is declared supported.
    /// </summary>
    private const int AllFlags = 255;

    /// <summary>
    /// Position 1 holds the part that varies per action: the reverse flags, the quadrant code or
    /// the zoom/focus code.
    /// </summary>
    private const int CommandIndex = 1;

    private const int PanSpeedIndex = 4;

    private const int TiltSpeedIndex = 6;

    private const int PresetNumberIndex = 4;

    private const int ZoomChecksumIndex = 6;

    private const int ChecksumIndex = 7;

    private const int PresetChecksumIndex = 6;

    private const int MoveToTiltIndex = 6;

    private const int MoveToPanIndex = 4;

    private const int PresetChecksumBase = 16;

    private const byte MoveChecksumBase = 28;

    private const byte ZoomCommandBase = 11;

    private const byte ZoomChecksumBase = 69;

    private readonly byte[] _panTiltCommand = new byte[] { 252, 0, 32, 0, 0, 0, 0, 0 };
    /// <summary>
    /// The zoom/focus and stop commands are seven bytes long with the checksum at position 6. The
    /// pan/tilt and move-to commands are eight bytes long with the checksum at position 7.
    /// </summary>
    private readonly byte[] _zoomFocusCommand = new byte[] { 250, 0, 32, 0, 160, 0, 0 }; private readonly byte[] _stopCommand = new byte[] { 250, 1, 32, 0, 0, 0, 27 };
    private readonly byte[] _gotoPresetCommand = new byte[] { 250, 118, 32, 0, 0, 0, 16 };

    private readonly byte[] _moveToCommand = new byte[] { 252, 23, 32, 0, 0, 0, 0, 0 };


    public Epn3600PtzController(string b, string c, string e, Guid f) : base(b, c, e, f, default(int?), default(int?), default(int?))
    {
        Capabilities.SupportedContiniousMoveDirections = (PanTiltDirection)AllFlags;
        Capabilities.ZoomSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.ManualFocusSupports = true;
        Capabilities.ContiniousFocusSupports = true;
        Capabilities.MoveToSupports = true;
        base.SetMinCommandInterval(20);
    }

    private void SendCommand(byte[] command)
    {
        // Each byte becomes "0xNN:" and the trailing colon is trimmed, so {250, 1} becomes
        // "0xFA:0x01".
        string text = command.Aggregate(string.Empty, (string current, byte m) => current + string.Format("0x{0:X2}:", m));
        text = text.TrimEnd(new char[]
        {
            ':'
        });
        string body = string.Format("video=2&xml=<CMD>00080101<TEXT>{0}</TEXT></CMD>", text);
        // ChannelIndex is placed where the URL's port goes.
        string url = string.Format("http://{0}:{1}{2}", Address, ChannelIndex, "/cgi-bin/cgiStream");
        HttpDeviceHelper.PostFormText(Credentials, url, body, Encoding.UTF8, false);
    }

    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

    public override void SetPresetPosition(int preset)
    {
        // Presets 0 to 254 are accepted, and the device numbers them from 1. Preset 0 is therefore
        // sent as 1 with checksum 16 + 0 + 1 = 17. Out-of-range presets send nothing and only log
        // an error.
        if (preset >= 0 && preset < 255)
        {
            this._gotoPresetCommand[PresetNumberIndex] = (byte)(preset + 1);
            this._gotoPresetCommand[PresetChecksumIndex] = (byte)(preset + PresetChecksumBase + 1);
            SendCommand(this._gotoPresetCommand);
            return;
        }
        Logger.LogError("Не верный номер пресета {CACCF0A7-ECC2-4C9D-92C0-8D20E4172FC3}");
    }

    public override void Stop()
    {
        this.SendCommand(this._stopCommand);
    }

    protected override void MoveContinuous(int panSpeed, int tiltSpeed)
    {
        FillPanTiltCommand(panSpeed, tiltSpeed);
        this.SendCommand(this._panTiltCommand);
    }

    protected override void ZoomInContinuous(int speed)
    {
        this.SetZoomFocusAction(PtzAction.ZoomIn);
        this.SendCommand(this._zoomFocusCommand);
    }

    protected override void ZoomOutContinuous(int speed)
    {
        this.SetZoomFocusAction(PtzAction.ZoomOut);
        this.SendCommand(this._zoomFocusCommand);
    }

    /// <summary>
    /// Splits the frame into quarters around its centre. The click is encoded as a quadrant code
    /// (22 up-left, 23 up-right, 20 down-left, 21 down-right) plus its horizontal and vertical
    /// distances from the centre as a percentage of the frame size. For example, a 640x480 frame
    /// and point (160,120) give 50 - 25 = 25 for both offsets, code 22 and checksum 28 + 22 + 25 +
    /// 25 = 100.
    /// </summary>
    public override void MoveTo(Point b, Size c)
    {
        int e = c.Width / 2;
        int f = c.Height / 2;
        byte m = 0;
        byte p = 0;
        byte s = 0;
        // Points exactly on a centre line fall into the right or lower quarter.
        if (b.X < e && b.Y < f) //up left
        {
            m = (byte)(50 - (b.X * 100 / c.Width));
            p = (byte)(50 - (b.Y * 100 / c.Height));
            s = 22;
        }
        if (b.X >= e && b.Y < f) //up right
        {
            m = (byte)((b.X - e) * 100 / c.Width);
            p = (byte)(50 - (b.Y * 100 / c.Height));
            s = 23;
        }
        if (b.X < e && b.Y >= f) //down left
        {
            p = (byte)((b.Y - f) * 100 / c.Height);
            m = (byte)(50 - (b.X * 100 / c.Width));
            s = 20;
        }
        if (b.X >= e && b.Y >= f) //down right
        {
            m = (byte)((b.X - e) * 100 / c.Width);
            p = (byte)((b.Y - f) * 100 / c.Height);
            s = 21;
        }
        this._moveToCommand[MoveToPanIndex] = m;
        this._moveToCommand[MoveToTiltIndex] = p;
        this._moveToCommand[CommandIndex] = s;
        // The byte cast wraps the sum modulo 256.
        this._moveToCommand[ChecksumIndex] = (byte)(MoveChecksumBase + s + m + p);
        this.SendCommand(this._moveToCommand);
    }

    protected override void FocusFarContinuous(int speed)
    {
        this.SetZoomFocusAction(PtzAction.FocusFar);
        this.SendCommand(this._zoomFocusCommand);
    }

    protected override void FocusNearContinuous(int speed)
    {
        this.SetZoomFocusAction(PtzAction.FocusNear);
        this.SendCommand(this._zoomFocusCommand);
    }

    /// <summary>
    /// Maps the absolute speed into four bands: 1–25 gives 16, 26–50 gives 20, 51–75 gives 31 and
    /// 76–100 gives 63. Zero or anything above 100 gives 0.
    /// </summary>
    private byte GetSpeedCode(int speed)
    {
        int absSpeed = Math.Abs(speed);
        Epn3600PtzController.EPN3600_MoveSpeed code = Epn3600PtzController.EPN3600_MoveSpeed.None;
        if (absSpeed > 0 && absSpeed <= 25)
        {
            code = Epn3600PtzController.EPN3600_MoveSpeed.Minimum;
        }
        else if (absSpeed > 25 && absSpeed <= 50)
        {
            code = Epn3600PtzController.EPN3600_MoveSpeed.Low;
        }
        else if (absSpeed > 50 && absSpeed <= 75)
        {
            code = Epn3600PtzController.EPN3600_MoveSpeed.Standard;
        }
        else if (absSpeed > 75 && absSpeed <= 100)
        {
            code = Epn3600PtzController.EPN3600_MoveSpeed.High;
        }
        return (byte)code;
    }

    /// <summary>
    /// Bit 0 marks a negative pan speed and bit 1 a negative tilt speed, so pan -30 with tilt 60
    /// gives 1.
    /// </summary>
    private byte GetReverseFlags(int panSpeed, int tiltSpeed)
    {
        byte flags = 0;
        if (panSpeed < 0)
        {
            flags += 1; //leftReverse
        }
        if (tiltSpeed < 0)
        {
            flags += 2; //upReverse
        }
        return flags;
    }

    /// <summary>
    /// Example: pan -30 and tilt 60 give codes 20 and 31, flags 1 and checksum 28 + 20 + 31 + 1 =
    /// 80.
    /// </summary>
    private void FillPanTiltCommand(int panSpeed, int tiltSpeed)
    {
        byte panCode = GetSpeedCode(panSpeed);
        byte tiltCode = GetSpeedCode(tiltSpeed);
        byte flags = GetReverseFlags(panSpeed, tiltSpeed);
        int checksum = MoveChecksumBase + panCode + tiltCode + flags;
        this._panTiltCommand[CommandIndex] = flags;
        this._panTiltCommand[PanSpeedIndex] = panCode;
        this._panTiltCommand[TiltSpeedIndex] = tiltCode;
        this._panTiltCommand[ChecksumIndex] = (byte)checksum;
    }

    /// <summary>
    /// The action code (0–3) is added to 11 for the command byte and to 69 for the checksum, so
    /// FocusFar (2) gives 13 and 71. Actions other than the four handled here fall back to
    /// ZoomTele.
    /// </summary>
    private void SetZoomFocusAction(PtzAction action)
    {
        Epn3600PtzController.EPN3600_ZoomActionAction code = Epn3600PtzController.EPN3600_ZoomActionAction.ZoomTele;
        switch (action)
        {
        case PtzAction.ZoomIn:
            code = Epn3600PtzController.EPN3600_ZoomActionAction.ZoomTele;
            break;
        case PtzAction.ZoomOut:
            code = Epn3600PtzController.EPN3600_ZoomActionAction.ZoomWide;
            break;
        case PtzAction.FocusNear:
            code = Epn3600PtzController.EPN3600_ZoomActionAction.FocusNear;
            break;
        case PtzAction.FocusFar:
            code = Epn3600PtzController.EPN3600_ZoomActionAction.FocusFar;
            break;
        }
        this._zoomFocusCommand[CommandIndex] = (byte)(ZoomCommandBase + code);
        this._zoomFocusCommand[ZoomChecksumIndex] = (byte)(ZoomChecksumBase + code);
    }
    private enum EPN3600_MoveSpeed
    {
        None,
        Minimum = 16,
        Low = 20,
        Standard = 31,
        High = 63
    }

    private enum EPN3600_ReverseDirection
    {
        NoReverse,
        Left,
        Down
    }

    /// <summary>
    /// The declaration order sets the codes: ZoomTele 0, ZoomWide 1, FocusFar 2, FocusNear 3.
    /// </summary>
    private enum EPN3600_ZoomActionAction
    {
        ZoomTele,
        ZoomWide,
        FocusFar,
        FocusNear
    }
}
