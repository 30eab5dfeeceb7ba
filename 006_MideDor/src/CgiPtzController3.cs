/*
 * Drives a camera's pan-tilt moves, presets and home position by sending HTTP GET requests to its
 * CGI pages through CameraHttpClient3. Reinitialization reads the camctrl parameters, fills
 * PresetNames from the non-blank preset entries and sets the advertised capabilities. Step moves
 * send a speed-then-direction command list once. Continuous moves hand the same list to a
 * repeating worker kept in moveThread, which Stop or CleanUp end. BuildMoveCommands turns signed
 * pan and tilt percentages into those lists.
 */
using System;
using ParamParser = ResponseParser;

using Gardalor.IpDevices.PTZ;



using System.Drawing;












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
		string[] lines = CameraHttpClient3.GetLines(Credentials, requestUriString);
		// Two passes over the same lines are needed because the array is sized before it is
		// filled. Both passes apply the same test, so the count matches the number of names
		// stored. A value of a single space marks an empty preset slot.
		int presetCount = 0;
		foreach (string line in lines)
		{
			if (line.Contains("presetname") && ParamParser.GetFieldValue(line, "presetname", new char[] { '=' }, new char[] { '\r' }) != " ")
			{
				presetCount++;
			}
		}
		PresetNames = new string[presetCount];
		int presetIndex = 0;
		foreach (string line in lines)
		{
			if (line.Contains("presetname"))
			{
				string presetName = ParamParser.GetFieldValue(line, "presetname", new char[] { '=' }, new char[] { '\r' });
				if (presetName != " ")
				{
					// Names are stored trimmed and packed, so a preset's index is its position
					// among the non-blank entries, not its slot on the camera.
					PresetNames[presetIndex] = presetName.Trim();
					presetIndex++;
				}
			}
		}
		Capabilities.MoveToSupports = true;
		Capabilities.HomePositionSupports = true;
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
		// The preset is recalled by name, and nIndex must lie within the array built by
		// Reinitialization.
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
		string[] commands = BuildMoveCommands(nXPercent, nYPercent);
		// When both percentages are zero the list is null and nothing is sent. Otherwise each
		// request is followed by a wait before the next.
		for (int i = 0; commands != null && i < commands.Length; i++)
		{
			CameraHttpClient3.SendRequest(Credentials, commands[i]);
			ThreadHelper.Wait(100);
		}
	}

	protected override void MoveContinuous(int gPercent, int tPercent)
	{
		string[] commands = BuildMoveCommands(gPercent, tPercent);
		// The returned worker is kept so that Stop and CleanUp can end the repeated requests.
		moveThread = CameraHttpClient3.StartRepeatingRequests(Credentials, commands, 1500, null);
	}

	public override void MoveTo(Point Pt, Size SubStreamSize)
	{
		// The point's coordinates are sent unchanged as x and y.
		CameraHttpClient3.SendRequest(Credentials, $"{BaseUrl}cgi-bin/camctrl.cgi?cam=1&x={Pt.X}&y={Pt.Y}");
	}

	private string[] BuildMoveCommands(int gPercent, int tPercent)
	{
		int panSpeed = 0;
		int tiltSpeed = 0;
		if (gPercent != 0)
		{
			// A percentage p maps to speed (10*|p| - 505) / 99, and integer division truncates
			// toward zero. So 100 gives 5, 1 gives -5, 50 gives 0 and -100 gives 5: the sign of p
			// picks only the direction.
			panSpeed = (10 * Math.Abs(gPercent) - 505) / 99;
		}
		if (tPercent != 0)
		{
			tiltSpeed = (10 * Math.Abs(tPercent) - 505) / 99;
		}
		int movingAxes = 0;
		if (gPercent != 0)
		{
			movingAxes++;
		}
		if (tPercent != 0)
		{
			movingAxes++;
		}
		string[] commands = null;
		if (movingAxes == 2)
		{
			// Each moving axis adds one speed command and one direction command, so two axes give
			// four entries: both speeds, then the pan direction, then the tilt direction.
			commands = new string[movingAxes + movingAxes];
			// Positive pan means right and positive tilt means up.
			if (gPercent > 0 && tPercent > 0)
			{
				commands[0] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedpan={panSpeed}";
				commands[1] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedtilt={tiltSpeed}";
				commands[2] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=right";
				commands[3] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=up";
			}
			else if (gPercent > 0 && tPercent < 0)
			{
				commands[0] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedpan={panSpeed}";
				commands[1] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedtilt={tiltSpeed}";
				commands[2] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=right";
				commands[3] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=down";
			}
			else if (gPercent < 0 && tPercent > 0)
			{
				commands[0] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedpan={panSpeed}";
				commands[1] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedtilt={tiltSpeed}";
				commands[2] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=left";
				commands[3] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=up";
			}
			else if (gPercent < 0 && tPercent < 0)
			{
				commands[0] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedpan={panSpeed}";
				commands[1] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedtilt={tiltSpeed}";
				commands[2] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=left";
				commands[3] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=down";
			}
		}
		if (movingAxes == 1)
		{
			// With one axis the list is that axis's speed command followed by its direction
			// command.
			commands = new string[movingAxes + movingAxes];
			if (gPercent > 0 && tPercent == 0)
			{
				commands[0] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedpan={panSpeed}";
				commands[1] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=right";
			}
			else if (gPercent < 0 && tPercent == 0)
			{
				commands[0] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedpan={panSpeed}";
				commands[1] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=left";
			}
			else if (gPercent == 0 && tPercent > 0)
			{
				commands[0] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedtilt={tiltSpeed}";
				commands[1] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=up";
			}
			else if (gPercent == 0 && tPercent < 0)
			{
				commands[0] = $"{BaseUrl}cgi-bin/camctrl.cgi?speedtilt={tiltSpeed}";
				commands[1] = $"{BaseUrl}cgi-bin/camctrl.cgi?move=down";
			}
		}
		return commands;
	}
}
