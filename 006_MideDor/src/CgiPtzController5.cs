/*
 * Controls a pan/tilt/zoom camera over HTTP: each operation puts a fixed, colon-separated hex
 * command string into the TEXT element of a cgiStream request under BaseUrl and sends it with
 * Credentials through HttpDeviceHelper. Pan/tilt requests go through BuildMoveCommands, which
 * picks one of the stored direction-and-speed strings from the signs and sizes of the pan and tilt
 * values and returns the finished URL. Step moves and step zooms send their command, call
 * ThreadHelper.Wait(100) and then Stop. The continuous variants send the command alone and leave
 * the halt to a separate Stop call. Presets are recalled with a command built from the preset
 * number.
 */
using System;
using Gardalor.IpDevices.PTZ;

public class CgiPtzController5 : PtzControllerBase
{
    /// <summary>
    /// Each command is stored as text and copied unchanged between the TEXT tags of the request;
    /// nothing in this class parses or checks the bytes, so an edited string goes to the camera
    /// exactly as typed.
    /// </summary>
    private readonly string StopCommand = "0xFA:0x01:0x20:0x00:0x00:0x00:0x1B";    //Stop
    private readonly string ZoomInCommand = "0xFA:0x0B:0x20:0x00:0xA0:0x00:0x45";    //ZoomIn(Tele) Speed=4
    private readonly string ZoomOutCommand = "0xFA:0x0C:0x20:0x00:0xA0:0x00:0x46";    //ZoomOut(Wyde)
    /// <summary>
    /// Each straight direction has four variants, Speed0, Speed4, Medium and Fast, and
    /// BuildMoveCommands chooses one from the size of the single non-zero axis value.
    /// </summary>
    private readonly string LeftSpeed0Command = "0xFA:0x03:0x20:0x00:0x10:0x00:0x2D";     //Left Speed=0
    private readonly string LeftSpeed4Command = "0xFA:0x03:0x20:0x00:0x14:0x00:0x31";     //Left Speed=4
    private readonly string LeftMediumCommand = "0xFA:0x03:0x20:0x00:0x1F:0x00:0x3C";     //Left Speed=31 (medium)
    private readonly string LeftFastCommand = "0xFA:0x03:0x20:0x00:0x3F:0x00:0x5C";     //Left Speed=63 (fast)
    private readonly string RightSpeed0Command = "0xFA:0x04:0x20:0x00:0x10:0x00:0x2E";     //Right Speed=0
    private readonly string RightSpeed4Command = "0xFA:0x04:0x20:0x00:0x14:0x00:0x32";     //Right Speed=4
    private readonly string RightMediumCommand = "0xFA:0x04:0x20:0x00:0x1F:0x00:0x3D";     //Right Speed=31 (medium)
    private readonly string RightFastCommand = "0xFA:0x04:0x20:0x00:0x3F:0x00:0x5D";     //Right Speed=63 (fast)
    private readonly string DownSpeed0Command = "0xFA:0x02:0x20:0x00:0x10:0x00:0x2C";     //Tilting Down Speed=0
    private readonly string DownSpeed4Command = "0xFA:0x02:0x20:0x00:0x14:0x00:0x30";     //Tilting Down Speed=4
    private readonly string DownMediumCommand = "0xFA:0x02:0x20:0x00:0x1F:0x00:0x3B";     //Tilting Down Speed=31 (medium)
    private readonly string DownFastCommand = "0xFA:0x02:0x20:0x00:0x3F:0x00:0x5B";     //Tilting Down Speed=63 (fast)
    private readonly string UpSpeed0Command = "0xFA:0x01:0x20:0x00:0x10:0x00:0x2B";     //Tilting Up Speed=0
    private readonly string UpSpeed4Command = "0xFA:0x01:0x20:0x00:0x14:0x00:0x2F";     //Tilting Up Speed=4
    private readonly string UpMediumCommand = "0xFA:0x01:0x20:0x00:0x1F:0x00:0x3A";     //Tilting Up Speed=31 (medium)
    private readonly string UpFastCommand = "0xFA:0x01:0x20:0x00:0x3F:0x00:0x5A";     //Tilting Up Speed=63 (fast)

