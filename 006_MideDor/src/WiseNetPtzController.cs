/*
 * Drives a camera's pan, tilt, zoom, presets and home position by sending stw-cgi GET requests
 * through the base class's CGI executor and connection parameters. Continuous moves and zooms
 * share one base query for channel 0 with normalized speed, appending Pan and Tilt or Zoom values.
 * Preset names are read from the camera's preset list by regex and stored in PresetNames.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

class WiseNetPtzController : PtzControllerBase
{
	#region Private Data Members
	/// <summary>
	/// Pan, Tilt or Zoom parameters are appended to this query; it already holds the "?" and the
	/// other parameters.
	/// </summary>
	private readonly string _commonNormalizedCameraMoving = "/stw-cgi/ptzcontrol.cgi?msubmenu=continuous&action=control&Channel=0&NormalizedSpeed=True";
	#endregion

	#region Constructor
	public WiseNetPtzController(ConnectionParameters conParams) : base(conParams)
	{
	}
	#endregion


	#region InitializeCapabilities
	public override void Reinitialization()
	{
		Capabilities.ZoomSupports = true;
		Capabilities.ContiniousZoomSupports = true;
		Capabilities.HomePositionSupports = true;
		// The capability flags are set unconditionally and are not read from the camera.
		Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.All;
	}
	#endregion


	#region GetPresetsNames
	public override string[] GetPresetsNames()
	{
		// Each call re-queries the camera and replaces PresetNames, so the cached names track the
		// camera's current presets.
		PresetNames = GetPresetsFromCamera();

		return PresetNames;
	}
	#region GetPresetsFromCamera
	private string[] GetPresetsFromCamera()
	{
		string response = ExecuteGetRequest("/stw-cgi/ptzconfig.cgi?msubmenu=preset&action=view");
		List<string> presets = ParsePresetNames(response);

		return presets.ToArray();
	}
	#region ParsePresetNames
	/// <summary>
	/// An empty reply gives an empty list. Names come back in the order they appear in the reply,
	/// and their position is what SetPresetPosition maps to a preset number.
	/// </summary>
	internal static List<string> ParsePresetNames(string response)
	{
		List<string> presets = new List<string>();

		if (string.IsNullOrEmpty(response))
			return presets;

		MatchCollection matches = _regPresets.Matches(response);

		foreach (Match m in matches)
		{
			if (m.Success)
				presets.Add(m.Groups["name"].Value);
		}

		return presets;
	}
	#endregion
	#endregion
	#endregion


	#region SetPresetPosition
	public override void SetPresetPosition(int presetNumber)
	{
		// The caller's number is zero-based and the camera's is one-based, so 0 sends Preset=1.
		ExecuteGetRequest(string.Format("/stw-cgi/ptzcontrol.cgi?msubmenu=preset&action=control&Preset={0}", presetNumber + 1));
	}


	#endregion


	#region MoveToHome
	public override void MoveToHome()
	{
		ExecuteGetRequest("/stw-cgi/ptzcontrol.cgi?msubmenu=home&action=control&Channel=0");
	}
	#endregion


	#region ContinuousMove
	protected override void MoveContinuous(int x, int y)
	{
		ExecuteGetRequest(_commonNormalizedCameraMoving + string.Format("&Pan={0}&Tilt={1}", x, y));
	}
	#endregion


	#region ContinuousZoomIn
	protected override void ZoomInContinuous(int zoomSpeed)
	{
		ExecuteGetRequest(_commonNormalizedCameraMoving + string.Format("&Zoom={0}", zoomSpeed));
	}
	#endregion


	#region ContinuousZoomOut
	protected override void ZoomOutContinuous(int zoomSpeed)
	{
		// Zoom direction is carried by the sign alone: a speed of 5 sends Zoom=-5, while zoom-in
		// sends Zoom=5.
		ExecuteGetRequest(_commonNormalizedCameraMoving + string.Format("&Zoom={0}", -zoomSpeed));
	}
	#endregion


	#region Stop
	public override void Stop()
	{
		ExecuteGetRequest("/stw-cgi/ptzcontrol.cgi?msubmenu=stop&action=control&Channel=0&OperationType=All");
	}
	#endregion


	#region ExecuteGetRequest
	private string ExecuteGetRequest(string url)
	{
		return HttpRequestHelper.ExecuteGetRequest(CgiExecutor, ConParams, url);
	}
	#endregion

	#region Reg
	/// <summary>
	/// The name group stops at whitespace and may be empty, which yields an empty preset name
	/// rather than a skipped entry.
	/// </summary>
	private static readonly Regex _regPresets = new Regex(@"Channel.0.Preset.(?<number>\d+).Name=(?<name>\S*)");
	#endregion
}
