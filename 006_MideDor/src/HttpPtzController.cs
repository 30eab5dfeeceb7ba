/*
 * Drives a network camera's pan, tilt, zoom and focus by sending HTTP CGI requests, in one of two
 * modes chosen by asking the camera whether it works as an embedded (electronic) PTZ.
 * InitializeCapabilities must run first: it stores the mode and the main stream resolution, and
 * every later command builder reads those fields. The public and override methods pick a command
 * path, record the kind of continuous action in _previousActionType so that Stop can send the
 * matching stop request, and hand the string to ExecuteCommand. In embedded mode each command is
 * sent once per video stream index, with its stream parameter rewritten.
 */
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Util;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;


public class HttpPtzController : PtzControllerBase {
    /// <summary>
    /// Kept from the constructor and used to build every CgiRequest2, so all requests go to the
    /// same camera with the same connection settings.
    /// </summary>
    private readonly ConnectionParameters _conParams;

    /// <summary>
    /// Set only by InitializeCapabilities; until then it is false, so commands would take the
    /// non-embedded paths.
    /// </summary>
    private bool _isEmbedded;
    private int _imageWidth;
    private int _imageHeight;
    /// <summary>
    /// Stream indexes 0 and 1 that ExecuteEmbeddedCommand writes into the stream parameter; the
    /// keys are never read.
    /// </summary>
    private readonly Dictionary<string, int> _videoStream = new Dictionary<string, int> { { "Base", 0 }, { "Alternative", 1 } };
    /// <summary>
    /// Last continuous action started, which decides which stop request Stop sends; Stop does not
    /// reset it.
    /// </summary>
    private PtzAction _previousActionType = PtzAction.Nothing;

    public HttpPtzController(ConnectionParameters connectionParameters)
			: base(connectionParameters) {
        _conParams = connectionParameters;
    }

    /// <summary>
    /// Calls IsEmbedded and GetVideoImageResolution; both throw PtzControllerException on an empty
    /// or unparsable reply, so a failure here leaves the capabilities unset.
    /// </summary>
    public override void InitializeCapabilities() {
        // определить встроенная ли камера
        _isEmbedded = this.IsEmbedded();

        // определить разрешение видео основного потока
        Resolution resolution = GetVideoImageResolution();
        _imageHeight = resolution.Height;
        _imageWidth = resolution.Width;

        // Move-to, zoom, home and continuous zoom are reported in both modes; area zoom is
        // reported only when embedded, and the three focus capabilities only when not embedded.
        PtzCapabilities2.MoveToSupports = PtzCapabilities2.ZoomSupports = PtzCapabilities2.HomePositionSupports = PtzCapabilities2.ContiniousZoomSupports = true;
        PtzCapabilities2.AreaZoomSupports = _isEmbedded;
        PtzCapabilities2.AutoFocusSupports = PtzCapabilities2.ManualFocusSupports = PtzCapabilities2.ContiniousFocusSupports = !_isEmbedded;
        PtzCapabilities2.SupportedContiniousMoveDirections = (PanTiltDirection)255;
    }

    /// <summary>
    /// Получить основное разрешение видеопотока с камеры
    /// </summary>
    private Resolution GetVideoImageResolution() {
        // Asks for the resolution of channel 0, stream 0; the reply is expected to hold a line
        // like resolution='1280x720'.
        const string s = "/cgi-bin/viewer/getparam.cgi?videoin_c0_s0_resolution";
        var request = new CgiRequest2(_conParams, s);
        var webRequest = WebRequestFactory.CreateWebRequest(request);
        string response = HttpCommandSender.SendRequest(webRequest, null, null, null);

        // An empty reply (null or "") is treated as a failure rather than parsed.
        if (string.IsNullOrEmpty(response))
            throw new PtzControllerException("Некорректный ответ камеры на запрос разрешения видео основного потока");

        // The lookbehind requires resolution, optional spaces, an equals sign and an opening
        // quote, then captures the two numbers, so resolution='1280x720' gives width 1280 and
        // height 720.
        string pattern = @"(?<=resolution\s*=\s*')(?<width>\d+)x(?<height>\d+)";
        var match = Regex.Match(response, pattern);

        if (match.Success) {
            int width = int.Parse(match.Groups["width"].Value);
            int height = int.Parse(match.Groups["height"].Value);
            return new Resolution(width, height);
        }

        // Fallback for replies that name a format instead of giving numbers; the greedy match
        // takes everything between the opening quote and the last quote on the reply.
        pattern = @"(?<=resolution\s*=\s*').*(?=')";
        match = Regex.Match(response, pattern);

        if (match.Success) {
            // Only these three names are known; any other value, such as 'D1', falls through to
            // the exception below.
            switch (match.Value) {
                case "QCIF":
                    return new Resolution(176, 120);
                case "CIF":
                    return new Resolution(352, 240);
                case "4CIF":
                    return new Resolution(704, 480);
            }
        }

        throw new PtzControllerException("Не удалось определить разрешения видео основного потока");
    }

