using Gardalor.RealTimeFrameProviding;
using Basic;
using System.Drawing;
using System.Net.Sockets;
using System.Xml.XPath;

namespace CameraStreaming
{
	/// <summary>
	/// Drives pan, tilt, zoom and focus through HTTP CGI requests, each sent with a 15000 ms
	/// timeout and "\r\n" as the line terminator.
	/// </summary>
	public class PtzControlDriver : StreamHelpers.PtzControllerBase
	{
		/// <summary>
		/// Tracks whether manual focus is already on, so FocusNear and FocusFar can skip the
		/// autofocus-off request. No code shown here ever sets it to true.
		/// </summary>
		private bool manualFocusActive = default(bool);

		public PtzControlDriver(ConnectionParameters config)
			: base(config)
		{
			// Sets 20 speed steps. The continuous-move methods send whatever speed the base class
			// passes them.
			SetSpeedSteps(20);
		}

		public override void ApplyCapabilities()
		{
			manualFocusActive = false;
			PtzCapabilities.MoveToSupports = true;
			// One chained assignment turns on zoom, manual focus and autofocus support together.
			PtzCapabilities.ZoomSupports = (PtzCapabilities.ManualFocusSupports = (PtzCapabilities.AutoFocusSupports = true));
			PtzCapabilities.ContiniousZoomSupports = true;
			PtzCapabilities.ContiniousFocusSupports = true;
			PtzCapabilities.HomePositionSupports = true;
		}

		public override string[] GetPresets()
		{
			return PresetNames;
		}

		/// <summary>
		/// The device numbers its presets from 1, so zero-based index 0 is sent as preset 1.
		/// </summary>
		public override void GotoPreset(int presetIndex)
		{
			StreamHelpers.HttpHelper.SendCommand(GetConnectionConfig(), $"{GetBaseUrl()}cgi-bin/com/ptz.cgi?gotoserverpresetno={presetIndex + 1}", false, true, null, "\r\n", false, 15000);
		}

		/// <summary>
		/// The home position is simply the first preset. If preset 1 was never stored, the home
		/// move does nothing useful.
		/// </summary>
		public override void GoHome()
		{
			GotoPreset(0);
		}

		/// <summary>
		/// Scales the clicked point into a fixed 472x378 grid. For example, x=640 in a 1280-wide
		/// frame gives 236. A zero frame width or height throws DivideByZeroException.
		/// </summary>
		public override void CenterOnPoint(Point point, Size frameSize)
		{
			int num = 472 * point.X / frameSize.Width;
			int num2 = 378 * point.Y / frameSize.Height;
			// Unlike the other URLs, this one puts "/" after GetBaseUrl().
			StreamHelpers.HttpHelper.SendCommand(GetConnectionConfig(), $"{GetBaseUrl()}/cgi-bin/com/ptz.cgi?center={num},{num2}&imageheight=378&imagewidth=472", false, true, null, "\r\n", false, 15000);
		}

		protected override void StopPanTilt()
		{
			StreamHelpers.HttpHelper.SendCommand(GetConnectionConfig(), $"{GetBaseUrl()}cgi-bin/com/ptz.cgi?continuouspantiltmove=0,0", false, true, null, "\r\n", false, 15000);
		}

		protected override void StopZoom()
		{
			StreamHelpers.HttpHelper.SendCommand(GetConnectionConfig(), $"{GetBaseUrl()}cgi-bin/com/ptz.cgi?continuouszoommove=0", false, true, null, "\r\n", false, 15000);
		}

		protected override void StopFocus()
		{
			StreamHelpers.HttpHelper.SendCommand(GetConnectionConfig(), $"{GetBaseUrl()}cgi-bin/com/ptz.cgi?continuousfocusmove=0", false, true, null, "\r\n", false, 15000);
		}

		protected override void PanTiltMove(int panSpeed, int tiltSpeed)
		{
			StreamHelpers.HttpHelper.SendCommand(GetConnectionConfig(), $"{GetBaseUrl()}cgi-bin/com/ptz.cgi?continuouspantiltmove={panSpeed},{tiltSpeed}", false, true, null, "\r\n", false, 15000);
		}

		protected override void ZoomMove(int speed)
		{
			StreamHelpers.HttpHelper.SendCommand(GetConnectionConfig(), $"{GetBaseUrl()}cgi-bin/com/ptz.cgi?continuouszoommove={speed}", false, true, null, "\r\n", false, 15000);
		}

		/// <summary>
		/// The minus sign is written as literal text, so pass a positive speed here. A negative
		/// speed would produce "--".
		/// </summary>
		protected override void ZoomOut(int speed)
		{
			StreamHelpers.HttpHelper.SendCommand(GetConnectionConfig(), $"{GetBaseUrl()}cgi-bin/com/ptz.cgi?continuouszoommove=-{speed}", false, true, null, "\r\n", false, 15000);
		}

		/// <summary>
		/// Clears the manual-focus flag so the next manual focus move turns autofocus off again.
		/// The two calls after the switch go to separate CGI scripts.
		/// </summary>
		public override void AutoFocus()
		{
			manualFocusActive = false;
			SetAutoFocus("on");
			StreamHelpers.HttpHelper.SendCommand(GetConnectionConfig(), $"{GetBaseUrl()}cgi-bin/ptz_3x.cgi?autofocus=zoomaf", false, true, null, "\r\n", false, 15000);
			StreamHelpers.HttpHelper.SendCommand(GetConnectionConfig(), $"{GetBaseUrl()}cgi-bin/ptz_mot.cgi?autofocus=caliaf", false, true, null, "\r\n", false, 15000);
		}

		/// <summary>
		/// Autofocus has to be off before a continuous focus move. The negative speed moves focus
		/// toward near.
		/// </summary>
		protected override void FocusNear(int speed)
		{
			if (!manualFocusActive)
			{
				SetAutoFocus("off");
			}
			StreamHelpers.HttpHelper.SendCommand(GetConnectionConfig(), $"{GetBaseUrl()}cgi-bin/com/ptz.cgi?continuousfocusmove=-{speed}", false, true, null, "\r\n", false, 15000);
		}

		protected override void FocusFar(int speed)
		{
			if (!manualFocusActive)
			{
				SetAutoFocus("off");
			}
			StreamHelpers.HttpHelper.SendCommand(GetConnectionConfig(), $"{GetBaseUrl()}cgi-bin/com/ptz.cgi?continuousfocusmove={speed}", false, true, null, "\r\n", false, 15000);
		}

		private void SetAutoFocus(string mode)
		{
			StreamHelpers.HttpHelper.SendCommand(GetConnectionConfig(), $"{GetBaseUrl()}cgi-bin/com/ptz.cgi?autofocus={mode}", false, true, null, "\r\n", false, 15000);
		}
	}
}
