using Gardalor;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;
using System;

/// <summary>
/// PTZ control through "/ptz.cgi"; focus is handled here and everything else goes to the base
/// controller.
/// </summary>
class PtzDeviceController : CgiPtzController2
{
	public PtzDeviceController(ConnectionParameters conParams) : base(conParams) { }

	public override void DetectCapabilities()
	{
		CgiPath = string.Empty;
		PtzCapabilities2.ZoomSupports = true;
		PtzCapabilities2.ContiniousZoomSupports = true;
		PtzCapabilities2.ManualFocusSupports = true;
		PtzCapabilities2.ContiniousFocusSupports = true;
		PtzCapabilities2.SupportedContiniousMoveDirections = PanTiltDirection.AllWithDiagonals;
	}

	public override void Stop()
	{
		// Focus stops need their own "focus=stop" command, so they do not use the base Stop.
		if (CurrentAction == PtzAction.FocusFar || CurrentAction == PtzAction.FocusNear)
		{
			StopFocus();
			CurrentAction = PtzAction.Home;
		}
		else base.Stop();
	}

	protected override void BeginZoomIn(int c)
	{
		CurrentAction = PtzAction.ZoomIn;
		ZoomTele();
	}

	protected override void BeginZoomOut(int c)
	{
		CurrentAction = PtzAction.ZoomOut;
		ZoomWide();
	}

	protected override void BeginFocusFar(int c)
	{
		// A repeated focus request while already focusing in that direction sends nothing.
		if (CurrentAction == PtzAction.FocusFar) return;
		CurrentAction = PtzAction.FocusFar;
		SendPtzCommand("focus=far");
	}

	protected override void BeginFocusNear(int c)
	{
		if (CurrentAction == PtzAction.FocusNear) return;
		CurrentAction = PtzAction.FocusNear;
		SendPtzCommand("focus=near");
	}

	/// <summary>
	/// Speeds become magnitudes only, e.g. (-40, 25) gives 40 and 25; direction is handled
	/// elsewhere.
	/// </summary>
	protected override void CalculatePanTiltSpeeds(int b, int c, out int e, out int f) { e = Math.Abs(b); f = Math.Abs(c); }
	private void StopFocus() => SendPtzCommand("focus=stop");
	private void SendPtzCommand(string b) => HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, ConParams, string.Format("/ptz.cgi?{0}", b));
}
