/*
 * Drives a network camera's pan, tilt, zoom, focus and presets by sending HTTP CGI requests built
 * from fixed URL templates. LoadCapabilities must run first: it reads the camera's capability_eptz
 * value and main-stream resolution and stores the mode flag and frame size that every later URL
 * builder reads. Each command picks one of two URL families depending on that flag. In the 4X mode
 * SendCommand repeats each request for every stream listed in _streams; otherwise it sends a
 * single request. The last started action is remembered so that Stop can send the matching stop
 * request.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Util;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;

public class CameraPtzController2 : PtzControllerBase
{
    private readonly ConnectionParameters _conParams;
    /// <summary>
    /// Set only by LoadCapabilities; until then it is false, so commands use the non-4X URLs.
    /// </summary>
    private bool _cameraIs4X;
    /// <summary>
    /// Main-stream width and height from GetResolution, zero until LoadCapabilities runs; MoveTo
    /// and ShowRect use them to describe the source frame to the camera.
    /// </summary>
    private int _resolutionX;
    private int _resolutionY;
    /// <summary>
    /// Values substituted for the stream= parameter by SendStreamedCommand, one request per entry
    /// in enumeration order.
    /// </summary>
    private readonly Dictionary<String, int> _streams = new Dictionary<string, int>()
    {
        {"Base", 0}, //основной поток
        {"Alternative", 1} //альтернативный поток
    };

    /// <summary>
    /// Captures the quoted text after name=; the .* is greedy, so the capture runs to the last
    /// quote on the line, e.g. a line ending name='Gate 1' yields Gate 1.
    /// </summary>
    private static readonly Regex _regexPreset = new Regex("preset.*name\\s*=\\s*'(?<name>.*)'",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Tells Stop which stop request to send; movement stores default(PtzAction), while zoom and
    /// focus store their own values.
    /// </summary>
    private PtzAction _lastAction = PtzAction.None;

    public CameraPtzController2(ConnectionParameters connectionParameters) : base(connectionParameters)
    {
        _conParams = connectionParameters;
    }

    public override void LoadCapabilities()
    {
        // Both camera queries can throw PtzControllerException, in which case the fields and flags
        // below keep their previous values.
        _cameraIs4X = PtzCameraIs4X();
        var res = GetResolution();
        _resolutionY = res.Height;
        _resolutionX = res.Width;
        SupportedCommands.MoveToSupports =
            SupportedCommands.ZoomSupports =
                SupportedCommands.HomePositionSupports =
                    SupportedCommands.ContiniousZoomSupports = true;
        // Area zoom is offered only in the 4X mode and the focus commands only outside it, which
        // matches ShowRect sending only for 4X and the focus URLs having no 4X variant.
        SupportedCommands.AreaZoomSupports = _cameraIs4X;
        SupportedCommands.AutoFocusSupports =
            SupportedCommands.ManualFocusSupports =
                SupportedCommands.ContiniousFocusSupports = !_cameraIs4X;
        SupportedCommands.SupportedContiniousMoveDirections = PanTiltDirection.AllDirections;
    }

    /// <summary>
    /// Получает разрешения видеопотока основного потока
    /// </summary>
    /// <returns>разрешение видео</returns>
    /// <exception cref="PtzControllerException"></exception>
    private Resolution GetResolution()
    {
        const string requestUrl = "/cgi-bin/viewer/getparam.cgi?videoin_c0_s0_resolution";
        var request = new RequestSettings(_conParams, requestUrl);
        var webRequest = request.CreateHttpRequest();
        var result = webRequest.SendRequestReadContents();
        if (string.IsNullOrEmpty(result))
        {
            throw new PtzControllerException("Incorrect camera response to a request to resolve video of the main stream");
        }

        // First tries a numeric WIDTHxHEIGHT value, e.g. resolution='1280x720' gives 1280 by 720.
        var match = Regex.Match(result, @"(?<=resolution\s*=\s*')(?<width>\d+)x(?<height>\d+)");
        if (match.Success)
        {
            var width = int.Parse(match.Groups["width"].Value);
            var height = int.Parse(match.Groups["height"].Value);
            return new Resolution(width, height);
        }

        // Otherwise the whole quoted value is taken and the three named formats are mapped; any
        // other name falls through to the exception below.
        match = Regex.Match(result, @"(?<=resolution\s*=\s*').*(?=')");
        if (match.Success)
        {
            switch (match.Value)
            {
                case "QCIF":
                    return new Resolution(176, 120);
                case "CIF":
                    return new Resolution(352, 240);
                case "4CIF":
                    return new Resolution(704, 480);
                default:
                    break;
            }
        }

        throw new PtzControllerException("Could not determine the resolution of the video of the main stream");
    }

    /// <summary>
    /// Определяет, является ли камера 4x
    /// </summary>
    /// <returns>если true - то камера 4х, иначе 2х</returns>
    /// <exception cref="PtzControllerException"></exception>
    private bool PtzCameraIs4X()
    {
        var request = new RequestSettings(_conParams, "/cgi-bin/viewer/getparam.cgi?capability_eptz");
        var webRequest = request.CreateHttpRequest();
        var result = webRequest.SendRequestReadContents();
        if (string.IsNullOrEmpty(result))
        {
            throw new PtzControllerException("Incorrect camera response to the PTZ operation mode request for this camera");
        }

        // Only the digits right after capability_eptz=' are read; any nonzero value, e.g. '1',
        // selects the 4X mode and '0' the other one.
        var match = Regex.Match(result, @"(?<=capability_eptz\s*=\s*')\d+");
        if (!match.Success)
        {
            throw new PtzControllerException("Could not determine PTZ mode for this camera");
        }

        return int.Parse(match.Value) != 0;
    }

    /// <summary>
    /// Получить доступные предустановки
    /// </summary>
    /// <returns>массив имен предустановок</returns>
    public override String[] GetPresetsNames()
    {
        var presets = new List<string>();

        // The preset list is read from a different parameter in each mode.
        var u = _cameraIs4X ? "/cgi-bin/viewer/getparam.cgi?eptz_c0_s0_preset" : "/cgi-bin/viewer/getparam.cgi?camctrl_c0_preset";
        var cgiRequest = new RequestSettings(_conParams, u);
        var httpRequest = cgiRequest.CreateHttpRequest();
        var list = httpRequest.SendRequestReadLines();
        // An empty reply, or one whose first line starts with error:, returns an empty array
        // without touching presetNames, so names from an earlier successful call stay usable by
        // SetPresetPosition.
        if (!list.Any() || list[0].StartsWith("error:"))
        {
            Logger.TraceError("Error receiving PTZ cameras presets", "{7B7E67E4-2514-474B-A97B-4E0F5E2AC61D}");
            return presets.ToArray();
        }

        foreach (var line in list)
        {
            var m = _regexPreset.Match(line);
            // Lines that are not preset name entries are skipped, and entries with an empty name
            // are dropped, so indexes count only named presets.
            if (!m.Success)
            {
                continue;
            }

            var name = m.Groups["name"].Value;
            if (!string.IsNullOrEmpty(name))
            {
                presets.Add(name);
            }
        }

        // Stored in the base-class field so that SetPresetPosition can turn an index back into a
        // name.
        presetNames = presets.ToArray();
        return presetNames;
    }

    /// <summary>
    /// Наехать на предустановку
    /// </summary>
    /// <param name="presetNumber">номер предустановки</param>
    /// <exception cref="PtzControllerException"></exception>
    public override void SetPresetPosition(int presetNumber)
    {
        // Indexes the list cached by the last successful GetPresetsNames; a number outside it
        // throws IndexOutOfRangeException.
        var presetName = presetNames[presetNumber];

        // The preset name is placed into the query string exactly as it was read.
        var action = _cameraIs4X ? $"/cgi-bin/camctrl/eRecall.cgi?channel=0&stream=0&recall={presetName}" : $"/cgi-bin/viewer/recall.cgi?recall={presetName}";
        SendCommand(action, _cameraIs4X);
    }

    /// <summary>
    /// Вернуться в домашнюю позицию
    /// </summary>
    /// <exception cref="PtzControllerException"></exception>
    public override void MoveToHome()
    {
        // Sent through SendCommand, so in the 4X mode the home request goes to both streams.
        var action = _cameraIs4X ? "/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&move=home" : "/cgi-bin/viewer/camctrl.cgi?move=home";
        SendCommand(action, _cameraIs4X);
    }

    /// <summary>
    /// Начать непрерывное движение в указанном направлении с указанной скоростью
    /// </summary>
    /// <param name="panSpeed">скорость перемещения по горизонтали (-100..100)</param>
    /// <param name="tiltSpeed">скорость перемещения по вертикали (-100..100)</param>
    protected override void BeginMovement(int panSpeed, int tiltSpeed)
    {
        // Marks the action as movement so that Stop sends the zero-velocity request.
        _lastAction = default(PtzAction);
        var url = CreateBeginMovementUrl(panSpeed, tiltSpeed);
        SendCommand(url, _cameraIs4X);
    }

    /// <summary>
    /// Начать непрерывное масштабирование с указанной скоростью
    /// </summary>
    /// <param name="zoomSpeed">скорость масштабирования (-100..100)</param>
    protected override void ZoomIn(int zoomSpeed)
    {
        _lastAction = PtzAction.ZoomIn;
        // CreateZoomUrl reads the action just stored to choose tele or wide.
        var url = CreateZoomUrl(zoomSpeed, _lastAction);
        SendCommand(url, _cameraIs4X);
    }

    /// <summary>
    /// Начать непрерывное удаление с указанной скоростью
    /// </summary>
    /// <param name="zoomSpeed">скорость удаления (-100..100)</param>
    protected override void ZoomOut(int zoomSpeed)
    {
        _lastAction = PtzAction.ZoomOut;
        var url = CreateZoomUrl(zoomSpeed, _lastAction);
        SendCommand(url, _cameraIs4X);
    }

    /// <summary>
    /// Остановить все движения камеры
    /// </summary>
    public override void Stop()
    {
        // Stays empty for actions without a stop request, such as SetAutoFocus, and then nothing
        // is sent.
        var url = string.Empty;
        switch (_lastAction)
        {
            case default(PtzAction):
                // Zero velocities and zero speed halt pan and tilt.
                url = _cameraIs4X ? $"/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&vx=0&vy=0&vs=0" : $"/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&vx=0&vy=0&vs=0";
                break;
            case PtzAction.ZoomIn:
            case PtzAction.ZoomOut:
                url = _cameraIs4X ? $"/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&speedzoom=0&zoom=stop" : $"/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&zooming=stop&zs=0";
                break;
            case PtzAction.FocusNear:
            case PtzAction.FocusFar:
                url = $"/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&focusing=stop";
                break;
        }

        if (string.IsNullOrEmpty(url))
            return;

        // _lastAction is not cleared, so a second Stop repeats the same request.
        SendCommand(url, _cameraIs4X);
    }

    /// <summary>
    /// Установить автовфокус
    /// </summary>
    /// <exception cref="PtzControllerException"></exception>
    public override void SetAutoFocus()
    {
        _lastAction = PtzAction.SetAutoFocus;

        // Focus requests go straight to SendNotStreamedComand because only the non-4X camctrl URL
        // exists for them.
        var url = CreateFocusHelperUrl(_lastAction);
        SendNotStreamedComand(url);
    }

    /// <summary>
    /// Начать фокусировку вдаль
    /// </summary>
    /// <param name="focusSpeed">скорость фокусировки (-100..100)</param>
    /// <exception cref="PtzControllerException"></exception>
    protected override void FocusFar(int focusSpeed)
    {
        _lastAction = PtzAction.FocusFar;

        var url = CreateFocusHelperUrl(_lastAction);
        SendNotStreamedComand(url);
    }

    /// <summary>
    /// Начать фокусировку вблизи
    /// </summary>
    /// <param name="focusSpeed">скорость фокусировки (-100..100)</param>
    /// <exception cref="PtzControllerException"></exception>
    protected override void FocusNear(int focusSpeed)
    {
        _lastAction = PtzAction.FocusNear;

        var url = CreateFocusHelperUrl(_lastAction);
        SendNotStreamedComand(url);
    }

    public override void MoveTo(Point point, Size size)
    {
        string url = string.Empty;
        // Passes the clicked point with the size of the viewing control and the stream resolution,
        // with stretch=1, leaving the camera to relate the two.
        url = _cameraIs4X ? $"/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&x={point.X}&y={point.Y}&videosize={size.Width}x{size.Height}&resolution={_resolutionX}x{_resolutionY}&stretch=1"
            : $"/cgi-bin/camctrl/camctrl.cgi?x={point.X}&y={point.Y}&videosize={size.Width}x{size.Height}&resolution={_resolutionX}x{_resolutionY}&stretch=1";
        SendCommand(url, _cameraIs4X);
    }

    public override void ShowRect(Rectangle rect, Size controlSize)
    {
        // Scales control coordinates to stream pixels, multiplying before the integer division:
        // with a 400-pixel-wide control and a 1280-pixel stream, X=100 becomes 100*1280/400=320. A
        // zero control width or height throws DivideByZeroException.
        var x = rect.X * _resolutionX / controlSize.Width;
        var y = rect.Y * _resolutionY / controlSize.Height;

        var w = rect.Width * _resolutionX / controlSize.Width;
        var h = rect.Height * _resolutionY / controlSize.Height;

        // Only the 4X mode has an area request; otherwise the call sends nothing, which matches
        // AreaZoomSupports.
        if (_cameraIs4X)
        {
            var url = $"/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&x={x}&y={y}&w={w}&h={h}&resolution={_resolutionX}x{_resolutionY}";
            SendCommand(url, _cameraIs4X);
        }
    }

    /// <summary>
    /// Any action other than the three focus values leaves direction empty, which produces focus=
    /// with no value.
    /// </summary>
    private string CreateFocusHelperUrl(PtzAction focusAction)
    {
        var direction = string.Empty;
        switch (focusAction)
        {
            case PtzAction.FocusFar:
                direction = "far";
                break;
            case PtzAction.FocusNear:
                direction = "near";
                break;
            case PtzAction.SetAutoFocus:
                direction = "auto";
                break;
            default:
                break;
        }

        var url = $"/cgi-bin/camctrl/camctrl.cgi?channel=0&focus={direction}";
        return url;
    }

    private string CreateZoomUrl(int zoomSpeed, PtzAction action)
    {
        const int maxZoomSpeed = 4;
        const int minZoomSpeed = 1;
        // In the 4X mode the zoom speed is fixed at 1; otherwise GetDefinedValue converts the
        // requested speed using the limits 4 and 1.
        var zs = _cameraIs4X ? 1 : GetDefinedValue(zoomSpeed, maxZoomSpeed, minZoomSpeed, 100, 1, false);
        var direction = string.Empty;
        // Actions other than ZoomIn and ZoomOut leave direction empty.
        switch (action)
        {
            case PtzAction.ZoomIn:
                direction = "tele";
                break;
            case PtzAction.ZoomOut:
                direction = "wide";
                break;
        }

        var url = _cameraIs4X ? $"/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&zooming={direction}&zs={zs}" : $"/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&zooming={direction}&zs={zs}";
        return url;
    }

    /// <summary>
    /// Создает запрос для запуска непрерывного движения в указанном направлении с указанной скоростью
    /// </summary>
    /// <param name="panSpeed">скорость перемещения по горизонтали (-100..100)</param>
    /// <param name="tiltSpeed">скорость перемещения по вертикали (-100..100)</param>
    private string CreateBeginMovementUrl(int panSpeed, int tiltSpeed)
    {
        // The speed ceiling depends on the mode: 4 in the 4X mode, 70 otherwise. Both axes are
        // converted with zeroing enabled.
        var maxRotationSpeed = _cameraIs4X ? 4 : 70;
        const int minRotationSpeed = 1;
        var rotationSpeedPan = GetDefinedValue(panSpeed, minRotationSpeed, maxRotationSpeed, zeroing:true); ;
        var rotationSpeedTilt = GetDefinedValue(tiltSpeed, minRotationSpeed, maxRotationSpeed, zeroing:true); ;

        // vs carries the larger of the two converted magnitudes, e.g. pan -3 and tilt 2 give vs=3.
        var maxRotationSpeedNumber = Convert.ToInt32(Math.Max(Math.Abs(rotationSpeedPan), Math.Abs(rotationSpeedTilt)));
        var beginMovementUrl = _cameraIs4X ? $"/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&vx={rotationSpeedPan}&vy={rotationSpeedTilt}&vs={maxRotationSpeedNumber}" : $"/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&vx={rotationSpeedPan}&vy={rotationSpeedTilt}&vs={maxRotationSpeedNumber}";
        return beginMovementUrl;
    }

    /// <summary>
    /// Управление камерой
    /// </summary>
    /// <param name="url">адрес передачи команды</param>
    /// <param name="isStreamed">является ли 4х-камера</param>
    private void SendCommand(string url, bool isStreamed)
    {
        // Every caller passes _cameraIs4X, so the 4X mode always takes the per-stream path.
        if (isStreamed)
        {
            SendStreamedCommand(url);
            return;
        }

        SendNotStreamedComand(url);
    }

    /// <summary>
    /// URL-команда через основной канал передачи команд (для всех камер, кроме 4х)
    /// </summary>
    /// <param name="url">адрес передачи команды</param>
    private void SendNotStreamedComand(string url)
    {
        var request = new RequestSettings(_conParams, url);
        var webRequest = request.CreateHttpRequest();
        // The reply text is read and discarded; anything the request throws is not caught here and
        // reaches the caller.
        webRequest.SendRequestReadContents();
    }

    /// <summary>
    /// URL-команда через поток для одновременной передачи команд (для 4х-камер)
    /// </summary>
    /// <param name="url">адрес передачи команды</param>
    private void SendStreamedCommand(string url)
    {
        // Group 1 keeps stream= and only the digits after it are replaced, so
        // ...&stream=0&move=home is sent once with stream=0 and once with stream=1. A URL without
        // stream= is sent unchanged once per entry.
        var pattern = "(stream\\=)(\\d*)";
        foreach (var stream in _streams)
        {
            var newUrl = Regex.Replace(url, pattern, match => match.Groups[1].Value + stream.Value.ToString());
            SendNotStreamedComand(newUrl);
        }
    }
}
