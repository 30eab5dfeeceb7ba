using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;
using System;
using System.Text;

internal class DigitalOutputs : DigitalOutputsControllerBase
{
    public DigitalOutputs(ConnectionParameters conParams) : base(conParams)
    {
    }

    // Задаёт тип тревожного выхода (нормально разомкнутый или замкнутый)
    public override void SetOutput(int outputIndex, int outputType)
    {
        string result;
        // Only 1 selects "no" (normally open); every other value, including 0 and negative values,
        // selects "nc".
        if (outputType == 1)
        {
            result = HttpDeviceHelper.GetTextWithOptions(Credential, String.Format("http://{0}/cgi-bin/set?event.alarm.output.type=no", Address), false, true, (Encoding)null, "\r\n", false, 15000);
        }
        else
        {
            result = HttpDeviceHelper.GetTextWithOptions(Credential, String.Format("http://{0}/cgi-bin/set?event.alarm.output.type=nc", Address), false, true, (Encoding)null, "\r\n", false, 15000);
        }

        // An empty or null reply is logged and not thrown, so the caller cannot tell that the
        // setting failed.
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
        // Path selection and keep-alive are on for this provider and off for
        // RtspMediaStreamProvider.
        StreamOptions4.UseSelectPath(true);
        StreamOptions4.EnableKeepAlive(true);
    }

    // Порт сервера
    protected override int GetTcpPort() => ConnectionParametersExtensions.GetPortFromAddress(conParams.Address, 554);
}

internal class StreamIndexMapper : StreamIndexMapperBase
{
    /// <summary>
    /// Main maps to index 1 and Sub to index 2. The stream format is ignored, and any other type
    /// aborts the connection.
    /// </summary>
    protected override int GetStreamIndex(StreamTypes streamType, Gardalor.Config.VideoStreamFormats streamFormat)
    {
        switch (streamType)
        {
            case Gardalor.StreamTypes.Main: return 1;
            case Gardalor.StreamTypes.Sub: return 2;
            default: throw new ConnectionException("Не верный тип потока");
        }
    }
}

public class RtspMediaStreamProvider : RtspFrameProvider
{
    private readonly StreamIndexMapper _at;

    public RtspMediaStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        StreamOptions4.EnableKeepAlive(false);
        StreamOptions4.UseSelectPath(false);
        // Port, path and network stream type are all taken from this mapper, so it must exist
        // before any of those overrides is called.
        _at = new StreamIndexMapper();
    }

    // Тип сетевого потока
    protected override NetworkStreamType GetStreamType() => _at.GetNetworkStreamType(conParams.IsSoundOn);

    // Порт сервера
    protected override int GetTcpPort() => _at.GetPort(credentials, conParams.Address);

    // Используемый устройством путь для доступа к видеопотоку
    protected override string GetDevicePath() => _at.CreateMediaPath(subParams.StreamType, subParams.StreamFormat);
}

public class PtzController13 : PtzControllerBase
{
    #region override
    private PtzAction actionPtzState;
    private bool bLockCalib;

    #region Constructors
    public PtzController13(string ip, string login, string password) : base(ip, login, password)
    {
        // Brightness runs up to a maximum of 9 on this model.
        base.SetBrightnessMaximum(9);
    }
    #endregion

    public override void ConfigureCapabilities()
    {
        bLockCalib = false;

        PtzCapabilities2.ZoomSupports = PtzCapabilities2.ManualFocusSupports = PtzCapabilities2.AutoFocusSupports = true;
        PtzCapabilities2.ContiniousZoomSupports = true;
        PtzCapabilities2.ContiniousFocusSupports = true;
        // All eight direction bits are set, so every step direction is offered to callers.
        PtzCapabilities2.SupportedStepMoveDirections = (Gardalor.IpDevices.PTZ.PanTiltDirection)255;
    }

    public override string[] GetPresetsNames()
    {
        return Presets;
    }

    public override void SetPresetPosition(int presetIndex)
    {
        // presetIndex selects a preset name from Presets, and that name is sent as the preset
        // number. An index outside the array throws before any request is made.
        HttpDeviceHelper.GetTextWithOptions(GetAddress(), String.Format("{0}cgi-bin/com/ptz.cgi?gotoserverpresetno={1}", GetAddressCam(), Presets[presetIndex]), false, true, (Encoding)null, "\r\n", false, 15000);
    }

