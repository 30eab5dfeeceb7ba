/*
 * Controls pan, tilt, zoom, focus and presets of the camera over HTTP: each operation asks
 * PtzCommandBuilder for an XML request, and SendCommand posts it to /kdsapi/video/ptz.
 * Reinitialization must run first, because it creates _commandBuilder from the device's
 * authentication id and loads the presets; every command method dereferences those fields and
 * throws NullReferenceException before then. Preset names are cached in list order, so a name's
 * index is also its index into _presets. Preview pixels become camera coordinates through
 * ToPanTiltPoint, and device rejections are only logged.
 */
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.ServiceModel;
using Gardalor.IpDevices.ServiceModel.Helpers;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;
using Basic.Device.Storage.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
// The Kedacom kdsapi queries (authentication id, PTZ capability) and the move direction are the built PtzClient's and PtzCommandHelper's.
using PtzCapabilityProbe = PtzClient;
using MoveDirectionResolver = PtzCommandHelper;

class KedacomPtzController : PtzControllerBase
{
	/// <summary>
	/// _presets and _presetNames are rebuilt together on each Reinitialization and share the same
	/// indexes.
	/// </summary>
	List<PtzPreset> _presets;
	string[] _presetNames;
	PtzCommandBuilder _commandBuilder;

	public KedacomPtzController(ConnectionParameters conParams) : base(conParams) { }

	public override void Reinitialization()
	{
		// The probe supplies both the authentication id, which the builder folds into the
		// credentials of every request, and whether the device has PTZ.
		var conInfo = new PtzCapabilityProbe(ConParams);
		var serverUri = conInfo.GetAuthenticationId();

		_commandBuilder = new PtzCommandBuilder(ConParams.Login, ConParams.Password, serverUri);
		_presets = LoadPresets();

		_presetNames = _presets.Select(p => p.Name).ToArray();

		// Zoom and focus are flagged as supported on every device; only point moves, area zoom and
		// continuous pan/tilt depend on HasPtz.
		Capabilities.ZoomSupports = Capabilities.ContiniousZoomSupports = true;
		Capabilities.ManualFocusSupports = Capabilities.ContiniousFocusSupports = true;
		Capabilities.AutoFocusSupports = true;

		var moveToSupports = conInfo.HasPtz();
		Capabilities.MoveToSupports = moveToSupports;
		Capabilities.AreaZoomSupports = moveToSupports;

		// Without PTZ the continuous directions are cleared; with PTZ they are left unchanged
		// here.
		if (!moveToSupports)
			Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.None;
	}

	public override string[] GetPresetsNames()
	{
		return _presetNames;
	}

	public override void SetPresetPosition(int id)
	{
		// id is a list index, not the device's preset number: with presets numbered 3 and 7, id 1
		// sends preset 7. An id outside the list throws ArgumentOutOfRangeException.
		var presetId = _presets[id].Id;

		var request = _commandBuilder.BuildPresetCommand(presetId);

		SendCommand(request);
	}

	protected override void MoveContinuous(int b, int c)
	{
		// The action is chosen from b and c together, while the speeds drop their signs: b = -5
		// and c = 3 give pan speed 5 and tilt speed 3. An action with no macro makes the builder
		// throw KeyNotFoundException.
		PtzAction action = MoveDirectionResolver.GetPtzAction(b, c);
		var panSpeed = Math.Abs(b);
		var tiltSpeed = Math.Abs(c);
		var request = this._commandBuilder.BuildPanTiltCommand(action, panSpeed, tiltSpeed);

		SendCommand(request);
	}

	protected override void ZoomInContinuous(int b)
	{
		var request = this._commandBuilder.BuildZoomCommand(ZoomAction.Tele, b);

		SendCommand(request);
	}

	protected override void ZoomOutContinuous(int b)
	{
		var request = this._commandBuilder.BuildZoomCommand(ZoomAction.Wide, b);

		SendCommand(request);
	}

	public override void SetAutoFocus()
	{
		// Auto focus carries no speed, so 0 fills the ispspeed element.
		var request = this._commandBuilder.BuildFocusCommand(FocusAction.Auto, 0);

		SendCommand(request);
	}

	protected override void FocusNearContinuous(int b)
	{
		var request = this._commandBuilder.BuildFocusCommand(FocusAction.Near, b);

		SendCommand(request);
	}

	protected override void FocusFarContinuous(int b)
	{
		var request = this._commandBuilder.BuildFocusCommand(FocusAction.Far, b);

		SendCommand(request);
	}

	/// <summary>
	/// Each reset sends its stop action with speed 0.
	/// </summary>
	protected override void ResetPanTilt()
	{
		var request = this._commandBuilder.BuildPanTiltCommand(Basic.Device.Ptz.Enums.PtzAction.StopMove, 0, 0);

		SendCommand(request);
	}

	protected override void ResetZoom()
	{
		var request = this._commandBuilder.BuildZoomCommand(ZoomAction.Stop, 0);

		SendCommand(request);
	}

	protected override void ResetFocus()
	{
		var request = this._commandBuilder.BuildFocusCommand(FocusAction.Stop, 0);

		SendCommand(request);
	}

