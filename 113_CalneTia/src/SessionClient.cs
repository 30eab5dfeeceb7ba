/*
 * Runs a login-based session against an HTTP API over one shared HttpClient, with every URL built
 * from the same base address. LoginAsync posts the credentials as JSON and returns the session id
 * read from the "bs-session-id" response header. That id must then be passed to StartEventsAsync
 * or LogoutAsync, which post it back in the same header through SendPostAsync. Each call reads the
 * body before checking the status, so an HttpRequestException is rethrown as HttpApiException
 * carrying the URL and the body.
 */
using Newtonsoft.Json;
using CalneTia.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

internal class SessionClient
{
    private readonly string userName;
    private readonly string password;
    private readonly HttpClient httpClient;
    private readonly string baseUrl;
    public SessionClient(string host, string userName, string password, bool useSecureConnection)
    {
        this.userName = userName;
        this.password = password;
        string scheme = useSecureConnection ? "https" : "http";
        baseUrl = string.Format("{0}://{1}", scheme, host);
        httpClient = BiostarHttpClientFactory.CreateHttpClient();
    }

    public async Task<string> LoginAsync(CancellationToken cancellationToken)
    {
        string loginApiUrl = string.Format("{0}/api/login", baseUrl);
        // Doubled braces are literal braces in string.Format, and JsonConvert.ToString quotes and
        // escapes each value, so a user name a"b is written as "a\"b" and keeps the JSON valid.
        string loginPayload = string.Format("{{ \"User\": {{ \"login_id\": {0}, \"password\": {1} }}}}", JsonConvert.ToString(userName), JsonConvert.ToString(password));
        StringContent strCont = new StringContent(loginPayload);
        strCont.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        HttpResponseMessage resp = await httpClient.PostAsync(loginApiUrl, strCont, cancellationToken);
        string responseContent = string.Empty;
        try
        {
            // The body is read before EnsureSuccessStatusCode so that a failing status still
            // leaves responseContent filled for the exception.
            responseContent = await resp.Content.ReadAsStringAsync();
            ResponseChecker.ValidateResponse(responseContent);
            resp.EnsureSuccessStatusCode();
        }
        catch (HttpRequestException ex)
        {
            // Only HttpRequestException is wrapped here, and other exception types pass through
            // unchanged.
            throw new HttpApiException("Biostar. SessionClient. Error creating login session", ex, loginApiUrl, responseContent);
        }
        // GetValues throws if the header is absent, and First takes the first value if it is
        // repeated.
        IEnumerable<string> hs = resp.Headers.GetValues("bs-session-id");
        string sid = hs.First<string>();
        AppLogger.Logger.LogDebug(string.Format("Successfuly created Login Session={0} ", sid));
        return sid;
    }

    public async Task StartEventsAsync(string sessionId, CancellationToken cancellationToken)
    {
        string url = string.Format("{0}/api/events/start", baseUrl);
        await SendPostAsync(url, sessionId, cancellationToken);
    }

    public async Task LogoutAsync(string sessionId, CancellationToken cancellationToken)
    {
        string url = string.Format("{0}/api/logout", baseUrl);
        await SendPostAsync(url, sessionId, cancellationToken);
    }

    private async Task SendPostAsync(string url, string sessionId, CancellationToken cancellationToken)
    {
        HttpRequestMessage hrm = new HttpRequestMessage
        {
            Method = HttpMethod.Post,
            RequestUri = new Uri(url),
            Headers = {
            {
                "bs-session-id",
                sessionId
            },
            {
                HttpRequestHeader.Accept.ToString(),
                "application/json"}
            }
        };
        HttpResponseMessage resp = await httpClient.SendAsync(hrm, cancellationToken);
        string responseContent = string.Empty;
        try
        {
            responseContent = await resp.Content.ReadAsStringAsync();
            ResponseChecker.ValidateResponse(responseContent);
            resp.EnsureSuccessStatusCode();
        }
        catch (HttpRequestException ex)
        {
            throw new HttpApiException("Biostar. SessionClient. Error while sending POST request", ex, url, responseContent);
        }
    }

    /// <summary>
    /// Copies host, credentials and the secure-connection flag from the settings object into a new
    /// client.
    /// </summary>
    public static SessionClient FromSettings(BiostarGeneralSettings settings)
    {
        return new SessionClient(settings.Host, settings.UserName, settings.Password, settings.IsSecureConnectionEnabled);
    }
}
