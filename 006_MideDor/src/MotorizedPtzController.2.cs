/*
 * Drives pan, tilt, zoom and focus through HTTP CGI requests. ProbeCapabilities chooses the mode.
 * When the ptzcontrol probe answers without "Not Implemented", zoom and focus go as XML lens-setup
 * POSTs to stw.cgi and no move directions are advertised. Otherwise ptz.cgi GET requests with
 * speed parameters are used. currPtzAction records the last started move or zoom so that Stop can
 * send the matching stop request. ProbeCapabilities should run before zooming, since isZoomMotor
 * starts false.
 */
using System;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;

public class MotorizedPtzController : PtzControllerBase
{
	private const string zoomRealTemplate = "<StartMotorizedLensSetup><Mode>0</Mode><PTZ><ZoomReal>{0}</ZoomReal></PTZ><AF>0</AF></StartMotorizedLensSetup>";

	private const string focusRealTemplace = "<StartMotorizedLensSetup><Mode>1</Mode><PTZ><FocusReal>{0}</FocusReal></PTZ><AF>0</AF></StartMotorizedLensSetup>";

	/// <summary>
	/// Stop reads this and does nothing for any other value. Nothing in this class resets it after
	/// a stop.
	/// </summary>
	private PtzAction currPtzAction;

	/// <summary>
	/// Set by ProbeCapabilities. It makes StepZoomIn and StepZoomOut post lens commands instead of
	/// ptz.cgi zoom requests.
	/// </summary>
	private bool isZoomMotor;

	public MotorizedPtzController(ConnectionParameters conParams)
		: base(conParams)
	{
		SetCommandTimeout(20);
	}

	public override void ProbeCapabilities()
	{
		// A null reply, or one that contains "Not Implemented", leads to the ptz.cgi branch.
		string txt = HttpRequester.ExecuteGetRequest(HttpRequestExecutor, ConParams, "/stw-cgi/ptzcontrol.cgi");
		if (txt != null && !txt.Contains("Not Implemented"))
		{
			_passportInfo.ZoomSupports = _passportInfo.MaxMinZoomSupports = true;
			isZoomMotor = true;
			// Zero flags advertise no step or continuous pan/tilt directions in lens mode.
			_passportInfo.SupportedStepMoveDirections = 0;
			_passportInfo.SupportedContiniousMoveDirections = 0;
			_passportInfo.AutoFocusSupports = (_passportInfo.ManualFocusSupports = true);
		}
		else
		{
			_passportInfo.ZoomSupports = (_passportInfo.MaxMinZoomSupports = (_passportInfo.HomePositionSupports = true));
			_passportInfo.ContiniousZoomSupports = true;
			// 255 sets the low eight bits of the step-move direction flags. Continuous directions
			// keep whatever the base set.
			_passportInfo.SupportedStepMoveDirections = (PanTiltDirection)255;
		}
	}

	public override string[] GetPresetsNames()
	{
		// Returns the inherited array itself, so callers share it.
		return presetNames;
	}

	public override void SetPresetPosition(int ptzPresetNum)
	{
		// The preset number is used as an index into presetNames, and the name at that index is
		// sent. A number out of range throws before any request is made.
		CommandSender.ExecuteGetRequest(GetAddress(), string.Format("{0}{1}{2}", GetSchemeAndAuth(), "cgi-bin/ptz.cgi?movepresetno=", presetNames[ptzPresetNum]), false, true, null, "\r\n", false, 15000);
	}

	public override void Stop()
	{
		// Both zoom directions share one zoom stop request.
		switch (currPtzAction)
		{
		case PtzAction.Move:
			StopTilt();
			break;
		case PtzAction.ZoomIn:
			StopZoom();
			break;
		case PtzAction.ZoomOut:
			StopZoom();
			break;
		}
	}

