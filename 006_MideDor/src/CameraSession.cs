/*
 * Keeps a logged-in session with the camera's web interface. Login runs its steps in order: it
 * posts the credentials and keeps the returned session id, asks the CGI endpoint for the numeric
 * user id, saves that id into the server session, and only then starts a timer. Every request
 * carries the session id as a PHPSESSID cookie, and CGI commands also pass the numeric id as their
 * session argument. Logout disposes the timer and calls the logout page.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Newtonsoft.Json;

internal class CameraSession
{
    private readonly ConnectionParameters _conPrams;

    /// <summary>
    /// Milliseconds, used as both the first delay and the repeat period, so the first keep-alive
    /// fires 4 s after a successful Login.
    /// </summary>
    private const int KeepAliveInterval = 4000;

    /// <summary>
    /// Replaced on each successful Login; both Login and Logout dispose the current one.
    /// </summary>
    private Timer keepAliveTimer;

    public const string SessionCookieFormat = "PHPSESSID={0}";

    /// <summary>
    /// Set by Authenticate from the login reply's "id" and sent as the cookie on every later
    /// request.
    /// </summary>
    private string sessionId;

    /// <summary>
    /// Numeric id from the WhoAmI reply; keep-alive and save-session requests send it as their
    /// session value.
    /// </summary>
    private int userId;

    public string SessionId
    {
        get
        {
            return sessionId;
        }
        private set
        {
            sessionId = value;
        }
    }

    public int UserId
    {
        get
        {
            return userId;
        }
        private set
        {
            userId = value;
        }
    }

    private readonly CgiWebClient httpClient = new CgiWebClient();

    /// <summary>
    /// Captures the digits after an "id" key, allowing whitespace around the colon; for example
    /// {"id" : 42} yields 42.
    /// </summary>
    private readonly Regex idRegex =
        new Regex("\"id\"\\s*:\\s*(?<id>\\d+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public CameraSession(ConnectionParameters conParams)
    {
        _conPrams = conParams;
    }

    public bool Login()
    {
        // Disposing the earlier timer first means a repeated Login never leaves two timers sending
        // keep-alives.
        keepAliveTimer?.Dispose();
        if (!Authenticate())
        {
            return false;
        }

        // The timer starts only after InitCgiSession succeeds, so keep-alive requests carry a valid
        // UserId.
        if (!InitCgiSession())
        {
            return false;
        }

        keepAliveTimer = new Timer(OnKeepAlive, null, KeepAliveInterval, KeepAliveInterval);
        return true;
    }

    private bool Authenticate()
    {
        string loginPath = "/api/login";
        // Credentials are URL-encoded, so characters such as '&' or '=' in them do not change the
        // form fields.
        string formData = $"username={WebUtility.UrlEncode(_conPrams.Login)}&password={WebUtility.UrlEncode(_conPrams.Password)}&hosttype=falcon";
        string responseJson = HttpRequestExecutor.ExecutePostRequest(httpClient, _conPrams, loginPath, formData);
        LoginResponse response = JsonConvert.DeserializeObject<LoginResponse>(responseJson);
        // The session id is stored before the error flag is checked, so it is kept even when Login
        // then returns false.
        SessionId = response.SessionId;
        return !response.HasError;
    }

    private bool InitCgiSession()
    {
        UserId = RequestUserId();
        return SaveCgiSession();
    }

    private int RequestUserId()
    {
        // nocache and _ both get the current Unix time in milliseconds, so each WhoAmI URL is
        // distinct.
        string url = string.Format("Nexus.cgi?action=SERVERWhoAmI&nocache={0}&_={0}", UnixTimeConverter.ToUnixMilliseconds(DateTime.UtcNow));
        string reply = ExecuteGet(url);
        Match match = idRegex.Match(reply);
        if (match.Success)
        {
            // int.Parse throws OverflowException if the digits exceed the int range.
            return int.Parse(match.Groups["id"].Value);
        }

        // With no id in the reply this throws, so Login ends with an exception rather than
        // returning false.
        throw new Exception();
    }

    private bool SaveCgiSession()
    {
        string path = "/api/login/session/save";
        RequestSettings requestSettings = new RequestSettings(_conPrams, path);
        requestSettings.SetCookie(string.Format("PHPSESSID={0}", SessionId));
        WebRequest req = WebRequestFactory.CreatePostRequest(requestSettings);
        WebRequestData dataForPostRequest = new WebRequestData(
            $"ses%5Bcgisession%5D={UserId}");
        string responseJson = httpClient.DownloadString(req, dataForPostRequest);
        LoginResponse response = JsonConvert.DeserializeObject<LoginResponse>(responseJson);
        return !response.HasError;
    }

    public void RequestLastNmea()
    {
        // Uses UserId, so it is only meaningful after InitCgiSession has run.
        string url = string.Format("/Nexus.cgi?action=SERVERLastNMEAGet&session={0}&nocache={1}&_={1}", UserId, UnixTimeConverter.ToUnixMilliseconds(DateTime.UtcNow));
        ExecuteGet(url);
    }

    private string ExecuteGet(string path)
    {
        RequestSettings requestSettings = new RequestSettings(_conPrams, path);
        requestSettings.SetCookie(string.Format("PHPSESSID={0}", SessionId));
        WebRequest req = WebRequestFactory.CreateGetRequest(requestSettings);
        return httpClient.DownloadString(req);
    }

    public void Logout()
    {
        // The timer is null if Login never got past the CGI session set-up.
        keepAliveTimer?.Dispose();
        ExecuteGet("/logout");
    }

    /// <summary>
    /// Runs on a thread-pool thread; an exception thrown by a keep-alive request is caught here.
    /// </summary>
    private void OnKeepAlive(object state)
    {
        // Catching here stops an exception on a pool thread from ending the process, and the timer
        // keeps firing.
        try
        {
            RequestLastNmea();
        }
        catch (Exception)
        {
        }
    }
}
