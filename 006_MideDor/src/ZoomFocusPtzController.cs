/*
 * Drives a camera's zoom and focus, plus preset and home moves, through HTTP CGI requests. It
 * tracks the current zoom and focus steps locally, and the step methods clamp them to 1…600.
 * CheckAndSetCapabilities declares the features, reads the camera's current zoom and focus, then
 * turns autofocus off. Continuous zoom and focus compute a new target URL. If no queue thread
 * exists, they start one. Otherwise they swap the queued URL under the queue's SyncRoot. Stop and
 * CleanUp abort that thread and clear it, so the next continuous call starts a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Gardalor.IpDevices.PTZ;

[Obsolete("08.09.2015 2.0 дублируется LtvISDNO20_M2_PtzController по API, заменю где можно, но класс удалять не буду пока")]
public class ZoomFocusPtzController : PtzControllerBase
{
	private Thread _inclinationLeftRightThread;
	/// <summary>
	/// The command queue shared with the running thread. Its PostName is replaced under SyncRoot
	/// while the thread runs.
	/// </summary>
	private CommandQueue _isdno20;
	/// <summary>
	/// Start at 1 until ReadZoomAndFocus overwrites them with the camera's values.
	/// </summary>
	private int _curZoomStep = 1;
	private int _curFocusStep = 1;

	public ZoomFocusPtzController(string address, string login, string pass)
		: base(address, login, pass)
	{
	}

	public override void CheckAndSetCapabilities()
	{
		PtzCapabilities.ZoomSupports = true;
		PtzCapabilities.ContiniousZoomSupports = true;
		PtzCapabilities.ManualFocusSupports = true;
		PtzCapabilities.ContiniousFocusSupports = true;
		PtzCapabilities.AutoFocusSupports = true;
		PtzCapabilities.SupportedContiniousMoveDirections =
			PanTiltDirection.Down | PanTiltDirection.DownLeft | PanTiltDirection.DownRight |
			PanTiltDirection.Left | PanTiltDirection.Right | PanTiltDirection.Up | PanTiltDirection.UpLeft |
			PanTiltDirection.UpRight;
		PtzCapabilities.AbsoluteZoomSupports = true;
		PtzCapabilities.MaxMinZoomSupports = true;
		PtzCapabilities.HomePositionSupports = true;
		// Reads the values before autofocus is switched off.
		ReadZoomAndFocus();
		CameraSetAfMode();
	}

	#region private methods
	/// <summary>
	/// Отключаем автофокус
	/// </summary>
	private void CameraSetAfMode()
	{
		CgiRequestExecutor.ExecuteGetRequest(new HttpResponseReader(), ConParams, "cgi-bin/action.fcgi?api=set_setup.ptz.setup&auto_focus=off");
	}

	/// <summary>
	/// Получаем текущее значение зума и фокуса
	/// </summary>
	private void ReadZoomAndFocus()
	{
		Dictionary<string, string> responseVariables = HttpHelper3.GetVariables(
			GetVideoUri(),
			string.Format("{0}cgi-bin/action.fcgi?api=get_setup.video.af", GetBaseHttpUri()));
		// A missing key makes the dictionary indexer throw. Text that does not parse sets the step
		// to 0.
		int.TryParse(responseVariables["zoom"], out _curZoomStep);
		int.TryParse(responseVariables["focus"], out _curFocusStep);
	}
	#endregion

	public override void CleanUp()
	{
		if (_inclinationLeftRightThread != null)
		{
			// Same as Stop: abort and clear, so a later continuous command creates a new queue and
			// thread.
			ThreadHelper.Abort(_inclinationLeftRightThread);
			_inclinationLeftRightThread = null;
		}
	}

	public override string[] GetPresetsNames()
	{
		// Null means no preset names are offered.
		return null;
	}

	public override void SetPresetPosition(int index)
	{
		// The index is mapped through PRESETS_INDEX_ARRAY, so the camera receives that array's
		// value. An index outside the array throws.
		var request = string.Format("cgi-bin/action.fcgi?api=set_setup.ptz.gotopre&goto_preset_mode=number&goto_preset_num={0}", PRESETS_INDEX_ARRAY[index]);
		CgiRequestExecutor.ExecuteGetRequest(new HttpResponseReader(), ConParams, request);
	}

	public override void MoveToHome()
	{
		var request = "cgi-bin/action.fcgi?api=set_setup.ptz.keypush&move=home";
		CgiRequestExecutor.ExecuteGetRequest(new HttpResponseReader(), ConParams, request);
	}

	public override void Stop()
	{
		if (_inclinationLeftRightThread != null)
		{
			ThreadHelper.Abort(_inclinationLeftRightThread);
			_inclinationLeftRightThread = null;
		}
	}

	public override void StepZoomIn(int step)
	{
		// For example, step 595 plus 10 is clamped to 600.
		_curZoomStep = Math.Min(600, _curZoomStep + step);
		string[] postNames = SendZoomStep(_curZoomStep);
		HttpHelper3.SendRequest(GetVideoUri(), postNames[0]);
	}

	public override void StepZoomOut(int step)
	{
		_curZoomStep = Math.Max(1, _curZoomStep - step);
		string[] postNames = SendZoomStep(_curZoomStep);
		HttpHelper3.SendRequest(GetVideoUri(), postNames[0]);
	}

	protected override void ContinuousZoomIn(int speed)
	{
		// Speed 100 gives 600 and speed 1 keeps the current step. At step 300 with speed 50,
		// (59400 − 50·300)/99 = 448.
		int calculated = Calculate(speed, 600, _curZoomStep);
		_curZoomStep = calculated;
		string[] postNames = SendZoomStep(_curZoomStep);
		// An existing thread decides the path: its queued URL is replaced in place rather than a
		// second thread being started.
		if (_inclinationLeftRightThread != null)
		{
			lock (_isdno20.SyncRoot)
			{
				_isdno20.PostName = postNames;
			}
		}
		else
		{
			_isdno20 = new CommandQueue(GetVideoUri(), postNames);
			_inclinationLeftRightThread = HttpHelper3.StartQueueThread(_isdno20);
		}
	}

	protected override void ContinuousZoomOut(int speed)
	{
		// Here max is the current step and the lower end is 1, and the result is subtracted. At
		// step 300, speed 1 lowers it by 1 and speed 100 would lower it by 300; the step is kept at 1 or above.
		int calculated = Calculate(speed, _curZoomStep, 1);
		_curZoomStep = Math.Max(1, _curZoomStep - calculated);
		string[] postNames = SendZoomStep(_curZoomStep);
		if (_inclinationLeftRightThread != null)
		{
			lock (_isdno20.SyncRoot)
			{
				_isdno20.PostName = postNames;
			}
		}
		else
		{
			_isdno20 = new CommandQueue(GetVideoUri(), postNames);
			_inclinationLeftRightThread = HttpHelper3.StartQueueThread(_isdno20);
		}
	}

	/// <summary>
	/// The double is formatted with the current culture. _curZoomStep is left unchanged here, as in
	/// ZoomTele and ZoomWide.
	/// </summary>
	public override void SetZoomFactor(double absZoomFactor)
	{
		HttpHelper3.SendRequest(
			GetVideoUri(),
			string.Format(
				"{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value={1}",
				GetBaseHttpUri(),
				absZoomFactor));
	}

	/// <summary>
	/// 600 and 1 are the same bounds the step methods clamp to.
	/// </summary>
	public override void ZoomTele()
	{
		HttpHelper3.SendRequest(
			GetVideoUri(),
			string.Format(
				"{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value=600",
				GetBaseHttpUri()));
	}

	public override void ZoomWide()
	{
		HttpHelper3.SendRequest(
			GetVideoUri(),
			string.Format(
				"{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value=1",
				GetBaseHttpUri()));
	}

	public override void SetAutoFocus()
	{
		HttpHelper3.SendRequest(
			GetVideoUri(),
			string.Format(
				"{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=oneshot",
				GetBaseHttpUri()));
	}

	/// <summary>
	/// Mirrors ContinuousZoomOut for focus: the computed amount is subtracted, and the result is
	/// kept at 1 or above.
	/// </summary>
	protected override void ContinuousFocusNear(int speed)
	{
		int calculated = Calculate(speed, _curFocusStep, 1);
		_curFocusStep = Math.Max(1, _curFocusStep - calculated);
		string[] postNames = SendFocusStep(_curFocusStep);
		if (_inclinationLeftRightThread != null)
		{
			lock (_isdno20.SyncRoot)
			{
				_isdno20.PostName = postNames;
			}
		}
		else
		{
			_isdno20 = new CommandQueue(GetVideoUri(), postNames);
			_inclinationLeftRightThread = HttpHelper3.StartQueueThread(_isdno20);
		}
	}

	protected override void ContinuousFocusFar(int speed)
	{
		// Mirrors ContinuousZoomIn: the result is the new focus step itself. At step 100 with
		// speed 100, it is 600.
		int calculated = Calculate(speed, 600, _curFocusStep);
		_curFocusStep = calculated;
		string[] postNames = SendFocusStep(_curFocusStep);
		if (_inclinationLeftRightThread != null)
		{
			lock (_isdno20.SyncRoot)
			{
				_isdno20.PostName = postNames;
			}
		}
		else
		{
			_isdno20 = new CommandQueue(GetVideoUri(), postNames);
			_inclinationLeftRightThread = HttpHelper3.StartQueueThread(_isdno20);
		}
	}

	/// <summary>
	/// Moves linearly from current (speed 1) to max (speed 100), and the integer division
	/// truncates. At max 600, current 1 and speed 2, 59400 − 98·599 = 698, and 698/99 = 7.
	/// </summary>
	private int Calculate(int speed, int max, int current)
	{
		return (((99 * max) - (100 - speed) * (max - current)) / 99);
	}

	/// <summary>
	/// Only builds the one-URL array that CommandQueue and SendRequest take. Sending is up to the
	/// caller.
	/// </summary>
	private string[] SendZoomStep(int curZoomPos)
	{
		return new[]
		{
			string.Format(
				"{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value={1}", 
				GetBaseHttpUri(), 
				curZoomPos)
		};
	}

	private string[] SendFocusStep(int curFocus)
	{
		return new[]
		{
			string.Format(
				"{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=focus&af_value={1}", 
				GetBaseHttpUri(), 
				curFocus)
		};
	}
}
