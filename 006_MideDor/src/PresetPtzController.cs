/*
 * Drives a PTZ camera with GET requests to ptzcontrol.cgi and ptzconfig.cgi. It covers presets,
 * the home position, continuous pan/tilt/zoom with normalized speeds, and stop. Preset names are
 * fetched from the device on each GetPresetsNames call and parsed from channel 0 lines. Preset
 * indexes arrive zero-based and are sent one-based.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

class PresetPtzController : PtzControllerBase
{
  /// <summary>
  /// Shared by pan/tilt and zoom moves. Each caller appends only its own speed parameters, and the
  /// requests always target channel 0.
  /// </summary>
  private const string ContinuousMoveRequest =
    "/stw-cgi/ptzcontrol.cgi?msubmenu=continuous&action=control&Channel=0&NormalizedSpeed=True";

  public PresetPtzController(ConnectionParameters conParams)
    : base(conParams)
  {
  } // PresetPtzController.ctor

  public override void ApplyCapabilities()
  {
    // Declares zoom, continuous zoom, home position and continuous movement in every pan/tilt
    // direction as supported.
    _hVS2oN5Dm4AUz4TpUWB2XbMDdak.ZoomSupports = true;
    _hVS2oN5Dm4AUz4TpUWB2XbMDdak.ContiniousZoomSupports = true;
    _hVS2oN5Dm4AUz4TpUWB2XbMDdak.HomePositionSupports = true;
    _hVS2oN5Dm4AUz4TpUWB2XbMDdak.SupportedContiniousMoveDirections = PanTiltDirection.All;
  }

  public override string[] GetPresetsNames()
  {
    // Names are requested on every call and replace the stored presetNames. A null or empty
    // response gives an empty array.
    presetNames = RequestPresetNames();
    return presetNames;
  }

  private string[] RequestPresetNames()
  {
    const string getPresets = "/stw-cgi/ptzconfig.cgi?msubmenu=preset&action=view";
    var response = SendRequest(getPresets);

    var names = ParsePresetNames(response);

    return names.ToArray();
  }

  /// <summary>
  /// Collects the names in response order. For example, "Channel.0.Preset.3.Name=Gate" yields
  /// "Gate". The captured number group is not used.
  /// </summary>
  internal static List<string> ParsePresetNames(string response)
  {
    var result = new List<string>();
    if (string.IsNullOrEmpty(response))
      return result;

    var matches = PresetNameRegex.Matches(response);
    foreach (Match match in matches)
    {
      if (match.Success)
        result.Add(match.Groups["name"].Value);
    }

    return result;
  } // ParsePresetNames

  public override void SetPresetPosition(int index)
  {
    // Preset index 0 requests Preset=1.
    SendRequest(
      string.Format(
        "/stw-cgi/ptzcontrol.cgi?msubmenu=preset&action=control&Preset={0}",
        index + 1));
  }

  public override void MoveToHome()
  {
    SendRequest("/stw-cgi/ptzcontrol.cgi?msubmenu=home&action=control&Channel=0");
  }

  protected override void MoveContinuous(int horValue, int verValue)
  {
    SendRequest(ContinuousMoveRequest + string.Format("&Pan={0}&Tilt={1}", horValue, verValue));
  }

  protected override void ZoomContinuous(int speed)
  {
    // The sign of speed gives the zoom direction, and ZoomOutContinuous passes the negated speed
    // through the same request.
    SendRequest(ContinuousMoveRequest + string.Format("&Zoom={0}", speed));
  }

  protected override void ZoomOutContinuous(int speed)
  {
    SendRequest(ContinuousMoveRequest + string.Format("&Zoom={0}", -speed));
  }

  public override void Stop()
  {
    SendRequest("/stw-cgi/ptzcontrol.cgi?msubmenu=stop&action=control&Channel=0&OperationType=All");
  }

  private string SendRequest(string request)
  {
    // The response text is returned as it is. Only RequestPresetNames reads it, and the other
    // callers discard it.
    return CameraHttpClient2.ExecuteGetRequest(CameraHttpClient4, ConParams, request);
  }

  /// <summary>
  /// Preset numbers of any number of digits match. The name is the run of non-space characters after '='
  /// and may be empty.
  /// </summary>
  private static readonly Regex PresetNameRegex =
    new Regex(@"Channel.0.Preset.(?<number>\d+).Name=(?<name>\S*)");
}