    /// <summary>
    /// The diagonal groups follow the same four-speed pattern, and BuildMoveCommands chooses among
    /// them only when pan and tilt are both non-zero, by the sign of each.
    /// </summary>
    private readonly string UpperLeftSpeed0Command = "0xFA:0x08:0x20:0x00:0x10:0x00:0x32";      //левый верхний Speed = 0
    private readonly string UpperLeftSpeed4Command = "0xFA:0x08:0x20:0x00:0x14:0x00:0x36";      //левый верхний Speed = 4
    private readonly string UpperLeftMediumCommand = "0xFA:0x08:0x20:0x00:0x1F:0x00:0x41";      //левый верхний Speed = 31 (medium)
    private readonly string UpperLeftFastCommand = "0xFA:0x08:0x20:0x00:0x3F:0x00:0x61";      //левый верхний Speed = 63 (fast)
    private readonly string UpperRightSpeed0Command = "0xFA:0x07:0x20:0x00:0x10:0x00:0x31";      //правый верхний Speed = 0
    private readonly string UpperRightSpeed4Command = "0xFA:0x07:0x20:0x00:0x14:0x00:0x35";      //правый верхний Speed = 4
    private readonly string UpperRightMediumCommand = "0xFA:0x07:0x20:0x00:0x1F:0x00:0x40";      //правый верхний Speed = 31 (medium)
    private readonly string UpperRightFastCommand = "0xFA:0x07:0x20:0x00:0x3F:0x00:0x60";      //правый верхний Speed = 63 (fast)
    private readonly string LowerRightSpeed0Command = "0xFA:0x06:0x20:0x00:0x10:0x00:0x30";      //правый нижний Speed = 0
    private readonly string LowerRightSpeed4Command = "0xFA:0x06:0x20:0x00:0x14:0x00:0x34";      //правый нижний Speed = 4
    private readonly string LowerRightMediumCommand = "0xFA:0x06:0x20:0x00:0x1F:0x00:0x3F";      //правый нижний Speed = 31 (medium)
    private readonly string LowerRightFastCommand = "0xFA:0x06:0x20:0x00:0x3F:0x00:0x5F";      //правый нижний Speed = 63 (fast)
    private readonly string LowerLeftSpeed0Command = "0xFA:0x05:0x20:0x00:0x10:0x00:0x2F";      //левый нижний Speed = 0
    private readonly string LowerLeftSpeed4Command = "0xFA:0x05:0x20:0x00:0x14:0x00:0x33";      //левый нижний Speed = 4
    private readonly string LowerLeftMediumCommand = "0xFA:0x05:0x20:0x00:0x1F:0x00:0x3E";      //левый нижний Speed = 31 (medium)
    private readonly string LowerLeftFastCommand = "0xFA:0x05:0x20:0x00:0x3F:0x00:0x5E";      //левый нижний Speed = 63 (fast)

    /// <summary>
    /// Passes the connection data to the base class, then calls InitPresetNames with 24;
    /// GetPresetsNames later returns PresetNames as it stands.
    /// </summary>
    public CgiPtzController5(string address, string login, string password)
        : base(address, login, password)
    {
        InitPresetNames(24);
    }

    public override void Reinitialization()
    {
        // The chained assignment switches off all four positioning modes in one statement. What
        // stays on is relative control: stepwise and continuous zoom, and step moves in every
        // direction of PanTiltDirection.All.
        Capabilities.AbsoluteZoomSupports =
        Capabilities.MaxMinZoomSupports =
        Capabilities.AreaZoomSupports =
        Capabilities.MoveToSupports = false;

        Capabilities.ZoomSupports = true;
        Capabilities.ContiniousZoomSupports = true;

        Capabilities.SupportedStepMoveDirections = PanTiltDirection.All;
    }

    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

    public override void SetPresetPosition(int nPresetNumber)
    {
        // Both variable bytes come from the preset number and are formatted with "x2", lowercase
        // hex padded to two digits: preset 0 gives 0x01 and 0x11, preset 9 gives 0x0a and 0x1a,
        // preset 23 gives 0x18 and 0x28.
        string iCommand = string.Format("0xFA:0x76:0x20:0x00:0x{0}:0x00:0x{1}", (nPresetNumber + 1).ToString("x2"), (nPresetNumber + 17).ToString("x2")); //Команда уже с преобразованием номера предустановлки

        // BaseUrl is joined to the path with no separator, so it must end in a slash; every
        // request this class sends uses this same template.
        HttpDeviceHelper.SendRequest(Credentials,
        string.Format("{0}cgi-bin/cgiStream?video=2&xml=<CMD>00080101<TEXT>{1}</TEXT></CMD>",
        BaseUrl, iCommand));
    }

