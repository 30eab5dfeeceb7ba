/*
 * Drives a camera's pan, tilt, zoom and focus through HTTP CGI requests sent by one CgiClient, and
 * picks one of two command styles in Reinitialization. When the ptzcontrol probe answers "Not
 * Implemented", step zoom and focus go as XML StartMotorizedLensSetup posts to stw.cgi and
 * pan/tilt is turned off. Otherwise GET query strings to ptz.cgi drive movement, zoom and focus.
 * _currentZoomAction records the last action started so Stop knows which stop request to send, and
 * the timed step methods start a motion, wait one second and call Stop. Reinitialization must run
 * before the step zoom and autofocus calls, since they read the flags it sets.
 */
using System;
using Gardalor.RealTimeFrameProviding;

public class CgiPtzController2 : PtzControllerBase {
	/// <summary>
	/// The {0} slot takes a signed step from GetSpeed, positive for zoom in and negated for zoom
	/// out; Mode 0 selects zoom, while the focus template below uses Mode 1.
	/// </summary>
	const string StartMotorizedLensSetupZoomStr = "<StartMotorizedLensSetup><Mode>0</Mode><PTZ><ZoomReal>{0}</ZoomReal></PTZ><AF>0</AF></StartMotorizedLensSetup>";
	const string StartMotorizedLensSetupFocustr = "<StartMotorizedLensSetup><Mode>1</Mode><PTZ><FocusReal>{0}</FocusReal></PTZ><AF>0</AF></StartMotorizedLensSetup>";

	/// <summary>
	/// Set only on the "Not Implemented" branch of Reinitialization; it makes StepZoomIn and
	/// StepZoomOut post XML instead of sending timed GET requests.
	/// </summary>
	bool _needZoomReal;
	/// <summary>
	/// Holds the last move, zoom or focus action started; Stop switches on it, and the continuous
	/// focus methods use it to skip repeated start requests.
	/// </summary>
	protected Basic.Device.Ptz.Enums.PtzAction _currentZoomAction;
	readonly CgiClient _requestProvider;
	/// <summary>
	/// True selects the XML autofocus post in SetAutoFocus, false selects the control.cgi GET.
	/// </summary>
	bool _manualAutofocus;
	protected string CgiPath = "cgi-bin/";

	public CgiPtzController2(ConnectionParameters conParams) : base(conParams) {
		_requestProvider = new CgiClient(conParams);
		base.SetMinCommandInterval(20);
	}

	string StwPath { get => $"/{CgiPath}stw.cgi"; }
	string PtzPath { get => $"/{CgiPath}ptz.cgi"; }

	public override void Reinitialization() {
		// A reply containing "Not Implemented" marks a device without the ptzcontrol CGI, which
		// gets zoom and focus only, driven through stw.cgi; a null reply or any other text takes
		// the full-capability branch.
		var resp = _requestProvider.SendGetRequest("/stw-cgi/ptzcontrol.cgi");
		if(resp != null && resp.Contains("Not Implemented")) {
			Capabilities.MaxMinZoomSupports = Capabilities.ZoomSupports = true;
			_needZoomReal = true;
			Capabilities.SupportedStepMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection.None;
			Capabilities.SupportedContiniousMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection.None;
			Capabilities.ManualFocusSupports = true;
			_manualAutofocus = true;
		} else {
			Capabilities.MaxMinZoomSupports = Capabilities.ZoomSupports = Capabilities.HomePositionSupports = true;
			Capabilities.ContiniousZoomSupports = true;
			Capabilities.ManualFocusSupports = true;
			Capabilities.ContiniousFocusSupports = true;
			Capabilities.SupportedStepMoveDirections =
				Gardalor.IpDevices.PTZ.PanTiltDirection.Left | Gardalor.IpDevices.PTZ.PanTiltDirection.Right
				| Gardalor.IpDevices.PTZ.PanTiltDirection.Up | Gardalor.IpDevices.PTZ.PanTiltDirection.Down
				| Gardalor.IpDevices.PTZ.PanTiltDirection.UpLeft | Gardalor.IpDevices.PTZ.PanTiltDirection.DownLeft
				| Gardalor.IpDevices.PTZ.PanTiltDirection.UpRight | Gardalor.IpDevices.PTZ.PanTiltDirection.DownRight;
			_manualAutofocus = false;
		}
		// Set on both branches, so autofocus is always offered.
		Capabilities.AutoFocusSupports = true;
	}

	public override string[] GetPresetsNames() => PresetNames;

	public override void SetPresetPosition(int i) {
		// Throws when i is outside the PresetNames array. The preset name, not the index, is sent to
		// the camera.
		var path = $"{PtzPath}?movepresetno={PresetNames[i]}";
		_requestProvider.SendGetRequest(path);
	}

