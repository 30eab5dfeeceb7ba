/*
 * Adapts one camera family to the framework through HTTP CGI requests and RTSP stream setup.
 * DigitalOutputs sets the alarm output type with a single set request. Two RTSP providers
 * configure keep-alive and request-URL options differently, and StreamIndexMapper turns the Main
 * and Sub stream types into indexes. PtzController13 sends one HTTP GET per camera command to
 * ptz.cgi, or to two other CGI scripts for autofocus calibration. Each continuous pan, zoom or
 * focus call records what it started in actionPtzState, and Stop later reads that state to pick
 * the matching stop request, so Stop only has an effect after one of those calls.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;
using System;
using System.Text;
// The E2 bullet's RTSP base joined to the Apix family's built RTSP driver (port query and paths).
using SecondarySubStream2 = CameraStreamProvider3;

internal class DigitalOutputs : DigitalOutputsControllerBase
{
    public DigitalOutputs(ConnectionParameters conParams) : base(conParams)
    {
    }

    // Задаёт тип тревожного выхода (нормально разомкнутый или замкнутый)
    public override void SetOutput(int outputIndex, int outputType)
    {
        // The reply text is kept only to detect a failed request; its content is never parsed.
        string result;
        // Only 1 selects the normally open setting "no"; every other value, including 0 or
        // negative numbers, falls through to "nc". For example, outputType 2 sends
        // event.alarm.output.type=nc. outputIndex is not used, so the same setting applies
        // whatever output is named.
        if (outputType == 1)
        {
            result = HttpDeviceHelper.GetTextWithOptions(Credential, String.Format("http://{0}/cgi-bin/set?event.alarm.output.type=no", Address), false, true, (Encoding)null, "\r\n", false, 15000);
        }
        else
        {
            result = HttpDeviceHelper.GetTextWithOptions(Credential, String.Format("http://{0}/cgi-bin/set?event.alarm.output.type=nc", Address), false, true, (Encoding)null, "\r\n", false, 15000);
        }

        // A null or empty reply is treated as failure and only logged; nothing is thrown, so
        // callers cannot tell that the setting did not apply.
        if (string.IsNullOrEmpty(result))
        {
            ErrorLogger.LogError("38D1810B-8F5B-5525-B705-1311B1680883");
        }
    }
}

public class RtspConnectionProvider : SecondarySubStream2
{
    public RtspConnectionProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // Both options are turned on here, while RtspMediaStreamProvider turns both off for its
        // own connections.
        StreamOptions4.KeepRequestUrl = true;
        StreamOptions4.UseKeepAlive = true;
    }

    // Порт сервера
    protected override int GetTcpPort() => ConnectionParametersExtensions.GetNetworkPortFromAddress(conParams, 554);
}

internal class StreamIndexMapper : StreamIndexMapperBase
{
    protected override int GetStreamIndex(StreamTypes streamType, Gardalor.Config.VideoStreamFormats streamFormat)
    {
        switch (streamType)
        {
            // Main maps to index 1 and Sub to 2; any other stream type throws ConnectionException,
            // so callers must pass one of these two.
            case Gardalor.StreamTypes.Main: return 1;
            case Gardalor.StreamTypes.Sub: return 2;
            default: throw new ConnectionException("Не верный тип потока");
        }
    }
}

public class RtspMediaStreamProvider : RtspFrameProvider
{
    /// <summary>
    /// One mapper per provider, created in the constructor; the port, stream type and media path
    /// overrides below all delegate to it.
    /// </summary>
    private readonly StreamIndexMapper _at;

    public RtspMediaStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        StreamOptions4.UseKeepAlive = false;
        StreamOptions4.KeepRequestUrl = false;
        _at = new StreamIndexMapper();
    }

    // Тип сетевого потока
    protected override NetworkStreamType GetStreamType() => _at.GetNetworkStreamType(conParams.IsSoundOn);

    // Порт сервера
    protected override int GetTcpPort() => _at.GetPort(credentials, conParams.Address);

    // Используемый устройством путь для доступа к видеопотоку
    protected override string GetMediaPath() => _at.CreateMediaPath(subParams.StreamType, subParams.StreamFormat);
}

public class PtzController13 : PtzControllerBase
{
    #region override
    /// <summary>
    /// Holds the last continuous action started, so Stop knows which axis to halt; it is not
    /// cleared after a stop.
    /// </summary>
    private PtzAction actionPtzState;
    /// <summary>
    /// While false, each focus move first switches autofocus off; Reinitialization and SetAutoFocus
    /// reset it to false.
    /// </summary>
    private bool bLockCalib;

    #region Constructors
    public PtzController13(string ip, string login, string password) : base(ip, login, password)
    {
        InitPresetNames(9);
    }
    #endregion

    public override void Reinitialization()
    {
        bLockCalib = false;

        Capabilities.ZoomSupports = Capabilities.ManualFocusSupports = Capabilities.AutoFocusSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.ContiniousFocusSupports = true;
        // Step moves are marked as supported in every direction the flag value covers, which
        // matches directionMove handling all eight sign combinations.
        Capabilities.SupportedStepMoveDirections = (Gardalor.IpDevices.PTZ.PanTiltDirection)255;
    }

    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

    public override void SetPresetPosition(int presetIndex)
    {
        // The stored preset name, not the numeric index, is sent as gotoserverpresetno. An index
        // outside the PresetNames array throws before any request is made.
        HttpDeviceHelper.GetTextWithOptions(Credentials, String.Format("{0}cgi-bin/com/ptz.cgi?gotoserverpresetno={1}", BaseUrl, PresetNames[presetIndex]), false, true, (Encoding)null, "\r\n", false, 15000);
    }

    /// <summary>
    /// Move to home position of the device
    /// </summary>
    public override void MoveToHome()
    {
        // BaseUrl is joined directly to "cgi-bin", so it must end with a slash for these URLs to
        // be well formed.
        HttpDeviceHelper.GetTextWithOptions(Credentials, String.Format("{0}cgi-bin/com/ptz.cgi?move=home", BaseUrl), false, true, (Encoding)null, "\r\n", false, 15000);
    }

    public override void Stop()
    {
        // Both zoom states send ZoomStop and both focus states send FocusStop, so the stop request
        // depends only on which axis was last moving.
        switch (actionPtzState)
        {
            case PtzAction.Move:
                {
                    PanTiltStop();
                    break;
                }
            case PtzAction.ZoomIn:
                {
                    ZoomStop();
                    break;
                }
            case PtzAction.ZoomOut:
                {
                    ZoomStop();
                    break;
                }
            case PtzAction.FocusFar:
                {
                    FocusStop();
                    break;
                }
            case PtzAction.FocusNear:
                {
                    FocusStop();
                    break;
                }
        }
    }
    private void PanTiltStop()
    {
        // A continuous move with zero speed on both axes halts panning and tilting.
        HttpDeviceHelper.GetTextWithOptions(Credentials, String.Format("{0}cgi-bin/com/ptz.cgi?continuouspantiltmove=0,0", BaseUrl), false, true, (Encoding)null, "\r\n", false, 15000);
    }
    private void ZoomStop()
    {
        HttpDeviceHelper.GetTextWithOptions(Credentials, String.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove=0", BaseUrl), false, true, (Encoding)null, "\r\n", false, 15000);
    }
    private void FocusStop()
    {
        HttpDeviceHelper.GetTextWithOptions(Credentials, String.Format("{0}cgi-bin/com/ptz.cgi?continuousfocusmove=0", BaseUrl), false, true, (Encoding)null, "\r\n", false, 15000);
    }
    /// <summary>
    /// step move of a device
    /// </summary>
    public override void StepMove(int x, int y)
    {
        // Only the signs of x and y choose the direction, and each call moves the camera one fixed
        // step. When both are zero, no branch in directionMove matches and the URL passed on is
        // null.
        string[] urlStep = directionMove(x, y);
        HttpDeviceHelper.GetTextWithOptions(Credentials, urlStep[0], false, true, (Encoding)null, "\r\n", false, 15000);
    }
    /// <summary>
    /// Continuous move of a device
    /// </summary>
    protected override void MoveContinuous(int x, int y)
    {
        actionPtzState = PtzAction.Move;
        // x and y go into the request unchanged, so their range and sign convention must match
        // what the camera expects. For example, (10, -5) sends continuouspantiltmove=10,-5.
        HttpDeviceHelper.GetTextWithOptions(Credentials, String.Format("{0}cgi-bin/com/ptz.cgi?continuouspantiltmove={1},{2}", BaseUrl, x, y), false, true, (Encoding)null, "\r\n", false, 15000);
    }
    /// <summary>
    /// Function of changing the picture scaling of a device
    /// </summary>
    protected override void ZoomInContinuous(int speedInPercent)
    {
        actionPtzState = PtzAction.ZoomIn;
        HttpDeviceHelper.GetTextWithOptions(Credentials, String.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove={1}", BaseUrl, speedInPercent), false, true, (Encoding)null, "\r\n", false, 15000);
    }
    protected override void ZoomOutContinuous(int speedInPercent)
    {
        actionPtzState = PtzAction.ZoomIn;
        // Zooming out sends the speed with a minus sign, so 40 becomes continuouszoommove=-40.
        HttpDeviceHelper.GetTextWithOptions(Credentials, String.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove=-{1}", BaseUrl, speedInPercent), false, true, (Encoding)null, "\r\n", false, 15000);
    }
    /// <summary>
    /// Function of a focusing of a device on an object
    /// </summary>
    public override void SetAutoFocus()
    {
        bLockCalib = false;

        // Autofocus is switched on before the two calibration requests, which go to two different
        // CGI scripts in this order.
        FocusLock("on");
        HttpDeviceHelper.GetTextWithOptions(Credentials, String.Format("{0}cgi-bin/ptz_3x.cgi?autofocus=zoomaf", BaseUrl), false, true, (Encoding)null, "\r\n", false, 15000);
        HttpDeviceHelper.GetTextWithOptions(Credentials, String.Format("{0}cgi-bin/ptz_mot.cgi?autofocus=caliaf", BaseUrl), false, true, (Encoding)null, "\r\n", false, 15000);
    }
    /// <summary>
    /// Function of continuous focusing near of a device
    /// </summary>
    protected override void FocusNearContinuous(int speedInPercent)
    {
        // Manual focus needs autofocus switched off first, or the camera's autofocus would keep
        // working against the manual movement.
        if (!bLockCalib)
        {
            FocusLock("off");
        }

        actionPtzState = PtzAction.FocusNear;

        // Focusing near sends a negative speed and focusing far a positive one, so speed 30 gives
        // -30 here and 30 in FocusFarContinuous.
        HttpDeviceHelper.GetTextWithOptions(Credentials, String.Format("{0}cgi-bin/com/ptz.cgi?continuousfocusmove=-{1}", BaseUrl, speedInPercent), false, true, (Encoding)null, "\r\n", false, 15000);
    }
    /// <summary>
    /// Function of continuous focusing far of a device
    /// </summary>
    protected override void FocusFarContinuous(int speedInPercent)
    {
        if (!bLockCalib)
        {
            FocusLock("off");
        }

        actionPtzState = PtzAction.FocusFar;

        HttpDeviceHelper.GetTextWithOptions(Credentials, String.Format("{0}cgi-bin/com/ptz.cgi?continuousfocusmove={1}", BaseUrl, speedInPercent), false, true, (Encoding)null, "\r\n", false, 15000);
    }

    private void FocusLock(string param)
    {
        // "on" enables autofocus and "off" disables it; the value is passed straight into the
        // autofocus parameter.
        HttpDeviceHelper.GetTextWithOptions(Credentials, String.Format("{0}cgi-bin/com/ptz.cgi?autofocus={1}", BaseUrl, param), false, true, (Encoding)null, "\r\n", false, 15000);
    }

    private string[] directionMove(int x, int y)
    {
        string[] urlDevice = new string[1];

        // move flags
        bool move_up = false;
        bool move_down = false;
        bool move_left = false;
        bool move_right = false;

        #region Move conditions 

        // Each axis sets at most one flag, because a value cannot be both greater and less than
        // zero, and zero sets neither.
        if (x > 0)
            move_right = true;
        if (x < 0)
            move_left = true;

        if (y > 0)
            move_up = true;
        if (y < 0)
            move_down = true;
        #endregion

        // move conditions up or down
        if (move_right && move_up)
        {
            // A diagonal is chosen when both axes are non-zero. For example, x=5 and y=-3 set
            // move_right and move_down, which gives downright.
            urlDevice[0] = String.Format("{0}cgi-bin/com/ptz.cgi?move=upright", BaseUrl);
        }
        if (move_right && move_down)
        {
            urlDevice[0] = String.Format("{0}cgi-bin/com/ptz.cgi?move=downright", BaseUrl);
        }
        if (move_left && move_up)
        {
            urlDevice[0] = String.Format("{0}cgi-bin/com/ptz.cgi?move=upleft", BaseUrl);
        }
        if (move_left && move_down)
        {
            urlDevice[0] = String.Format("{0}cgi-bin/com/ptz.cgi?move=downleft", BaseUrl);
        }
        #region move to right/left, up/down

        // These branches handle a single axis and cannot override a diagonal, since each needs the
        // other axis to be zero. For example, x=0 and y=4 gives up.
        if (move_right && !move_up && !move_down)
        {
            urlDevice[0] = String.Format("{0}cgi-bin/com/ptz.cgi?move=right", BaseUrl);
        }
        else if (move_left && !move_up && !move_down)
        {
            urlDevice[0] = String.Format("{0}cgi-bin/com/ptz.cgi?move=left", BaseUrl);
        }
        else if (!move_left && !move_right && move_up)
        {
            urlDevice[0] = String.Format("{0}cgi-bin/com/ptz.cgi?move=up", BaseUrl);
        }
        else if (!move_left && !move_right && move_down)
        {
            urlDevice[0] = String.Format("{0}cgi-bin/com/ptz.cgi?move=down", BaseUrl);
        }
        #endregion
        // The result is a one-element array; StepMove reads only element 0.
        return urlDevice;
    }
    #endregion
}