    public override void Stop()
    {
        // This one StopCommand ends step moves and step zooms alike, and it is also the call that
        // ends any continuous move or zoom.
        HttpDeviceHelper.SendRequest(Credentials,
            string.Format("{0}cgi-bin/cgiStream?video=2&xml=<CMD>00080101<TEXT>{1}</TEXT></CMD>",
            BaseUrl,
            StopCommand));
    }

    public override void StepMove(int panVal, int tiltVal)
    {
        // BuildMoveCommands already returns a complete request URL, so element 0 is sent without
        // further formatting.
        string[] iCommands = BuildMoveCommands(panVal, tiltVal);

        HttpDeviceHelper.SendRequest(Credentials, iCommands[0]);
        // The wait between the move request and Stop sets how long each step runs; without the
        // Stop call this method would send the same request as MoveContinuous and nothing more.
        ThreadHelper.Wait(100);
        Stop();
    }

    protected override void MoveContinuous(int panVal, int tiltVal)
    {
        // Same request as StepMove, but no wait or Stop follows; ending the movement is left to a
        // separate Stop call.
        string[] iCommands = BuildMoveCommands(panVal, tiltVal);
        HttpDeviceHelper.SendRequest(Credentials, iCommands[0]);
    }

    public override void StepZoomIn(int zoomVal)
    {
        HttpDeviceHelper.SendRequest(Credentials,
            string.Format("{0}cgi-bin/cgiStream?video=2&xml=<CMD>00080101<TEXT>{1}</TEXT></CMD>",
            BaseUrl,
            ZoomInCommand));
        // Same pattern as StepMove: send ZoomInCommand, wait, then Stop, so the step size depends
        // on the wait.
        ThreadHelper.Wait(100);
        Stop();
    }

    public override void StepZoomOut(int zoomVal)
    {
        HttpDeviceHelper.SendRequest(Credentials,
            string.Format("{0}cgi-bin/cgiStream?video=2&xml=<CMD>00080101<TEXT>{1}</TEXT></CMD>",
            BaseUrl,
            ZoomOutCommand));
        // Mirrors StepZoomIn with ZoomOutCommand; both end with the same Stop.
        ThreadHelper.Wait(100);
        Stop();
    }

    protected override void ZoomInContinuous(int zoomVal)
    {
        // Unlike StepZoomIn, no Stop follows, so the zoom is ended only by a later Stop call.
        HttpDeviceHelper.SendRequest(Credentials,
            string.Format("{0}cgi-bin/cgiStream?video=2&xml=<CMD>00080101<TEXT>{1}</TEXT></CMD>",
            BaseUrl,
            ZoomInCommand));
    }

    protected override void ZoomOutContinuous(int zoomVal)
    {
        HttpDeviceHelper.SendRequest(Credentials,
            string.Format("{0}cgi-bin/cgiStream?video=2&xml=<CMD>00080101<TEXT>{1}</TEXT></CMD>",
            BaseUrl,
            ZoomOutCommand));
    }

