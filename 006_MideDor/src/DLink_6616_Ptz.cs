/*
 * Drives camera focus over HTTP: each focus request becomes a command string, BuildCommandUrl
 * wraps it into a URL, and _Kvc3qtRa7scT87icV2tbroMjlKG sends it. LoadCapabilities probes the
 * camera once, which both sets the three focus capability flags and seeds the cached focus mode.
 * Continuous moves first switch the camera to manual mode, and SetAutoFocus switches it back; the
 * cached mode lets repeated switches skip the request. ServerPtzFocusController keeps this whole
 * flow and replaces only the command strings and the URL path.
 */
using Basic;
using Basic.Com.Device.Ptz;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Parameters;
using Basic.Guards;
using Nulls;
using MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.PTZ;
using System;
using System.Text.RegularExpressions;

public class DLinkFocusController : DLinkNipcaPtzCamera
{
	/// <summary>
	/// Cached copy of the camera's focus mode, first read in IsFocusControlSupported and then
	/// updated by SetFocusMode after each send that returns.
	/// </summary>
	private DLink_6616_FocusMode focusMode;
	protected virtual string FocusFarCommand { get { return "0d00000000"; } }
	protected virtual string FocusNearCommand { get { return "0e00000000"; } }
	protected virtual string FocusStopCommand { get { return "0c00000000"; } }
	protected virtual string AutoFocusOnCommand { get { return "1200000000"; } }
	protected virtual string AutoFocusOffCommand { get { return "1300000000"; } }

	public DLinkFocusController(string ip, string login, string pass)
		: base(ip, login, pass)
	{
	}

	public override void LoadCapabilities()
	{
		// All three flags get the one probe result, so the camera reports either every focus mode
		// or none.
		_eagmiM2d2jSk8AXaDy77TxeHG2u.ManualFocusSupports =
			_eagmiM2d2jSk8AXaDy77TxeHG2u.AutoFocusSupports =
				_eagmiM2d2jSk8AXaDy77TxeHG2u.ContiniousFocusSupports = IsFocusControlSupported();
		base.LoadCapabilities();
	}
	public override void ContiniousFocusNear(int speed)
	{
		// While this flag is true the call sends nothing; it is set before the mode switch and the
		// move request.
		if (!_8SAel0Y4cAoaWGVbaEcIbaz139V)
		{
			_8SAel0Y4cAoaWGVbaEcIbaz139V = true;
			SetFocusMode(DLink_6616_FocusMode.Manual);
			string commandUrl = GetFocusCommandUrl(FocusAction.FocusNear);
			_Kvc3qtRa7scT87icV2tbroMjlKG._e8tuvQwA2VIR9AlfeJPpvgr9kJb(_eJtXkYLua4hOElCYU1rgZT3fCuf(), commandUrl, false, true, null, "\r\n", true, 15000);
		}
	}
	public override void ContiniousFocusFar(int speed)
	{
		if (!_8SAel0Y4cAoaWGVbaEcIbaz139V)
		{
			_8SAel0Y4cAoaWGVbaEcIbaz139V = true;
			SetFocusMode(DLink_6616_FocusMode.Manual);
			string commandUrl = GetFocusCommandUrl(FocusAction.FocusFar);
			_Kvc3qtRa7scT87icV2tbroMjlKG._e8tuvQwA2VIR9AlfeJPpvgr9kJb(_eJtXkYLua4hOElCYU1rgZT3fCuf(), commandUrl, false, true, null, "\r\n", true, 15000);
		}
	}
	public override void SetAutoFocus()
	{
		SetFocusMode(DLink_6616_FocusMode.Auto);
	}

	/// <summary>
	/// Maps FocusContinious to the stop URL, which matches the action that GetFocusCommandUrl
	/// records; other actions go to the base mapping.
	/// </summary>
	protected override string _ZMcIVrAIVXmI30AQz6xmUTmbJNP(DLink_NIPCA_ContinousPtzAction action)
	{
		if (action == DLink_NIPCA_ContinousPtzAction.FocusContinious)
			return GetFocusCommandUrl(FocusAction.AutoFocus);
		return base._ZMcIVrAIVXmI30AQz6xmUTmbJNP(action);
	}

