using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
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

	public static Task<HttpResponseMessage> GetAsync(ForwardHeaders headers, Gardalor.ClientServer.ServerUrls urls)
	{
		return SendAsync(HttpMethod.Get, headers, urls, null);
	}

	public static Task<HttpResponseMessage> PostAsync(ForwardHeaders headers, Gardalor.ClientServer.ServerUrls urls, HttpContent content)
	{
		return SendAsync(HttpMethod.Post, headers, urls, content);
	}

	public static Task<HttpResponseMessage> PutAsync(ForwardHeaders headers, Gardalor.ClientServer.ServerUrls urls, HttpContent content)
	{
		return SendAsync(HttpMethod.Put, headers, urls, content);
	}

	public static Task<HttpResponseMessage> DeleteAsync(ForwardHeaders headers, Gardalor.ClientServer.ServerUrls urls)
	{
		return SendAsync(HttpMethod.Delete, headers, urls, null);
	}

	/// <summary>
	/// Sends the request with the headers to the local address, and to the external one when the local one cannot be
	/// reached; the answer comes back read whole, whatever its status.
	/// </summary>
	private static async Task<HttpResponseMessage> SendAsync(HttpMethod method, ForwardHeaders headers, Gardalor.ClientServer.ServerUrls urls, HttpContent content)
	{
		try
		{
			return await SendToAsync(method, headers, urls.LocalUrl, content).ConfigureAwait(false);
		}
		catch (HttpRequestException) when (!string.IsNullOrEmpty(urls.ExternalUrl))
		{
			return await SendToAsync(method, headers, urls.ExternalUrl, content).ConfigureAwait(false);
		}
	}

	private static async Task<HttpResponseMessage> SendToAsync(HttpMethod method, ForwardHeaders headers, string url, HttpContent content)
	{
		// The request is not disposed: that would dispose the body, which a second address is sent again.
		var request = new HttpRequestMessage(method, url) { Content = content };
		using (var client = new HttpClient())
		{
			foreach (var header in headers.GetHeaders())
				request.Headers.TryAddWithoutValidation(header.Key, header.Value);
			return await client.SendAsync(request, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);
		}
	}
}