    /// <summary>
    /// Определить, встроенная ли камера	
    /// </summary>
    /// <returns>true - встроенная, false - независимая от ptz</returns>
    private bool IsEmbedded() {
        // Queries the capability_eptz parameter, whose value tells whether the PTZ is embedded in
        // the camera.
        var request = new CgiRequest2(_conParams, "/cgi-bin/viewer/getparam.cgi?capability_eptz");
        var webRequest = WebRequestFactory.CreateWebRequest(request);
        string response = HttpCommandSender.SendRequest(webRequest, null, null, null);

        if (string.IsNullOrEmpty(response))
            throw new PtzControllerException("Некорректный ответ камеры на запрос режима работы PTZ для данной камеры");

        // Captures the digits after capability_eptz='; a reply without them throws below instead
        // of assuming a mode.
        const string pattern2 = @"(?<=capability_eptz\s*=\s*')\d+";
        var match2 = Regex.Match(response, pattern2);

        if (!match2.Success)
            throw new PtzControllerException("Не удалось определить режим работы PTZ для данной камеры");

        // Any non-zero value counts as embedded, so '1' gives true and '0' gives false.
        return int.Parse(match2.Value) != 0;
    }

    /// <summary>
    /// Получение имён заранее найденных точек поворота 
    /// </summary>
    public override string[] GetPresetsNames() {
        var names = new List<string>();

        // Embedded and mechanical PTZ keep presets under different parameters, so the mode picks
        // the query.
        string s = _isEmbedded
            ? "/cgi-bin/viewer/getparam.cgi?eptz_c0_s0_preset"
            : "/cgi-bin/viewer/getparam.cgi?camctrl_c0_preset";

        var resquest = new CgiRequest2(_conParams, s);

        var webRequest = WebRequestFactory.CreateWebRequest(resquest);
        var strings = HttpCommandSender.SendRequestForLines(webRequest, null, null, null);

        // On no lines, or when IntParser.Contains reports "error:" in the first line, the error is
        // logged and an empty array is returned while Presets keeps its previous value.
        if (!strings.Any() || IntParser.Contains(strings[0], "error:")) {
            Logger.LogError("Ошибка при получении пресетов PTZ-камеры", "{7B7E67E4-2514-474B-A97B-4E0F5E2AC61D}");
            return names.ToArray();
        }

        // Lines that do not match the preset pattern are skipped, so only preset name lines
        // contribute.
        foreach (string str in strings) {
            var match = _presetRegex.Match(str);
            if (match.Success) {
                string name = match.Groups["name"].Value;
                // Presets with an empty name are dropped, so the positions in Presets count only
                // named presets, not the camera's own preset numbers.
                if (!string.IsNullOrEmpty(name))
                    names.Add(name);
            }
        }

        // Presets is what SetPresetPosition indexes into, so this call must succeed before a
        // preset can be recalled.
        Presets = names.ToArray();
        return Presets;
    }

    /// <summary>
    /// Case-insensitive; the greedy name group runs to the last quote on the line, so
    /// camctrl_c0_preset_i0_name='Door' yields Door.
    /// </summary>
    private static readonly Regex _presetRegex = new Regex(@"preset.*name\s*=\s*'(?<name>.*)'", RegexOptions.IgnoreCase);

    /// <summary>
    /// Установить позицию на указанный пресет
    /// </summary>
    public override void SetPresetPosition(int presetIndex) {
        // The index refers to the list from the last successful GetPresetsNames, and the preset is
        // recalled by its name, not by a number.
        string preset = Presets[presetIndex];

        string s = _isEmbedded
            ? $"/cgi-bin/camctrl/eRecall.cgi?channel=0&stream=0&recall={preset}"
            : $"/cgi-bin/viewer/recall.cgi?recall={preset}";

        // In embedded mode the recall is repeated for each stream index because its URL carries
        // stream=0.
        ExecuteCommand(s, _isEmbedded);
    }

    /// <summary>
    /// Установить позиции по умолчанию
    /// </summary>
    public override void MoveToHome() {
        string s = _isEmbedded
             ? "/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&move=home"
             : "/cgi-bin/viewer/camctrl.cgi?move=home";

        ExecuteCommand(s, _isEmbedded);
    }