	protected virtual string BuildCommandUrl(string command)
	{
		return string.Format("http://{0}/vb.htm?ipncvisca={1}", _CRhR8mYBbucMlRKlDXd8AauC2mDb(), command);
	}

	/// <summary>
	/// An action outside the three cases leaves command empty, giving a URL with an empty command.
	/// Recording FocusContinious lets the override above resolve that action to the stop URL.
	/// </summary>
	protected string GetFocusCommandUrl(FocusAction focusAction)
	{
		string command = String.Empty;
		switch (focusAction)
		{
			case FocusAction.FocusFar:
				command = FocusFarCommand;
				break;
			case FocusAction.FocusNear:
				command = FocusNearCommand;
				break;
			case FocusAction.AutoFocus:
				command = FocusStopCommand;
				break;
		}

		string commandUrl = BuildCommandUrl(command);
		_pkKT7USu2JxnlPhE45LcinbTHM = DLink_NIPCA_ContinousPtzAction.FocusContinious;
		return commandUrl;
	}

	private void SetFocusMode(DLink_6616_FocusMode mode)
	{
		// Skipping an unchanged mode avoids one request per focus step; focusMode changes only
		// after the send returns, so a throwing send keeps the old value and the next call
		// retries.
		if (focusMode != mode)
		{
			string command = string.Empty;
			switch (mode)
			{
				case DLink_6616_FocusMode.Manual:
					command = AutoFocusOffCommand;
					break;
				case DLink_6616_FocusMode.Auto:
					command = AutoFocusOnCommand;
					break;
			}

			string commandUrl = BuildCommandUrl(command);
			_Kvc3qtRa7scT87icV2tbroMjlKG._e8tuvQwA2VIR9AlfeJPpvgr9kJb(_eJtXkYLua4hOElCYU1rgZT3fCuf(), commandUrl, false, true, null, "\r\n", true, 15000);
			focusMode = mode;
		}
	}

	private bool IsFocusControlSupported()
	{
		try
		{
			string requestUrl = string.Format("http://{0}/config/focus_type.cgi?act=get", _CRhR8mYBbucMlRKlDXd8AauC2mDb());
			string response = _Kvc3qtRa7scT87icV2tbroMjlKG._e8tuvQwA2VIR9AlfeJPpvgr9kJb(_eJtXkYLua4hOElCYU1rgZT3fCuf(), requestUrl, false, true, null, "\r\n", false, 15000);
			if (!string.IsNullOrEmpty(response))
			{
				// Captures one digit after "type", e.g. a response containing "type = 1" yields 1,
				// which is cast to Auto.
				var match = Regex.Match(response, @"type\s*=\s*(?<focusMode>\d)");
				if (String.IsNullOrEmpty(match.Groups["focusMode"].Value)) return false;
				var modeValue = IntParser._M5Cmxw61l886BJE308XGMlkmluB(match.Groups["focusMode"].Value, 0);
				focusMode = (DLink_6616_FocusMode)modeValue;
				return true;
			}
		}
		catch (Exception ex)
		{
			ErrorLogger._7nEPamuniCZf6DP8sfRIvgH0x1H(ex, "Камера не поддерживает управление фокусом");
		}
		// An empty response, a missing match or a logged exception all report focus as
		// unsupported.
		return false;
	}

	private enum DLink_6616_FocusMode
	{
		Manual = 0,
		Auto = 1
	}
}

public class ServerPtzFocusController : DLinkFocusController
{
	public ServerPtzFocusController(string ip, string login, string pass)
		: base(ip, login, pass)
	{
	}
	/// <summary>
	/// The sign of the value gives the direction, and zero serves as the stop command.
	/// </summary>
	protected override string FocusFarCommand { get { return "continuousfocusmove=-10"; } }
	protected override string FocusNearCommand { get { return "continuousfocusmove=10"; } }
	protected override string FocusStopCommand { get { return "continuousfocusmove=0"; } }
	protected override string AutoFocusOnCommand { get { return "autofocus=on"; } }
	protected override string AutoFocusOffCommand { get { return "autofocus=off"; } }
	protected override string BuildCommandUrl(string command)
	{
		return string.Format("http://{0}/cgi-bin/server_ptz.cgi?{1}", _CRhR8mYBbucMlRKlDXd8AauC2mDb(), command);
	}

}