	private void StopTilt()
	{
		CommandSender.ExecuteGetRequest(GetAddress(), string.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move=stop", GetSchemeAndAuth()), false, true, null, "\r\n", false, 15000);
	}

	private void StopZoom()
	{
		CommandSender.ExecuteGetRequest(GetAddress(), string.Format("{0}cgi-bin/ptz.cgi?zoom=stop", GetSchemeAndAuth()), false, true, null, "\r\n", false, 15000);
	}

	public override void StepMove(int dX, int dY)
	{
		currPtzAction = PtzAction.Move;
		string requestString = GetStepSpeedMoveRequest(dX, dY);
		CommandSender.ExecuteGetRequest(GetAddress(), requestString, false, true, null, "\r\n", false, 15000);
		// The move runs for one second of TimeService time, blocking the caller, before Stop halts
		// it.
		TimeService.Sleep(1000);
		Stop();
	}

	protected override void SendMoveCommand(int movX, int movY)
	{
		// Unlike StepMove, this leaves the motion running until Stop is called.
		currPtzAction = PtzAction.Move;
		string requestString = GetStepSpeedMoveRequest(movX, movY);
		CommandSender.ExecuteGetRequest(GetAddress(), requestString, false, true, null, "\r\n", false, 15000);
	}

	public override void StepZoomIn(int zoom)
	{
		currPtzAction = PtzAction.ZoomIn;
		// Lens mode posts a single ZoomReal step with the coarse value from ToNormalSpeed. It does
		// not sleep or call Stop.
		if (isZoomMotor)
		{
			string text = string.Format("<StartMotorizedLensSetup><Mode>0</Mode><PTZ><ZoomReal>{0}</ZoomReal></PTZ><AF>0</AF></StartMotorizedLensSetup>", ToNormalSpeed(zoom));
			RequestBody request = new RequestBody(text);
			HttpRequester.ExecutePostRequest(HttpRequestExecutor, ConParams, "/cgi-bin/stw.cgi", request);
			return;
		}
		string requestString = CreateZoomMotorSpeedRequest(zoom, ZoomAction.Tele);
		CommandSender.ExecuteGetRequest(GetAddress(), requestString, false, true, null, "\r\n", false, 15000);
		TimeService.Sleep(1000);
		Stop();
	}

	/// <summary>
	/// Buckets a speed into three step sizes. Above 70 gives 100, 31 to 70 gives 10, and 30 or
	/// less, including zero and negatives, gives 1. For example, 50 becomes 10.
	/// </summary>
	private static int ToNormalSpeed(int speed)
	{
		if (speed > 70)
		{
			return 100;
		}
		if (speed > 30)
		{
			return 10;
		}
		return 1;
	}

	public override void StepZoomOut(int zoom)
	{
		currPtzAction = PtzAction.ZoomOut;
		if (isZoomMotor)
		{
			// Zoom-out negates the step, so a speed of 80 is sent as -100.
			string text = string.Format("<StartMotorizedLensSetup><Mode>0</Mode><PTZ><ZoomReal>{0}</ZoomReal></PTZ><AF>0</AF></StartMotorizedLensSetup>", -ToNormalSpeed(zoom));
			RequestBody request = new RequestBody(text);
			HttpRequester.ExecutePostRequest(HttpRequestExecutor, ConParams, "/cgi-bin/stw.cgi", request);
			return;
		}
		string requestString = CreateZoomMotorSpeedRequest(zoom, ZoomAction.Wide);
		CommandSender.ExecuteGetRequest(GetAddress(), requestString, false, true, null, "\r\n", false, 15000);
		TimeService.Sleep(1000);
		Stop();
	}

	public override void FocusFar(int focus)
	{
		// Focus uses Mode 1 with FocusReal. Far sends the positive step and near sends the negated
		// one, with the same bucketing.
		string text = string.Format("<StartMotorizedLensSetup><Mode>1</Mode><PTZ><FocusReal>{0}</FocusReal></PTZ><AF>0</AF></StartMotorizedLensSetup>", ToNormalSpeed(focus));
		RequestBody request = new RequestBody(text);
		HttpRequester.ExecutePostRequest(HttpRequestExecutor, ConParams, "/cgi-bin/stw.cgi", request);
	}

	public override void FocusNear(int focus)
	{
		string text = string.Format("<StartMotorizedLensSetup><Mode>1</Mode><PTZ><FocusReal>{0}</FocusReal></PTZ><AF>0</AF></StartMotorizedLensSetup>", -ToNormalSpeed(focus));
		RequestBody request = new RequestBody(text);
		HttpRequester.ExecutePostRequest(HttpRequestExecutor, ConParams, "/cgi-bin/stw.cgi", request);
	}

	protected override void SendContinuousZoomIn(int zoom)
	{
		// These calls record the action for Stop and always use ptz.cgi, whatever isZoomMotor is.
		// They do not sleep or stop on their own.
		currPtzAction = PtzAction.ZoomIn;
		string requestString = CreateZoomMotorSpeedRequest(zoom, ZoomAction.Tele);
		CommandSender.ExecuteGetRequest(GetAddress(), requestString, false, true, null, "\r\n", false, 15000);
	}

	protected override void SendContinuousZoomOut(int zoom)
	{
		currPtzAction = PtzAction.ZoomOut;
		string requestString = CreateZoomMotorSpeedRequest(zoom, ZoomAction.Wide);
		CommandSender.ExecuteGetRequest(GetAddress(), requestString, false, true, null, "\r\n", false, 15000);
	}

	public override void ZoomTele()
	{
		// The zoom is sent without a speed or tracking, so Stop halts it only if an earlier call
		// left a zoom action in currPtzAction.
		CommandSender.ExecuteGetRequest(GetAddress(), GetSchemeAndAuth() + "cgi-bin/ptz.cgi?zoom=in", false, true, null, "\r\n", false, 15000);
	}

	public override void ZoomWide()
	{
		CommandSender.ExecuteGetRequest(GetAddress(), GetSchemeAndAuth() + "cgi-bin/ptz.cgi?zoom=out", false, true, null, "\r\n", false, 15000);
	}

	public override void MoveToHome()
	{
		CommandSender.ExecuteGetRequest(GetAddress(), GetSchemeAndAuth() + "cgi-bin/ptzhome.cgi?action=start", false, true, null, "\r\n", false, 15000);
	}

	public override void SetAutoFocus()
	{
		// Posts Mode 2 with AF set to 1 and the focus area disabled.
		string data = "<StartMotorizedLensSetup><Mode>2</Mode><AF>1</AF><FocusArea><Enable>0</Enable></FocusArea></StartMotorizedLensSetup>";
		RequestBody request = new RequestBody(data);
		HttpRequester.ExecutePostRequest(HttpRequestExecutor, ConParams, "/cgi-bin/stw.cgi", request);
	}

	/// <summary>
	/// Each nonzero axis magnitude maps to a speed by the integer formula (194 + 4*|v|)/99. For
	/// example, 1 gives 2, 50 gives 3 and 100 gives 6. Diagonal moves send the larger of the two
	/// speeds. When both axes are zero, no branch matches and null is returned.
	/// </summary>
	private string GetStepSpeedMoveRequest(int movX, int movY)
	{
		int num = 0;
		int arg = 0;
		if (movX != 0)
		{
			num = (194 + 4 * Math.Abs(movX)) / 99;
		}
		if (movY != 0)
		{
			arg = (194 + 4 * Math.Abs(movY)) / 99;
		}
		string result = null;
		// The sign of movX picks right or left, and the sign of movY picks up or down.
		if (movX > 0 && movY > 0)
		{
			result = string.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move={1}&speed={2}", GetSchemeAndAuth(), "rightup", Math.Max(num, arg));
		}
		else if (movX > 0 && movY < 0)
		{
			result = string.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move={1}&speed={2}", GetSchemeAndAuth(), "rightdown", Math.Max(num, arg));
		}
		else if (movX < 0 && movY > 0)
		{
			result = string.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move={1}&speed={2}", GetSchemeAndAuth(), "leftup", Math.Max(num, arg));
		}
		else if (movX < 0 && movY < 0)
		{
			result = string.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move={1}&speed={2}", GetSchemeAndAuth(), "leftdown", Math.Max(num, arg));
		}
		else if (movX > 0 && movY == 0)
		{
			result = string.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move={1}&speed={2}", GetSchemeAndAuth(), "right", num);
		}
		else if (movX < 0 && movY == 0)
		{
			result = string.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move={1}&speed={2}", GetSchemeAndAuth(), "left", num);
		}
		else if (movX == 0 && movY > 0)
		{
			result = string.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move={1}&speed={2}", GetSchemeAndAuth(), "up", arg);
		}
		else if (movX == 0 && movY < 0)
		{
			result = string.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move={1}&speed={2}", GetSchemeAndAuth(), "down", arg);
		}
		return result;
	}

	private string CreateZoomMotorSpeedRequest(int speed, ZoomAction action)
	{
		// Integer formula (94 + 5*|speed|)/99: 1 gives 1, 50 gives 3 and 100 gives 6. The sign of
		// speed is ignored, and the direction comes only from action, where Tele means in and
		// anything else means out.
		int arg = (94 + 5 * Math.Abs(speed)) / 99;
		string direction = action == ZoomAction.Tele ? "in" : "out";
		string result = string.Format("{0}cgi-bin/ptz.cgi?zoom={1}&speed={2}", GetSchemeAndAuth(), direction, arg);
		return result;
	}
}