    /// <summary>
    /// Move to home position of the device
    /// </summary>
    public override void MoveToHome()
    {
        HttpDeviceHelper.GetTextWithOptions(GetAddress(), String.Format("{0}cgi-bin/com/ptz.cgi?move=home", GetAddressCam()), false, true, (Encoding)null, "\r\n", false, 15000);
    }

    public override void Stop()
    {
        // Stop sends the stop command only for the last started motion kind, so the state has to
        // be set before each start request. When no motion has been started since construction, no
        // command is sent.
        switch (actionPtzState)
        {
            case PtzAction.StepDirection:
                {
                    PanTiltStop();
                    break;
                }
            case PtzAction.ContinuousZoomTele:
                {
                    ZoomStop();
                    break;
                }
            case PtzAction.ContinuousZoomWide:
                {
                    ZoomStop();
                    break;
                }
            case PtzAction.ContinuousFocusFar:
                {
                    FocusStop();
                    break;
                }
            case PtzAction.ContinuousFocusNear:
                {
                    FocusStop();
                    break;
                }
        }
    }
    private void PanTiltStop()
    {
        // A speed pair of 0,0 stops pan and tilt; the zoom and focus stops below use a single 0 in
        // the same way.
        HttpDeviceHelper.GetTextWithOptions(GetAddress(), String.Format("{0}cgi-bin/com/ptz.cgi?continuouspantiltmove=0,0", GetAddressCam()), false, true, (Encoding)null, "\r\n", false, 15000);
    }
    private void ZoomStop()
    {
        HttpDeviceHelper.GetTextWithOptions(GetAddress(), String.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove=0", GetAddressCam()), false, true, (Encoding)null, "\r\n", false, 15000);
    }
    private void FocusStop()
    {
        HttpDeviceHelper.GetTextWithOptions(GetAddress(), String.Format("{0}cgi-bin/com/ptz.cgi?continuousfocusmove=0", GetAddressCam()), false, true, (Encoding)null, "\r\n", false, 15000);
    }
    /// <summary>
    /// step move of a device
    /// </summary>
    public override void StepMove(int x, int y)
    {
        // Only the first entry of the returned array is sent; the magnitude of x and y does not
        // reach the camera.
        string[] urlStep = directionMove(x, y);
        HttpDeviceHelper.GetTextWithOptions(GetAddress(), urlStep[0], false, true, (Encoding)null, "\r\n", false, 15000);
    }
    /// <summary>
    /// Continuous move of a device
    /// </summary>
    protected override void ContinuousMove(int x, int y)
    {
        // Recorded before the request, so Stop issues a pan/tilt stop even if this request times
        // out.
        actionPtzState = PtzAction.StepDirection;
        HttpDeviceHelper.GetTextWithOptions(GetAddress(), String.Format("{0}cgi-bin/com/ptz.cgi?continuouspantiltmove={1},{2}", GetAddressCam(), x, y), false, true, (Encoding)null, "\r\n", false, 15000);
    }
    /// <summary>
    /// Function of changing the picture scaling of a device
    /// </summary>
    protected override void ContinuousZoomIn(int speedInPercent)
    {
        actionPtzState = PtzAction.ContinuousZoomTele;
        HttpDeviceHelper.GetTextWithOptions(GetAddress(), String.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove={1}", GetAddressCam(), speedInPercent), false, true, (Encoding)null, "\r\n", false, 15000);
    }
    protected override void ContinuousZoomOut(int speedInPercent)
    {
        // Zoom out shares the zoom stop path with zoom in, so either state ends in the same
        // ZoomStop call.
        actionPtzState = PtzAction.ContinuousZoomTele;
        // A minus sign in front of the speed reverses the direction, e.g. speed 40 gives
        // continuouszoommove=-40.
        HttpDeviceHelper.GetTextWithOptions(GetAddress(), String.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove=-{1}", GetAddressCam(), speedInPercent), false, true, (Encoding)null, "\r\n", false, 15000);
    }
    /// <summary>
    /// Function of a focusing of a device on an object
    /// </summary>
    public override void SetAutoFocus()
    {
        // Order matters: autofocus is switched on first, then the zoom-linked autofocus runs, then
        // the calibration run.
        bLockCalib = false;

        FocusLock("on");
        HttpDeviceHelper.GetTextWithOptions(GetAddress(), String.Format("{0}cgi-bin/ptz_3x.cgi?autofocus=zoomaf", GetAddressCam()), false, true, (Encoding)null, "\r\n", false, 15000);
        HttpDeviceHelper.GetTextWithOptions(GetAddress(), String.Format("{0}cgi-bin/ptz_mot.cgi?autofocus=caliaf", GetAddressCam()), false, true, (Encoding)null, "\r\n", false, 15000);
    }
    /// <summary>
    /// Function of continuous focusing near of a device
    /// </summary>
    protected override void ContinuousFocusNear(int speedInPercent)
    {
        // Autofocus is switched off before manual focus whenever the flag is clear. In the shown
        // code the flag is only ever set to false, so this request goes out before every focus
        // move.
        if (!bLockCalib)
        {
            FocusLock("off");
        }

        actionPtzState = PtzAction.ContinuousFocusNear;

        // A negative speed focuses near and a positive one focuses far, e.g. 25 gives -25 here.
        HttpDeviceHelper.GetTextWithOptions(GetAddress(), String.Format("{0}cgi-bin/com/ptz.cgi?continuousfocusmove=-{1}", GetAddressCam(), speedInPercent), false, true, (Encoding)null, "\r\n", false, 15000);
    }
    /// <summary>
    /// Function of continuous focusing far of a device
    /// </summary>
    protected override void ContinuousFocusFar(int speedInPercent)
    {
        if (!bLockCalib)
        {
            FocusLock("off");
        }

        actionPtzState = PtzAction.ContinuousFocusFar;

        HttpDeviceHelper.GetTextWithOptions(GetAddress(), String.Format("{0}cgi-bin/com/ptz.cgi?continuousfocusmove={1}", GetAddressCam(), speedInPercent), false, true, (Encoding)null, "\r\n", false, 15000);
    }

    private void FocusLock(string param)
    {
        HttpDeviceHelper.GetTextWithOptions(GetAddress(), String.Format("{0}cgi-bin/com/ptz.cgi?autofocus={1}", GetAddressCam(), param), false, true, (Encoding)null, "\r\n", false, 15000);
    }

    /// <summary>
    /// Maps the signs of x and y to one of the camera's eight move keywords; only the sign counts,
    /// never the size. With x = 0 and y = 0 no branch matches and the single entry stays null.
    /// </summary>
    private string[] directionMove(int x, int y)
    {
        string[] urlDevice = new string[1];

        // move flags
        bool move_up = false;
        bool move_down = false;
        bool move_left = false;
        bool move_right = false;

        #region Move conditions 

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
            urlDevice[0] = String.Format("{0}cgi-bin/com/ptz.cgi?move=upright", GetAddressCam());
        }
        if (move_right && move_down)
        {
            urlDevice[0] = String.Format("{0}cgi-bin/com/ptz.cgi?move=downright", GetAddressCam());
        }
        if (move_left && move_up)
        {
            urlDevice[0] = String.Format("{0}cgi-bin/com/ptz.cgi?move=upleft", GetAddressCam());
        }
        if (move_left && move_down)
        {
            urlDevice[0] = String.Format("{0}cgi-bin/com/ptz.cgi?move=downleft", GetAddressCam());
        }
        #region move to right/left, up/down

        if (move_right && !move_up && !move_down)
        {
            urlDevice[0] = String.Format("{0}cgi-bin/com/ptz.cgi?move=right", GetAddressCam());
        }
        else if (move_left && !move_up && !move_down)
        {
            urlDevice[0] = String.Format("{0}cgi-bin/com/ptz.cgi?move=left", GetAddressCam());
        }
        else if (!move_left && !move_right && move_up)
        {
            urlDevice[0] = String.Format("{0}cgi-bin/com/ptz.cgi?move=up", GetAddressCam());
        }
        else if (!move_left && !move_right && move_down)
        {
            urlDevice[0] = String.Format("{0}cgi-bin/com/ptz.cgi?move=down", GetAddressCam());
        }
        #endregion
        return urlDevice;
    }
    #endregion
}
