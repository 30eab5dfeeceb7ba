/*
 * Sends pan, tilt, zoom, focus, iris and preset commands as JSON POSTs to the frmPTZ form. Each
 * command method formats a "data" fragment with an operation code, a start or stop flag and a
 * speed scaled into 1..10. SendCommand prepends a "param" fragment carrying the device IP and
 * JSON-escaped credentials, then posts it with authentication enabled. Directions become codes 21
 * to 28 through a dictionary built in the constructor, and Stop reuses one of those codes with the
 * stop flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;

internal class JsonPtzController : PtzControllerBase
{
	#region Constants

	/// <summary>
	/// Opens the outer object and leaves a trailing comma, so the body is valid only when a
	/// fragment that closes that object follows; both command strings end with one extra brace for
	/// this.
	/// </summary>
	protected const string AuthTemplate = "{{\"param\":{{\"ip\":\"{0}\",\"username\":\"{1}\",\"pwd\":\"{2}\"}},";
	/// <summary>
	/// With code 21, start 0 and speed 5 this yields
	/// "data":{"type":3,"ch":1,"oper":{"code":21,"start":0,"speed":5}}} where the last brace closes
	/// the object opened by AuthTemplate.
	/// </summary>
	protected const string PtzCommandTemplate
			= "\"data\":{{\"type\":3,\"ch\":1,\"oper\":{{\"code\":{0},\"start\":{1},\"speed\":{2}}}}}}}";
	protected const string PtzUrl = "//goform//frmPTZ";

	private const int MinSpeed = 1;
	private const int MaxSpeed = 10;

	/// <summary>
	/// The start field is 0 to begin an action and 1 to end it.
	/// </summary>
	private const string MoveStartValue = "0";
	private const string MoveStopValue = "1";
	#endregion

	#region Fields

	private readonly Dictionary<PtzMoveDirection, int> _directionCodes;

	private readonly CgiWebClient _requestSender
			= new CgiWebClient(false);

	#endregion

	#region Constructors

	public JsonPtzController(ConnectionParameters conParams)
			: base(conParams)
	{
		base.InitPresetNames(20);
		_directionCodes = CreateDirectionCodes();

		base.Capabilities.SupportedContiniousMoveDirections =
				Gardalor.IpDevices.PTZ.PanTiltDirection.Down |
				Gardalor.IpDevices.PTZ.PanTiltDirection.DownLeft |
				Gardalor.IpDevices.PTZ.PanTiltDirection.DownRight |
				Gardalor.IpDevices.PTZ.PanTiltDirection.Left |
				Gardalor.IpDevices.PTZ.PanTiltDirection.Right |
				Gardalor.IpDevices.PTZ.PanTiltDirection.Up |
				Gardalor.IpDevices.PTZ.PanTiltDirection.UpLeft |
				Gardalor.IpDevices.PTZ.PanTiltDirection.UpRight;

		base.Capabilities.ManualFocusSupports =
				base.Capabilities.ContiniousFocusSupports = true;

		base.Capabilities.ZoomSupports =
				base.Capabilities.ContiniousZoomSupports = true;

		base.Capabilities.ManualIrisSupports = true;
	}

	#endregion

	#region Other Methods

	protected override void MoveContinuous(int horizontalSpeed, int verticalSpeed)
	{
		PtzMoveDirection direction = PtzCommandHelper.GetMoveDirection(horizontalSpeed, verticalSpeed);
		// The indexer throws KeyNotFoundException for any direction that is not one of the eight
		// keys.
		int actionCoordinate = this._directionCodes[direction];
		// The two axis speeds are combined as a vector length and truncated, e.g. 3 and 4 give 5,
		// before scaling.
		int speedFor2D = (int)Math.Sqrt(horizontalSpeed * horizontalSpeed + verticalSpeed * verticalSpeed);
		int speedForPtz = this.ToDeviceSpeed(speedFor2D);

		string ptzCommand = string.Format(
				PtzCommandTemplate, actionCoordinate, MoveStartValue, speedForPtz);

		this.SendCommand(PtzUrl, ptzCommand);
	}
	public override string[] GetPresetsNames()
	{
		return PresetNames;
	}
	public override void SetPresetPosition(int presetIndex)
	{
		// Preset recall uses type 4 with code 39 and passes the index unchanged as idx.
		string ptzCommand = string.Format("\"data\":{{\"type\":4,\"ch\":1,\"oper\":{{\"code\":{0},\"idx\":{1}}}}}}}",
				39, presetIndex);

		this.SendCommand(PtzUrl, ptzCommand);
	}

	protected override void ZoomInContinuous(int speed)
	{
		string ptzCommand = string.Format(
				PtzCommandTemplate, 11, MoveStartValue, this.ToDeviceSpeed(speed));

		this.SendCommand(PtzUrl, ptzCommand);
	}

	protected override void ZoomOutContinuous(int speed)
	{
		string ptzCommand = string.Format(
				PtzCommandTemplate, 12, MoveStartValue, this.ToDeviceSpeed(speed));

		this.SendCommand(PtzUrl, ptzCommand);
	}

	protected override void FocusNearContinuous(int speed)
	{
		string ptzCommand = string.Format(
				PtzCommandTemplate, 13, MoveStartValue, this.ToDeviceSpeed(speed));

		this.SendCommand(PtzUrl, ptzCommand);
	}

	protected override void FocusFarContinuous(int speed)
	{
		string ptzCommand = string.Format(
				PtzCommandTemplate, 14, MoveStartValue, this.ToDeviceSpeed(speed));

		this.SendCommand(PtzUrl, ptzCommand);
	}

	public override void ContiniousIrisOpen(int speed)
	{
		string ptzCommand = string.Format(
				PtzCommandTemplate, 15, MoveStartValue, this.ToDeviceSpeed(speed));

		this.SendCommand(PtzUrl, ptzCommand);
	}

	public override void ContiniousIrisClose(int speed)
	{
		string ptzCommand = string.Format(PtzCommandTemplate, 16, MoveStartValue,
				this.ToDeviceSpeed(speed));

		this.SendCommand(PtzUrl, ptzCommand);
	}

	public override void Stop()
	{
		string ptzCommand = string.Format(
				PtzCommandTemplate, this._directionCodes.Values.First(), MoveStopValue, 0);

		this.SendCommand(PtzUrl, ptzCommand);
	}

	protected string SendCommand(string url, string command)
	{
		string ipAddress = ConnectionParametersExtensions.GetIpAddress(ConParams);
		string login = EscapeJsonString(ConParams.Login);
		string password = EscapeJsonString(ConParams.Password);

		string post = string.Format(AuthTemplate, ipAddress, login, password);
		post += command;

		RequestSettings request = new RequestSettings(ConParams, url);
		request.EnableAuthentication(true);

		WebRequestData content = new WebRequestData(post);
		content.ContentType = "application/json";

		WebRequest webRequest = WebRequestFactory.CreatePostRequest(request);

		return this._requestSender.DownloadString(webRequest, content, null, null);
	}

	private Dictionary<PtzMoveDirection, int> CreateDirectionCodes()
	{
		return new Dictionary<PtzMoveDirection, int>
		{
			{ PtzMoveDirection.Up, 21 },
			{ PtzMoveDirection.Down, 22 },
			{ PtzMoveDirection.Left, 23 },
			{ PtzMoveDirection.Right, 24 },
			{ PtzMoveDirection.Up | PtzMoveDirection.Left, 25 },
			{ PtzMoveDirection.Up | PtzMoveDirection.Right, 26 },
			{ PtzMoveDirection.Down | PtzMoveDirection.Left, 27 },
			{ PtzMoveDirection.Down | PtzMoveDirection.Right, 28 }
		};
	}

	private int ToDeviceSpeed(int speed)
	{
		// Maps a requested speed into the device range 1..10 through the base ScaleSpeed helper.
		return base.ScaleSpeed(speed, MinSpeed, MaxSpeed, false);
	}

	private static string EscapeJsonString(string value)
	{
		if (value == null)
			return value;
		// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
		// are not doubled again, e.g. a"b\ becomes a\"b\\; a null value is returned as is and
		// string.Format then inserts it as empty text.
		return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
	}

	#endregion
}