	public override void Stop() {
		// Actions other than move, zoom and focus fall out of the switch without sending anything.
		switch(_currentZoomAction) {
		case Basic.Device.Ptz.Enums.PtzAction.Move:
			StopMove();
			break;
		case Basic.Device.Ptz.Enums.PtzAction.ZoomIn:
			StopZoom();
			break;
		case Basic.Device.Ptz.Enums.PtzAction.ZoomOut:
			StopZoom();
			break;
		case Basic.Device.Ptz.Enums.PtzAction.FocusFar:
		case Basic.Device.Ptz.Enums.PtzAction.FocusNear:
			StopFocus();
			break;
		}
	}

	void StopMove() {
		var path = $"{PtzPath}?mode=ptz&move=stop";
		_requestProvider.SendGetRequest(path);
	}

	void StopZoom() {
		var path = $"{PtzPath}?zoom=stop";
		_requestProvider.SendGetRequest(path);
	}

	public override void StepMove(int panPercent, int tiltPercent) {
		_currentZoomAction = Basic.Device.Ptz.Enums.PtzAction.Move;
		var path = GetMovePath(panPercent, tiltPercent);
		_requestProvider.SendGetRequest(path);
		// The one-second wait turns the started move into a fixed-length step before Stop sends
		// move=stop.
		ThreadHelper.Wait(1000);//- run-stop
		Stop();
	}

	protected override void MoveContinuous(int panPercent, int tiltPercent) {
		_currentZoomAction = Basic.Device.Ptz.Enums.PtzAction.Move;
		var path = GetMovePath(panPercent, tiltPercent);
		_requestProvider.SendGetRequest(path);
	}

	public override void StepZoomIn(int zoomPercent) {
		_currentZoomAction = Basic.Device.Ptz.Enums.PtzAction.ZoomIn;
		// On XML devices the lens takes one signed step and no stop request follows; on other
		// devices a zoom run is stopped after one second.
		if(_needZoomReal) {
			var message = string.Format(StartMotorizedLensSetupZoomStr, GetSpeed(zoomPercent));
			_requestProvider.SendPostRequest(StwPath, message);
		} else {
			var path = GetZoomPath(zoomPercent, Basic.Device.Ptz.Enums.ZoomAction.Tele);
			_requestProvider.SendGetRequest(path);
			ThreadHelper.Wait(1000);//- run-stop
			Stop();
		}
	}	

	/// <summary>
	/// Maps a percent to one of three step sizes: above 70 gives 100, 31 to 70 gives 10, and
	/// anything else, including zero and negatives, gives 1. For example 50 gives 10, which is sent
	/// as -10 when zooming out.
	/// </summary>
	static int GetSpeed(int percentSpeed) {
		if(percentSpeed > 70) return 100;
		if(percentSpeed > 30) return 10;
		return 1;
	}

	public override void StepZoomOut(int zoomPercent) {
		_currentZoomAction = Basic.Device.Ptz.Enums.PtzAction.ZoomOut;
		if(_needZoomReal) {
			var message = string.Format(StartMotorizedLensSetupZoomStr, -GetSpeed(zoomPercent));
			_requestProvider.SendPostRequest(StwPath, message);
		} else {
			var path = GetZoomPath(zoomPercent, Basic.Device.Ptz.Enums.ZoomAction.Wide);
			_requestProvider.SendGetRequest(path);
			ThreadHelper.Wait(1000);//- run-stop
			Stop();
		}
	}

	/// <summary>
	/// Unlike the continuous focus methods, these step calls leave _currentZoomAction unchanged, so
	/// a later Stop does not send focus=stop for them.
	/// </summary>
	public override void FocusFar(int focusPercent) {
		var message = string.Format(StartMotorizedLensSetupFocustr, GetSpeed(focusPercent));
		_requestProvider.SendPostRequest(StwPath, message);
	}

	public override void FocusNear(int focusPercent) {
		var message = string.Format(StartMotorizedLensSetupFocustr, -GetSpeed(focusPercent));
		_requestProvider.SendPostRequest(StwPath, message);
	}

	protected override void FocusFarContinuous(int digitalZoomPercent) {
		// Repeated calls in the same direction send nothing; StopFocus resets the field so the
		// next call starts the focus again.
		if(_currentZoomAction == Basic.Device.Ptz.Enums.PtzAction.FocusFar) return;
		_currentZoomAction = Basic.Device.Ptz.Enums.PtzAction.FocusFar;
		SetFocus("far");
	}

	protected override void FocusNearContinuous(int digitalZoomPercent) {
		if(_currentZoomAction == Basic.Device.Ptz.Enums.PtzAction.FocusNear) return;
		_currentZoomAction = Basic.Device.Ptz.Enums.PtzAction.FocusNear;
		SetFocus("near");
	}

	/// <summary>
	/// Unlike the focus methods, repeated calls resend the zoom request every time.
	/// </summary>
	protected override void ZoomInContinuous(int digitalZoomPercent) {
		_currentZoomAction = Basic.Device.Ptz.Enums.PtzAction.ZoomIn;
		var path = GetZoomPath(digitalZoomPercent, Basic.Device.Ptz.Enums.ZoomAction.Tele);
		_requestProvider.SendGetRequest(path);
	}

