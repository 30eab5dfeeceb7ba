/*
 * Drives PTZ on a camera by sending query commands to /ptz.cgi. It advertises zoom, focus and
 * eight-way continuous movement. CurrentAction records the running action, so a repeated focus
 * start in the same direction sends nothing. Stop sends focus=stop while a focus is running and
 * otherwise defers to the base class.
 */
using System;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;

internal class SamsungPtzControl : PtzCameraControl
{
	public SamsungPtzControl(ConnectionParameters conParams)
		: base(conParams)
	{

	}

	public override void DetectCapabilities()
	{
		CgiPath = String.Empty;
		PtzCapabilities.ZoomSupports = true;
		PtzCapabilities.ContiniousZoomSupports = true;
		PtzCapabilities.ManualFocusSupports = true;
		PtzCapabilities.ContiniousFocusSupports = true;
		PtzCapabilities.SupportedContiniousMoveDirections = 
			PanTiltDirection.North |
			PanTiltDirection.NorthEast |
			PanTiltDirection.East |
			PanTiltDirection.SouthEast |
			PanTiltDirection.South |
			PanTiltDirection.SouthWest |
			PanTiltDirection.West |
			PanTiltDirection.NorthWest;
	}

	public override void Stop()
	{
		// На некоторых камерах фокус во время FocusIn может "уплыть" до бесконечности
		// Предотвратим такое поведение Stop перед фокусом в бесконечность
		if (CurrentAction == PtzAction.FocusIn || CurrentAction == PtzAction.FocusOut)
		{
			StopFocus();
			// Resetting the action lets the next focus start get past its duplicate guard.
			CurrentAction = PtzAction.StopPTZ;
		}			
		else
			base.Stop();	
	}

	protected override void ContinuousZoomIn(Int32 arg)
	{
		// The speed argument is not used here, and the same holds for ContinuousZoomOut.
		CurrentAction = PtzAction.ZoomIn;
		ZoomTele();
	}

	protected override void ContinuousZoomOut(Int32 arg)
	{
		CurrentAction = PtzAction.ZoomOut;
		ZoomWide();
	}

	protected override void StartFocusFar(Int32 arg)
	{
		// Far focus is recorded as FocusIn and near focus as FocusOut; Stop checks exactly these
		// two values.
		if (CurrentAction == PtzAction.FocusIn)
			return;
		
		CurrentAction = PtzAction.FocusIn;
		SendCommand("focus=far");
	}

	protected override void StartFocusNear(Int32 arg)
	{
		if (CurrentAction == PtzAction.FocusOut)
			return;

		CurrentAction = PtzAction.FocusOut;
		SendCommand("focus=near");
	}

	protected override void CalculateStepSpeeds(Int32 speedPan, Int32 speedTilt, out Int32 percentPan, out Int32 percentTilt)
	{
		// Необходимо привести к положительным числам, чтобы высчитать скорость для камеры с учетом скалирования
		percentPan = System.Math.Abs(speedPan);
		// Only the magnitude is kept, so -40 pan and 25 tilt become 40 and 25. Math.Abs throws
		// OverflowException for Int32.MinValue.
		percentTilt = System.Math.Abs(speedTilt);
	}

	private void StopFocus()
	{
		SendCommand("focus=stop");
	}

	private void SendCommand(String command)
	{
		// For example, StopFocus issues GET /ptz.cgi?focus=stop through the base class's
		// Requester.
		CameraCommandSender.ExecuteGetRequest(Requester, ConParams, String.Format("/ptz.cgi?{0}", command));
	}
}
