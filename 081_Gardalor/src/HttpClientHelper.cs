using System;
using System.Text;
using Gardalor;

/// <summary>
/// Puts a caller's credentials on a request to a server's HTTP API as the server reads them (AuthInfoFactory): HTTP
/// Basic over the user's name and password hash, and the user's type in the UserType header.
/// </summary>
public static class HttpClientHelper
{
	public static void SetAuthInfo(ForwardHeaders headers, AuthInfo authInfo)
	{
		if (headers == null)
			throw new ArgumentNullException(nameof(headers));
		if (authInfo == null)
			return;
		var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes((authInfo.UserName ?? "") + ":" + (authInfo.Password ?? "")));
		headers.Set("Authorization", "Basic " + credentials);
		headers.Set("UserType", authInfo.UserType.ToString());
	}
}
