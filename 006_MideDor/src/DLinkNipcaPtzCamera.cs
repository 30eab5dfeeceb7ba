/*
 * Drives D-Link NIPCA PTZ cameras by sending HTTP GETs to their CGI endpoints. LoadCapabilities
 * probes the camera and picks one of two command sets: when ptdc.cgi answers, step moves, presets,
 * home and zoom use ptdc commands; otherwise continuous moves and zoom go through
 * ptz_direction.cgi and must be ended by Stop. The continuous calls and Stop share lastDirection,
 * isContiniousMoving and lastContiniousAction, so Stop knows which stop command to send.
 * GetPresetsNames fills presetNames, which SetPresetPosition reads, and MoveTo uses the angle
 * ranges that LoadCapabilities sets up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.PTZ;
using MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.PTZ;
using Basic.Exceptions;
using Basic.Device.Ptz;

/// <summary>
/// Класс описывающий настройки подключения и управления PTZ-камерами D-Link серии NIPCA
/// </summary>
public class DLinkNipcaPtzCamera : PtzDeviceBase
{
	private const string StopDirection = "stop";
	private const string NotSetPresetName = "nonsetting";
	/// <summary>
	/// Turns a zoom speed into a relative magnification; speed 5 gives 0.5.
	/// </summary>
	private const int ZoomMagnificationDivider = 10;
	/// <summary>
	/// A step move turns by this many units on each axis, whatever the size of the input.
	/// </summary>
	private const int StepMoveAngle = 15;
	private const int ContiniousMoveSpeed = 5;
	private const int MinZoomSpeed = 1;
	private const int MaxZoomSpeed = 6;
	/// <summary>
	/// Only the first 20 usable preset names are kept.
	/// </summary>
	private const int MaxPresetsCount = 20;

	/// <summary>
	/// Records whether a move or a zoom was started last, so that Stop sends the matching stop
	/// command.
	/// </summary>
	protected DLink_NIPCA_ContinousPtzAction lastContiniousAction;
	/// <summary>
	/// True while a continuous move is running; it stops ContiniousMove from sending the same
	/// direction again.
	/// </summary>
	protected bool isContiniousMoving;
	private bool ptdcSupported;
	/// <summary>
	/// Starts as StopDirection only when LoadCapabilities takes the non-ptdc path.
	/// </summary>
	private string lastDirection;
	private readonly object presetsLock = new object();
	/// <summary>
	/// MoveTo sets the input side from the frame size; CheckMoveToSupport sets the output side from
	/// the camera view angles.
	/// </summary>
	private readonly PtzAxisRange horizontalRange = new PtzAxisRange();
	private readonly PtzAxisRange verticalRange = new PtzAxisRange();

	/// <summary>
	/// Создает экземпляр класса.
	/// </summary>
	/// <param name="host">Host of the remote device</param>
	/// <param name="login">Login for connection to the remote device</param>
	/// <param name="passwd">Password for connection to the remote device</param>
	public DLinkNipcaPtzCamera(string host, string login, string passwd)
		: base(host, login, passwd)
	{
		base.SetCredentials(new NetworkCredential(login, passwd));
		// No move directions are advertised until LoadCapabilities has probed the camera.
		Capabilities.SupportedStepMoveDirections = PanTiltDirection.None;
		Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.None;
	}

	public override void LoadCapabilities()
	{
		Capabilities.HomePositionSupports = true;
		Capabilities.ZoomSupports = CheckZoomSupport();
		Capabilities.MoveToSupports = CheckMoveToSupport();
		ptdcSupported = CheckPtdcSupport();
		// With ptdc, only step moves are enabled and the method returns early, so continuous moves
		// and continuous zoom stay unsupported.
		if (ptdcSupported)
		{
			Capabilities.SupportedStepMoveDirections = PanTiltDirection.All;
			return;
		}
		Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.All;
		Capabilities.ContiniousZoomSupports = true;
		lastDirection = StopDirection;
	}

	/// <summary>
	/// Пытается получить список пресетов. Если к устройству не было подключения, то вернет null
	/// </summary>
	/// <returns>Список имен пресетов</returns>
	public override string[] GetPresetsNames()
	{
		string requestUri = string.Format("http://{0}/config/ptz_preset_list.cgi", base.GetAddress());
		string response = HttpRequestHelper.ExecuteRequest(base.GetCredentials(), requestUri, true, true, Encoding.UTF8, "\n", false, 15000);
		if (string.IsNullOrEmpty(response))
		{
			ErrorLogger.LogError("{EC115E7C-725F-4A11-BEE9-10F7ED64E147}");
			return null;
		}

		// The repeated group records one capture per comma-separated name; if nothing matches, the
		// capture list is empty and the result is an empty array.
		Match presetsMatch = Regex.Match(response, @"presets=((?<presetName>\b.+?)(,|$))+",
			RegexOptions.IgnoreCase | RegexOptions.Multiline);
		List<string> presets = new List<string>();
		lock (presetsLock)
		{
			// Any name containing the placeholder text is dropped; for "presets=A,nonsetting,B"
			// the names are A and B.
			presets.AddRange(presetsMatch.Groups["presetName"].Captures
				.Cast<Capture>()
				.Where(presetNameCapture => !presetNameCapture.Value.Contains(NotSetPresetName))
				.Select(presetNameCapture => presetNameCapture.Value));
		}

		// The capped result is also stored in presetNames, which SetPresetPosition indexes.
		return presetNames = presets
			.TakeWhile((presetName, index) => index < MaxPresetsCount)
			.ToArray();
	}

	public override void SetPresetPosition(int presetNumber)
	{
		string name;
		lock (presetsLock)
		{
			// presetNumber is a position in the filtered list returned by GetPresetsNames, not a
			// slot number on the device; in the example above, 1 selects B.
			name = presetNames[presetNumber];
		}
		string command;
		if (ptdcSupported)
		{
			// The name is escaped so spaces or other reserved characters survive in the query
			// string.
			command = string.Format("http://{0}/cgi/ptdc.cgi?command=goto_preset_position&presetName={1}", base.GetAddress(), Uri.EscapeDataString(name));
		}
		else
		{
			command = string.Format("http://{0}/config/ptz_preset.cgi?act=go&name={1}", base.GetAddress(), Uri.EscapeDataString(name));
		}
		HttpRequestHelper.ExecuteRequest(base.GetCredentials(), command, false, true, null, "\r\n", false, 15000);
	}

	public override void GoHome()
	{
		string command;
		if (ptdcSupported)
		{
			command = string.Format("http://{0}/cgi/ptdc.cgi?command=go_home", base.GetAddress());
		}
		else
		{
			command = string.Format("http://{0}/config/ptz_home.cgi?act=go", base.GetAddress());
		}
		HttpRequestHelper.ExecuteRequest(base.GetCredentials(), command, false, true, null, "\r\n", false, 15000);
	}

	/// <summary>
	///  Останавливает непрерывное движение камеры
	/// </summary>
	public override void Stop()
	{
		// In ptdc mode nothing is sent, since that mode does not start continuous motion here.
		if (!ptdcSupported)
		{
			string requestUri = BuildStopQuery(lastContiniousAction);
			HttpRequestHelper.ExecuteRequest(base.GetCredentials(), requestUri, false, true, null, "\r\n", true, 15000);
			isContiniousMoving = false;
		}
	}

	/// <summary>
	/// Выполняет операцию перемещения камеры по PTZ координатам X и Y
	/// </summary>
	/// <param name="x">X координата смещения</param>
	/// <param name="y">Y координата смещения</param>
	public override void StepMove(int x, int y)
	{
		string uri = BuildStepMoveQuery(x, y);
		HttpRequestHelper.ExecuteRequest(base.GetCredentials(), uri, false, true, null, "\r\n", false, 15000);
	}

	/// <summary>
	/// Выполняет операцию непрерывного перемещения камеры по PTZ координатам X и Y.
	/// Непрерывное движение камеры остановится, если вызвать метод Stop.
	/// </summary>
	/// <param name="x">Direction and velocity of PTZ X</param>
	/// <param name="y">Direction and velocity of PTZ Y</param>
	public override void ContiniousMove(int x, int y)
	{
		string direction = GetMoveDirection(x, y);
		// A new direction while already moving clears the flag so the new command is sent; after a
		// stop the flag is already false.
		if (!lastDirection.Equals(direction) && !lastDirection.Equals(StopDirection))
		{
			isContiniousMoving = false;
		}
		lastDirection = direction;
		// Repeated calls in the same direction send nothing. For example, up then up sends one
		// request, and up then left sends two.
		if (!isContiniousMoving)
		{
			string uri = BuildContiniousMoveQuery(direction);
			isContiniousMoving = true;
			lastContiniousAction = DLink_NIPCA_ContinousPtzAction.MoveContinious;
			HttpRequestHelper.ExecuteRequest(base.GetCredentials(), uri, false, true, null, "\r\n", false, 15000);
		}
	}

	/// <summary>
	/// Осуществляет операцию Зумирования на удаление
	/// </summary>
	/// <param name="speed">Скорость</param>
	public override void ContiniousZoomOut(int speed)
	{
		string requestUri;
		if (ptdcSupported)
		{
			requestUri = BuildZoomByMagnificationQuery(speed, ZoomAction.ZoomWide);
		}
		else
		{
			requestUri = BuildContiniousZoomQuery(ZoomAction.ZoomWide, speed);
		}
		HttpRequestHelper.ExecuteRequest(base.GetCredentials(), requestUri, false, true, null, "\r\n", false, 15000);
	}

	/// <summary>
	/// Осуществляет операцию Зумирования на приближение
	/// </summary>
	/// <param name="speed">Скорость</param>
	public override void ContiniousZoomIn(int speed)
	{
		string requestUri;
		if (ptdcSupported)
		{
			requestUri = BuildZoomByMagnificationQuery(speed, ZoomAction.ZoomTele);
		}
		else
		{
			requestUri = BuildContiniousZoomQuery(ZoomAction.ZoomTele, speed);
		}
		HttpRequestHelper.ExecuteRequest(base.GetCredentials(), requestUri, false, true, null, "\r\n", false, 15000);
	}

	public override void MoveTo(Point coordinates, Size captureSize)
	{
		int halfWidth = captureSize.Width / 2;
		int halfHeight = captureSize.Height / 2;
		horizontalRange.SetInputRange(halfWidth, -halfWidth);
		verticalRange.SetInputRange(halfHeight, -halfHeight);
		double newPosX = horizontalRange.Map(coordinates.X - halfWidth);
		// Pixel offsets are taken from the frame centre, with Y flipped so that up is positive. In
		// a 640×480 frame, a click at (480,120) gives offsets 160 and 120.
		double newPosY = verticalRange.Map(captureSize.Height - coordinates.Y - halfHeight);
		// Invariant culture with F6 keeps a decimal point and six decimals whatever the system
		// locale.
		string requestUri = string.Format(CultureInfo.InvariantCulture, "http://{0}/cgi/ptdc.cgi?command=set_relative_pos&posX={1:F6}&posY={2:F6}", base.GetAddress(), newPosX, newPosY);
		HttpRequestHelper.ExecuteRequest(base.GetCredentials(), requestUri, false, true, null, "\r\n", false, 15000);
	}

	protected virtual string BuildStopQuery(DLink_NIPCA_ContinousPtzAction action)
	{
		string requestUri = null;
		switch (action)
		{
			case DLink_NIPCA_ContinousPtzAction.MoveContinious:
				requestUri = BuildStopMoveQuery();
				// After a move stop the direction resets, so the next ContiniousMove in any
				// direction sends a new command; an unknown action gives a null URI.
				lastDirection = StopDirection;
				break;
			case DLink_NIPCA_ContinousPtzAction.ZoomContinious:
				requestUri = BuildContiniousZoomQuery(ZoomAction.ZoomStop);
				break;
		}
		return requestUri;
	}

	private string BuildZoomByMagnificationQuery(int speed, ZoomAction action)
	{
		// The sign gives the direction; speed 5 zooming wide gives -0.5, formatted by "F" as
		// "-0.50".
		double magnification = speed / (double)ZoomMagnificationDivider;
		if (action == ZoomAction.ZoomWide)
		{
			magnification *= -1;
		}
		string magnificationString = magnification.ToString("F", CultureInfo.InvariantCulture);
		return string.Format("http://{0}/cgi/ptdc.cgi?command=set_relative_zoom&zoom_mag={1}", base.GetAddress(), magnificationString);
	}

	private string BuildContiniousZoomQuery(ZoomAction action, int? speed = null)
	{
		string speedParameter = string.Empty;
		if (speed.HasValue)
		{
			// The speed is converted by the base ConvertSpeed with device bounds 1 and 6; a zoom
			// stop passes no speed, so no speed parameter is added.
			int deviceSpeed = base.ConvertSpeed(speed.Value, MaxZoomSpeed, MinZoomSpeed, 100, 1, false);
			speedParameter = string.Format("&speed={0}", deviceSpeed);
		}
		string direction = null;
		switch (action)
		{
			case ZoomAction.ZoomWide:
				direction = "zoomwide";
				break;
			case ZoomAction.ZoomTele:
				direction = "zoomtele";
				break;
			case ZoomAction.ZoomStop:
				direction = "zoomstop";
				break;
		}
		string requestUri = string.Format("http://{0}:{1}/config/ptz_direction.cgi?direction={2}{3}",
			base.GetHost(), base.GetPort(), direction, speedParameter);
		// This is set for every zoom query, the stop query included, so Stop keeps sending
		// zoomstop until a continuous move starts.
		lastContiniousAction = DLink_NIPCA_ContinousPtzAction.ZoomContinious;
		return requestUri;
	}

	private string BuildStepMoveQuery(int x, int y)
	{
		// Only the sign counts: StepMove(3, -7) sends posX=15 and posY=-15, and a zero axis sends
		// 0.
		int posX = StepMoveAngle * Math.Sign(x);
		int posY = StepMoveAngle * Math.Sign(y);
		string requestUri = string.Format("http://{0}/cgi/ptdc.cgi?command=set_relative_pos&posX={1}&posY={2}", base.GetAddress(), posX, posY);
		return requestUri;
	}

	private string BuildContiniousMoveQuery(string direction)
	{
		return string.Format("http://{0}:{1}/config/ptz_direction.cgi?direction={2}&speed={3}",
			base.GetHost(), base.GetPort(), direction, ContiniousMoveSpeed);
	}

	private string BuildStopMoveQuery()
	{
		return string.Format("http://{0}:{1}/config/ptz_direction.cgi?direction=stop", base.GetHost(), base.GetPort());
	}

	private string GetMoveDirection(int x, int y)
	{
		string direction;
		// Positive y means up. Both values being zero has no direction and raises
		// ParsingException, so ContiniousMove(0, 0) throws instead of stopping.
		if (x > 0 && y > 0)
		{
			direction = "upright";
		}
		else if (x > 0 && y < 0)
		{
			direction = "downright";
		}
		else if (x < 0 && y > 0)
		{
			direction = "upleft";
		}
		else if (x < 0 && y < 0)
		{
			direction = "downleft";
		}
		else if (x > 0 && y == 0)
		{
			direction = "right";
		}
		else if (x < 0 && y == 0)
		{
			direction = "left";
		}
		else if (x == 0 && y > 0)
		{
			direction = "up";
		}
		else if (x == 0 && y < 0)
		{
			direction = "down";
		}
		else
		{
			throw new ParsingException("Неизвестная команда непрерывного движения");
		}
		return direction;
	}

	private bool CheckZoomSupport()
	{
		string requestUri = string.Format("http://{0}{1}", base.GetAddress(), "/config/ptz_info.cgi");
		string response = HttpRequestHelper.ExecuteRequest(base.GetCredentials(), requestUri, false, true, null, "\r\n", false, 15000);
		if (string.IsNullOrEmpty(response))
		{
			ErrorLogger.LogError("Не удалось запросить PTZ-возможности камеры", "AACA8C83-CF20-485D-9818-8CF4BF68B0F4");
			return false;
		}
		// Zoom counts as supported only when the ptz_info response contains both the zmin and zmax
		// keys.
		return response.Contains("zmin") && response.Contains("zmax");
	}

	private bool CheckPtdcSupport()
	{
		string requestUri = string.Format("http://{0}/cgi/ptdc.cgi?command=get_pos", base.GetAddress());
		string response = HttpRequestHelper.ExecuteRequest(base.GetCredentials(), requestUri, false, true, null, "\r\n", false, 15000);
		// Any non-empty answer to get_pos counts as ptdc support.
		return !string.IsNullOrEmpty(response);
	}

	private bool CheckMoveToSupport()
	{
		// Проверяем свойство MoveToSupports нормализуем значения координат для работы MoveTo
		try
		{
			string requestUri = string.Format("http://{0}/cgi/ptdc.cgi?command=get_view_angle", base.GetAddress());
			string sResult = HttpRequestHelper.ExecuteRequest(base.GetCredentials(), requestUri, false, true, null, "\r\n", false, 15000);
			if (string.IsNullOrEmpty(sResult))
			{
				ErrorLogger.LogError("Не удалось выполнить запрос конфигурации центрировани");
				return false;
			}

			string hViewAngle = Regex.Match(sResult,
				@"<viewAngleHorizontal>(?<hAngle>\d+)</viewAngleHorizontal>",
				RegexOptions.IgnoreCase).Groups["hAngle"].Value;
			string vViewAngle = Regex.Match(sResult,
				@"<viewAngleVertical>(?<vAngle>\d+)</viewAngleVertical>",
				RegexOptions.IgnoreCase)
				.Groups["vAngle"].Value;
			// A missing or non-numeric tag becomes 0, which gives a zero output range on that
			// axis.
			int horizontalViewAngle = Basic.ConvertHelper.StringToInt(hViewAngle, 0);
			int verticalViewAngle = Basic.ConvertHelper.StringToInt(vViewAngle, 0);
			// The output range is symmetric about zero: a 60 angle gives 30 to -30, and 61 gives
			// 30 to -30 because integer division truncates toward zero.
			horizontalRange.SetOutputRange(horizontalViewAngle / 2, -1 * horizontalViewAngle / 2);
			verticalRange.SetOutputRange(verticalViewAngle / 2, -1 * verticalViewAngle / 2);
			return true;
		}
		catch (Exception z)
		{
			// Any failure while parsing or setting the ranges is logged and reported as no MoveTo
			// support, so capability loading can carry on.
			ErrorLogger.LogException(z, "Не удалось определить настройки центрирования");
			return false;
		}
	}
}
