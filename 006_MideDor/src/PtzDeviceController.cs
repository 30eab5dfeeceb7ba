/*
 * Controls a camera's zoom, focus and pan/tilt through HTTP GET requests on top of the CGI base
 * controller. The current zoom action field records whether focus is moving. This lets Stop send a
 * focus stop itself and leave every other stop to the base class.
 */
using Gardalor;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;
using System;

class PtzDeviceController : CgiPtzController2
{
	public PtzDeviceController(ConnectionParameters conParams) : base(conParams) { }

	public override void Reinitialization()
	{
		CgiPath = string.Empty;
		Capabilities.ZoomSupports = true;
		Capabilities.ContiniousZoomSupports = true;
		Capabilities.ManualFocusSupports = true;
		Capabilities.ContiniousFocusSupports = true;
		Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.All;
	}

	public override void Stop()
	{
		if (_currentZoomAction == PtzAction.FocusFar || _currentZoomAction == PtzAction.FocusNear)
		{
			StopFocus();
			_currentZoomAction = PtzAction.No;
		}
		else base.Stop();
	}

	protected override void ZoomInContinuous(int c)
	{
		_currentZoomAction = PtzAction.ZoomIn;
		ZoomTele();
	}

	protected override void ZoomOutContinuous(int c)
	{
		_currentZoomAction = PtzAction.ZoomOut;
		ZoomWide();
	}

	protected override void FocusFarContinuous(int c)
	{
		// Repeated far requests while focus is already moving far send nothing, and the near
		// method has the same guard; the zoom methods have no such guard.
		if (_currentZoomAction == PtzAction.FocusFar) return;
		_currentZoomAction = PtzAction.FocusFar;
		SendPtzCommand("focus=far");
	}

	protected override void FocusNearContinuous(int c)
	{
		if (_currentZoomAction == PtzAction.FocusNear) return;
		_currentZoomAction = PtzAction.FocusNear;
		SendPtzCommand("focus=near");
	}

	/// <summary>
	/// Only magnitudes are passed on, so inputs (-40, 25) give speeds 40 and 25 and the sign plays
	/// no part here.
	/// </summary>
	protected override void CalculatePanTiltSpeeds(int b, int c, out int e, out int f) { e = Math.Abs(b); f = Math.Abs(c); }
	private void StopFocus() => SendPtzCommand("focus=stop");
	private void SendPtzCommand(string b) => HttpRequestHelper.ExecuteGetRequest(CgiExecutor, ConParams, string.Format("/ptz.cgi?{0}", b));
}
