using System;
using ParamParser = ResponseParser;

using Gardalor.IpDevices.PTZ;



using System.Drawing;












/// <summary>
/// Pan-tilt control over the camera's camctrl CGI commands, with presets read from its getparam
/// page.
/// </summary>
internal class CgiPtzController3 : PtzControllerBase
{
	private WorkerThread moveThread;

	public CgiPtzController3(string router, string login, string password)
		: base(router, login, password)
	{
	}

	public override void Reinitialization()
	{
		string requestUriString = $"{BaseUrl}cgi-bin/admin/getparam.cgi?camctrl";
		string[] array = CameraHttpClient3.GetLines(Credentials, requestUriString);
		// The first pass counts presets so the array can be sized exactly; the second fills it
		// with the same filter. A name of a single space marks an empty slot.
		int num = 0;
		string[] array2 = array;
		foreach (string text in array2)
		{
			if (text.Contains("presetname") && ParamParser.GetFieldValue(text, "presetname", new char[] { '=' }, new char[] { '\r' }) != " ")
			{
				num++;
			}
		}
		PresetNames = new string[num];
		int num2 = 0;
		string[] array3 = array;
		foreach (string text2 in array3)
		{
			if (text2.Contains("presetname"))
			{
				string text3 = ParamParser.GetFieldValue(text2, "presetname", new char[] { '=' }, new char[] { '\r' });
				if (text3 != " ")
				{
					PresetNames[num2] = text3.Trim();
					num2++;
				}
			}
		}
		Capabilities.MoveToSupports = true;
		Capabilities.HomePositionSupports = true;
		// Every step-move direction is reported as supported.
		Capabilities.SupportedStepMoveDirections = (PanTiltDirection)0xFF;
	}

	public override void CleanUp()
	{
		if (moveThread != null)
		{
			moveThread.Stop();
			moveThread = null;
		}
	}

	public override string[] GetPresetsNames()
	{
		return PresetNames;
	}

	public override void SetPresetPosition(int nIndex)
	{
		// Presets are recalled by name, so the index must point into the array built by
		// LoadPresets.
		CameraHttpClient3.SendRequest(Credentials, $"{BaseUrl}cgi-bin/recall.cgi?recall={PresetNames[nIndex]}");
	}

	public override void MoveToHome()
	{
		CameraHttpClient3.SendRequest(Credentials, $"{BaseUrl}cgi-bin/camctrl.cgi?move=home");
	}

	public override void Stop()
	{
		if (moveThread != null)
		{
			moveThread.Stop();
			moveThread = null;
		}
	}

	public override void StepMove(int nXPercent, int nYPercent)
	{
		string[] array = BuildMoveCommands(nXPercent, nYPercent);
		for (int i = 0; array != null && i < array.Length; i++)
		{
			CameraHttpClient3.SendRequest(Credentials, array[i]);
			// A 100 ms pause separates commands so each speed is set before the next move.
			ThreadHelper.Wait(100);
		}
	}

	protected override void MoveContinuous(int gPercent, int tPercent)
	{
		string[] array = BuildMoveCommands(gPercent, tPercent);
		// The command set is resent in a loop, with 1500 passed as the interval, until Stop or
		// CleanUp ends it.
		moveThread = CameraHttpClient3.StartRepeatingRequests(Credentials, array, 1500, null);
	}

	public override void MoveTo(Point Pt, Size SubStreamSize)
	{
		CameraHttpClient3.SendRequest(Credentials, $"{BaseUrl}cgi-bin/camctrl.cgi?cam=1&x={Pt.X}&y={Pt.Y}");
	}

	/// <summary>
	/// Returns the speed commands first, then the move commands: two strings per moving axis.
	/// Returns null when both inputs are 0.
	/// </summary>
	private string[] BuildMoveCommands(int gPercent, int tPercent)
	{
		int i = 0;
		int i2 = 0;
		if (gPercent != 0)
		{
			// Maps percent magnitude onto the camera's speed range, using integer division that
			// truncates toward zero: 100 gives 5, 50 gives 0, and 1 gives -5.
			i = (10 * Math.Abs(gPercent) - 505) / 99;
		}
		if (tPercent != 0)
		{
			i2 = (10 * Math.Abs(tPercent) - 505) / 99;
		}
		int num = 0;
		if (gPercent != 0)
		{
			num++;
		}
		if (tPercent != 0)
		{
			num++;
		}
		string[] array = null;
		if (num == 2)
		{
			// Both axes give four commands: pan speed, tilt speed, horizontal move, then vertical
			// move.
			array = new string[num + num];
			if (gPercent > 0 && tPercent > 0)
			{
				array[0] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedpan={i}";
				array[1] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedtilt={i2}";
				array[2] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=right";
				array[3] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=up";
			}
			else if (gPercent > 0 && tPercent < 0)
			{
				array[0] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedpan={i}";
				array[1] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedtilt={i2}";
				array[2] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=right";
				array[3] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=down";
			}
			else if (gPercent < 0 && tPercent > 0)
			{
				array[0] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedpan={i}";
				array[1] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedtilt={i2}";
				array[2] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=left";
				array[3] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=up";
			}
			else if (gPercent < 0 && tPercent < 0)
			{
				array[0] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedpan={i}";
				array[1] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedtilt={i2}";
				array[2] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=left";
				array[3] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=down";
			}
		}
		if (num == 1)
		{
			array = new string[num + num];
			if (gPercent > 0 && tPercent == 0)
			{
				array[0] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedpan={i}";
				array[1] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=right";
			}
			else if (gPercent < 0 && tPercent == 0)
			{
				array[0] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedpan={i}";
				array[1] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=left";
			}
			else if (gPercent == 0 && tPercent > 0)
			{
				array[0] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedtilt={i2}";
				array[1] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=up";
			}
			else if (gPercent == 0 && tPercent < 0)
			{
				array[0] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedtilt={i2}";
				array[1] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=down";
			}
		}
		return array;
	}
}