    /// <summary>
    /// Picks one command string from pan and tilt and wraps it in the request URL. The four
    /// quadrant tests and the four single-axis tests exclude each other by sign, so at most one
    /// block assigns e. Diagonals are graded by the sum of both magnitudes, straight moves by the
    /// magnitude of the one non-zero value.
    /// </summary>
    private string[] BuildMoveCommands(int panVal, int tiltVal)
    {
        // e stays empty in three cases: pan and tilt are both 0, a diagonal sum is over 200, or a
        // single-axis value is over 100. The request then goes out with empty TEXT.
        string e = "";
        // The array always has exactly one element, which is why StepMove and MoveContinuous read
        // only index 0.
        int count = 1;
        string[] comands = null;
        comands = new string[count];

        // Diagonal bands on |pan| + |tilt|: below 50 picks Speed0, 50 to 99 picks Speed4, 100 to
        // 149 picks Medium, and 150 to 200 picks Fast. For example, pan 60 and tilt 70 sum to 130
        // and give UpperRightMediumCommand.
        if (panVal > 0 && tiltVal > 0)                                                                  //Right_UP
            if (Math.Abs(panVal) + Math.Abs(tiltVal) >= 0 && Math.Abs(panVal) + Math.Abs(tiltVal) < 50)
                e = UpperRightSpeed0Command;
            else if (Math.Abs(panVal) + Math.Abs(tiltVal) >= 50 && Math.Abs(panVal) + Math.Abs(tiltVal) < 100)
                e = UpperRightSpeed4Command;
            else if (Math.Abs(panVal) + Math.Abs(tiltVal) >= 100 && Math.Abs(panVal) + Math.Abs(tiltVal) < 150)
                e = UpperRightMediumCommand;
            else if (Math.Abs(panVal) + Math.Abs(tiltVal) >= 150 && Math.Abs(panVal) + Math.Abs(tiltVal) <= 200)
                e = UpperRightFastCommand;
            else { };
        if (panVal > 0 && tiltVal < 0)                                                                  //Right_DOWN
            if (Math.Abs(panVal) + Math.Abs(tiltVal) >= 0 && Math.Abs(panVal) + Math.Abs(tiltVal) < 50)
                e = UpperLeftSpeed0Command;
            else if (Math.Abs(panVal) + Math.Abs(tiltVal) >= 50 && Math.Abs(panVal) + Math.Abs(tiltVal) < 100)
                e = UpperLeftSpeed4Command;
            else if (Math.Abs(panVal) + Math.Abs(tiltVal) >= 100 && Math.Abs(panVal) + Math.Abs(tiltVal) < 150)
                e = UpperLeftMediumCommand;
            else if (Math.Abs(panVal) + Math.Abs(tiltVal) >= 150 && Math.Abs(panVal) + Math.Abs(tiltVal) <= 200)
                e = UpperLeftFastCommand;
            else { };
        if (panVal < 0 && tiltVal > 0)                                                                  //Left_UP
            if (Math.Abs(panVal) + Math.Abs(tiltVal) >= 0 && Math.Abs(panVal) + Math.Abs(tiltVal) < 50)
                e = LowerLeftSpeed0Command;
            else if (Math.Abs(panVal) + Math.Abs(tiltVal) >= 50 && Math.Abs(panVal) + Math.Abs(tiltVal) < 100)
                e = LowerLeftSpeed4Command;
            else if (Math.Abs(panVal) + Math.Abs(tiltVal) >= 100 && Math.Abs(panVal) + Math.Abs(tiltVal) < 150)
                e = LowerLeftMediumCommand;
            else if (Math.Abs(panVal) + Math.Abs(tiltVal) >= 150 && Math.Abs(panVal) + Math.Abs(tiltVal) <= 200)
                e = LowerLeftFastCommand;
            else { };
        if (panVal < 0 && tiltVal < 0)                                                                  //Left_DOWN
            if (Math.Abs(panVal) + Math.Abs(tiltVal) >= 0 && Math.Abs(panVal) + Math.Abs(tiltVal) < 50)
                e = LowerRightSpeed0Command;
            else if (Math.Abs(panVal) + Math.Abs(tiltVal) >= 50 && Math.Abs(panVal) + Math.Abs(tiltVal) < 100)
                e = LowerRightSpeed4Command;
            else if (Math.Abs(panVal) + Math.Abs(tiltVal) >= 100 && Math.Abs(panVal) + Math.Abs(tiltVal) < 150)
                e = LowerRightMediumCommand;
            else if (Math.Abs(panVal) + Math.Abs(tiltVal) >= 150 && Math.Abs(panVal) + Math.Abs(tiltVal) <= 200)
                e = LowerRightFastCommand;
            else { };

        // Straight bands on the non-zero value: below 25 picks Speed0, 25 to 49 Speed4, 50 to 74
        // Medium, 75 to 100 Fast, so pan 40 gives RightSpeed4Command. Here tiltVal is 0 and panVal
        // is positive, so only the first half of each test can match.
        if (panVal > 0 && tiltVal == 0)                                                                  //Right
            if (Math.Abs(panVal) >= 0 && Math.Abs(panVal) < 25 && tiltVal == 0 ||
                Math.Abs(tiltVal) >= 0 && Math.Abs(tiltVal) < 25 && panVal == 0)
                e = RightSpeed0Command;
            else if (Math.Abs(panVal) >= 25 && Math.Abs(panVal) < 50 && tiltVal == 0 ||
                     Math.Abs(tiltVal) >= 25 && Math.Abs(tiltVal) < 50 && panVal == 0)
                e = RightSpeed4Command;
            else if (Math.Abs(panVal) >= 50 && Math.Abs(panVal) < 75 && tiltVal == 0 ||
                     Math.Abs(tiltVal) >= 50 && Math.Abs(tiltVal) < 75 && panVal == 0)
                e = RightMediumCommand;
            else if (Math.Abs(panVal) >= 75 && Math.Abs(panVal) <= 100 && tiltVal == 0
                     || Math.Abs(tiltVal) >= 75 && Math.Abs(tiltVal) <= 100 && panVal == 0)
                e = RightFastCommand;
            else { };
        if (panVal < 0 && tiltVal == 0)                                                                  //Left
            if (Math.Abs(panVal) >= 0 && Math.Abs(panVal) < 25 && tiltVal == 0 ||
                Math.Abs(tiltVal) >= 0 && Math.Abs(tiltVal) < 25 && panVal == 0)
                e = LeftSpeed0Command;
            else if (Math.Abs(panVal) >= 25 && Math.Abs(panVal) < 50 && tiltVal == 0 ||
                     Math.Abs(tiltVal) >= 25 && Math.Abs(tiltVal) < 50 && panVal == 0)
                e = LeftSpeed4Command;
            else if (Math.Abs(panVal) >= 50 && Math.Abs(panVal) < 75 && tiltVal == 0 ||
                     Math.Abs(tiltVal) >= 50 && Math.Abs(tiltVal) < 75 && panVal == 0)
                e = LeftMediumCommand;
            else if (Math.Abs(panVal) >= 75 && Math.Abs(panVal) <= 100 && tiltVal == 0 ||
                     Math.Abs(tiltVal) >= 75 && Math.Abs(tiltVal) <= 100 && panVal == 0)
                e = LeftFastCommand;
            else { };
        // For Up and Down it is the reverse: panVal is 0, so only the tiltVal half of each test
        // can match; tilt 80 falls in 75 to 100 and gives UpFastCommand.
        if (panVal == 0 && tiltVal > 0)                                                                  //Up
            if (Math.Abs(panVal) >= 0 && Math.Abs(panVal) < 25 && tiltVal == 0 ||
                Math.Abs(tiltVal) >= 0 && Math.Abs(tiltVal) < 25 && panVal == 0)
                e = UpSpeed0Command;
            else if (Math.Abs(panVal) >= 25 && Math.Abs(panVal) < 50 && tiltVal == 0 ||
                     Math.Abs(tiltVal) >= 25 && Math.Abs(tiltVal) < 50 && panVal == 0)
                e = UpSpeed4Command;
            else if (Math.Abs(panVal) >= 50 && Math.Abs(panVal) < 75 && tiltVal == 0 ||
                     Math.Abs(tiltVal) >= 50 && Math.Abs(tiltVal) < 75 && panVal == 0)
                e = UpMediumCommand;
            else if (Math.Abs(panVal) >= 75 && Math.Abs(panVal) <= 100 && tiltVal == 0 ||
                     Math.Abs(tiltVal) >= 75 && Math.Abs(tiltVal) <= 100 && panVal == 0)
                e = UpFastCommand;
            else { };
        if (panVal == 0 && tiltVal < 0)                                                                    //Down
            if (Math.Abs(panVal) >= 0 && Math.Abs(panVal) < 25 && tiltVal == 0 ||
                Math.Abs(tiltVal) >= 0 && Math.Abs(tiltVal) < 25 && panVal == 0)
                e = DownSpeed0Command;
            else if (Math.Abs(panVal) >= 25 && Math.Abs(panVal) < 50 && tiltVal == 0 ||
                     Math.Abs(tiltVal) >= 25 && Math.Abs(tiltVal) < 50 && panVal == 0)
                e = DownSpeed4Command;
            else if (Math.Abs(panVal) >= 50 && Math.Abs(panVal) < 75 && tiltVal == 0 ||
                     Math.Abs(tiltVal) >= 50 && Math.Abs(tiltVal) < 75 && panVal == 0)
                e = DownMediumCommand;
            else if (Math.Abs(panVal) >= 75 && Math.Abs(panVal) <= 100 && tiltVal == 0 ||
                     Math.Abs(tiltVal) >= 75 && Math.Abs(tiltVal) <= 100 && panVal == 0)
                e = DownFastCommand;
            else { };


        comands[0] = string.Format("{0}cgi-bin/cgiStream?video=2&xml=<CMD>00080101<TEXT>{1}</TEXT></CMD>",
                        BaseUrl, e);

        return comands;
    }
}
