/*
 * Establishes and keeps alive the two-part session that the camera's web API needs. Login posts
 * credentials to /api/login and keeps the returned id as the PHPSESSID cookie. It then asks
 * SERVERWhoAmI for a numeric CGI session id, binds that id to the PHP session via
 * /api/login/session/save, and starts a timer that polls SERVERLastNMEAGet every 4 seconds.
 * SessionId and CgiSessionId are read by the PTZ controller for its own requests, so Login must
 * succeed before those requests are made. Logout stops the timer and calls /logout.
 */
using System;
using System.Threading;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;
using HttpRequestSender = CgiWebClient;

internal class NexusSession
{
    private readonly ConnectionParameters _conPrams;
    private const int CgiKeepAlivePeriod = 4000;
    private Timer _cgiKeepAliveTimer;

    public string SessionId { get; private set; }
    public int CgiSessionId { get; private set; }

    public const string JreqCookiePhpSessIdFmt = "PHPSESSID={0}";
    private readonly HttpRequestSender _requestSender = new HttpRequestSender();
    private readonly Regex _regexCgiSession = new Regex("\"id\"\\s*:\\s*(?<id>\\d+)",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public NexusSession(ConnectionParameters conParams)
    {
        _conPrams = conParams;
    }

    public bool Login()
    {
        // Disposing any earlier timer lets Login be repeated without leaving two keep-alive timers
        // running.
        _cgiKeepAliveTimer?.Dispose();
        if (!ReceiveAccessKey())
        {
            return false;
        }
        // The keep-alive timer starts only once the CGI session is bound; its first tick comes 4 s
        // later.
        if (!StartKeepAliveHandshakingAndReceiveSessionID())
        {
            return false;
        }
        _cgiKeepAliveTimer = new Timer(OnKeepAliveTimer, null, CgiKeepAlivePeriod, CgiKeepAlivePeriod);

        return true;
    }

    private bool ReceiveAccessKey()
    {
        const string url = "/api/login";
        // Credentials are URL-escaped for the form body, and a null login or password is sent as
        // an empty value.
        var jpost = String.Format("username={0}&password={1}&hosttype=falcon",
            Uri.EscapeDataString(_conPrams.Login ?? String.Empty), Uri.EscapeDataString(_conPrams.Password ?? String.Empty));
        var strResp = HttpRequestHelper.ExecutePostRequest(_requestSender, _conPrams, url, jpost);
        var r = JsonConvert.DeserializeObject<LoginResponse>(strResp);
        // The session id is stored even when the reply reports an error.
        SessionId = r.SessionId;
        return r.HasError == false;
    }

    private bool StartKeepAliveHandshakingAndReceiveSessionID()
    {
        CgiSessionId = GetSessionId();
        return ChangeParamsForGivenSessionId();
    }

    private int GetSessionId()
    {
        // The same millisecond timestamp fills both nocache and _, so the URL changes on each
        // call.
        var url = String.Format("Nexus.cgi?action=SERVERWhoAmI&nocache={0}&_={0}", UnixTimeConverter.ToUnixMilliseconds(DateTime.UtcNow));
        var res = ExecuteJyCamRequest(url);

        // Takes the first "id": number from the raw reply text; for example, {"id" : 42} yields
        // 42. A missing match, or a digit run beyond int range, throws out of Login.
        var match = _regexCgiSession.Match(res);

        if (match.Success)
        {
            int sessId = Int32.Parse(match.Groups["id"].Value);

            return sessId;
        }
        throw new Exception();
    }

    private bool ChangeParamsForGivenSessionId()
    {
        const string url = "/api/login/session/save";

        var cgiRequest = new CgiRequest2(_conPrams, url);
        cgiRequest.SetCookie(String.Format(JreqCookiePhpSessIdFmt, SessionId));

        var req = WebRequestFactory.CreatePostRequest(cgiRequest);

        // The form field ses[cgisession], with its brackets URL-encoded, carries the CGI id that
        // is bound to this PHP session.
        var formContent = new WebRequestData(String.Format("ses%5Bcgisession%5D={0}", CgiSessionId));
        var strResp = _requestSender.DownloadString(req, formContent, null, null);

        var r = JsonConvert.DeserializeObject<LoginResponse>(strResp);
        return r.HasError == false;
    }

    public void KeepAlive()
    {
        var url = String.Format("/Nexus.cgi?action=SERVERLastNMEAGet&session={0}&nocache={1}&_={1}", CgiSessionId, UnixTimeConverter.ToUnixMilliseconds(DateTime.UtcNow));
        ExecuteJyCamRequest(url);
    }

    private string ExecuteJyCamRequest(string url)
    {
        var cgiRequest = new CgiRequest2(_conPrams, url);
        cgiRequest.SetCookie(String.Format(JreqCookiePhpSessIdFmt, SessionId));
        var req = WebRequestFactory.CreateWebRequest(cgiRequest);
        var strResp = _requestSender.DownloadString(req, null, null, null);

        return strResp;
    }

    public void Logout()
    {
        // The timer is null if Login never bound the CGI session.
        _cgiKeepAliveTimer?.Dispose();

        var url = "/logout";
        // Sent with the PHP session cookie, after the keep-alive timer has been stopped.
        ExecuteJyCamRequest(url);
    }

    private void OnKeepAliveTimer(object state)
    {
        // Failures are swallowed so that an exception cannot escape the thread-pool timer callback
        // and end the process; the next tick simply tries again.
        try
        {
            KeepAlive();
        }
        catch (Exception)
        {
        }
    }
}