    protected override void ExecuteMove(int panSpeed, int tiltSpeed) {
        // Recorded before the request is sent, so Stop will send the move stop even if this
        // request fails.
        _previousActionType = PtzAction.ContiniousMove;

        var s = GetMoveCommand(panSpeed, tiltSpeed);

        ExecuteCommand(s, _isEmbedded);
    }

    protected override void ExecuteZoomIn(int zoomSpeed) {
        _previousActionType = PtzAction.ContiniousZoomIn;

        // The zoom direction is taken from the action just recorded: zoom in maps to tele and zoom
        // out to wide.
        string s = GetZoomCommand(zoomSpeed, _previousActionType);

        ExecuteCommand(s, _isEmbedded);
    }

    protected override void ContinuousZoomOut(int zoomSpeed) {
        _previousActionType = PtzAction.ContiniousZoomOut;

        string s = GetZoomCommand(zoomSpeed, _previousActionType);

        ExecuteCommand(s, _isEmbedded);
    }

    /// <summary>
    /// Остановить передвижение
    /// </summary>
    public override void Stop() {
        // Stays empty when the last action was FocusToAuto, Nothing or any kind not listed, and
        // then no request is sent.
        string s = string.Empty;

        // Each continuous action has its own stop request: zero zoom speed, focusing=stop, or zero
        // pan, tilt and speed for a move.
        switch (_previousActionType) {
            case PtzAction.ContiniousZoomIn:
            case PtzAction.ContiniousZoomOut:
                s = _isEmbedded
                    ? $"/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&speedzoom=0&zoom=stop"
                    : $"/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&zooming=stop&zs=0";
                break;
            case PtzAction.ContiniousFocusIn:
            case PtzAction.ContiniousFocusOut:
                s = $"/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&focusing=stop";
                break;
            case PtzAction.ContiniousMove:
                s = _isEmbedded
                    ? $"/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&vx=0&vy=0&vs=0"
                    : $"/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&vx=0&vy=0&vs=0";
                break;
        }

        // Returning here means a Stop after auto focus or before any action makes no HTTP call.
        if (string.IsNullOrEmpty(s))
            return;

        ExecuteCommand(s, _isEmbedded);
    }

    /// <summary>
    /// Автофокусировка
    /// </summary>
    public override void SetAutoFocus() {
        // Focus commands are sent once with ExecuteCommand(string), without the per-stream
        // repetition used in embedded mode.
        const PtzAction actionType = PtzAction.FocusToAuto;
        _previousActionType = actionType;

        string s = GetAutoFocusCommand(actionType);

        ExecuteCommand(s);
    }

    /// <summary>
    /// Дальний режим фокусировки
    /// </summary>
    protected override void ExecuteFocusFar(int speed) {
        const PtzAction actionType = PtzAction.ContiniousFocusIn;
        _previousActionType = actionType;

        string s = GetAutoFocusCommand(actionType);

        ExecuteCommand(s);
    }

    /// <summary>
    /// Ближний режим фокусировки
    /// </summary>
    protected override void FocusNear(int speed) {
        const PtzAction actionType = PtzAction.ContiniousFocusOut;
        _previousActionType = actionType;

        string s = GetAutoFocusCommand(actionType);

        ExecuteCommand(s);
    }

    /// <summary>
    /// Перемещение и масштабирование к точке
    /// </summary>
    public override void MoveTo(Point p, Size originalFrameSize) {
        string s = string.Empty;

        // Sends the clicked point together with the size of the frame it was clicked on and the
        // stream resolution from InitializeCapabilities, with stretch=1, so the point is given in
        // viewer pixels.
        s = _isEmbedded
            ? string.Format(@"/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&x={0}&y={1}&videosize={2}x{3}&resolution={4}x{5}&stretch=1", p.X, p.Y, originalFrameSize.Width, originalFrameSize.Height, _imageWidth, _imageHeight)
            : string.Format(@"/cgi-bin/camctrl/camctrl.cgi?x={0}&y={1}&videosize={2}x{3}&resolution={4}x{5}&stretch=1", p.X, p.Y, originalFrameSize.Width, originalFrameSize.Height, _imageWidth, _imageHeight);

        ExecuteCommand(s, _isEmbedded);
    }

