/*
 * Drives a camera's pan, tilt, zoom, focus and presets by sending HTTP GET commands through
 * HttpDeviceHelper to ptz.cgi scripts under BaseUrl, each with the same options. Continuous moves
 * send a signed speed and the Reset methods send zero to stop. Focus moves first switch autofocus
 * off unless manual focus is marked active, and SetAutoFocus switches it back on and sends two
 * further autofocus requests.
 */
using Gardalor.RealTimeFrameProviding;
using Basic;
using System.Drawing;
using System.Net.Sockets;
using System.Xml.XPath;

namespace CameraStreaming
{
	public class PtzControlDriver : PtzControllerBase
	{
		/// <summary>
		/// Tracks whether manual focus is already on, so FocusNearContinuous and FocusFarContinuous can skip the
		/// autofocus-off request. No code shown here ever sets it to true.
		/// </summary>
		private bool manualFocusActive = default(bool);

		public PtzControlDriver(ConnectionParameters config)
			: base(config)
		{
			// Names 20 presets ("1".."20"), which GetPresetsNames returns.
			InitPresetNames(20);
		}

		/// <summary>
		/// Clears the manual-focus flag and declares every feature this driver handles.
		/// </summary>
		public override void Reinitialization()
		{
			manualFocusActive = false;
			Capabilities.MoveToSupports = true;
			// Zoom, manual focus and autofocus are all set true by one chained assignment.
			Capabilities.ZoomSupports = (Capabilities.ManualFocusSupports = (Capabilities.AutoFocusSupports = true));
			Capabilities.ContiniousZoomSupports = true;
			Capabilities.ContiniousFocusSupports = true;
			Capabilities.HomePositionSupports = true;
		}

		public override string[] GetPresetsNames()
		{
			return PresetNames;
		}

		public override void SetPresetPosition(int presetIndex)
		{
			// Device presets are numbered from 1, so index 0 requests preset 1.
			HttpDeviceHelper.GetTextWithOptions(Credentials, $"{BaseUrl}cgi-bin/com/ptz.cgi?gotoserverpresetno={presetIndex + 1}", false, true, null, "\r\n", false, 15000);
		}

		public override void MoveToHome()
		{
			// Home is preset index 0, that is device preset 1, not a separate home command.
			SetPresetPosition(0);
		}

		public override void MoveTo(Point point, Size frameSize)
		{
			// Scales the click point from frame pixels to a 472x378 grid; for example X 320 in a
			// 640-wide frame gives 472*320/640 = 236. Multiplying before the integer division
			// keeps precision until the final truncation, and a zero frame width or height throws
			// DivideByZeroException.
			int gridX = 472 * point.X / frameSize.Width;
			int gridY = 378 * point.Y / frameSize.Height;
			// The image size sent matches the grid, so the device reads the point against the same
			// 472x378 frame.
			HttpDeviceHelper.GetTextWithOptions(Credentials, $"{BaseUrl}/cgi-bin/com/ptz.cgi?center={gridX},{gridY}&imageheight=378&imagewidth=472", false, true, null, "\r\n", false, 15000);
		}

		protected override void ResetPanTilt()
		{
			HttpDeviceHelper.GetTextWithOptions(Credentials, $"{BaseUrl}cgi-bin/com/ptz.cgi?continuouspantiltmove=0,0", false, true, null, "\r\n", false, 15000);
		}

		protected override void ResetZoom()
		{
			HttpDeviceHelper.GetTextWithOptions(Credentials, $"{BaseUrl}cgi-bin/com/ptz.cgi?continuouszoommove=0", false, true, null, "\r\n", false, 15000);
		}

		protected override void ResetFocus()
		{
			HttpDeviceHelper.GetTextWithOptions(Credentials, $"{BaseUrl}cgi-bin/com/ptz.cgi?continuousfocusmove=0", false, true, null, "\r\n", false, 15000);
		}

		protected override void MoveContinuous(int panSpeed, int tiltSpeed)
		{
			HttpDeviceHelper.GetTextWithOptions(Credentials, $"{BaseUrl}cgi-bin/com/ptz.cgi?continuouspantiltmove={panSpeed},{tiltSpeed}", false, true, null, "\r\n", false, 15000);
		}

		protected override void ZoomInContinuous(int speed)
		{
			HttpDeviceHelper.GetTextWithOptions(Credentials, $"{BaseUrl}cgi-bin/com/ptz.cgi?continuouszoommove={speed}", false, true, null, "\r\n", false, 15000);
		}

		protected override void ZoomOutContinuous(int speed)
		{
			// Direction comes from the sign: zoom out here, and focus near below, send the speed
			// with a leading minus.
			HttpDeviceHelper.GetTextWithOptions(Credentials, $"{BaseUrl}cgi-bin/com/ptz.cgi?continuouszoommove=-{speed}", false, true, null, "\r\n", false, 15000);
		}

		public override void SetAutoFocus()
		{
			manualFocusActive = false;
			SetAutoFocus("on");
			// Two more requests, to ptz_3x.cgi and ptz_mot.cgi, follow the switch-on; as with
			// every call here, the returned text is ignored.
			HttpDeviceHelper.GetTextWithOptions(Credentials, $"{BaseUrl}cgi-bin/ptz_3x.cgi?autofocus=zoomaf", false, true, null, "\r\n", false, 15000);
			HttpDeviceHelper.GetTextWithOptions(Credentials, $"{BaseUrl}cgi-bin/ptz_mot.cgi?autofocus=caliaf", false, true, null, "\r\n", false, 15000);
		}

		protected override void FocusNearContinuous(int speed)
		{
			// While the flag is false, autofocus is switched off before each focus step.
			if (!manualFocusActive)
			{
				SetAutoFocus("off");
			}
			HttpDeviceHelper.GetTextWithOptions(Credentials, $"{BaseUrl}cgi-bin/com/ptz.cgi?continuousfocusmove=-{speed}", false, true, null, "\r\n", false, 15000);
		}

		protected override void FocusFarContinuous(int speed)
		{
			if (!manualFocusActive)
			{
				SetAutoFocus("off");
			}
			HttpDeviceHelper.GetTextWithOptions(Credentials, $"{BaseUrl}cgi-bin/com/ptz.cgi?continuousfocusmove={speed}", false, true, null, "\r\n", false, 15000);
		}

		/// <summary>
		/// Takes the raw mode value: the public SetAutoFocus passes "on" and the focus moves pass
		/// "off".
		/// </summary>
		private void SetAutoFocus(string mode)
		{
			HttpDeviceHelper.GetTextWithOptions(Credentials, $"{BaseUrl}cgi-bin/com/ptz.cgi?autofocus={mode}", false, true, null, "\r\n", false, 15000);
		}
	}
}
