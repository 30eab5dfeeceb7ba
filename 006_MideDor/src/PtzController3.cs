/*
 * Drives a camera's pan, tilt, zoom and focus by sending HTTP CGI GET requests. Connect picks one
 * of two modes. In eptz mode commands use eCamCtrl/eRecall paths and each one goes to both
 * streams; in plain mode commands use camctrl/recall paths and go once. Connect must run first,
 * because every later URI builder reads the mode flag and the base-stream resolution it stores.
 * Movement and zoom calls record the current action so that Stop can pick the matching stop URI.
 * Preset recall uses the name list filled by the most recent GetPresetsNames call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Util;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;

public class PtzController3 : PtzControllerBase
{
    #region Fields

    /// <summary>
    /// Set only by Connect from the camera's capability_eptz value; selects the URI family and
    /// whether SendCommand sends to both streams.
    /// </summary>
    private bool _isEptz;
    /// <summary>
    /// Base-stream resolution from Connect; ShowRect uses it to scale rectangles, and MoveTo and
    /// ShowRect send it as resolution=.
    /// </summary>
    private int _videoWidth;
    private int _videoHeight;
    private readonly ConnectionParameters _conParams;

    #endregion

    #region Private Fields

    /// <summary>
    /// Maps each non-empty preset name to its position among the names returned by GetPresetsNames;
    /// rebuilt on each call.
    /// </summary>
    private readonly Dictionary<string, int> _presetNamesDict = new Dictionary<string, int>();
    /// <summary>
    /// Last started action; Stop reads it but does not reset it, so a second Stop resends the same
    /// stop URI.
    /// </summary>
    private PtzAction _currentAction = PtzAction.Undefined;

    /// <summary>
    /// Stream numbers that SendEptzCommand writes into the stream= parameter; each eptz command is
    /// sent once per entry, in this order.
    /// </summary>
    private readonly Dictionary<string, int> _streamsDic = new Dictionary<string, int>
                                                               {
                                                                   {"Base", 0},
                                                                   {"Alternative", 1}
                                                               };

    #endregion

    #region .ctor

    public PtzController3(ConnectionParameters connectionParameters) : base(connectionParameters)
    {
        _conParams = connectionParameters;
    }

    #endregion

    #region Public Methods
    
    /// <summary>
    /// Throws PtzControllerException if either camera query fails, which leaves the capabilities
    /// unset. Area zoom is reported only in eptz mode, which matches ShowRect sending nothing
    /// otherwise.
    /// </summary>
    public override void Connect()
    {
        _isEptz = CheckEptz();
        Resolution baseResol = GetBaseStreamResolution();
        _videoHeight = baseResol.Height;
        _videoWidth = baseResol.Width;
        PtzCapabilities.MoveToSupports = PtzCapabilities.ZoomSupports = PtzCapabilities.HomePositionSupports = PtzCapabilities.ContiniousZoomSupports = true;
        PtzCapabilities.AreaZoomSupports = _isEptz;
        PtzCapabilities.AutoFocusSupports = PtzCapabilities.ManualFocusSupports = PtzCapabilities.ContiniousFocusSupports = false;
        PtzCapabilities.SupportedContiniousMoveDirections = PanTiltDirection.All;
    }

    /// <summary>
    /// Определяет разрешение видеопотока камеры
    /// </summary>
    private Resolution GetBaseStreamResolution()
    {
        var uri = "/cgi-bin/viewer/getparam.cgi?videoin_c0_s0_resolution";
        var command = new RequestSettings(_conParams, uri);
        WebRequest request = WebRequestFactory.CreateGetRequest(command);
        string reply = HttpHelper.getanswer(request);
        if (string.IsNullOrEmpty(reply))
        {
            throw new PtzControllerException("Некорректный ответ камеры на запрос разрешения видео основного потока");
        }
        // The lookbehind anchors on the quote after "resolution =", so a reply containing
        // resolution='1280x720' gives width 1280 and height 720.
        Match match = Regex.Match(reply, @"(?<=resolution\s*=\s*')(?<width>\d+)x(?<height>\d+)");
        if (match.Success)
        {
            int width = int.Parse(match.Groups["width"].Value);
            int height = int.Parse(match.Groups["height"].Value);
            return new Resolution(width, height);
        }
        // Named sizes are tried next; the lookahead takes everything up to the last quote, so
        // 'CIF' gives 352x240, and any other name falls through to the exception below.
        match = Regex.Match(reply, @"(?<=resolution\s*=\s*').*(?=')");
        if (match.Success)
        {
            string v = match.Value;
            switch (v)
            {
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
    /// Определяет, работает ли выбранный поток в режиме eptz
    /// </summary>
    private bool CheckEptz()
    {
        var server = new RequestSettings(_conParams, "/cgi-bin/viewer/getparam.cgi?capability_eptz");
        WebRequest request = WebRequestFactory.CreateGetRequest(server);
        string reply = HttpHelper.getanswer(request);
        if (string.IsNullOrEmpty(reply))
        {
            throw new PtzControllerException("Некорректный ответ камеры на запрос режима работы PTZ для данной камеры");
        }
        Match match = Regex.Match(reply, @"(?<=capability_eptz\s*=\s*')\d+");
        if (!match.Success)
        {
            throw new PtzControllerException("Не удалось определить режим работы PTZ для данной камеры");
        }
        // Any non-zero number means eptz: capability_eptz='1' gives true, '0' gives false.
        return int.Parse(match.Value) != 0;
    }

    public override string[] GetPresetsNames()
    {
        const string basePresetsPath = "/cgi-bin/viewer/getparam.cgi?eptz_c0_s0_preset";
        const string altPresetsPath = "/cgi-bin/viewer/getparam.cgi?camctrl_c0";
        List<string> presetsNames = new List<string>();
        // Clearing first keeps the dictionary in step with the returned array, even when both
        // queries fail and an empty array is stored.
        _presetNamesDict.Clear();

        var command = new RequestSettings(_conParams, basePresetsPath);
        WebRequest request = WebRequestFactory.CreateGetRequest(command);
        List<string> lines = HttpHelper.getanswerlist(request);
        // The eptz preset query is tried first; only an empty reply falls through to the
        // camctrl_c0 query.
        if (!lines.Any())
        {
            command = new RequestSettings(_conParams, altPresetsPath);
            request = WebRequestFactory.CreateGetRequest(command);
            lines = HttpHelper.getanswerlist(request);
            if (!lines.Any())
            {
                Logger.Warn("Ошибка при получении пресетов PTZ-камеры", "{7B7E67E4-2514-474B-A97B-4E0F5E2AC61D}");
                m_presetNamesArr = presetsNames.ToArray();
                return m_presetNamesArr;
            }
        }

        // A line like preset_i0_name='Door' gives Door; the greedy group runs to the last quote on
        // the line, and lines with an empty name are skipped below.
        var preset = new Regex(@"preset.*name\s*=\s*'(?<name>.*)'", RegexOptions.IgnoreCase);
        // i counts only accepted names, so it equals each name's index in presetsNames; a repeated
        // name makes Dictionary.Add throw ArgumentException.
        int i = 0;
        foreach (var line in lines)
        {
            if (preset.Match(line).Success)
            {
                if (!string.IsNullOrEmpty(preset.Match(line).Groups["name"].Value))
                {
                    _presetNamesDict.Add(preset.Match(line).Groups["name"].Value, i);
                    presetsNames.Add(preset.Match(line).Groups["name"].Value);
                    i++;
                }
            }
        }
        m_presetNamesArr = presetsNames.ToArray();
        return m_presetNamesArr;
    }

    public override void SetPresetPosition(int presetNum)
    {
        // presetNum indexes the array from the last GetPresetsNames call, and the dictionary turns
        // that name back into the recall number; an index outside the array throws.
        int num = _presetNamesDict[m_presetNamesArr[presetNum]];
        var uri = _isEptz
                      ? string.Format(@"/cgi-bin/camctrl/eRecall.cgi?channel=0&stream=0&recall={0}", num)
                      : string.Format(@"/cgi-bin/viewer/recall.cgi?recall={0}", num);
        SendCommand(uri, _isEptz);
    }

    public override void MoveToHome()
    {
        const string eptzPath = @"/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&move=home";
        const string basePath = @"/cgi-bin/viewer/camctrl.cgi?move=home";
        var uri = _isEptz ? eptzPath : basePath;
        SendCommand(uri, _isEptz);
    }

    protected override void ContinuousMove(int pan, int tilt)
    {
        _currentAction = PtzAction.ContiniousMove;
        string uri = GetContiniousMoveCommand(pan, tilt);
        SendCommand(uri, _isEptz);
    }

    protected override void StartZoomIn(int speed)
    {
        _currentAction = PtzAction.ContiniousZoomIn;
        string uri = GetContiniousZoomInOut(speed, _currentAction);
        SendCommand(uri, _isEptz);
    }

    protected override void StartZoomOut(int speed)
    {
        _currentAction = PtzAction.ContiniousZoomOut;
        string uri = GetContiniousZoomInOut(speed, _currentAction);
        SendCommand(uri, _isEptz);
    }

    /// <summary>
    /// Picks the stop URI from the last started action; AutoFocusOnce and Undefined leave uri
    /// empty, so nothing is sent.
    /// </summary>
    public override void Stop()
    {
        string uri = string.Empty;
        switch (_currentAction)
        {
             case PtzAction.ContiniousZoomIn:
             case PtzAction.ContiniousZoomOut:
                {
                    uri = _isEptz
                              ? string.Format("/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&speedzoom=0&zoom=stop")
                              : string.Format("/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&zooming=stop&zs=0");
                    break;
                }
            case PtzAction.ContiniousFocusFar:
            case PtzAction.ContiniousFocusNear:
                {
                    // The focus stop has one form, but it still goes through SendCommand, so in
                    // eptz mode its stream= value is rewritten and it is sent once per stream.
                    uri = string.Format("/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&focusing=stop");
                    break;
                }
            case PtzAction.ContiniousMove:
                {
                    uri = _isEptz
                              ? string.Format("/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&vx=0&vy=0&vs=0")
                              : string.Format(
                                  "/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&vx=0&vy=0&vs=0");
                    break;
                }
        }

        if (string.IsNullOrEmpty(uri))
            return;

        SendCommand(uri, _isEptz);
    }

    /// <summary>
    /// Focus calls go through Command directly, so in both modes they use the camctrl path and are
    /// sent once.
    /// </summary>
    public override void SetAutoFocus()
    {
        _currentAction = PtzAction.AutoFocusOnce;
        string uri = GetFocusCommand(_currentAction);
        Command(uri);
    }

    /// <summary>
    /// speed is not used; only the direction reaches the camera.
    /// </summary>
    protected override void StartFocusFar(int speed)
    {
        _currentAction = PtzAction.ContiniousFocusFar;
        string uri = GetFocusCommand(_currentAction);
        Command(uri);
    }

    protected override void StartFocusNear(int speed)
    {
        _currentAction = PtzAction.ContiniousFocusNear;
        string uri = GetFocusCommand(_currentAction);
        Command(uri);
    }

    /// <summary>
    /// Sends the click point together with the viewer size and the base resolution with stretch=1,
    /// so the camera maps the point itself.
    /// </summary>
    public override void MoveTo(System.Drawing.Point point, System.Drawing.Size size)
    {
        var uri = string.Empty;
        uri = _isEptz
                  ? string.Format(
                      "/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&x={0}&y={1}&videosize={2}x{3}&resolution={4}x{5}&stretch=1",
                      point.X, point.Y, size.Width, size.Height, _videoWidth, _videoHeight)
                  : string.Format(
                      "/cgi-bin/camctrl/camctrl.cgi?x={0}&y={1}&videosize={2}x{3}&resolution={4}x{5}&stretch=1",
                      point.X, point.Y, size.Width, size.Height, _videoWidth, _videoHeight);
        SendCommand(uri, _isEptz);
    }

    public override void ShowRect(System.Drawing.Rectangle rect, System.Drawing.Size size)
    {
        // Scales viewer coordinates to base-stream pixels, multiplying before the integer
        // division: X=100 in a 400-wide viewer over a 1920-wide stream gives 100*1920/400 = 480. A
        // zero width or height in size throws DivideByZeroException, even in plain mode.
        int x = rect.X*_videoWidth/size.Width;
        int y = rect.Y*_videoHeight/size.Height;
        int w = rect.Width*_videoWidth/size.Width;
        int h = rect.Height*_videoHeight/size.Height;
        if (_isEptz)
        {
            var uri = string.Format(
                "/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&x={0}&y={1}&w={2}&h={3}&resolution={4}x{5}",
                x, y, w, h, _videoWidth, _videoHeight);
            SendCommand(uri, _isEptz);
        }
    }
    #endregion

    #region Private Methods

    private string GetFocusCommand(PtzAction action)
    {
        //  Focus action: Near, Far, *Auto*
        string focusStr = string.Empty;
        // Any action other than these three leaves focusStr empty, so the URI ends in focus= with
        // no value.
        switch (action)
        {
            case PtzAction.ContiniousFocusFar:
                focusStr = "far";
                break;
            case PtzAction.ContiniousFocusNear:
                focusStr = "near";
                break;
            case PtzAction.AutoFocusOnce:
                focusStr = "auto";
                break;
        }
        var uri = string.Format(@"/cgi-bin/camctrl/camctrl.cgi?channel=0&focus={0}", focusStr);
        return uri;
    }

    private string GetContiniousZoomInOut(int speed, PtzAction action)
    {
        // In eptz mode the zoom speed is always 1; otherwise the requested speed passes through
        // Truncate first.
        int s = _isEptz ? 1 : Truncate(speed, 4, 1, 100, 1);
        string direction = string.Empty;
        switch (action)
        {
            case PtzAction.ContiniousZoomIn:
                direction = "tele";
                break;
            case PtzAction.ContiniousZoomOut:
                direction = "wide";
                break;
        }
        var uri = _isEptz
                      ? string.Format("/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&zooming={0}&zs={1}",
                                      direction,
                                      s)
                      : string.Format("/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&zooming={0}&zs={1}",
                                      direction,
                                      s);
        return uri;
    }

    private string GetContiniousMoveCommand(int pan, int tilt)
    {
        // The speed limit depends on the mode: 4 for eptz, 70 otherwise.
        int maxValue = _isEptz ? 4 : 70;
        int _pan = Truncate(pan, 1, maxValue, true);
        int _tilt = Truncate(tilt, 1, maxValue, true);
        // vs is the larger magnitude of the two values from Truncate; for example, pan -3 and tilt
        // 2 give vs=3.
        int _zoom = Convert.ToInt32(Math.Max(Math.Abs(_pan), Math.Abs(_tilt)));
        var uri = _isEptz
                      ? string.Format(
                          "/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&vx={0}&vy={1}&vs={2}",
                          _pan, _tilt, _zoom)
                      : string.Format(
                          "/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&vx={0}&vy={1}&vs={2}",
                          _pan, _tilt, _zoom);

        return uri;
    }

    /// <summary>
    /// The single routing point: plain mode sends once, eptz mode sends once per stream.
    /// </summary>
    private void SendCommand(string uri, bool eptz)
    {
        if (!eptz)
        {
            Command(uri);
        }
        else
        {
            SendEptzCommand(uri);
        }
    }

    private void Command(string uri)
    {
        var command = new RequestSettings(_conParams, uri);
        WebRequest request = WebRequestFactory.CreateGetRequest(command);
        // The reply is read and then discarded; no status is checked here.
        HttpHelper.getanswer(request);
    }

    private void SendEptzCommand(string uri)
    {
        // Group 1 keeps "stream=" and group 2, the digits, is replaced, so a URI with stream=0
        // goes out twice, first with stream=0 and then with stream=1.
        const string pattern = @"(stream\=)(\d*)";
        foreach (var pair in _streamsDic)
        {
            var intPair = pair;
            string str = Regex.Replace(uri, pattern,
                                       delegate(Match match)
                                       {
                                           return match.Groups[1].Value + intPair.Value.ToString(); // replacement includes either 0 or 1 depending on the stream
                                       }
                          );
            Command(str);
        }
    }

    #endregion
}