    /// <summary>
    /// Перемещение и масштабирование к прямоугольной области.
    /// (область должна иметь то же соотношение сторон как и видеокадр контрола)
    /// </summary>
    public override void ShowRect(Rectangle zoomArea, Size previewSize) {
        // Scales the rectangle from preview pixels to stream pixels with integer division; with a
        // 640x360 preview and a 1280x720 stream, X=100 becomes 200 and Width=50 becomes 100.
        int x = zoomArea.X * _imageWidth / previewSize.Width;
        int y = zoomArea.Y * _imageHeight / previewSize.Height;
        int width = zoomArea.Width * _imageWidth / previewSize.Width;
        int height = zoomArea.Height * _imageHeight / previewSize.Height;

        // Only the embedded mode sends an area zoom; otherwise the method computes the values and
        // sends nothing, matching AreaZoomSupports.
        if (_isEmbedded) {
            var s = string.Format(@"/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&x={0}&y={1}&w={2}&h={3}&resolution={4}x{5}", x, y, width, height, _imageWidth, _imageHeight);
            ExecuteCommand(s, _isEmbedded);
        }
    }

    private string GetAutoFocusCommand(PtzAction actionType) {
        string param = string.Empty;

        // Far maps from ContiniousFocusIn, near from ContiniousFocusOut, auto from FocusToAuto;
        // any other action leaves the focus value empty.
        switch (actionType) {
            case PtzAction.ContiniousFocusIn:
                param = "far"; // наезд
                break;
            case PtzAction.ContiniousFocusOut:
                param = "near"; // отъезд				
                break;
            case PtzAction.FocusToAuto:
                param = "auto";
                break;
        }

        // Only channel 0 is sent; this URL has no stream parameter.
        string s = $"/cgi-bin/camctrl/camctrl.cgi?channel=0&focus={param}";
        return s;
    }

    private string GetZoomCommand(int zoomSpeed, PtzAction actionType) {
        // Embedded zoom always uses speed 1, and only the mechanical path converts the caller's
        // percentage with the base FromPercentage.
        int speed = _isEmbedded ? 1 : base.FromPercentage(zoomSpeed, 4, 1, 100, 1, false);
        string zoomParam = string.Empty;

        switch (actionType) {
            case PtzAction.ContiniousZoomIn:
                zoomParam = "tele";
                break;
            case PtzAction.ContiniousZoomOut:
                zoomParam = "wide";
                break;
        }

        string s = _isEmbedded
            ? $"/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&zooming={zoomParam}&zs={speed}"
            : $"/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&zooming={zoomParam}&zs={speed}";

        return s;
    }

    private string GetMoveCommand(int panSpeed, int tiltSpeed) {
        // The speed range depends on the mode: up to 4 when embedded and up to 70 otherwise.
        int maxSpeed = _isEmbedded ? 4 : 70;
        int pan = FromPercentage(panSpeed, 1, maxSpeed, true);
        int tilt = FromPercentage(tiltSpeed, 1, maxSpeed, true);
        // The overall speed vs is the larger magnitude of the two axes, so pan 3 and tilt -2 give
        // vs=3.
        int vs = Convert.ToInt32(Math.Max(Math.Abs(pan), Math.Abs(tilt)));

        string s = _isEmbedded
            ? $"/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&vx={pan}&vy={tilt}&vs={vs}"
            : $"/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&vx={pan}&vy={tilt}&vs={vs}";

        return s;
    }

    /// <summary>
    /// Single dispatch point: embedded commands fan out over the stream indexes, others are sent
    /// once.
    /// </summary>
    private void ExecuteCommand(string command, bool isEmbedded) {
        if (isEmbedded) {
            ExecuteEmbeddedCommand(command);
            return;
        }

        ExecuteCommand(command);
    }

    /// <summary>
    /// Sends one request and discards the reply, so failures surface only as exceptions thrown by
    /// the sender.
    /// </summary>
    private void ExecuteCommand(string command) {
        var request = new CgiRequest2(_conParams, command);
        var webRequest = WebRequestFactory.CreateWebRequest(request);
        HttpCommandSender.SendRequest(webRequest, null, null, null);
    }

    /// <summary>
    /// Выполнить команду для каждого видеопотока
    /// </summary>
    private void ExecuteEmbeddedCommand(string command) {
        // Group 1 keeps the "stream=" text and group 2 is the old index, which the replacement
        // drops.
        const string pattern = @"(stream\=)(\d*)";

        foreach (var stream in _videoStream) {
            // Every occurrence is rewritten, so a command with stream=0 is sent first with one
            // stream index and then with the other; a command without stream= is sent unchanged
            // once per entry.
            string streamCommand = Regex.Replace(command, pattern, m => m.Groups[1].Value + stream.Value);
            ExecuteCommand(streamCommand);
        }
    }
}
