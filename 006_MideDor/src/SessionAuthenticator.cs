/*
 * Gets a session cookie and then logs in over HTTP. TryLogin posts to the root path without
 * following redirects and takes the session id from the Set-Cookie header. It then posts
 * URL-encoded credentials to the login page with that cookie, and it leaves the cookie empty
 * whenever it returns false.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Protocols.Http;
using System.Net;
using System.Text.RegularExpressions;
using HttpRequestSender = CgiWebClient;

class SessionAuthenticator
{
	private readonly ConnectionParameters _conParams;
	private readonly HttpRequestSender _httpSender = new HttpRequestSender(false);

	public SessionAuthenticator(ConnectionParameters conParams) { _conParams = conParams; }

	public bool TryLogin( out string cookie)
	{
		cookie = string.Empty;
		const string rootPath = "/";
		var cgiRequest = new CgiRequest2(_conParams, rootPath);
		cgiRequest.SetAllowRedirect(false);
		var webRequest = WebRequestFactory.CreatePostRequest(cgiRequest);

		var headers = _httpSender.GetHeaders(webRequest, new WebRequestData());

		if (!headers.ContainsKey("Set-Cookie")) { return false; }

		// The id is the text between "PHPSESSID=" and the next semicolon, so "PHPSESSID=ab12;
		// path=/" yields "ab12"; an id with no semicolon after it does not match.
		var sessionIdMatch = Regex.Match(headers["Set-Cookie"], "(?<=PHPSESSID=).+?(?=;)");
		if (!sessionIdMatch.Success) { return false; } cookie = sessionIdMatch.Value;

		// True means only that a session id was found, since the login reply is downloaded but not
		// examined.
		PostCredentials(cookie); return true;
	}

	private void PostCredentials(string sessionId)
	{
		const string loginPath = "/content/login.php";
		var formData = string.Format("username={0}&password={1}", WebUtility.UrlEncode(_conParams.Login), WebUtility.UrlEncode(_conParams.Password));
		var requestData = new WebRequestData(formData);
		var cgiRequest = new CgiRequest2(_conParams, loginPath);
		cgiRequest.SetCookie(string.Format("PHPSESSID={0}", sessionId));
		var webRequest = WebRequestFactory.CreatePostRequest(cgiRequest);

		_httpSender.DownloadString(webRequest, requestData, null, null);
	}
}
