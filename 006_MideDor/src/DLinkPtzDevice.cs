/*
 * Controls a pan-tilt-zoom camera through HTTP CGI requests, choosing between two command sets.
 * Reinitialization probes the device first. A reply to get_pos marks the newer model, which uses
 * ptdc.cgi for steps, presets, home and relative zoom; other devices get continuous moves and zoom
 * through ptz_direction.cgi. The same probe reads the view angles that set the ranges MoveTo uses.
 * Continuous moves share state through _lastCommand, ContinuousMoveActive and
 * LastContinuousAction, which Stop reads to choose its stop request. SetPresetPosition indexes the
 * names cached by GetPresetsNames, so the list must be read before a preset is chosen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.PTZ;
using Basic.Device.Ptz.Enums;
using Basic.Exceptions;
using MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.PTZ;

/// <summary>
/// Драйвер PTZ камеры серии DLink NIP-CA
/// </summary>
public class DLinkPtzDevice : PtzControllerBase
{
    /// <summary>
    /// Direction marker meaning the camera is idle. GetContinuousCommand sets it when it builds the
    /// move-stop request.
    /// </summary>
    private const string _Stop = "stop";
    /// <summary>
    /// Substring marking an unset preset slot in the preset list reply; entries containing it are
    /// dropped.
    /// </summary>
    private const string _SettingProhibited = "nonsetting";
    private const int _Step = 10;
    /// <summary>
    /// Fixed relative offset for a step move: each nonzero axis moves by plus or minus this amount,
    /// whatever step size is passed.
    /// </summary>
    private const int _PtzStep = 15;
    /// <summary>
    /// Speed sent with every continuous direction request.
    /// </summary>
    private const int _CPtzSpeed = 5;
    /// <summary>
    /// нормальная скорость зума
    /// </summary>
    private const int _NormalZoomAction = 1;
    /// <summary>
    /// Нормальная скорость поворотов
    /// </summary>
    private const int _NormalPtzMoveSpeed = 6;
    /// <summary>
    /// Число считываемых пресетов
    /// </summary>
    private const int _presetsCount = 20;
    /// <summary>
    /// Records whether the last continuous request on the older command set was a move or a zoom,
    /// so Stop can send the matching stop request.
    /// </summary>
    protected DLink_NIPCA_ContinousPtzAction LastContinuousAction;
    /// <summary>
    /// True while a continuous direction is running; it stops the same direction from being sent
    /// again on every call.
    /// </summary>
    protected bool ContinuousMoveActive;

    /// <summary>
    /// Set by CheckModel during Reinitialization and false until then; it selects the URL family in
    /// most commands.
    /// </summary>
    private bool _isNewModel;
    /// <summary>
    /// Direction name of the last continuous move, or _Stop when idle.
    /// </summary>
    private string _lastCommand;
    /// <summary>
    /// Held while the preset list is built and while a name is read from PresetNames by index.
    /// </summary>
    private readonly object _presetsLockObj = new object();
    /// <summary>
    /// Convert pixel offsets from the frame centre into the camera's angle range. The target range
    /// is set in CheckViewAngle, and the source range is reset on every MoveTo call.
    /// </summary>
    private readonly RangeMapper2 _hValidator = new RangeMapper2();
    private readonly RangeMapper2 _vValidator = new RangeMapper2();


    /// <summary>
    /// .ctor
    /// </summary>
    public DLinkPtzDevice(string uri, string login, string password)
        : base(uri, login, password)
    {
        // ReSharper disable once DoNotCallOverridableMethodsInConstructor
        Credentials = new System.Net.NetworkCredential(login, password);
        // ReSharper disable once DoNotCallOverridableMethodsInConstructor
        Capabilities.SupportedStepMoveDirections = 0;
        // ReSharper disable once DoNotCallOverridableMethodsInConstructor
        Capabilities.SupportedContiniousMoveDirections = 0;
    }

    public override void Reinitialization()
    {
        // Probe order is zoom, then view angle, then model. Each probe is one HTTP request, and a
        // failed request leaves that capability false.
        Capabilities.HomePositionSupports = true;
        Capabilities.ZoomSupports = CheckZoomSupports();
        Capabilities.MoveToSupports = CheckViewAngle();
        _isNewModel = CheckModel();
        // Newer models get all eight step directions and no continuous ones; older models get the
        // reverse. The constructor clears both sets first.
        if (_isNewModel)
            Capabilities.SupportedStepMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection.Right | Gardalor.IpDevices.PTZ.PanTiltDirection.Left | Gardalor.IpDevices.PTZ.PanTiltDirection.Up | Gardalor.IpDevices.PTZ.PanTiltDirection.Down |
                                                   Gardalor.IpDevices.PTZ.PanTiltDirection.UpRight | Gardalor.IpDevices.PTZ.PanTiltDirection.DownRight | Gardalor.IpDevices.PTZ.PanTiltDirection.UpLeft | Gardalor.IpDevices.PTZ.PanTiltDirection.DownLeft;
        else
        {
            Capabilities.SupportedContiniousMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection.Right | 
                                                         Gardalor.IpDevices.PTZ.PanTiltDirection.Left | 
                                                         Gardalor.IpDevices.PTZ.PanTiltDirection.Up | 
                                                         Gardalor.IpDevices.PTZ.PanTiltDirection.Down | 
                                                         Gardalor.IpDevices.PTZ.PanTiltDirection.UpRight | 
                                                         Gardalor.IpDevices.PTZ.PanTiltDirection.DownRight | 
                                                         Gardalor.IpDevices.PTZ.PanTiltDirection.UpLeft | 
                                                         Gardalor.IpDevices.PTZ.PanTiltDirection.DownLeft;
            // Только для этих моделей - зум непрерывным PTZ!
            Capabilities.ContiniousZoomSupports = true;
            // Starting from _Stop lets the first MoveContinuous send its direction without the
            // change check.
            _lastCommand = _Stop;
        }
    }
    /// <summary>
    /// Получить список имен пресетов
    /// </summary>
    /// <returns></returns>
    public override string[] GetPresetsNames()
    {
        string url = string.Format("http://{0}/config/ptz_preset_list.cgi", Host);
        string html = HttpDeviceHelper.GetTextWithOptions(Credentials, url, true, true, Encoding.UTF8, "\n", false, 15000);
        if (string.IsNullOrEmpty(html))
        {
            Logger.LogError("{EC115E7C-725F-4A11-BEE9-10F7ED64E147}");
            return null;
        }

        // The repeated group records one capture per comma-separated name on the "presets=" line.
        // Each lazy name ends at the next comma or line end, so "presets=Door,Gate" yields "Door"
        // and "Gate". Without such a line there are no captures and the result is empty.
        Match m = Regex.Match(html, @"presets=((?<presetName>\b.+?)(,|$))+", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        var result = new List<string>();
        lock (_presetsLockObj)
        {
            // Any name containing "nonsetting" anywhere is dropped, including a real preset whose
            // name happens to contain that text.
            result.AddRange(from Capture presetNameCapture in m.Groups["presetName"].Captures
                            where !presetNameCapture.Value.Contains(_SettingProhibited) // Иногда может встречаться фейковый <presetName>nonsetting</presetName>. Нужно его отличать от <name>123проверка</name>
                            select presetNameCapture.Value);
        }
        // At most 20 names are kept, and the same array is cached in PresetNames for
        // SetPresetPosition. A failed request returns null earlier and leaves the cache unchanged.
        return PresetNames = result.TakeWhile((presetName, index) => index < _presetsCount).ToArray();
    }
    /// <summary>
    /// Выставить пресет
    /// </summary>
    /// <param name="presetIndex"></param>
    public override void SetPresetPosition(int presetIndex)
    {
        string presetName;
        lock (_presetsLockObj)
        {
            // presetIndex is a zero-based position in the cached array and must be below its
            // length. The camera receives the name, not the index.
            presetName = PresetNames[presetIndex];
        }

        string url;
        // The name is escaped for the query string, so a space is sent as %20.
        if (_isNewModel)
            url = string.Format("http://{0}/cgi/ptdc.cgi?command=goto_preset_position&presetName={1}", Host, Uri.EscapeDataString(presetName));
        else url = string.Format("http://{0}/config/ptz_preset.cgi?act=go&name={1}", Host, Uri.EscapeDataString(presetName));

        HttpDeviceHelper.GetTextWithOptions(Credentials, url, false, true, null, "\r\n", false, 15000);
    }
    public override void MoveToHome()
    {
        string url;
        if (_isNewModel)
        {
            // http://172.23.4.88/cgi/ptdc.cgi?command=go_home
            url = string.Format("http://{0}/cgi/ptdc.cgi?command=go_home", Host);
        }
        else
        {
            // http://172.23.4.88/config/ptz_home.cgi?act=go
            url = string.Format("http://{0}/config/ptz_home.cgi?act=go", Host);
        }

        HttpDeviceHelper.GetTextWithOptions(Credentials, url, false, true, null, "\r\n", false, 15000);
    }
    public override void Stop()
    {
        // Only the older command set has continuous motion to halt; on newer models Stop sends
        // nothing.
        if (!_isNewModel)
        {
            // Yields a direction=stop or zoomstop URL depending on LastContinuousAction, and null
            // for any other value.
            var commandUrl = GetContinuousCommand(LastContinuousAction);
            HttpDeviceHelper.GetTextWithOptions(Credentials, commandUrl, false, true, null, "\r\n", true
             /*для того чтобы остановить камеру можно не ожидать получения ответа*/, 15000);
            // Cleared so the next MoveContinuous sends its direction again.
            ContinuousMoveActive = false;
        }
    }
    /// <summary>
    /// Единичный поворот камеры
    /// </summary>
    /// <param name="cameraHStep"></param>
    /// <param name="cameraVStep"></param>
    public override void StepMove(int cameraHStep, int cameraVStep)
    {
        // Only the signs of the steps are used; see BuildPTZStepsPresetUri.
        var commandUri = BuildPTZStepsPresetUri(cameraHStep, cameraVStep);
        HttpDeviceHelper.GetTextWithOptions(Credentials, commandUri, false, true, null, "\r\n", false, 15000);
    }

    protected override void MoveContinuous(int panX, int panY)
    {
        // Throws ParsingException when both components are zero.
        var action = GetCurrentVectorAction(panX, panY);
        // A change of direction while a move runs clears the active flag, so the new direction is
        // sent; repeating the same direction sends nothing. For example, "up" running and then
        // "upleft" requested: "up" differs and is not "stop", so a request goes out.
        if (!_lastCommand.Equals(action) && !_lastCommand.Equals(_Stop)) //Если камера не в предустановленном состоянии и движется
            ContinuousMoveActive = false; //переход в остановленный режим

        _lastCommand = action; //Этот признак используется только для того чтобы перевести камеру в основное состояние!
        if (!ContinuousMoveActive)
        {
            var commandUri = BuildIphoneConPtdUrl(action);

            ContinuousMoveActive = true;//состояние камеры - запущена

            // Recorded so that a later Stop sends direction=stop rather than zoomstop.
            LastContinuousAction = DLink_NIPCA_ContinousPtzAction.MoveContinious;
            HttpDeviceHelper.GetTextWithOptions(Credentials, commandUri, false, true, null, "\r\n", false, 15000);
        }

    }

    protected override void ZoomOutContinuous(int speed)
    {
        string action;
        // Newer models get a relative zoom with a negative magnification; older ones get a
        // zoomwide direction request with a converted speed.
        if (_isNewModel)
            action = BuildNewIphoneZoomUrl(speed, ZoomAction.Wide);
        else action = BuildNewIphoneZoomUrl(ZoomAction.Wide, speed);
        HttpDeviceHelper.GetTextWithOptions(Credentials, action, false, true, null, "\r\n", false, 15000);
    }

    protected override void ZoomInContinuous(int speed)
    {
        string action;
        if (_isNewModel)
            action = BuildNewIphoneZoomUrl(speed, ZoomAction.Tele);
        else action = BuildNewIphoneZoomUrl(ZoomAction.Tele, speed);
        HttpDeviceHelper.GetTextWithOptions(Credentials, action, false, true, null, "\r\n", false, 15000);
    }

    public override void MoveTo(Point p, Size s)
    {
        //Координаты необходимо перевести так чтобы начала отсчета для координат перестали быть LeftTop
        //а стали центром рабочей области камеры
        //Далее эту координату необходимо перевести к синусу максимальному углу поворота
        _hValidator.SetSourceRange(s.Width / 2, -s.Width / 2); //high/2, -high/2
        // Example on a 640x480 frame: the source ranges become 320..-320 and 240..-240. A click at
        // (480,120) gives an x offset of 160 and a y offset of 480-120-240 = 120, with Y flipped
        // so up is positive. ToTarget then converts both offsets into the range set by
        // CheckViewAngle.
        _vValidator.SetSourceRange(s.Height / 2, -s.Height / 2);
        var posX = _hValidator.ToTarget(p.X - s.Width / 2);
        var posY = _vValidator.ToTarget(s.Height - p.Y - s.Height / 2);
        // Invariant culture with six decimals keeps a dot as the separator whatever the host
        // locale is.
        string url = string.Format(System.Globalization.CultureInfo.InvariantCulture, "http://{0}/cgi/ptdc.cgi?command=set_relative_pos&posX={1:F6}&posY={2:F6}",
            Host, posX, posY);
        HttpDeviceHelper.GetTextWithOptions(Credentials, url, false, true, null, "\r\n", false, 15000);
    }

    #region Url commands

    protected virtual string GetContinuousCommand(DLink_NIPCA_ContinousPtzAction ptzAction)
    {
        string cmdUrl = null;
        switch (ptzAction)
        {
            case DLink_NIPCA_ContinousPtzAction.MoveContinious:
                cmdUrl = BuildStopDirectionUrl();
                // Resetting to _Stop lets the next MoveContinuous start without the change check.
                _lastCommand = _Stop;
                break;
            case DLink_NIPCA_ContinousPtzAction.ZoomContinious:
                cmdUrl = BuildNewIphoneZoomUrl(ZoomAction.Stop);
                break;
        }
        return cmdUrl;
    }

    private string BuildNewIphoneZoomUrl(int zoomSpeed, ZoomAction zoomAction)
    {
        // Newer-model zoom turns speed into a magnification step of speed/10, negative for Wide.
        // Speed 5 zooming out gives "-0.50", since "F" uses two decimals in invariant culture.
        var speedByStepDouble = zoomSpeed / 10.0d;//Чтобы всегда сохранялась десятичная часть
        if (zoomAction == ZoomAction.Wide)
            speedByStepDouble *= -1;

        var zoomSpeedParam = speedByStepDouble.ToString("F", System.Globalization.CultureInfo.InvariantCulture);

        return string.Format("http://{0}/cgi/ptdc.cgi?command=set_relative_zoom&zoom_mag={1}", Host, zoomSpeedParam);
    }

    private string BuildNewIphoneZoomUrl(ZoomAction action, int? speed = null)
    {
        string speedParam = string.Empty;
        if (speed != null)
        {
            // The speed is converted by ConvertCamSpeed and appended only when given; zoomstop is
            // built without it.
            var speedByStep = ConvertCamSpeed(speed.Value, _NormalPtzMoveSpeed, _NormalZoomAction, 100, 1, false);
            speedParam = string.Format("&speed={0}", speedByStep);
        }

        string actionName = null;
        switch (action)
        {
            case ZoomAction.Wide:
                actionName = "zoomwide";
                break;
            case ZoomAction.Tele:
                actionName = "zoomtele";
                break;
            case ZoomAction.Stop:
                actionName = "zoomstop";
                break;
        }

        // Built from Address with ChannelIndex in the port position, unlike the Host-based
        // ptdc.cgi URLs.
        var cmdUrl =
            string.Format(
                "http://{0}:{1}/config/ptz_direction.cgi?direction={2}{3}",
                Address, ChannelIndex, actionName, speedParam);

        // Every URL built here, including zoomstop, marks the last continuous action as a zoom, so
        // a following Stop sends zoomstop.
        LastContinuousAction = DLink_NIPCA_ContinousPtzAction.ZoomContinious;
        return cmdUrl;
    }

    private string BuildPTZStepsPresetUri(int panX, int panY)
    {
        // The step size is ignored apart from its sign, so (-3, 0) gives posX=-15 and posY=0.
        int speedX = _PtzStep * Math.Sign(panX);
        int speedY = _PtzStep * Math.Sign(panY);

        string command = string.Format("http://{0}/cgi/ptdc.cgi?command=set_relative_pos&posX={1}&posY={2}", Host, speedX, speedY);

        return command;
    }

    private string BuildIphoneConPtdUrl(string action)
    {
        return string.Format("http://{0}:{1}/config/ptz_direction.cgi?direction={2}&speed={3}",
            Address, ChannelIndex, action, _CPtzSpeed);
    }

    private string BuildStopDirectionUrl()
    {
        return string.Format("http://{0}:{1}/config/ptz_direction.cgi?direction=stop",
            Address, ChannelIndex);
    }

    private string GetCurrentVectorAction(int panX, int panY)
    {
        string action;
        // Positive Y means up and positive X means right. The four diagonals are checked first,
        // then the single axes.
        if (panX > 0 && panY > 0)
            action = "upright";
        else if (panX > 0 && panY < 0)
            action = "downright";
        else if (panX < 0 && panY > 0)
            action = "upleft";
        else if (panX < 0 && panY < 0)
            action = "downleft";
        else if (panX > 0 && panY == 0)
            action = "right";
        else if (panX < 0 && panY == 0)
            action = "left";
        else if (panY > 0 && panX == 0)
            action = "up";
        else if (panY < 0 && panX == 0)
            action = "down";
        else throw new ParsingException("Неизвестная команда непрерывного движения");
        return action;
    }

    #endregion Url commands
    #region Models discovering

    private bool CheckZoomSupports()
    {
        string cmdUrl = string.Format("http://{0}{1}", Host, "/config/ptz_info.cgi");
        var result = HttpDeviceHelper.GetTextWithOptions(Credentials, cmdUrl, false, true, null, "\r\n", false, 15000);
        if (string.IsNullOrEmpty(result))
        {
            Logger.LogError("Не удалось запросить PTZ-возможности камеры", "AACA8C83-CF20-485D-9818-8CF4BF68B0F4");
            return false;
        }

        // Zoom counts as supported only when the ptz_info reply mentions both zmin and zmax.
        return result.Contains("zmin") && result.Contains("zmax");
    }

    private bool CheckModel()
    {
        string url = string.Format("http://{0}/cgi/ptdc.cgi?command=get_pos", Host);
        var result = HttpDeviceHelper.GetTextWithOptions(Credentials, url, false, true, null, "\r\n", false, 15000);
        // Any non-empty reply to get_pos marks a newer model; an empty or failed reply selects the
        // older command set.
        return !string.IsNullOrEmpty(result);
    }

    private bool CheckViewAngle()
    {
        try
        {
            // Пример того что должен вернуть запрос командой cameraConfig (версия 6.0500):
            // <CameraConfig> 
            // <BasicProperty> 
            // <isInfraredSupported>1</isInfraredSupported> 
            // <isIgEnable>0</isIgEnable> 
            // <isInfraredBWCtrl>0</isInfraredBWCtrl> 
            // <isInfraredLedCtrl>0</isInfraredLedCtrl> 
            // <isInfraredLedAutoCtrl>0</isInfraredLedAutoCtrl> 
            // <isInfraredLampCtrl>0</isInfraredLampCtrl> 
            // <isInfraredLampAutoCtrl>0</isInfraredLampAutoCtrl> 
            // <isPreviewFps>0</isPreviewFps> 
            // <isLensPresent>0</isLensPresent> 
            // <IrSensorThreshold min="0" max="255"> 130 
            // </IrSensorThreshold> 
            // <DayNightDelay min="0" max="5"> 0 
            // </DayNightDelay> 
            // <NumOfViewAngle>2</NumOfViewAngle> <ViewAngle type="full"> 
            // <viewAngleHorizontal>480</viewAngleHorizontal> <viewAngleVertical>270</viewAngleVertical> 
            // <hSubDivision n="16"> 
            // <bound>-360,-315,-270,-225,-180,-135,-90,-45,0,45,90,135,180</bound> 
            // </hSubDivision> 
            // <vSubDivision n="16"> 
            // <bound>-210,-175,-150,-125,-100,-75,-50,-25,0,25,50,75,100,125,150,175</bound> 
            // </vSubDivision> 
            // <zLevel n="10"> 
            // <hViewAngleLevel> 
            // 3 
            // </hViewAngleLevel> 
            // <vViewAngleLevel> 
            // 2 
            // </vViewAngleLevel> 
            // <zoomWidth> 
            // 5000 
            // </zoomWidth> 
            // <digZoomWidth> 
            // 0 
            // </digZoomWidth> 
            // </zLevel> <zLevel n="1"> 
            // <hViewAngleLevel> 
            // 2 
            // </hViewAngleLevel> 
            // <vViewAngleLevel> 
            // 2 
            // </vViewAngleLevel> 
            // <zoomWidth> 
            // 5000 
            // </zoomWidth> 
            // <digZoomWidth> 
            // 0 
            // </digZoomWidth> 
            // </zLevel> 
            // </ViewAngle> 
            // <ViewAngle type="none"/> 
            // </BasicProperty> 
            // </CameraConfig>
            var url = string.Format("http://{0}/cgi/ptdc.cgi?command=get_view_angle", Host);
            var result = HttpDeviceHelper.GetTextWithOptions(Credentials, url, false, true, null, "\r\n", false, 15000);
            if (string.IsNullOrEmpty(result))
            {
                Logger.LogError("Не удалось выполнить запрос конфигурации центрировани");
                return false;
            }

            // Only the first viewAngleHorizontal and viewAngleVertical tags are read; for the
            // sample above these are 480 and 270.
            var hRange = Regex.Match(result, @"<viewAngleHorizontal>(?<hAngle>\d+)</viewAngleHorizontal>",
                RegexOptions.IgnoreCase).Groups["hAngle"].Value;
            var vRange = Regex.Match(result, @"<viewAngleVertical>(?<vAngle>\d+)</viewAngleVertical>",
                RegexOptions.IgnoreCase).Groups["vAngle"].Value;

            // Из-за того что синусы максимального поворота относительно ЧЕТЕРТЁЖЛКИ = MAX/2, минимальный = 0.
            // Следует задавать две точки диапазона
            var maxHAngle = Basic.ConvertHelper.StringToInt(hRange, 0);
            // Missing or non-numeric values become 0, which gives a zero range while the method
            // still returns true.
            var maxVAngle = Basic.ConvertHelper.StringToInt(vRange, 0);

            // setting range
            _hValidator.SetRange(maxHAngle / 2, -1 * maxHAngle / 2);
            _vValidator.SetRange(maxVAngle / 2, -1 * maxVAngle / 2);

            return true;
        }
        catch (Exception e)
        {
            // Any exception thrown while requesting or parsing is logged, and MoveTo is reported
            // as unsupported.
            Logger.WriteExceptionInfo(e, "Не удалось определить настройки центрирования");
            return false;
        }
    }
    #endregion Models discovering        
}
