/*
 * Switches a camera's alarm output on or off through its web interface. SetOutput first calls
 * GetSessionId2, which logs in with a form POST and reads a numeric session id out of the returned
 * page. It then posts the alarm flag, the 1-based output number and that id, and accepts only the
 * reply "nRet=0". No session is kept: every SetOutput call logs in again.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;

class CameraAlarmOutputController : DigitalOutputsControllerBase
{
	#region implementation of CameraAlarmOutputController

	/// <summary>
	/// One client carries both the login request and the alarm command on every call.
	/// </summary>
	private readonly CgiWebClient _commandExecutor = new CgiWebClient();
	public CameraAlarmOutputController(ConnectionParameters connectionParameters)
	{
		ConParams = connectionParameters;
		// The device offers no way to read output states back, so only writes are advertised.
		Capabilities.OutputsStatesRequestSupported = false;
	}
	public override void SetOutput(Int32 outputNumberAbsoluteBase0, int switchedOn)
	{
		// A failed login usually ends in an exception thrown from GetSessionId2 itself, so this
		// check only catches a device that literally reports "0".
		Int32 sessionId = GetSessionId2();
		if (sessionId == 0)
			throw new DigitalOutputsControllerException(String.Format("Идентификатор сессии равен нулю: {0}", sessionId));

		// The device numbers outputs from 1, so absolute output 0 becomes AlarmOutId 1.
		Int32 outId = outputNumberAbsoluteBase0 + 1;
		string path = "/asppage/common/Ajax_getAlarm_Request.asp";
		// switchedOn is sent as given (for example 1 or 0), and the device type is fixed at 1.
		string postData = String.Format("AlarmOutFlag={0}&AlarmOutId={1}&AlarmOutDeviceType={2}&ID={3}", switchedOn, outId, 1, sessionId);
		RequestSettings webRequest = new RequestSettings(ConParams, path);
		webRequest.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
		// The referer points at the alarm I/O page with the same output and session ids.
		webRequest.RequestReferer = String.Format("{0}/asppage/common/alarmIOparam.asp?alarminid={1}&alarmoutid={2}&ret={3}&ID={4}", ConParams.Address, 1, outId, 1, sessionId);

		WebRequest request = WebRequestFactory.CreatePostRequest(webRequest);
		HttpPostBodyWriter postBodyWriter = new HttpPostBodyWriter(postData);
		String response = _commandExecutor.PerformHttpCommand(request, postBodyWriter);
		// The match ignores case but nothing else, so any extra text or whitespace in the reply
		// counts as a failure.
		if (!response.Equals("nRet=0", StringComparison.InvariantCultureIgnoreCase))
			throw new DigitalOutputsControllerException(String.Format("Неверный ответ с камеры: {0}", response));
	}

	/// <summary>
	/// Получение идентификатора сессии с камеры
	/// </summary>
	private Int32 GetSessionId2()
	{
		string path = "/goform/WEB_UsrLoginProc";
		// Credentials are URL-escaped, and a null login or password is sent as empty.
		string postData = String.Format("LanguageParam={0}&UserName={1}&Password={2}&B1={3}&languageType={4}", 1, Uri.EscapeDataString(ConParams.Login ?? String.Empty), Uri.EscapeDataString(ConParams.Password ?? String.Empty), "Login", 1);
		RequestSettings webRequest = new RequestSettings(ConParams, path);
		webRequest.ContentType = "application/x-www-form-urlencoded";
		webRequest.RequestReferer = String.Format("{0}/asppage/common/login.asp?id={1}&ret={2}", ConParams.Address, 1, 1);

		WebRequest request = WebRequestFactory.CreatePostRequest(webRequest);
		HttpPostBodyWriter postBodyWriter = new HttpPostBodyWriter(postData);

		string response = _commandExecutor.PerformHttpCommand(request, postBodyWriter);

		// The pattern captures the digits in a text like vID = "1234", which gives 1234.
		string sessionIdPattern = "vID = \"(?<id>\\d*)\"";

		Regex regex = new Regex(sessionIdPattern);
		Match match = regex.Match(response);

		// With no match this value is empty, and Convert.ToInt32 then throws FormatException; too
		// many digits throw OverflowException.
		string sessionIdValue = match.Groups["id"].Value;
		return Convert.ToInt32(sessionIdValue);
	}
	#endregion
}
