/*
 * Speaks JSON-RPC to the camera over HTTPS. EnsureLoggedIn runs a two-step global.login: the first
 * request, without a password, returns a realm, a random value and a session, and the second sends
 * a hash of the credentials together with that session. The session and cookie token saved between
 * the steps are attached by Invoke to each call posted to /RPC2, so EnsureLoggedIn has to come
 * before Invoke and Logout.
 */
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IRequestSender = CgiWebClient;
using JsonRequestContent = WebRequestData;

internal class CameraRpcClient
{
    private const string LoginPath = "/RPC2_Login";
    private readonly IRequestSender _commandExecutor;
    private readonly ConnectionParameters _conParams;
    /// <summary>
    /// Cookie value for each request: the challenge reply's Token, or the session's text when no
    /// token came.
    /// </summary>
    private string _sessionToken;
    private object _session;
    /// <summary>
    /// StoreSession switches this to DhWebClientSessionID when a challenge reply has no token, and
    /// nothing switches it back for later logins.
    /// </summary>
    private string _sessionCookieName = "SessionID";

    public CameraRpcClient(
        ConnectionParameters conParams,
        IRequestSender commandExecutor)
    {
        _conParams = conParams;
        _commandExecutor = commandExecutor;
    }

    public void EnsureLoggedIn()
    {
        string challengeResponse = RequestLoginChallenge();
        DigestAuth auth = ParseDigestAuth(challengeResponse);
        // Has to run before SendLogin, which sends the stored session and puts the token in its
        // cookie.
        StoreSession(challengeResponse);
        string loginResponse = SendLogin(auth);
        string error;
        if (!IsLoginSuccessful(loginResponse, out error))
        {
            throw new Gardalor.IpDevices.Exceptions.UnauthorizedException(error);
        }
    }

    public void Logout()
    {
        // Uses the fixed id 10001 instead of the caller's counter.
        RpcCall call = new RpcCall { Method = "global.logout", Session = _session, Id = 10001L };
        Invoke<BooleanResponse>(call);
    }

    public TResponse Invoke<TResponse>(RpcCall call)
    {
        // Overwrites any session set by the caller, so every call carries the one stored by the
        // latest login.
        call.Session = _session;
        string json = JsonConvert.SerializeObject(call);
        JsonRequestContent content = new JsonRequestContent(json);
        CgiRequest2 request = CreateRequest("/RPC2", _sessionToken);
        string responseText = HttpRequestHelper.ExecutePostRequestBody(_commandExecutor, request, content);
        TResponse response = JsonConvert.DeserializeObject<TResponse>(responseText);
        return response;
    }

    private static bool IsLoginSuccessful(string responseText, out string error)
    {
        error = string.Empty;
        LoginResponse2 response = JsonConvert.DeserializeObject<LoginResponse2>(responseText);
        // Success is decided only by the absence of an Error object in the reply.
        if (response.Error == null)
        {
            return true;
        }
        error = string.Format("Authorization error: {0}; Code: {1}", response.Error.Message, response.Error.Code);
        return false;
    }

    /// <summary>
    /// Hash of login:random:hash(login:realm:password).
    /// </summary>
    private static string ComputeAuthHash(string login, string password, string realm, string random)
    {
        return BasicAuthEncoder.ComputeMd5Hash(
                   login + ":" + random + ":" +
                   BasicAuthEncoder.ComputeMd5Hash(login + ":" + realm + ":" + password)
               );
    }

    private static DigestAuth ParseDigestAuth(string responseText)
    {
        LoginResponse2 response = JsonConvert.DeserializeObject<LoginResponse2>(responseText);
        if (response?.Params == null)
        {
            throw new Gardalor.IpDevices.Exceptions.UnauthorizedException("Error while receiving auth params");
        }
        // The cast holds when Params is a JSON object; DigestAuth then provides the Realm and
        // Random used by the hash.
        JObject authParams = (JObject)response.Params;
        DigestAuth auth = authParams.ToObject<DigestAuth>();
        return auth;
    }

    /// <summary>
    /// A null password builds the challenge request and the computed hash builds the answer; both
    /// are sent with id 1.
    /// </summary>
    private static JsonRequestContent CreateLoginContent(string login, string password = null, object session = null)
    {
        LoginParams loginParams = new LoginParams
        {
            UserName = login,
            Password = password,
            ClientType = "Web3.0"
        };
        RpcCall call = new RpcCall
        {
            Method = "global.login",
            Params = loginParams,
            Id = 1L,
            Session = session
        };
        string json = JsonConvert.SerializeObject(call);
        JsonRequestContent content = new JsonRequestContent(json);
        return content;
    }

    private string RequestLoginChallenge()
    {
        JsonRequestContent content = CreateLoginContent(_conParams.Login, null, null);
        // No token exists yet, so the cookie names the session cookie without a value.
        CgiRequest2 request = CreateRequest(LoginPath);
        string responseText = HttpRequestHelper.ExecutePostRequestBody(_commandExecutor, request, content);
        return responseText;
    }

    private string SendLogin(DigestAuth auth)
    {
        string hash = ComputeAuthHash(_conParams.Login, _conParams.Password, auth.Realm, auth.Random);
        JsonRequestContent content = CreateLoginContent(_conParams.Login, hash, _session);
        CgiRequest2 request = CreateRequest(LoginPath, _sessionToken);
        string responseText = HttpRequestHelper.ExecutePostRequestBody(_commandExecutor, request, content);
        return responseText;
    }

    private void StoreSession(string responseText)
    {
        LoginResponse2 response = JsonConvert.DeserializeObject<LoginResponse2>(responseText);
        bool hasNoToken = string.IsNullOrEmpty(response.Token);
        if (hasNoToken)
        {
            _sessionToken = response.Session.ToString();
            _sessionCookieName = "DhWebClientSessionID";
        }
        else
        {
            _sessionToken = response.Token;
        }
        // Stored as the deserialized object so it goes back out in the same JSON form on later
        // calls.
        _session = response.Session;
    }

    private CgiRequest2 CreateRequest(string path, string sessionToken = null)
    {
        // Address is placed right after the scheme and the path is appended, so any port has to be
        // part of Address.
        string url = string.Format("https://{0}{1}", _conParams.Address, path);
        CgiRequest2 request = new CgiRequest2(url, _conParams.IsIpv6Enabled);
        request.SetNarrow(_conParams.IsNarrow);
        request.SetCookie(string.Format("{0}={1}; username={2}", _sessionCookieName, sessionToken, _conParams.Login));
        // HTTP credentials go on every request in addition to the hashed RPC login.
        request.SetCredentials(new NetworkCredential(_conParams.Login, _conParams.Password));
        return request;
    }
}
