/*
 * Talks to the device's LAPI over plain HTTP with digest authentication. Each request first goes
 * out as it stands. A 401 reply's WWW-Authenticate header is parsed into an authenticator kept in
 * a field, and the request is sent once more with an Authorization header. Later requests reuse
 * that authenticator from the start, so they carry credentials without another challenge.
 * GetLoginNonce relies on this to read the nonce from the challenge to an empty login request.
 */
using System;
using System.IO;
using System.Net;

using Gardalor.ArchiveDownloading.Cgi;
using Gardalor.RealTimeFrameProviding;

using Basic;

public class DeviceHttpClient
{
    private readonly string _baseAddress;
    private readonly NetworkCredential _credential;
    private readonly int _channelNum;
    /// <summary>
    /// Null until the first 401 reply; replaced on each later challenge.
    /// </summary>
    private DigestAuthenticator2 _authenticator;

    public DeviceHttpClient(ConnectionParameters conParams)
    {
        _channelNum = conParams.ChannelNum;

        string ipAddress = ConnectionHelper.GetIpAddress(conParams);
        int apiPort = ConnectionHelper.GetNetworkPortFromAddress(conParams, 80);
        // The port is taken from the configured address, with 80 passed as the default.
        _baseAddress = string.Format("http://{0}:{1}", ipAddress, apiPort);
        _credential = ConnectionHelper.GetCredential(conParams);
    }

    public string GetLoginNonce()
    {
        // Пустой запрос только для получения вызова заголовка для дальнейшего вычисления кода авторизации
        ExecuteRequest("PUT", @"/LAPI/V1.0/System/Security/Login", "");
        // _authenticator is set only when a request gets a 401 challenge, so this nonce comes from
        // the challenge to the login request.
        return _authenticator.Nonce;
    }


    public string SearchRecords(string url, DateTime startTime, DateTime endTime, string login, string userLoginHandle)
    {
        string requestBody = BuildSearchRequestBody(startTime, endTime, login, userLoginHandle);
        string response = ExecuteRequest("POST", url, requestBody);

        return response;
    }

    /// <summary>
    /// Form body for search command 78 with the range as Unix seconds and u32StorStream fixed at 0.
    /// </summary>
    private string BuildSearchRequestBody(DateTime startTime, DateTime endTime, string login, string userLoginHandle)
    {
        // Same channel code as the CGI search body: channel 1 gives 1100010001000001.
        string packageHeaders = string.Format("1100{0:x2}00010000{1:x2}", _channelNum, _channelNum);
        long fromTime = UnixTimeConverter.ToUnixSeconds(startTime);
        long toTime = UnixTimeConverter.ToUnixSeconds(endTime);

        string body = string.Format("json={{" +
                                    "\"cmd\":78," +
                                    "\"astResourceCode\":[\"{0}\"]," +
                                    "\"focusCamCode\":\"{0}\"," +
                                    "\"u32RecordType\":0," +
                                    "\"u32StoretypeCount\":0," +
                                    "\"u32Task_No\":{1}," +
                                    "\"u32Begin\":{2}," +
                                    "\"u32End\":{3}," +
                                    "\"u32StorStream\":0," +
                                    "\"szUserName\":\"{4}\"," +
                                    "\"u32UserLoginHandle\":{5}" +
                                    "}}",
                                    packageHeaders, userLoginHandle, fromTime, toTime, _credential.UserName, login);

        return body;
    }

    private static string ReadResponseText(WebResponse response)
    {
        Stream stream = response.GetResponseStream();
        // A response without a stream yields an empty string rather than null.
        if (stream == null)
        {
            return string.Empty;
        }

        using (StreamReader reader = new StreamReader(stream))
        {
            return reader.ReadToEnd();
        }
    }

    private static void WriteRequestBody(WebRequest request, string text)
    {
        // Null or empty bodies leave the request stream untouched, so such requests send no
        // content.
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        Stream stream = request.GetRequestStream();

        using (StreamWriter writer = new StreamWriter(stream))
        {
            writer.Write(text);
        }
    }

    /// <summary>
    /// Returns the response text, or an empty string after logging when no response arrives or the
    /// status is neither 200 nor 401.
    /// </summary>
    private string ExecuteRequest(string method, string path, string body = "")
    {
        string uri = _baseAddress + path;
        Uri requestUri = new Uri(uri);

        string errorMessage = string.Format("Error while executing request: {0} {1}", method, path);

        HttpWebResponse response;
        if (!TrySendRequest(requestUri, method, body, out response))
        {
            Logger.LogError(errorMessage);
            return string.Empty;
        }

        if (response.StatusCode == HttpStatusCode.OK)
        {
            string text = ReadResponseText(response);
            return text;
        }

        // Only 401 leads to a retry; other statuses are logged and give an empty result.
        if (response.StatusCode != HttpStatusCode.Unauthorized)
        {
            Logger.LogError(string.Format("Request error, HTTP status code: {0}", response.StatusCode));
            return string.Empty;
        }

        // NOTE Предполагается, что полученные данные по ключу "WWW-Authenticate"
        // одинаковые для первого и второго запроса: и для того, в котором получили ошибку,
        // и после внесения ответа на вызов
        UpdateAuthenticator(response, uri);

        // NOTE Выполняем второй запрос
        if (TrySendRequest(requestUri, method, body, out response))
        {
            // The retried response is read whatever its status, since TrySendRequest reports
            // success for any reply that carries a response.
            string text = ReadResponseText(response);
            return text;
        }

        // NOTE Вызов none не должен дважды получать ошибку
        Logger.LogError(errorMessage);
        // Reached only when the retry gets no response at all.
        return string.Empty;
    }

    private void UpdateAuthenticator(WebResponse response, string uri)
    {
        string authenticationHeader = response.Headers["WWW-Authenticate"];
        AuthenticationParser authenticator = new AuthenticationParser(_credential, uri);
        // The cast assumes the header describes digest authentication.
        _authenticator = (DigestAuthenticator2)authenticator.GetAuthenticationProvider(authenticationHeader);
    }

    private bool TrySendRequest(Uri requestUri, string method, string body, out HttpWebResponse httpWebResponse)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUri);
        request.Method = method;

        WriteRequestBody(request, body);

        // A header is added only once a challenge has supplied a nonce; the value is computed for
        // each request from the HTTP method.
        bool hasAuthenticationRights = _authenticator != null && !string.IsNullOrEmpty(_authenticator.Nonce);

        if (hasAuthenticationRights)
        {
            string authentication = _authenticator.Process(method);
            request.Headers.Add("Authorization", authentication);
        }

        try
        {
            httpWebResponse = (HttpWebResponse)request.GetResponse();
        }
        catch (WebException exc)
        {
            // A WebException that carries a response (e.g. 401 or 500) is treated as an answer so
            // ExecuteRequest can check its status; without one, as on a connection failure, the
            // send counts as failed.
            if (exc.Response == null)
            {
                httpWebResponse = null;
                return false;
            }

            httpWebResponse = (HttpWebResponse)exc.Response;
        }

        return true;
    }
}
