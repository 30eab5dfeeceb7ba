/*
 * Builds the XML request strings that the PTZ controller posts to the camera. Each builder method
 * formats its own command elements and passes them to WrapCommand, which places them inside a
 * ptzparam element after an authenticationinfo block. The constructor computes that block once
 * from login, password and authentication id, and every request reuses it unchanged, so changed
 * credentials need a new builder. Pan/tilt, zoom and focus actions are translated through the
 * single CommandMacros table, and an action missing from it throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Basic.Device.Ptz.Enums;

class PtzCommandBuilder
{
	readonly string _authenticationInfo;

	public PtzCommandBuilder(string login, string password, string serverUri)
	{
		_authenticationInfo = BuildAuthenticationInfo(login, password, serverUri);
	}

	public string BuildPanTiltCommand(PtzAction action, int panSpeed, int tiltSpeed)
	{
		string macro;

		if (!CommandMacros.TryGetValue(action, out macro))
		{
			throw new KeyNotFoundException(string.Format("There's no Pan / Tilt command associated with Action: {0}", action));
		}

		// The tilt speed goes in an element named tilspeed; speeds are written as given, with no
		// range check here.
		var command = string.Format("<ptzevent>{0}</ptzevent><panspeed>{1}</panspeed><tilspeed>{2}</tilspeed>", macro, panSpeed, tiltSpeed);

		var request = WrapCommand(command);

		return request;
	}

	public string BuildPresetCommand(int preset)
	{
		var command = string.Format("<ptzevent>preset_load</ptzevent><preset>{0}</preset>", preset);

		var request = WrapCommand(command);

		return request;
	}

	// x and y - values must be into camera coordinate system
	public string BuildGotoPointCommand(int x, int y)
	{
		var command = string.Format("<ptzevent>gotopoint</ptzevent><x>{0}</x><y>{1}</y>", x, y);

		var request = WrapCommand(command);

		return request;
	}

	// x and y - center of area that will be shown
	// w and h - size of area that will be shown
	// x and y - values must be into camera coordinate system
	// w and h - values must be into camera coordinate system
	public string BuildZoomPartCommand(int x, int y, int w, int h)
	{
		// The elements are written in the order zoomwidth, zoomheight, x, y, so w and h fill the
		// first two placeholders even though x and y come first in the parameter list.
		var command = string.Format("<ptzevent>zoompart</ptzevent><zoomwidth>{0}</zoomwidth><zoomheight>{1}</zoomheight><x>{2}</x><y>{3}</y>", w, h, x, y);

		var request = WrapCommand(command);

		return request;
	}

	public string BuildZoomCommand(ZoomAction action, int speed)
	{
		var request = BuildIspCommand(action, speed);

		return request;
	}

	public string BuildFocusCommand(FocusAction action, int speed)
	{
		var request = BuildIspCommand(action, speed);

		return request;
	}

	/// <summary>
	/// Zoom and focus share this path: both write the macro plus an ispspeed element. For example,
	/// ZoomAction.Tele at speed 4 gives
	/// &lt;ptzevent&gt;zoomtele&lt;/ptzevent&gt;&lt;ispspeed&gt;4&lt;/ispspeed&gt;.
	/// </summary>
	string BuildIspCommand(Enum action, int speed)
	{
		string macro;

		if (!CommandMacros.TryGetValue(action, out macro))
		{
			throw new KeyNotFoundException(string.Format("There's no Zoom / Focus command associated with Action: {0}", action));
		}

		var command = string.Format("<ptzevent>{0}</ptzevent><ispspeed>{1}</ispspeed>", macro, speed);

		var request = WrapCommand(command);

		return request;
	}

	string WrapCommand(string commandElements)
	{
		var request = string.Format(
			"<contentroot>{0}<ptzparam xmlns=\"http://www.kedacom.com/ver10/XMLSchema\" version=\"1.0\">{1}</ptzparam></contentroot>",
			_authenticationInfo,
			commandElements
		);

		return request;
	}

	/// <summary>
	/// Login and authentication id are XML-escaped with SecurityElement.Escape; the password itself
	/// never appears in the request, only its hash.
	/// </summary>
	static string BuildAuthenticationInfo(string login, string password, string serverUri)
	{
		var authenticationHash = HashPassword(login, password, serverUri);

		return
			"<authenticationinfo type=\"7.0\">" +
			string.Format("<username>{0}</username>", System.Security.SecurityElement.Escape(login)) +
			string.Format("<password>{0}</password>", authenticationHash) +
			string.Format("<authenticationid>{0}</authenticationid>", System.Security.SecurityElement.Escape(serverUri)) +
			"</authenticationinfo>";
	}

	/// <summary>
	/// Hashes the comma-joined text: login "op", password "pw" and id "a1" give "op,pw,a1". The MD5
	/// result is lowercased before BitConverterHelper encodes it, so the encoder always receives
	/// lowercase text.
	/// </summary>
	static string HashPassword(string login, string password, string serverUri)
	{
		var passwordHashStr = string.Format("{0},{1},{2}", login, password, serverUri);
		var hash = MD5Helper.MD5Hash(passwordHashStr).ToLower();

		var encodedHash = BitConverterHelper.ToBase64Ascii(hash);

		return encodedHash;
	}

	/// <summary>
	/// Keys are boxed enums, and Enum equality checks the type as well as the value, so PtzAction,
	/// ZoomAction and FocusAction members do not collide even when their underlying numbers are
	/// equal.
	/// </summary>
	static readonly Dictionary<Enum, string> CommandMacros = new Dictionary<Enum, string>()
	{
		//pan / tile
		{PtzAction.MoveLeft, "moveleft"},
		{PtzAction.MoveLeftUp, "move_leftup"},
		{PtzAction.MoveUp, "moveup"},
		{PtzAction.MoveRightUp, "move_rightup"},
		{PtzAction.MoveRight, "moveright"},
		{PtzAction.MoveRightDown, "move_rightdown"},
		{PtzAction.MoveDown, "movedown"},
		{PtzAction.MoveLeftDown, "move_leftdown"},
		{PtzAction.StopMove, "movestop"},
		//zoom
		{ZoomAction.Tele, "zoomtele"},
		{ZoomAction.Wide, "zoomwide"},
		{ZoomAction.Stop, "zoomstop"},
		//focus
		{FocusAction.Auto, "focusauto"},
		{FocusAction.Near, "focusnear"},
		{FocusAction.Far, "focusfar"},
		{FocusAction.Stop, "focusstop"}
	};
}
