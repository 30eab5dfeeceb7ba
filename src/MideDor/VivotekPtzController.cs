/*
 * Drives pan, tilt, zoom, focus and presets of a network camera by sending HTTP GET requests to
 * its CGI endpoints. Reinitialization must run first: it reads whether the camera uses electronic
 * PTZ and the main stream resolution. Every later URL choice and all coordinate scaling depend on
 * those fields. Continuous move, zoom and focus calls record the action in _currentAction so Stop
 * can send the matching stop command. In electronic PTZ mode, commands are repeated once per entry
 * in _streamTypes with the stream number rewritten; otherwise a single request is sent.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz;
using Basic.MathExpression;
using Basic.HTTP;
using Basic.LogWriter;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using PtzAction = Basic.Device.Ptz.Enums.PtzAction;

namespace MideDor
{
  public class VivotekPtzController : PtzControllerBase
  {
    /// <summary>
    /// Set by Reinitialization from capability_eptz; true selects the eCamCtrl and eRecall URLs and
    /// sending to every stream.
    /// </summary>
    private Boolean _isEptz;
    /// <summary>
    /// Main stream resolution: sent as the resolution parameter and used as the target scale in
    /// ShowRect. It stays 0 until Reinitialization sets it.
    /// </summary>
    private Int32 _videoWidth;
    private Int32 _videoHeight;
    private readonly ConnectionParameters _conParams;

    /// <summary>
    /// Case-insensitive; the greedy name group runs to the last apostrophe on the line.
    /// </summary>
    private readonly Regex _presetRegex =
      new Regex("preset.*name\\s*=\\s*'(?<name>.*)'", RegexOptions.IgnoreCase);

    /// <summary>
    /// Maps each preset name to its position among the named presets found by the last
    /// GetPresetsNames call.
    /// </summary>
    private readonly Dictionary<String, Int32> _presetIndexes = new Dictionary<String, Int32>();

    /// <summary>
    /// Last started action, read by Stop; nothing resets it after stopping.
    /// </summary>
    private PtzAction _currentAction = PtzAction.StopAllCommands;

    /// <summary>
    /// The values are the stream numbers that SendToAllStreams writes into stream=.
    /// </summary>
    private readonly Dictionary<String, Int32> _streamTypes =
      new Dictionary<String, Int32>() {{"Base", 0}, {"Alternative", 1}};

    public VivotekPtzController(ConnectionParameters connectionParameters)
      : base(connectionParameters)
    {
      _conParams = connectionParameters;
    }

    public override void Reinitialization()
    {
      RequestSettings request = new RequestSettings(_conParams, "/cgi-bin/viewer/getparam.cgi?capability_eptz");
      WebRequest webRequest = WebRequestFactory.CreateGetRequest(request);
      String response = CgiExecutor.ExecuteText(webRequest);
      if (String.IsNullOrEmpty(response))
      {
        throw new PtzControllerException("Некорректный ответ камеры на запрос режима работы PTZ для данной камеры");
      }
      // Any nonzero digit string counts as electronic PTZ. Int32.Parse throws on digits beyond the
      // Int32 range.
      Match eptzMatch = Regex.Match(response, "(?<=capability_eptz\\s*=\\s*')\\d+");
      if (!eptzMatch.Success)
      {
        throw new PtzControllerException("Не удалось определить режим работы PTZ для данной камеры");
      }
      _isEptz = Int32.Parse(eptzMatch.Value) != 0;
      request = new RequestSettings(_conParams, "/cgi-bin/viewer/getparam.cgi?videoin_c0_s0_resolution");
      webRequest = WebRequestFactory.CreateGetRequest(request);
      response = CgiExecutor.ExecuteText(webRequest);
      if (String.IsNullOrEmpty(response))
      {
        throw new PtzControllerException(
          "Некорректный ответ камеры на запрос разрешения видео основного потока");
      }
      // First form: two numbers separated by x inside the quoted value.
      Match resolutionMatch = Regex.Match(response, "(?<=resolution\\s*=\\s*')(?<height>\\d+)x(?<width>\\d+)");
      if (resolutionMatch.Success)
      {
        _videoWidth = Int32.Parse(resolutionMatch.Groups["width"].Value);
        _videoHeight = Int32.Parse(resolutionMatch.Groups["height"].Value);
      }
      else
      {
        // Fallback for named formats: QCIF, CIF and 4CIF map to fixed sizes, and any other name
        // leaves the earlier width and height as they were.
        resolutionMatch = Regex.Match(response, "(?<=resolution\\s*=\\s*').*(?=')");
        if (resolutionMatch.Success)
        {
          var res = resolutionMatch.Value;
          if (res == "QCIF")
          {
            _videoWidth = 176;
            _videoHeight = 120;
          }
          else if (res == "CIF")
          {
            _videoWidth = 352;
            _videoHeight = 240;
          }
          else if (res == "4CIF")
          {
            _videoWidth = 704;
            _videoHeight = 480;
          }
        }
        else
        {
          throw new PtzControllerException("Не удалось определить разрешения видео основного потока");
        }
      }
      // Move, zoom and home are always reported. Area zoom is reported only with electronic PTZ,
      // and focus control only without it.
      Capabilities.MoveToSupports = Capabilities.ZoomSupports =
        Capabilities.ContiniousZoomSupports = Capabilities.HomePositionSupports = true;
      Capabilities.AreaZoomSupports = _isEptz;
      Capabilities.AutoFocusSupports = Capabilities.ManualFocusSupports =
        Capabilities.ContiniousFocusSupports = !_isEptz;
      Capabilities.SupportedContiniousMoveDirections = (PanTiltDirection) 255;
    }

    public override String[] GetPresetsNames()
    {
      List<String> names = new List<String>();
      // Cleared first so the indexes always match the names returned by this call.
      _presetIndexes.Clear();
      RequestSettings request = new RequestSettings(_conParams, "/cgi-bin/viewer/getparam.cgi?eptz_c0_s0_preset");
      WebRequest webRequest = WebRequestFactory.CreateGetRequest(request);
      List<String> lines = CgiExecutor.ExecuteLines(webRequest);
      // An empty electronic preset list falls back to the camctrl_c0 parameters.
      if (!lines.Any())
      {
        request = new RequestSettings(_conParams, "/cgi-bin/viewer/getparam.cgi?camctrl_c0");
        webRequest = WebRequestFactory.CreateGetRequest(request);
        lines = CgiExecutor.ExecuteLines(webRequest);
      }
      // When both queries return nothing, the error is logged and an empty array is stored and
      // returned.
      if (!lines.Any())
      {
        ErrorLogger.LogError(
          "Ошибка при получении пресетов PTZ-камеры");
        PresetNames = names.ToArray();
        return PresetNames;
      }
      Int32 index = 0;
      foreach (String line in lines)
      {
        // Only lines with a non-empty name group count, so index skips unnamed entries. A repeated
        // name makes Dictionary.Add throw ArgumentException.
        if (_presetRegex.Match(line).Success && !String.IsNullOrEmpty(_presetRegex.Match(line).Groups["name"].Value))
        {
          _presetIndexes.Add(_presetRegex.Match(line).Groups["name"].Value, index);
          names.Add(_presetRegex.Match(line).Groups["name"].Value);
          index++;
        }
      }
      PresetNames = names.ToArray();
      return PresetNames;
    }

    public override void SetPresetPosition(Int32 presetNumber)
    {
      // presetNumber indexes the array from the last GetPresetsNames call; an index outside it
      // throws.
      Int32 presetIndex = _presetIndexes[PresetNames[presetNumber]];
      String url = _isEptz
        ? String.Format("/cgi-bin/camctrl/eRecall.cgi?channel=0&stream=0&recall={0}", presetIndex)
        : String.Format("/cgi-bin/viewer/recall.cgi?recall={0}", presetIndex);
      // With electronic PTZ, the recall URL is sent for both streams.
      SendCommand(url, _isEptz);
    }

    public override void MoveToHome()
    {
      String url = _isEptz ? "/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&move=home" : "/cgi-bin/viewer/camctrl.cgi?move=home";
      SendCommand(url, _isEptz);
    }

    protected override void MoveContinuous(Int32 panSpeed, Int32 tiltSpeed)
    {
      _currentAction = PtzAction.MoveTo;
      String url = BuildMoveUrl(panSpeed, tiltSpeed);
      SendCommand(url, _isEptz);
    }

    protected override void ZoomInContinuous(Int32 speed)
    {
      _currentAction = PtzAction.ZoomIn;
      String url = BuildZoomUrl(speed, _currentAction);
      SendCommand(url, _isEptz);
    }

    protected override void ZoomOutContinuous(Int32 speed)
    {
      _currentAction = PtzAction.ZoomOut;
      String url = BuildZoomUrl(speed, _currentAction);
      SendCommand(url, _isEptz);
    }

    public override void Stop()
    {
      // If no move, zoom or focus is active, the URL stays empty and nothing is sent.
      String empty = String.Empty;
      // Zoom and move stops differ by mode, while focus stop uses one URL. AutoFocus matches no
      // case either.
      switch (_currentAction)
      {
        case PtzAction.ZoomIn:
        case PtzAction.ZoomOut:
          empty = _isEptz
            ? String.Format("/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&speedzoom=0&zoom=stop")
            : String.Format("/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&zooming=stop&zs=0");
          break;
        case PtzAction.FocusFar:
        case PtzAction.FocusNear:
          empty = String.Format("/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&focusing=stop");
          break;
        case PtzAction.MoveTo:
          empty = _isEptz
            ? String.Format("/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&vx=0&vy=0&vs=0")
            : String.Format("/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&vx=0&vy=0&vs=0");
          break;
      }
      if (String.IsNullOrEmpty(empty))
        return;
      SendCommand(empty, _isEptz);
    }

    public override void SetAutoFocus()
    {
      _currentAction = PtzAction.AutoFocus;
      // Focus requests go out once through SendRequest in both modes and always use the
      // camctrl.cgi URL.
      SendRequest(BuildFocusUrl(_currentAction));
    }

    protected override void FocusFarContinuous(Int32 speed)
    {
      _currentAction = PtzAction.FocusFar;
      SendRequest(BuildFocusUrl(_currentAction));
    }

    protected override void FocusNearContinuous(Int32 speed)
    {
      _currentAction = PtzAction.FocusNear;
      SendRequest(BuildFocusUrl(_currentAction));
    }

    public override void MoveTo(Point point, Size viewSize)
    {
      String str = String.Empty;
      // Sends the click point with the view size and the stored main resolution, so the camera
      // scales the point itself.
      str = _isEptz
        ? String.Format(
          "/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&x={0}&y={1}&videosize={2}x{3}&resolution={4}x{5}&stretch=1",
          point.X, point.Y, viewSize.Width, viewSize.Height, _videoWidth, _videoHeight)
        : String.Format("/cgi-bin/camctrl/camctrl.cgi?x={0}&y={1}&videosize={2}x{3}&resolution={4}x{5}&stretch=1",
          point.X, point.Y, viewSize.Width, viewSize.Height, _videoWidth, _videoHeight);
      SendCommand(str, _isEptz);
    }

    public override void ShowRect(Rectangle rect, Size viewSize)
    {
      // Scales view coordinates to video pixels, multiplying before dividing to keep integer
      // precision. For example, X 100 in a 640-wide view of 1280-wide video gives 100*1280/640 =
      // 200. A zero view dimension throws DivideByZeroException.
      Int32 x = rect.X * _videoWidth / viewSize.Width;
      Int32 y = rect.Y * _videoHeight / viewSize.Height;
      Int32 width = rect.Width * _videoWidth / viewSize.Width;
      Int32 height = rect.Height * _videoHeight / viewSize.Height;
      // The area request is sent only in electronic PTZ mode, matching AreaZoomSupports; otherwise
      // the call does nothing.
      if (_isEptz)
      {
        String str =
          String.Format(
            "/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&x={0}&y={1}&w={2}&h={3}&resolution={4}x{5}", x,
            y, width, height, _videoWidth, _videoHeight);
        SendCommand(str, _isEptz);
      }
    }

    private String BuildFocusUrl(PtzAction action)
    {
      String str = String.Empty;
      // An action outside the three cases leaves the focus value empty.
      switch (action)
      {
        case PtzAction.FocusFar:
          str = "far";
          break;
        case PtzAction.FocusNear:
          str = "near";
          break;
        case PtzAction.AutoFocus:
          str = "auto";
          break;
      }
      String result = String.Format("/cgi-bin/camctrl/camctrl.cgi?channel=0&focus={0}", str);
      return result;
    }

    private String BuildZoomUrl(Int32 speed, PtzAction action)
    {
      // The base helper maps the caller's speed within these bounds to the zs value.
      Int32 zoomSpeed = base.ConvertCamSpeed(speed, 4, 1, 100, 1, false);
      String str = String.Empty;
      switch (action)
      {
        case PtzAction.ZoomIn:
          str = "tele";
          break;
        case PtzAction.ZoomOut:
          str = "wide";
          break;
      }
      String result = _isEptz
        ? String.Format("/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&zooming={0}&zs={1}", str, zoomSpeed)
        : String.Format("/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&zooming={0}&zs={1}", str, zoomSpeed);
      return result;
    }

    private String BuildMoveUrl(Int32 panSpeed, Int32 tiltSpeed)
    {
      // vs comes from the average of both speeds when both are set, from the single nonzero one
      // otherwise, and stays 0 when both are zero. Pan 41 and tilt 60 give (41+60)/2 = 50 by
      // integer division.
      Int32 speed = 0;
      if (panSpeed != 0 && tiltSpeed != 0)
      {
        speed = base.ConvertCamSpeed((panSpeed + tiltSpeed) / 2, 7, 1, 100, 1, false);
      }
      else if (panSpeed == 0 && tiltSpeed != 0)
      {
        speed = base.ConvertCamSpeed(tiltSpeed, 7, 1, 100, 1, false);
      }
      else if (panSpeed != 0 && tiltSpeed == 0)
      {
        speed = base.ConvertCamSpeed(panSpeed, 7, 1, 100, 1, false);
      }
      // An axis with zero speed sends 1 rather than a converted speed.
      Int32 vx = panSpeed != 0 ? base.ConvertCamSpeed(panSpeed, 70, 10, 100, 1, true) : 1;
      Int32 vy = tiltSpeed != 0 ? base.ConvertCamSpeed(tiltSpeed, 70, 10, 100, 1, true) : 1;
      String result = _isEptz
        ? String.Format("/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&vx={0}&vy={1}&vs={2}", vx,
          vy, speed)
        : String.Format("/cgi-bin/camctrl/camctrl.cgi?channel=0&stream=0&vx={0}&vy={1}&vs={2}", vx,
          vy, speed);
      return result;
    }

    private void SendCommand(String url, Boolean allStreams)
    {
      // Every caller in this class passes _isEptz here.
      if (!allStreams)
      {
        SendRequest(url);
        return;
      }
      SendToAllStreams(url);
    }

    private void SendRequest(String url)
    {
      RequestSettings request = new RequestSettings(_conParams, url);
      WebRequest webRequest = WebRequestFactory.CreateGetRequest(request);
      // The reply text is discarded.
      CgiExecutor.ExecuteText(webRequest);
    }

    private void SendToAllStreams(String url)
    {
      // Rewrites each stream= followed by optional digits to the dictionary value. stream=0
      // becomes stream=0, then stream=1, giving one request per entry. A URL without stream= is
      // sent unchanged once per entry.
      String pattern = "(stream\\=)(\\d*)";
      foreach (var kv in _streamTypes)
      {
        String str = Regex.Replace(url, pattern, match => match.Groups[1].Value + kv.Value);
        SendRequest(str);
      }
    }
  }
}
