/*
 * Drives the camera's pan and tilt over HTTP. Each public move or preset call becomes a
 * form-encoded command string, and SendPtzCommand posts it to pantiltcontrol.cgi. Step moves and
 * the home move both go through PrepareStepMoveCommand, which picks a direction code from the
 * signs of the two deltas and pairs it with per-axis degree values. The constructor declares
 * step-move and home support but no continuous movement.
 */
using System;
using System.Text;
using Gardalor.IpDevices.PTZ;

/// <summary>
/// Камера D-Link_DCS_5020L
/// </summary>
public class DLink_DCS_5020L : PtzControllerBase, IPtzController
{
	/// <summary>
	/// Serves two purposes: cast to PanTiltDirection it is the step-direction capability mask, and
	/// it is the exclusive upper bound for preset indexes.
	/// </summary>
	private const int AmountOfDirections = 255;
	private const int EngineMoveDegree = 30;
	private const int DefaultSpeed = 1;

	public DLink_DCS_5020L (string user, string password, string address, System.Guid id)
		:base(address,user,password,id,null,null,null)
	{
		Capabilities.SupportedStepMoveDirections =(PanTiltDirection)AmountOfDirections;
		Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.None;
		Capabilities.HomePositionSupports = true;

		SetMoveSpeed(20);
		}

	private void SendPtzCommand(string command)
	{
		// The host comes from Address, the port position is filled from ChannelIndex, and the CGI
		// path is appended directly.
		string url=string.Format("http://{0}:{1}{2}",Address,ChannelIndex,"/pantiltcontrol.cgi");
		HttpDeviceHelper.PostFormText(Credentials,url,command,System.Text.Encoding.UTF8,false);
	}

	public override string[] GetPresetsNames()
	{
		return PresetNames;
	}

	public override void SetPresetPosition(int pos)
	{
		// Preset indexes are zero-based here, but the camera's are one-based, so pos 0 is sent as
		// PanTiltPresetPositionMove=1. Out-of-range values only log a warning and send nothing.
		if(pos >= 0 &&pos < AmountOfDirections)
		{
			string command=string.Format("PanTiltPresetPositionMove={0}",pos + 1);
			SendPtzCommand(command);
			return ;
		}
		Logger.Warn("Не верный номер пресета {CACCF0A7-ECC2-4C9D-92C0-8D20E4172FC3}");

		}

	public override void MoveToHome()
	{
		// Zero deltas map to the Home code, so this sends
		// PanSingleMoveDegree=30&TiltSingleMoveDegree=30&PanTiltSingleMove=4.
		string command=PrepareStepMoveCommand(0,0);
		SendPtzCommand(command);
		}

	public override void StepMove(int deltaPan,int deltaTilt)
	{
		string command=PrepareStepMoveCommand(deltaPan,deltaTilt);
		SendPtzCommand(command);
		}

	string PrepareStepMoveCommand(
		int deltaPan,
		int deltaTilt)
	{
		DLink_DCS_5020L.DLink_DCS_5020L_CmdCode code=GetCommandCode(deltaPan,deltaTilt);
		int panDeg,tiltDeg;

		// For Home the degrees are fixed at EngineMoveDegree. For any other code they come from
		// ScaleSpeed, with EngineMoveDegree and DefaultSpeed as arguments.
		if(code ==DLink_DCS_5020L.DLink_DCS_5020L_CmdCode.Home)
		{
			tiltDeg=EngineMoveDegree;
			panDeg=EngineMoveDegree;
			}
		else
		{
			panDeg= ScaleSpeed(deltaPan,EngineMoveDegree,DefaultSpeed,false);
			tiltDeg= ScaleSpeed(deltaTilt,EngineMoveDegree,DefaultSpeed,false);
			}

		return string.Format("PanSingleMoveDegree={0}&TiltSingleMoveDegree={1}&PanTiltSingleMove={2}",panDeg,tiltDeg,(int)code);
		}

	DLink_DCS_5020L.DLink_DCS_5020L_CmdCode GetCommandCode(
		int deltaPan,
		int deltaTilt)
	{
		DLink_DCS_5020L.DLink_DCS_5020L_CmdCode code;

		// Only the signs of the deltas matter, not their sizes. For example, (5, -1) and (1, -100)
		// both give RightDown.
		if(deltaPan >0 &&deltaTilt >0)
			code =DLink_DCS_5020L.DLink_DCS_5020L_CmdCode.RightUp;
		else if(deltaPan >0 &&deltaTilt <0)
			code =DLink_DCS_5020L.DLink_DCS_5020L_CmdCode.RightDown;
		else if(deltaPan <0 &&deltaTilt >0)
			code =DLink_DCS_5020L.DLink_DCS_5020L_CmdCode.LeftUp;
		else if(deltaPan <0 &&deltaTilt <0)
			code =DLink_DCS_5020L.DLink_DCS_5020L_CmdCode.LeftDown;
		else if(deltaPan >0 &&deltaTilt ==0)
			code =DLink_DCS_5020L.DLink_DCS_5020L_CmdCode.Right;
		else if(deltaPan <0 &&deltaTilt ==0)
			code =DLink_DCS_5020L.DLink_DCS_5020L_CmdCode.Left;
		else if(deltaPan ==0 &&deltaTilt >0)
			code =DLink_DCS_5020L.DLink_DCS_5020L_CmdCode.Up;
		else if(deltaPan ==0 &&deltaTilt <0)
			code =DLink_DCS_5020L.DLink_DCS_5020L_CmdCode.Down;
		else
			code =DLink_DCS_5020L.DLink_DCS_5020L_CmdCode.Home;

		return code;
		}

	/// <summary>
	/// The values form a 3x3 grid read row by row, top to bottom: LeftUp 0, Up 1, RightUp 2, then
	/// Left 3, Home 4, Right 5, then LeftDown 6, Down 7, RightDown 8. Home sits in the centre.
	/// </summary>
	enum DLink_DCS_5020L_CmdCode:int
	{
		Right = 5,
		Left = 3,
		Up = 1,
		Down = 7,
		RightUp = 2,
		RightDown = 8,
		LeftUp = 0,
		LeftDown = 6,
		Home = 4,
		}
	}
