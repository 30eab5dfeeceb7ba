/*
 * Wraps the camera's JSON RPC over HTTP or HTTPS. Each public getter logs in, sends one request,
 * logs out again, and then reads its value out of the raw response text. Login is a two-step
 * challenge: the first reply gives realm, random and session, and the second call sends an MD5
 * digest with that session. _useHttps is shared by all calls and flips when a login fails on the
 * current scheme. Most getters read the same system.multicall reply from GetNetworkSettings, so
 * every getter call does a full login round.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// <para>Класс помогает работать через HTTP с камерами Bersan.</para>
/// </summary>
public class BersanDeviceClient {
  /// <summary>
  /// Fallback TCP port. The same number is also used as the key into ExternalNetworkPortStorage in
  /// GetTcpPort.
  /// </summary>
  public const int DefaultTcpPort = 37777;

  // Connection Params
  private readonly ConnectionParameters _conParams;
  // Command Executor
  private readonly CgiCommandExecutor _commandExecutor;

  /// <summary>
  /// Starts false, so the first login tries http. Login flips it on failure and leaves it flipped,
  /// so later calls start with the other scheme.
  /// </summary>
  private bool _useHttps;

  // Session ID
  private readonly Regex _sessionRegex = new Regex(@"session\W*\s*:\s*\W*(?<session>[\w\d-]+)");
  /// <summary>
  /// \W* skips quotes and spaces around the key, so a value like "random":"abc-1" yields abc-1;
  /// unlike realm, spaces are not accepted in the value.
  /// </summary>
  private readonly Regex _randomRegex = new Regex(@"random\W*\s*:\s*\W*(?<random>[\w\d-]+)");
  /// <summary>
  /// The realm value class also allows spaces, because realm text can hold several words; it stops
  /// at the first other non-word character, such as the closing quote.
  /// </summary>
  private readonly Regex _realmRegex = new Regex(@"realm\W*\s*:\s*\W*(?<realm>[\w\d -]+)");

  /// <summary>
  /// Конструктор.
  /// </summary>
  /// <param name="conParams">Параметры соединения с камерой.</param>
  /// <param name="commandExecutor">Исполнитель команд.</param>
  public BersanDeviceClient(ConnectionParameters conParams, CgiCommandExecutor commandExecutor = null) {
    _conParams = conParams;
    // Passing null falls back to the executor made by CgiCommandExecutorFactory.
    _commandExecutor = commandExecutor ?? CgiCommandExecutorFactory.Create();
  }

  /// <summary>
  /// A prefix that ends in '='. CreateRequest appends the session id to it to build the cookie;
  /// subclasses may override the name.
  /// </summary>
  protected virtual string SessionCookieName {
    get { return "DhWebClientSessionID="; }
  }

  /// <summary>
  /// The result is the whole raw response body, not a parsed version field.
  /// </summary>
  public bool GetSoftwareVersion(out string softwareVersion) {
    softwareVersion = null;
    string session;
    if (!Login(out session))
      return false;
    CgiRequest2 request = CreateRequest(_useHttps, "/RPC2", session);
    // The session is always quoted here, unlike the FormatSessionId path the other RPC bodies use.
    string body = string.Format("{{\"method\":\"magicBox.getSoftwareVersion\",\"params\":null,\"id\":243,\"session\":\"{0}\"}}", session);
    RequestBody requestBody = new RequestBody(body);
    softwareVersion = HttpRequestHelper.ExecutePost(_commandExecutor, request, requestBody);
    // Logout runs before the empty check, so the session is closed even when the request returned
    // nothing.
    Logout(_useHttps, session);
    if (string.IsNullOrEmpty(softwareVersion)) {
      Logger.LogError("An error occurred while getting SoftwareVersion from Bersan camera.");
      return false;
    }
    return true;
  }

  /// <summary>
  /// Takes the first Height and then Width after MainFormat and before VideoEnable. Because
  /// Singleline is not set, '.' does not cross line breaks, so all of these must sit on one line of
  /// the response.
  /// </summary>
  public Gardalor.IpDevices.Util.Resolution GetResolution() {
    string output;
    if (GetNetworkSettings(out output)) {
      Match match = Regex.Match(output, @"MainFormat.*?Height\x22\s:\s(?<Height>\d+).*?Width\x22\s:\s(?<Width>\d+).*?VideoEnable");
      int height = Basic.ConvertHelper.StringToInt(match.Groups["Height"].Value, 0);
      int width = Basic.ConvertHelper.StringToInt(match.Groups["Width"].Value, 0);
      return new Gardalor.IpDevices.Util.Resolution(width, height);
    }
    Logger.LogError("Could no to get MJPEG stream resolution.", "FBAC01C6-62E8-4062-8D86-95A5A2667DCE");
    return null;
  }

  public int GetRtspPort() {
    string settings;
    if (GetNetworkSettings(out settings)) {
      // Takes the digits after "Port": only when a comma and "RTP follow, which picks that one
      // Port key. 0x226 is both the conversion default and the fallback when no settings could be
      // read.
      string input = Regex.Match(settings, @"(?<=\x22Port\x22\s*:\s*)(\d+)(?=,\s*\x22RTP)").Value;
      return Basic.ConvertHelper.StringToInt(input, 0x226);
    }
    Logger.LogError("Could not to get RTSP port from the device. The dafault port will be used.", "EFA77B14-FFED-43BC-8163-D28650013271");
    return 0x226;
  }

  public int GetTcpPort() {
    // A port that is defined externally wins and skips the device query entirely.
    if (_conParams.ExternalNetworkPortStorage[37777].IsExternallyDefined)
      return _conParams.ExternalNetworkPortStorage[37777].PortValue;
    string output;
    if (GetNetworkSettings(out output)) {
      // The lookbehind allows a quote and any spacing before the colon; the first TCPPort in the
      // response is used.
      string match = Regex.Match(output, @"(?<=TCPPort\""\s*:\s*)(\d+)").ToString();
      return int.Parse(match);
    }
    Logger.LogError("Could not to get TCP port from the device. The dafault port will be used.", "34D601C2-DE8C-48AA-81AD-8BE97E2516C2");
    return DefaultTcpPort;
  }

  public int GetDigitalInputCount() {
    string output;
    if (GetNetworkSettings(out output)) {
      string match = Regex.Match(output, @"(?<=inputs\""\s*:\s*)(\d+)").ToString();
      return int.Parse(match);
    }
    Logger.LogError("An error occurred while getting number of digital inputs.", "10CDD56C-D998-418A-98C8-E16A9F3258D5");
    return 2;
  }

  public int GetDigitalOutputCount() {
    string output;
    if (GetNetworkSettings(out output)) {
      string match = Regex.Match(output, @"(?<=outputs\""\s*:\s*)(\d+)").ToString();
      return int.Parse(match);
    }
    Logger.LogError("An error occurred while getting number of digital outputs.", "0270B7D2-C23E-4857-A391-B874A9A6CC7E");
    return 1;
  }

  public int GetDigitalOutputState() {
    string output;
    if (GetNetworkSettings(out output)) {
      // The first "Mode" key anywhere in the combined multicall reply decides the result.
      string match = Regex.Match(output, @"(?<=Mode\""\s*:\s*)(\d+)").ToString();
      return int.Parse(match);
    }
    Logger.LogError("An error occurred while getting a digital outputs states.", "1B934C63-81D9-49D4-A7ED-B64EF256AB98");
    return 0;
  }

  public bool GetNetworkSettings(out string settings) {
    settings = null;
    string output;
    if (!Login(out output))
      return false;
    CgiRequest2 request = CreateRequest(_useHttps, "/RPC2", output);
    string sessionId = FormatSessionId(output);
    // Batches six calls into one multicall: input slots, output slots, and the DVRIP, RTSP,
    // AlarmOut and Encode configs. The getters search the combined reply text, so they depend on
    // which sub-reply comes first.
    var requestBody = new RequestBody("{\"method\":\"system.multicall\",\"params\":[{\"method\":\"alarm.getInSlots\",\"params\":null,\"session\":" + sessionId + ",\"id\":16},{\"method\":\"alarm.getOutSlots\",\"params\":null,\"session\":" + sessionId + ",\"id\":17},{\"method\":\"configManager.getConfig\",\"params\":{\"name\":\"DVRIP\"},\"session\":" + sessionId + ",\"id\":27}, {\"method\":\"configManager.getConfig\",\"params\":{\"name\":\"RTSP\"},\"session\":" + sessionId + ",\"id\":29}, {\"method\":\"configManager.getConfig\",\"params\":{\"name\":\"AlarmOut\"},\"session\":" + sessionId + ",\"id\":15}, {\"method\":\"configManager.getConfig\",\"params\":{\"name\":\"Encode\"},\"session\":" + sessionId + ",\"id\":31}],\"session\":" + sessionId + ",\"id\":19}");
    WebRequest webRequest = WebRequestFactory.CreatePostRequest(request);
    settings = _commandExecutor.Execute(webRequest, requestBody, null, null);
    Logout(_useHttps, output);
    if (string.IsNullOrEmpty(settings)) {
      Logger.LogError("An error occurred while getting network settings from Bersan camera.", "722F31F8-FC32-4816-AA72-D563D9B98698");
      return false;
    }
    return true;
  }

  public int GetNetworkRtspPort() {
    // No login and no session: a plain GET on a different path, built by the
    // CgiRequest2(conParams, path) constructor, so _useHttps does not apply.
    CgiRequest2 request = new CgiRequest2(_conParams, "/httpapi/ReadParam?action=readpage&page=network");
    WebRequest webRequest = WebRequestFactory.CreateWebRequest(request);
    string response = _commandExecutor.Execute(webRequest, null, null, null);
    if (!string.IsNullOrEmpty(response)) {
      string match = Regex.Match(response, @"(?<=NET_RTSPPORT=)(\d+)").ToString();
      return Basic.ConvertHelper.StringToInt(match, 0x226);
    }
    return 0x226;
  }

  /// <summary>
  /// Tries the current scheme, then the other one. Example: _useHttps false, http login fails, so
  /// the flag becomes true and https is tried; if that also fails, it stays true.
  /// </summary>
  private bool Login(out string session) {
    if (!TryLogin(_useHttps, out session)) {
      _useHttps = !_useHttps;
      if (!TryLogin(_useHttps, out session)) {
        Logger.LogError("Could not log in to Bersan camera.", "ED2727D2-C41D-47D5-878C-B9F68B53F348");
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// The first global.login has no password and no session; the reply must give all three challenge
  /// fields. The second call sends the digest with the session in the body, not in a cookie.
  /// Success means a non-empty reply that does not contain "unauthorized" under
  /// IntParser.ContainsIgnoreCase.
  /// </summary>
  private bool TryLogin(bool useHttps, out string session) {
    session = null;
    CgiRequest2 request = CreateRequest(useHttps, "/RPC2_Login", null);
    RequestBody loginBody = CreateLoginBody(_conParams.Login, null, null);
    WebRequest webRequest = WebRequestFactory.CreatePostRequest(request);
    string response = _commandExecutor.Execute(webRequest, loginBody, null, null);
    string realm;
    string random;
    if (!TryParseLoginChallenge(response, out realm, out random, out session))
      return false;
    string passwordHash = GetPasswordHash(_conParams.Login, _conParams.Password, realm, random);
    loginBody = CreateLoginBody(_conParams.Login, passwordHash, session);
    // A fresh WebRequest is made from the same CgiRequest2, since a sent .NET WebRequest cannot be
    // sent again.
    webRequest = WebRequestFactory.CreatePostRequest(request);
    response = _commandExecutor.Execute(webRequest, loginBody, null, null);
    if (string.IsNullOrEmpty(response))
      return false;
    if (IntParser.ContainsIgnoreCase(response, "unauthorized"))
      return false;
    return true;
  }

  private bool TryParseLoginChallenge(string response, out string realm, out string random, out string session) {
    realm = null;
    random = null;
    session = null;
    if (string.IsNullOrEmpty(response))
      return false;
    Match realmMatch = _realmRegex.Match(response);
    Match randomMatch = _randomRegex.Match(response);
    Match sessionMatch = _sessionRegex.Match(response);
    // All three fields must be present; a reply that has only some of them counts as a failed
    // login.
    if (!realmMatch.Success || !randomMatch.Success || !sessionMatch.Success)
      return false;
    realm = realmMatch.Groups["realm"].Value;
    random = randomMatch.Groups["random"].Value;
    session = sessionMatch.Groups["session"].Value;
    return true;
  }

  private void Logout(bool useHttps, string session) {
    CgiRequest2 request = CreateRequest(useHttps, "/RPC2", session);
    string sessionId = FormatSessionId(session);
    string body = "{\"method\" : \"global.logout\",\"params\" : null,\"session\":" + sessionId + ",\"id\" : 10001}";
    var requestBody = new RequestBody(body);
    WebRequest webRequest = WebRequestFactory.CreatePostRequest(request);
    // The reply is ignored, so a failed logout does not change any getter's result.
    _commandExecutor.Execute(webRequest, requestBody, null, null);
  }

  private CgiRequest2 CreateRequest(bool useHttps, string path, string session = null) {
    string scheme = useHttps ? "https" : "http";
    string url = string.Format("{0}://{1}{2}", scheme, _conParams.Address, path);
    var request = new CgiRequest2(url, _conParams.IsIpv6Enabled);
    request.SetNarrow(_conParams.IsNarrow);
    // Without a session no cookie is set; otherwise the cookie is SessionCookieName plus the id,
    // e.g. "DhWebClientSessionID=123".
    request.SetCookie(string.IsNullOrEmpty(session) ? null : this.SessionCookieName + session);
    // Basic credentials are attached to every request in addition to the session-based login.
    request.SetCredentials(new NetworkCredential(_conParams.Login, _conParams.Password));
    return request;
  }

  private static RequestBody CreateLoginBody(string userName, string password = null, string session = null) {
    string str = "{\"method\":\"global.login\",";
    if (!string.IsNullOrEmpty(session)) {
      string sessionId = FormatSessionId(session);
      str = str + "\"session\":" + sessionId + ",";
    }
    // On the first step password is null, and C# joins null as an empty string, giving
    // "password":"". The session field appears only on the second step.
    string body = str + "\"params\":{\"userName\":\"" + userName + "\",\"password\":\"" + password + "\",\"clientType\":\"Web3.0\"},\"id\":10000}";
    return new RequestBody(body);
  }

  private static string GetPasswordHash(string login, string password, string realm, string random) {
    // Nested hash: the inner part hashes login:realm:password, the outer part hashes
    // login:random:inner.
    return BasicAuthEncoder.ComputeMd5Hash(login + ":" + random + ":" + BasicAuthEncoder.ComputeMd5Hash(login + ":" + realm + ":" + password));
  }

  /// <summary>
  /// A session made only of digits goes into the JSON as a bare number, e.g. 12345; any other id is
  /// quoted, e.g. ab-1 becomes "ab-1".
  /// </summary>
  private static string FormatSessionId(string session) {
    if (session.All(new Func<char, bool>(char.IsDigit)))
      return session;
    return string.Format("\"{0}\"", session);
  }
}
