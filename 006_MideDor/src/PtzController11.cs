/*
 * Drives camera pan, tilt, zoom and presets by sending CGI requests with basic or digest
 * authentication: GET requests for moves, seeks and presets, and POST requests for zoom. Preset
 * names are read through CameraHttpClient. StepMove turns the signs of x and y into one of eight
 * direction codes. MoveTo turns a clicked point into a seek by its offset from the frame centre.
 * Stop sends a zoom stop only when a zoom command went out since the last Stop.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.PTZ;
using MideDor.DevCon.SyleBex.Models.Sylebex_CoProi20DA1RP.PTZ;
using System.Net;
using Basic.Utils.Cgi;
using System.Drawing;
using HttpRequestSender = CgiWebClient;

internal class PtzController11 : PtzControllerBase
{
	private readonly ConnectionParameters _conParam;
	/// <summary>
	/// Kept between calls, so StepMove(0, 0) matches no branch and resends the previous direction,
	/// or the enum's default value if none was set yet.
	/// </summary>
	private PtzCommands _currentCommand;
	private readonly CameraHttpClient _streamingHelper;
	/// <summary>
	/// Set by each zoom command and cleared by Stop.
	/// </summary>
	private bool _zoomInit;

	/// <summary>
	/// The body holds an action line and a Zoom line, for example "In" gives Zoom(value=ZoomIn).
	/// </summary>
	private const string _sZOOM_CONTROL_CMD = "Action=write_string\r\nZoom(value=Zoom{0})";
	private const string CGI_PRESET = "/cgi-bin/preset.cgi?point={0}";
	private const string CGI_CAMERA_CTR = "/cgi-bin/camctrl.cgi?move={0}";
	private const string CGI_CAMERA_CTR_HOME = "/cgi-bin/camctrl.cgi?move=3";
	/// <summary>
	/// The placeholders are the resolution code, the vertical direction and offset, then the
	/// horizontal direction and offset.
	/// </summary>
	private const string CGI_CAMERA_SEEK = "/cgi-bin/camctrl.cgi?seek={0}&seek_{1}={2}&seek_{3}={4}";
	private const string CGI_CAMERA_CTRL = "/cgi-bin/CameraControl.cgi";

	private readonly HttpRequestSender _httpRequestSender = new HttpRequestSender(false);
	
	public PtzController11(ConnectionParameters connectionParameters)
		: base(connectionParameters)
	{
		_conParam = connectionParameters;
		_streamingHelper = new CameraHttpClient(_conParam);
	}

	/// <summary>
	/// Функция получения возможностей камеры
	/// </summary>
	public override void Reinitialization()
	{
		Capabilities.MoveToSupports = true;
		Capabilities.SupportedStepMoveDirections = PanTiltDirection.All;

		// The flags share no bit, so this is None: the camera moves by StepMove only, as this class
		// has no MoveContinuous.
		Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.Up & PanTiltDirection.Down
		                                                 & PanTiltDirection.Right & PanTiltDirection.Left
		                                                 & PanTiltDirection.UpLeft & PanTiltDirection.UpRight
		                                                 & PanTiltDirection.DownLeft & PanTiltDirection.DownRight;

		Capabilities.HomePositionSupports = true;
		Capabilities.ContiniousZoomSupports = true;
		Capabilities.ZoomSupports = true;
	}

	public override string[] GetPresetsNames()
	{
		string[] existPresets = _streamingHelper.ParsePresetNames();
		return existPresets;
	}

	public override void MoveToHome()
	{
		SendCmdAndWait(CGI_CAMERA_CTR_HOME);
	}

	public override void SetPresetPosition(int position)
	{
		// Turns the zero-based position into the camera's point number, so position 0 sends
		// point=1.
		string cmd = string.Format(CGI_PRESET, position + 1);
		CgiRequest2 m_Request = new CgiRequest2 (_conParam, cmd);
		m_Request.AuthenticationType = WebRequestAuthenticationType.BaseDigest;
		WebRequest webRequest = WebRequestFactory.CreateWebRequest(m_Request);
		_httpRequestSender.DownloadString(webRequest, null, null, null);
	}

	public override void StepMove(int x, int y)
	{
		// Diagonals are tested first, and a positive y means up, so StepMove(3, -2) picks
		// DownRight.
		if (x > 0 && y > 0) //UpRight
			_currentCommand = PtzCommands.UpRight;
		else if (x > 0 && y < 0) //DownRight
			_currentCommand = PtzCommands.DownRight;
		else if (x < 0 && y > 0) //UpLeft                
			_currentCommand = PtzCommands.UpLeft;
		else if (x < 0 && y < 0) //DownLeft                            
			_currentCommand = PtzCommands.DownLeft;
		else if (x > 0 && y == 0) //Right                            
			_currentCommand = PtzCommands.Right;
		else if (x < 0 && y == 0) //Left
			_currentCommand = PtzCommands.Left;
		else if (x == 0 && y > 0) //Up                            
			_currentCommand = PtzCommands.Up;
		else if (x == 0 && y < 0) //Down                            
			_currentCommand = PtzCommands.Down;

		string cmd = string.Format(CGI_CAMERA_CTR, (int)_currentCommand);
		SendCmdAndWait(cmd);
	}
	
	private void SendCmdAndWait(string cmd)
	{
		CgiRequest2 m_Request = new CgiRequest2 (_conParam, cmd);
		m_Request.AuthenticationType = WebRequestAuthenticationType.BaseDigest;
		WebRequest webRequest = WebRequestFactory.CreateWebRequest(m_Request);
		_httpRequestSender.DownloadString(webRequest, null, null, null);
	}

	public override void MoveTo(Point point, Size targetResolution)
	{
		// Stays 0 for any size not listed below.
		int Resolution = 0;
		
		if (targetResolution.Width == 1280 && targetResolution.Height == 1024)
		{
			Resolution = 1;
		}
		else if (targetResolution.Width == 1280 && targetResolution.Height == 800)		
		{
			Resolution = 2;
		}
		else if (targetResolution.Width == 640 && targetResolution.Height == 480)				
		{
			Resolution = 3;
		}
		else if (targetResolution.Width == 320 && targetResolution.Height == 240)				
		{
			Resolution = 4;
		}
		else if (targetResolution.Width == 176 && targetResolution.Height == 144)				
		{
			Resolution = 5;
		}

		// Integer division truncates, so an odd width of 175 gives a centre of 87.
		int dCenterX = targetResolution.Width/2;			
		int dCenterY = targetResolution.Height/2;						
		int dx = Math.Abs(dCenterX - point.X);
		int dy = Math.Abs(dCenterY - point.Y);						

		string sH = String.Empty;
		string sV= String.Empty;						
		// A point on a centre line is treated as right or down of it, where its offset on that
		// axis is zero.
		if (point.X >= dCenterX && point.Y >= dCenterY)
		{
			sH = "right";
			sV = "down";
		}
		else if (point.X < dCenterX && point.Y >= dCenterY)
		{
			sH = "left";
			sV = "down";
		}
		else if (point.X >= dCenterX && point.Y < dCenterY)
		{
			sH = "right";
			sV = "up";
		}
		else if (point.X < dCenterX && point.Y < dCenterY)
		{
			sH = "left";
			sV = "up";
		}
		
		// For a 640x480 frame and point (500, 100): the centre is (320, 240), dx is 180, dy is
		// 140, and the request is seek=3&seek_up=140&seek_right=180.
		string cmd = string.Format(CGI_CAMERA_SEEK, Resolution, sV, dy, sH, dx);
		SendCmdAndWait(cmd);

	}

	protected override void ZoomInContinuous(int x)
	{
		SendCmdZoom("In");
	}

	protected override void ZoomOutContinuous(int x)
	{
		SendCmdZoom("Out");
	}

	private void SendCmdZoom(string inOut)
	{
		string cmd = string.Format(_sZOOM_CONTROL_CMD, inOut);
		// Zoom goes as a POST to CameraControl.cgi, unlike the GET requests used for moves.
		HttpRequestHelper.ExecutePostRequest(_httpRequestSender, _conParam, CGI_CAMERA_CTRL, cmd);
		_zoomInit = true;
	}
	
	public override void Stop()
	{
		// Step moves, seeks and home moves leave the flag unset, so Stop sends nothing after them.
		if (_zoomInit)
		{
			// The flag is cleared before the request, so if the stop request throws, the next Stop
			// sends nothing.
			_zoomInit = false;
			SendCmdZoomStop();				
		}
	}

	private void SendCmdZoomStop()
	{
		string cmd = string.Format(_sZOOM_CONTROL_CMD, "Stop");
		HttpRequestHelper.ExecutePostRequest(_httpRequestSender, _conParam, CGI_CAMERA_CTRL, cmd);
	}

}
