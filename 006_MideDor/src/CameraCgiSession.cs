/*
 * Keeps a cookie-based session with a camera's param.cgi interface and reads its Event and Image
 * parameter groups through it. Every read goes through MakeRequest, which sends the stored cookie
 * in an ISPN header; when the reply contains "Result=-1" it calls DoLogin to get a new cookie and
 * repeats the request once. DoLogin sends the login and password in the query string and parses
 * the cookie out of the reply text. Dispose sends a logout over the same path, so it can itself
 * trigger a login first.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

public class CameraCgiSession : IDisposable
{
	private readonly ConnectionParameters _conParams;

	/// <summary>
	/// Null until the first login, so the first request carries an empty ISPN value; it is replaced
	/// on each DoLogin run and becomes empty if the login reply has no Cookie part.
	/// </summary>
	private string _sessionCookie;

	private readonly CgiWebClient _httpHelper = new CgiWebClient();

	public CameraCgiSession(ConnectionParameters conParams)
	{
		_conParams = conParams;
	}

	public string GetEventsConfigXml()
	{
		return MakeRequest("/cgi-bin/param.cgi?Mode=List&Group=Event");
	}

	/// <summary>
	/// Only CgiCommandExecutorException is turned into false, with xml left null; any other
	/// exception propagates, and a null reply still returns true.
	/// </summary>
	public bool GetProfilesXml(out string xml)
	{
		xml = null;
		try
		{
			xml = MakeRequest("/cgi-bin/param.cgi?Mode=List&Group=Image");
		}
		catch (CgiCommandExecutorException error)
		{
			Logger.WriteExceptionInfo(error, "Не удалось получить от камеры информацию о потоках");
			return false;
		}
		return true;
	}

	private string MakeRequest(string request)
	{
		CgiRequest2 cgiCommandExecutor = new CgiRequest2(_conParams, request);
		cgiCommandExecutor.AddToHeaders($"ISPN={_sessionCookie}");
		cgiCommandExecutor.SetTimeout(true);
		CgiRequest2 cgiCommandExecutor2 = cgiCommandExecutor;
		WebRequest httprequest = WebRequestFactory.CreateWebRequest(cgiCommandExecutor2);
		string text = _httpHelper.SendRequestAndGetResponce(httprequest);
		// Only one retry is made: if the second reply also reports Result=-1, it is returned as
		// is.
		if (text != null && text.Contains("Result=-1"))
		{
			DoLogin();
			// The retry goes out as a fresh request object that carries only the new ISPN value.
			cgiCommandExecutor2 = new CgiRequest2(_conParams, request);
			cgiCommandExecutor2.AddToHeaders($"ISPN={_sessionCookie}");
			cgiCommandExecutor2.SetTimeout(true);
			text = _httpHelper.SendRequestAndGetResponce(WebRequestFactory.CreateWebRequest(cgiCommandExecutor2));
		}
		return text;
	}

	private void DoLogin()
	{
		string value = MakeSourceKey();
		CgiRequest2 cgiCommandExecutor = new CgiRequest2(_conParams, $"/cgi-bin/param.cgi?Mode=Login&ID={Uri.EscapeDataString(_conParams.Login ?? string.Empty)}&PWD={Uri.EscapeDataString(_conParams.Password ?? string.Empty)}");
		// The login request carries the key from MakeSourceKey in ISPN instead of the session
		// cookie.
		cgiCommandExecutor.AddToHeaders($"ISPN={value}");
		cgiCommandExecutor.SetTimeout(true);
		CgiRequest2 cgiCommandExecutor2 = cgiCommandExecutor;
		string input = _httpHelper.SendRequestAndGetResponce(WebRequestFactory.CreateWebRequest(cgiCommandExecutor2));
		// The cookie is the text after "<br>Cookie=" up to the last "<br>" on that line, because
		// .+ is greedy. No match yields an empty string, and a null reply makes Regex.Match throw.
		_sessionCookie = Regex.Match(input, "<br>Cookie=(?<ispn>.+)<br>", RegexOptions.IgnoreCase).Groups["ispn"].Value;
	}

	private string MakeSourceKey()
	{
		long value = (long)UnixTimeConverter.ToUnixMilliseconds(DateTime.UtcNow);
		// Login, a colon, the password, then the current Unix time in milliseconds with no
		// separator after the password; a null login or password adds nothing.
		return $"{_conParams.Login}:{_conParams.Password}{value}";
	}

	public void Dispose()
	{
		MakeRequest("/cgi-bin/param.cgi?Mode=Logout");
	}
}
