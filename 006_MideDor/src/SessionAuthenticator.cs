using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Protocols.Http;
using System.Net;
using System.Text.RegularExpressions;
using HttpRequestSender = CgiWebClient;

/// <summary>
/// Gets a PHPSESSID session from the web interface and then posts the login credentials under it.
/// </summary>
class SessionAuthenticator
{
	private readonly ConnectionParameters _conParams;
	private readonly HttpRequestSender _httpSender = new HttpRequestSender(false);

	public SessionAuthenticator(ConnectionParameters conParams) { _conParams = conParams; }

	public bool TryLogin( out string cookie)
	{
		cookie = string.Empty;
		const string a = "/";
		var b = new CgiRequest2(_conParams, a);
		// Redirects are turned off so that the Set-Cookie header of the first reply can still be
		// read.
		b.SetAllowRedirect(false);
		var c = WebRequestFactory.CreatePostRequest(b);

		var d = _httpSender.GetHeaders(c, new WebRequestData());

		if (!d.ContainsKey("Set-Cookie")) { return false; }

		// Takes the value between "PHPSESSID=" and the next ';'; a cookie with no ';' after it
		// does not match.
		var e = Regex.Match(d["Set-Cookie"], "(?<=PHPSESSID=).+?(?=;)");
		if (!e.Success) { return false; } cookie = e.Value;

		// Returns true even if the credential post fails, since its reply is not checked.
		PostCredentials(cookie); return true;
	}

	private void PostCredentials(string a)
	{
		const string b = "/content/login.php";
		var c = string.Format("username={0}&password={1}", WebUtility.UrlEncode(_conParams.Login), WebUtility.UrlEncode(_conParams.Password));
		var d = new WebRequestData(c);
		var e = new CgiRequest2(_conParams, b);
		e.SetCookie(string.Format("PHPSESSID={0}", a));
		var f = WebRequestFactory.CreatePostRequest(e);

		_httpSender.DownloadString(f, d, null, null);
	}
}