	public override void MoveTo(Point posInPreview, Size pictureSize)
	{
		// The preview point becomes a camera coordinate in 0..255 on each axis before the
		// gotopoint request is built.
		var cameraCoordinate = ToPanTiltPoint(posInPreview, pictureSize);

		var request = this._commandBuilder.BuildGotoPointCommand(cameraCoordinate.X, cameraCoordinate.Y);

		SendCommand(request);
	}

	public override void ShowRect(Rectangle coord, Size pictureSize)
	{
		// The centre uses integer division, so a rectangle 101 pixels wide at X = 10 is centred at
		// 10 + 50 = 60.
		var rectCenter = new Point(coord.X + coord.Width/2, coord.Y + coord.Height/2);

		var cameraCenterCoord = ToPanTiltPoint(rectCenter, pictureSize);

		// Width and height are scaled from picture pixels onto 0..255, the same span
		// ToPanTiltPoint uses. Math.Round rounds halves to even, so 127.5 becomes 128 and 126.5
		// becomes 126.
		const double hardCodedCameraSize = 255;

		var cameraWidth = RangeMapper2.ToTarget(coord.Width, 0, pictureSize.Width, 0, hardCodedCameraSize);
		var cameraHeight = RangeMapper2.ToTarget(coord.Height, 0, pictureSize.Height, 0, hardCodedCameraSize);

		var w = (int)Math.Round(cameraWidth);
		var h = (int)Math.Round(cameraHeight);

		var request = this._commandBuilder.BuildZoomPartCommand(cameraCenterCoord.X, cameraCenterCoord.Y, w, h);

		SendCommand(request);
	}

	/// <summary>
	/// Reads every &lt;info&gt; element whose &lt;enable&gt; text is exactly "true"
	/// (case-sensitive) and keeps document order. Entries whose presetsn or name is missing or
	/// empty are skipped. Malformed XML throws from XDocument.Parse, and a non-numeric presetsn
	/// throws FormatException from int.Parse.
	/// </summary>
	internal static List<PtzPreset> ParsePresets(string str)
	{
		var result = new List<PtzPreset>();

		var xdoc = XDocument.Parse(str);

		var infoElements = xdoc.Descendants("info");

		foreach (var el in infoElements.Where(p => p.Element("enable")?.Value == "true"))
		{
			var presetIDStr = el.Element("presetsn")?.Value;
			var presetName = el.Element("name")?.Value;

			if (!string.IsNullOrEmpty(presetIDStr) && !string.IsNullOrEmpty(presetName))
			{
				var id = int.Parse(presetIDStr);

				var preset = new PtzPreset(id, presetName);

				result.Add(preset);
			}
		}

		return result;
	}

	/// <summary>
	/// Splits each axis at the picture centre and maps the halves onto opposite ends of 0..255. On
	/// X, the left half [0, cx) runs 128..255 and the right half [cx, W] runs 0..127. On Y, the
	/// upper half [0, cy) runs 126..0 and the lower half [cy, H] runs 255..127. In a 640×480
	/// picture the centre is (320, 240): x = 0 starts at 128, and x = 320 falls in the right branch
	/// and starts at 0.
	/// </summary>
	internal static Point ToPanTiltPoint(Point posInPreview, Size pictureSize)
	{
		var zeroPointInCenter = new Point(pictureSize.Width/2, pictureSize.Height/2);

		var cameraX = posInPreview.X < zeroPointInCenter.X ?
			RangeMapper2.ToTarget(posInPreview.X, 0, zeroPointInCenter.X, 128, 255) :
			RangeMapper2.ToTarget(posInPreview.X, zeroPointInCenter.X, pictureSize.Width, 0, 127);

		var cameraY = posInPreview.Y < zeroPointInCenter.Y ?
			RangeMapper2.ToTarget(posInPreview.Y, 0, zeroPointInCenter.Y, 126, 0) :
			RangeMapper2.ToTarget(posInPreview.Y, zeroPointInCenter.Y, pictureSize.Height, 255, 127);

		var x = (int)Math.Round(cameraX);
		var y = (int)Math.Round(cameraY);

		return new Point(x, y);
	}

	/// <summary>
	/// A null or empty response gives an empty list after a warning, so GetPresetsNames then
	/// returns an empty array rather than null.
	/// </summary>
	List<PtzPreset> LoadPresets()
	{
		var presets = CgiRequestExecutor.ExecuteGetRequest(HttpHelper.HTTP, this.ConParams, "/kdsapi/video/ptz/preset");

		if (string.IsNullOrEmpty(presets))
		{
			Logger.Warn("Can't get presets from camera");
			return new List<PtzPreset>();
		}

		var cameraPresets = ParsePresets(presets);

		return cameraPresets;
	}

	/// <summary>
	/// A null response, or one without "process ok", is only logged together with the response
	/// text; callers are not told of the failure.
	/// </summary>
	void SendCommand(string xmlString)
	{
		var content = CgiRequestExecutor.ExecutePostRequest(HttpHelper.HTTP, this.ConParams, "/kdsapi/video/ptz", xmlString);

		if (content == null || !NumberParser.Contains(content, "process ok"))
		{
			Logger.Warn(string.Format("Wrong PTZ command response. Could be wrong authentication credentials. Response: {0}", content));
		}
	}
}