	protected override void ZoomOutContinuous(int digitalZoomPercent) {
		_currentZoomAction = Basic.Device.Ptz.Enums.PtzAction.ZoomOut;
		var path = GetZoomPath(digitalZoomPercent, Basic.Device.Ptz.Enums.ZoomAction.Wide);
		_requestProvider.SendGetRequest(path);
	}

	public override void ZoomTele() {
		var path = $"{PtzPath}?zoom=in";
		_requestProvider.SendGetRequest(path);
	}

	public override void ZoomWide() {
		var path = $"{PtzPath}?zoom=out";
		_requestProvider.SendGetRequest(path);
	}

	public override void MoveToHome() {
		var path = $"/{CgiPath}ptzhome.cgi?action=start";
		_requestProvider.SendGetRequest(path);
	}

	public override void SetAutoFocus() {
		if(_manualAutofocus) {
			var message = @"<StartMotorizedLensSetup><Mode>2</Mode><AF>1</AF><FocusArea><Enable>0</Enable></FocusArea></StartMotorizedLensSetup>";
			_requestProvider.SendPostRequest(StwPath, message);
		} else {
			// Taken when Reinitialization found ptzcontrol.cgi; the request goes to control.cgi
			// instead of stw.cgi.
			_requestProvider.SendGetRequest($"{CgiPath}control.cgi?msubmenu=autofocus&action=on");
		}
	}

	/// <summary>
	/// Keys are the eight straight and diagonal move actions; any other action from GetPtzAction
	/// makes the lookup in GetMovePath throw KeyNotFoundException.
	/// </summary>
	static readonly System.Collections.Generic.Dictionary<Basic.Device.Ptz.Enums.PtzAction, string> directionStrings
	= new System.Collections.Generic.Dictionary<Basic.Device.Ptz.Enums.PtzAction, string>() {
		{ Basic.Device.Ptz.Enums.PtzAction.MoveLeft, "left" },
		{ Basic.Device.Ptz.Enums.PtzAction.MoveRight, "right" },
		{ Basic.Device.Ptz.Enums.PtzAction.MoveUp, "up" },
		{ Basic.Device.Ptz.Enums.PtzAction.MoveDown, "down" },
		{ Basic.Device.Ptz.Enums.PtzAction.MoveLeftUp, "leftup" },
		{ Basic.Device.Ptz.Enums.PtzAction.MoveLeftDown, "leftdown" },
		{ Basic.Device.Ptz.Enums.PtzAction.MoveRightUp, "rightup" },
		{ Basic.Device.Ptz.Enums.PtzAction.MoveRightDown, "rightdown" }
	};
	string GetMovePath(int panPercent, int tiltPercent) {
		var action = PtzCommandHelper.GetPtzAction(panPercent, tiltPercent);
		CalculatePanTiltSpeeds(panPercent, tiltPercent, out var pan, out var tilt);
		// Both axes share one speed, the larger of the two; for example pan 50 and tilt 100 give
		// max(3, 6) = 6.
		var speed = Math.Max(pan, tilt);
		var direct = directionStrings[action];
		var result = $"{CgiPath}ptz.cgi?mode=ptz&move={direct}&speed={speed}";
		return result;
	}

	/// <summary>
	/// Integer division maps a nonzero percent of magnitude 1..100 to 2..6: 1 gives 198/99 = 2, 50
	/// gives 394/99 = 3, and 100 gives 594/99 = 6. A zero percent leaves that axis at 0. The sign
	/// is dropped, because the direction comes from the action name.
	/// </summary>
	protected virtual void CalculatePanTiltSpeeds(int panPercent, int tiltPercent, out int pan, out int tilt) {
		pan = 0;
		tilt = 0;
		if(panPercent != 0) {
			pan = (194 + 4 * Math.Abs(panPercent)) / 99;
		}
		if(tiltPercent != 0) {
			tilt = (194 + 4 * Math.Abs(tiltPercent)) / 99;
		}
	}

	string GetZoomPath(int zoomPercent, Basic.Device.Ptz.Enums.ZoomAction action) {
		// Integer division maps a magnitude of 1..100 to 1..6: 1 gives 99/99 = 1, 50 gives 344/99
		// = 3, 100 gives 594/99 = 6, and 0 gives 0.
		var speed = (94 + 5 * Math.Abs(zoomPercent)) / 99;
		var mode = action == Basic.Device.Ptz.Enums.ZoomAction.Tele ? "in" : "out";
		var result = $"{CgiPath}ptz.cgi?zoom={mode}&speed={speed}";
		return result;
	}

	void StopFocus() {
		SetFocus("stop");
		// Reset after the request so the continuous focus guards accept a new start in either
		// direction.
		_currentZoomAction = Basic.Device.Ptz.Enums.PtzAction.StopFocus;
	}

	void SetFocus(string action) {
		var path = $"{PtzPath}?focus={action}";
		_requestProvider.SendGetRequest(path);
	}
}
